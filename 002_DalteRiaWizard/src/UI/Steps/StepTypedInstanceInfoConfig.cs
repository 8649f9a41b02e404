namespace DalteRia.Wizard.UI.Steps
{
    /// <summary>
    /// Each force flag is nullable: null leaves the option to the user, while true or false fixes
    /// it and disables the matching controls by name.
    /// </summary>
    public class StepTypedInstanceInfoConfig : StepConfigBase
    {
        public const string StepDicEntryName = "StepTypedInstanceInfoConfig";
        #region Member
        private bool? m_bForceGenerateTI;
        private bool? m_bForceGeneratePOCO;
        private bool? m_bForceSecondTierNamespace;
        private bool? m_bForceListOfItems;
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor - DONT FORCE ANYTHING
        /// </summary>
        public StepTypedInstanceInfoConfig()
            : this(null, null, null, null)
        { }

        /// <summary>
        /// Initialize a new instance of the <see cref="StepTypedInstanceInfoConfig"/> class.
        /// </summary>
        /// <param name="bForceGenerateTI">Force generation of Typed Instances</param>
        /// <param name="bForceGeneratePOCO">Force generation of POCO Model</param>
        /// <param name="bForceSecondTierNamespace">Force the second tier namespace</param>
        /// <param name="bForceListOfItems">Force generation of list of items</param>
        public StepTypedInstanceInfoConfig(bool? bForceGenerateTI, bool? bForceGeneratePOCO, bool? bForceSecondTierNamespace, bool? bForceListOfItems)
        {
            m_bForceGenerateTI = bForceGenerateTI;
            m_bForceGeneratePOCO = bForceGeneratePOCO;
            m_bForceSecondTierNamespace = bForceSecondTierNamespace;
            
            m_bForceListOfItems = bForceListOfItems;

            // Builds the list of controls to disable from the flags given.
            UpdateForceControl();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets a value indicating whether to force generation of TI Model
        /// </summary>
        public bool? ForceGenerateTI
        {
            get { return m_bForceGenerateTI; }
            set
            {
                m_bForceGenerateTI = value;
                UpdateForceControl();
            }
        }

        /// <summary>
        /// Gets a value indicating whether to force generation of POCO Model
        /// </summary>
        public bool? ForceGeneratePOCO
        {
            get { return m_bForceGeneratePOCO; }
            set
            {
                m_bForceGeneratePOCO = value;
                UpdateForceControl();
            }
        }

        /// <summary>
        /// Gets a value indicating whether to force the second tier namespace
        /// </summary>
        public bool? ForceSecondTierNamespace
        {
            get { return m_bForceSecondTierNamespace; }
            set
            {
                m_bForceSecondTierNamespace = value;
                UpdateForceControl();
            }
        }

        /// <summary>
        /// Only read when the step is committed; it does not affect the list of controls to
        /// disable, so the setter does not rebuild it.
        /// </summary>
        public bool? ForceListOfItems
        {
            get { return m_bForceListOfItems; }
            set { m_bForceListOfItems = value; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Update the list of control to disable based on the force flag
        /// </summary>
        private void UpdateForceControl()
        {
            // Rebuilt from scratch on every change, so resetting a flag to null removes its
            // entries.
            ListOfControlToDisable.Clear();

            if (m_bForceGenerateTI.HasValue)
            {
                ListOfControlToDisable.Add("chkGenTypedInst");
                if (!m_bForceGenerateTI.Value)
                    ListOfControlToDisable.Add("grpTI");
            }

            // The POCO flags disable the POCO step's controls whether or not typed instance
            // generation is forced.
            if (this.m_bForceGeneratePOCO.HasValue)
            {
                ListOfControlToDisable.Add("chkGenPOCOAdapters");
                if (!m_bForceGeneratePOCO.Value)
                    ListOfControlToDisable.Add("grpPOCO");
            }

            // Any value, true or false, adds this entry.
            if (m_bForceSecondTierNamespace.HasValue)
                ListOfControlToDisable.Add("txtSecondTierNamespace");
        }
        #endregion
    }

}
