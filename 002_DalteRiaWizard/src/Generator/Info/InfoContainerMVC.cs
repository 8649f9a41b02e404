/*
 * Holds the settings for one MVC generation run. InfoContainerBase keeps the shared options, and
 * this class adds sub-infos for initialisation, transaction generation, n-tier, TI, template and
 * EDMX, plus the MVC version. The full constructor stores the objects it is given by reference.
 * The parameterless and dictionary constructors leave all seven added properties at their
 * defaults. Clone goes through the protected copy constructor.
 */
using System.Collections.Generic;

namespace DalteRia.Wizard.Generator.Info
{
    public class InfoContainerMVC : InfoContainerBase
    {
        #region Constructor

        /// <summary>
        /// No argument is cloned or checked, so later changes the caller makes to these objects
        /// show through this container.
        /// </summary>
        public InfoContainerMVC(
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
            InfoEDMX edmxInfo,
            MVCVersion eMVCVersion)
            : base(app, eReplacingMode, eLanguage, bDebug, bUseSignedAssemblies, eVersion)
        {
            this.MVCVersion = eMVCVersion;
            this.DalteRiaInitInfo = dalteRiaInitInfo;
            this.TransactionGenInfo = transactionGenInfo;
            this.NTierInfo = ntierInfo;
            this.TIInfo = tiInfo;
            this.TemplateInfo = templateInfo;
            this.EDMXInfo = edmxInfo;
        }

        public InfoContainerMVC() : base() { }

        /// <summary>
        /// Only the base reads the dictionary, so every sub-info added here stays null and
        /// MVCVersion keeps its default value.
        /// </summary>
        public InfoContainerMVC(System.Collections.Generic.Dictionary<string, object> dictContext)
            : base(dictContext) { }

        protected InfoContainerMVC(InfoContainerMVC source)
            : base(source)
        {
            // Each non-null sub-info is replaced by the result of its own Clone, cast back to its
            // declared type, and a null stays null. If a sub-info's Clone returned another type,
            // the cast would throw InvalidCastException.
            this.DalteRiaInitInfo = (source.DalteRiaInitInfo == null ? null : (InfoDalteRiaInit)source.DalteRiaInitInfo.Clone());
            this.TransactionGenInfo = (source.TransactionGenInfo == null ? null : (InfoTransactionGeneration)source.TransactionGenInfo.Clone());
            this.NTierInfo = (source.NTierInfo == null ? null : (InfoNTier)source.NTierInfo.Clone());
            this.TIInfo = (source.TIInfo == null ? null : (InfoTI)source.TIInfo.Clone());
            this.TemplateInfo = (source.TemplateInfo == null ? null : (InfoTemplate)source.TemplateInfo.Clone());
            // MVCVersion is assigned directly instead of cloned.
            this.MVCVersion = source.MVCVersion;
            this.EDMXInfo = (source.EDMXInfo == null ? null : (InfoEDMX)source.EDMXInfo.Clone());
        }

        #endregion

        #region Getter/Setter

        public InfoDalteRiaInit DalteRiaInitInfo { get; set; }
        public InfoTransactionGeneration TransactionGenInfo { get; set; }
        public InfoNTier NTierInfo { get; set; }
        public InfoTI TIInfo { get; set; }
        public InfoTemplate TemplateInfo { get; set; }
        public InfoEDMX EDMXInfo { get; set; }
        public MVCVersion MVCVersion { get; set; }

        #endregion

        #region Class InfoBase

        public override object Clone()
        {
            // Always builds an InfoContainerMVC, so a subclass that does not override Clone gets
            // back only this type.
            return new InfoContainerMVC(this);
        }

        #endregion
    }
}
