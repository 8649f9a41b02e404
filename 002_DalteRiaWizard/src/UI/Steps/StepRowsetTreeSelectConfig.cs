/*
 * Keeps the inherited ListOfControlToHide list in step with three boolean settings, each tied to a
 * fixed group of control names. Setting a flag to true adds its group to the list, and setting it
 * false removes that group. Each getter returns only the stored flag and does not read the list.
 */
namespace DalteRia.Wizard.UI.Steps
{
    /// <summary>
    /// Step with the configuration of the selection of the rowsetTree
    /// </summary>
    public class StepRowsetTreeSelectConfig : StepConfigBase
    {
        public const string StepDicEntryName = "StepRowsetTreeSelectConfig";
        private bool m_bHideSelectionBuffer;
        private bool m_bHideGenType;
        private bool m_bHidePopup;

        /// <summary>
        /// Constructor
        /// </summary>
        public StepRowsetTreeSelectConfig() : base()
        {
            // The field default is already false, so a new step adds no names and hides none of
            // these controls until a setter receives true.
            m_bHideSelectionBuffer = false;
        }

        /// <summary>
        /// True: Invisible 
        /// False: Visible
        /// </summary>
        public bool HideSelectionBuffer
        {
            get { return m_bHideSelectionBuffer; }
            set
            {
                // Only the group's first name is checked, since the three names always go in and
                // out together; setting true twice therefore adds no duplicates.
                if (value && !ListOfControlToHide.Contains("chkUseSB"))
                {
                    ListOfControlToHide.Add("chkUseSB");
                    ListOfControlToHide.Add("lblSBRowsetTree");
                    ListOfControlToHide.Add("cboSBRowsetTree");                    
                }
                else if (!value)
                {
                    // Removal has no guard, so setting false again just runs these removals on
                    // names that are already gone.
                    ListOfControlToHide.Remove("chkUseSB");
                    ListOfControlToHide.Remove("lblSBRowsetTree");
                    ListOfControlToHide.Remove("cboSBRowsetTree");                    
                }

                // The flag is stored after the list is updated, so the getter reports the last
                // value set.
                m_bHideSelectionBuffer = value;
            }
        }
        
		/// <summary>
        /// True: Invisible 
        /// False: Visible
        /// </summary>
        public bool HideGenerationType
        {
            get { return m_bHideGenType; }
            set
            {
                if (value && !ListOfControlToHide.Contains("grpGenType"))
                {
                    ListOfControlToHide.Add("grpGenType");
                }
                else if (!value)
                {
                    ListOfControlToHide.Remove("grpGenType");
                }

                m_bHideGenType = value;
            }
        }

        /// <summary>
        /// True: Invisible 
        /// False: Visible
        /// </summary>
        public bool HidePopup
        {
            get { return m_bHidePopup; }
            set
            {
                // Follows the same pattern, with "lblRootRowset" standing for its two-name group.
                if (value && !ListOfControlToHide.Contains("lblRootRowset"))
                {
                    ListOfControlToHide.Add("lblRootRowset");
                    ListOfControlToHide.Add("cboRootRowset");
                }
                else if (!value)
                {
                    ListOfControlToHide.Remove("lblRootRowset");
                    ListOfControlToHide.Remove("cboRootRowset");
                }

                m_bHidePopup = value;
            }
        }
    }
}
