/*
 * Bundles the shared options of InfoContainerBase with sub-infos for initialisation, transaction
 * generation, n-tier, TI, template, editor and EDMX, plus an IsBrowserApplication flag. The full
 * constructor stores the objects by reference. The parameterless and dictionary constructors leave
 * every sub-info null and the flag false. Clone uses the protected copy constructor, which copies
 * the flag as a plain bool and every non-null sub-info through that sub-info's own Clone.
 */
using System.Collections.Generic;

namespace DalteRia.Wizard.Generator.Info
{
    public class InfoContainerWPF : InfoContainerBase
    {
        #region Constructor

        /// <summary>
        /// bIsBrowserApplication is the only added argument that is a value; the seven objects are
        /// stored by reference and may be null.
        /// </summary>
        public InfoContainerWPF(
            Application app, 
            ReplacingMode eReplacingMode,
            Language eLanguage,
            bool bDebug,
            bool bUseSignedAssemblies,
            TargetFrameworkVersion eVersion,
            InfoDalteRiaInit dalteRiaInitInfo,
            InfoTransactionGeneration transactionGenInfo,
            InfoNTier ntierInfo,
            InfoTI tiInfo,
            InfoTemplate templateInfo,
            InfoEditor editorInfo,
            bool bIsBrowserApplication,
            InfoEDMX edmxInfo)
            : base(app, eReplacingMode, eLanguage, bDebug, bUseSignedAssemblies, eVersion)
        {
            this.DalteRiaInitInfo = dalteRiaInitInfo;
            this.TransactionGenInfo = transactionGenInfo;
            this.NTierInfo = ntierInfo;
            this.TIInfo = tiInfo;
            this.TemplateInfo = templateInfo;
            this.EditorInfo = editorInfo;
            this.IsBrowserApplication = bIsBrowserApplication;
            this.EDMXInfo = edmxInfo;
        }

        public InfoContainerWPF() : base() { }

        /// <summary>
        /// Only the base reads the dictionary, so the sub-infos here stay null and
        /// IsBrowserApplication stays false.
        /// </summary>
        public InfoContainerWPF(System.Collections.Generic.Dictionary<string, object> dictContext)
            : base(dictContext) { }

        protected InfoContainerWPF(InfoContainerWPF source)
            : base(source)
        {
            // Each non-null sub-info is replaced by its own Clone result, cast back to its
            // declared type, so a Clone returning another type throws InvalidCastException; null
            // stays null.
            this.DalteRiaInitInfo = (source.DalteRiaInitInfo == null ? null : (InfoDalteRiaInit)source.DalteRiaInitInfo.Clone());
            this.TransactionGenInfo = (source.TransactionGenInfo == null ? null : (InfoTransactionGeneration)source.TransactionGenInfo.Clone());
            this.NTierInfo = (source.NTierInfo == null ? null : (InfoNTier)source.NTierInfo.Clone());
            this.TIInfo = (source.TIInfo == null ? null : (InfoTI)source.TIInfo.Clone());
            this.TemplateInfo = (source.TemplateInfo == null ? null : (InfoTemplate)source.TemplateInfo.Clone());
            this.EditorInfo = (source.EditorInfo == null ? null : (InfoEditor)source.EditorInfo.Clone());
            // A bool is copied by value, so no clone is needed.
            this.IsBrowserApplication = source.IsBrowserApplication;
            this.EDMXInfo = (source.EDMXInfo == null ? null : (InfoEDMX)source.EDMXInfo.Clone());
        }

        #endregion
        
        #region Getter/Setter

        public InfoDalteRiaInit DalteRiaInitInfo { get; set; }
        public InfoTransactionGeneration TransactionGenInfo { get; set; }
        public InfoNTier NTierInfo { get; set; }
        public InfoTI TIInfo { get; set; }
        public InfoTemplate TemplateInfo { get; set; }
        public InfoEditor EditorInfo { get; set; }
        public bool IsBrowserApplication { get; set; }
        public InfoEDMX EDMXInfo { get; set; }

        #endregion

        #region Class InfoBase

        public override object Clone()
        {
            // Always builds an InfoContainerWPF through the copy constructor above.
            return new InfoContainerWPF(this);
        }

        #endregion
    }
}
