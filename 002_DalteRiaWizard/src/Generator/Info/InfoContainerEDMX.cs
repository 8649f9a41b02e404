using System.Collections.Generic;

namespace DalteRia.Wizard.Generator.Info
{
    /// <summary>
    /// Settings for generating the entity model adaptor; Clone returns a deep copy.
    /// </summary>
    public class InfoContainerEDMX : InfoContainerBase
    {
        #region Constructor

        /// <summary>
        /// Leaves every info property null.
        /// </summary>
        public InfoContainerEDMX() : base() { }

        public InfoContainerEDMX(Dictionary<string, object> dictContext)
            : base(dictContext) { }

        /// <summary>
        /// Each info object is cloned; null stays null.
        /// </summary>
        protected InfoContainerEDMX(InfoContainerEDMX source)
            : base(source)
        {
            this.DalteRiaInitInfo = (source.DalteRiaInitInfo == null ? null : (InfoDalteRiaInit)source.DalteRiaInitInfo.Clone());
            this.TransactionGenInfo = (source.TransactionGenInfo == null ? null : (InfoTransactionGeneration)source.TransactionGenInfo.Clone());
            this.TemplateInfo = (source.TemplateInfo == null ? null : (InfoTemplate)source.TemplateInfo.Clone());
            this.EDMXInfo = (source.EDMXInfo == null ? null : (InfoEDMX)source.EDMXInfo.Clone());
        }

        #endregion

        #region Getter/Setter

        public InfoDalteRiaInit DalteRiaInitInfo { get; set; }
        public InfoTransactionGeneration TransactionGenInfo { get; set; }
        public InfoTemplate TemplateInfo { get; set; }
        public InfoEDMX EDMXInfo { get; set; }

        #endregion

        #region Class InfoBase

        public override object Clone()
        {
            return new InfoContainerEDMX(this);
        }

        #endregion
    }
}
