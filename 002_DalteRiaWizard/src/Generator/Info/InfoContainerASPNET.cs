/*
 * Holds the settings for generating ASP.NET pages, which are the wizard's answers for init,
 * transaction generation, n-tier, typed instances, templates and the entity model. The dictionary
 * constructor fills these properties by name through the base class's reflection table. Clone
 * deep-copies them, while the base copy shares the Application.
 */
using System.Collections.Generic;

namespace DalteRia.Wizard.Generator.Info
{
    /// <summary>
    /// Settings for generating ASP.NET pages; Clone returns a deep copy.
    /// </summary>
    public class InfoContainerASPNET : InfoContainerBase
    {
        #region Constructor

        /// <summary>
        /// Leaves every info property null.
        /// </summary>
        public InfoContainerASPNET() : base() { }

        /// <summary>
        /// Context entries for EditorInfo and WSProtocolInfo are skipped, because this class has no
        /// properties by those names.
        /// </summary>
        public InfoContainerASPNET(Dictionary<string, object> dictContext)
            : base(dictContext) { }

        /// <summary>
        /// Each info object is cloned; null stays null.
        /// </summary>
        protected InfoContainerASPNET(InfoContainerASPNET source)
            : base(source)
        {
            // Cloning each info keeps edits to the copy from reaching the source; a null info
            // stays null.
            this.DalteRiaInitInfo = (source.DalteRiaInitInfo == null ? null : (InfoDalteRiaInit)source.DalteRiaInitInfo.Clone());
            this.TransactionGenInfo = (source.TransactionGenInfo == null ? null : (InfoTransactionGeneration)source.TransactionGenInfo.Clone());
            this.NTierInfo = (source.NTierInfo == null ? null : (InfoNTier)source.NTierInfo.Clone());
            this.TIInfo = (source.TIInfo == null ? null : (InfoTI)source.TIInfo.Clone());
            this.TemplateInfo = (source.TemplateInfo == null ? null : (InfoTemplate)source.TemplateInfo.Clone());
            this.EDMXInfo = (source.EDMXInfo == null ? null : (InfoEDMX)source.EDMXInfo.Clone());
        }

        #endregion

        #region Getter/Setter

        /// <summary>
        /// These names must match the base's entry table exactly, because reflection finds them by
        /// name; a renamed property is silently left null.
        /// </summary>
        public InfoDalteRiaInit DalteRiaInitInfo { get; set; }
        public InfoTransactionGeneration TransactionGenInfo { get; set; }
        public InfoNTier NTierInfo { get; set; }
        public InfoTI TIInfo { get; set; }
        public InfoTemplate TemplateInfo { get; set; }
        public InfoEDMX EDMXInfo { get; set; }

        #endregion

        #region Class InfoBase

        /// <summary>
        /// Goes through the copy constructor, so base values are copied and every info object is
        /// cloned.
        /// </summary>
        public override object Clone()
        {
            return new InfoContainerASPNET(this);
        }

        #endregion
    }
}
