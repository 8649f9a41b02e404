/*
 * Bundles the shared options of InfoContainerBase with seven sub-infos: initialisation,
 * transaction generation, n-tier, TI, template, editor and EDMX. The full constructor stores each
 * object by reference. The parameterless and dictionary constructors leave them all null for later
 * assignment through the public setters. Clone runs the protected copy constructor, which copies
 * every non-null sub-info through its own Clone, so an edited copy leaves the source untouched as
 * far as those Clone methods copy.
 */
using System.Collections.Generic;

namespace DalteRia.Wizard.Generator.Info
{
    public class InfoContainerWF : InfoContainerBase
    {
        #region Constructor

        /// <summary>
        /// Arguments are kept as given, so the editor node tree inside editorInfo stays shared with
        /// the caller until Clone is used.
        /// </summary>
        public InfoContainerWF(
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
            InfoEDMX edmxInfo)
            : base(app, eReplacingMode, eLanguage, bDebug, bUseSignedAssemblies, eVersion)
        {
            this.DalteRiaInitInfo = dalteRiaInitInfo;
            this.TransactionGenInfo = transactionGenInfo;
            this.NTierInfo = ntierInfo;
            this.TIInfo = tiInfo;
            this.TemplateInfo = templateInfo;
            this.EditorInfo = editorInfo;
            this.EDMXInfo = edmxInfo;
        }

        public InfoContainerWF():base() { }

        /// <summary>
        /// Only the base reads the dictionary, so all seven added properties start null here.
        /// </summary>
        public InfoContainerWF(System.Collections.Generic.Dictionary<string, object> dictContext)
            : base(dictContext) { }

        protected InfoContainerWF(InfoContainerWF source)
            : base(source)
        {
            // A null sub-info stays null; any other is replaced by its own Clone result cast back
            // to its declared type. This includes the EditorInfo node tree and the EDMX settings.
            this.DalteRiaInitInfo = ( source.DalteRiaInitInfo == null ? null : (InfoDalteRiaInit)source.DalteRiaInitInfo.Clone() );
            this.TransactionGenInfo = ( source.TransactionGenInfo == null ? null : (InfoTransactionGeneration)source.TransactionGenInfo.Clone() );
            this.NTierInfo = ( source.NTierInfo == null ? null : (InfoNTier)source.NTierInfo.Clone() );
            this.TIInfo = ( source.TIInfo == null ? null : (InfoTI)source.TIInfo.Clone() );
            this.TemplateInfo = ( source.TemplateInfo == null ? null : (InfoTemplate)source.TemplateInfo.Clone() );
            this.EditorInfo = ( source.EditorInfo == null ? null : (InfoEditor)source.EditorInfo.Clone() );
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
        public InfoEDMX EDMXInfo { get; set; }

        #endregion

        #region Class InfoBase

        public override object Clone()
        {
            // Always builds an InfoContainerWF, so a subclass that does not override Clone gets
            // back only this type.
            return new InfoContainerWF(this);
        }

        #endregion
    }
}
