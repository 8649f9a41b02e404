/*
 * Collects the settings for a WCF generation run. InfoContainerBase holds the shared options, and
 * this class adds five sub-infos for initialisation, transaction generation, n-tier, web service
 * protocol and TI. The full constructor keeps the passed objects by reference, while the
 * parameterless and dictionary constructors leave all five null. Clone copies through the
 * protected copy constructor, which clones each sub-info in turn.
 */
using System.Collections.Generic;

namespace DalteRia.Wizard.Generator.Info
{
    public class InfoContainerWCF : InfoContainerBase
    {
        #region Constructor

        /// <summary>
        /// A null argument simply leaves that property null; nothing here checks or copies the
        /// objects.
        /// </summary>
        public InfoContainerWCF(
            Application app, 
            ReplacingMode eReplacingMode,
            Language eLanguage,
            bool bDebug,
            bool bUseSignedAssemblies,
            TargetFrameworkVersion eVersion,
            InfoDalteRiaInit dalteRiaInitInfo,
            InfoTransactionGeneration transactionGenInfo,
            InfoNTier ntierInfo,
            InfoWebServiceProtocol wsProtocolInfo,
            InfoTI tiInfo)
            : base(app, eReplacingMode, eLanguage, bDebug, bUseSignedAssemblies, eVersion)
        {
            this.DalteRiaInitInfo = dalteRiaInitInfo;
            this.TransactionGenInfo = transactionGenInfo;
            this.NTierInfo = ntierInfo;
            this.WSProtocolInfo = wsProtocolInfo;
            this.TIInfo = tiInfo;
        }

        public InfoContainerWCF() : base() { }

        /// <summary>
        /// Only the base reads the dictionary, so the five sub-infos start null.
        /// </summary>
        public InfoContainerWCF(System.Collections.Generic.Dictionary<string, object> dictContext)
            : base(dictContext) { }

        protected InfoContainerWCF(InfoContainerWCF source)
            : base(source)
        {
            // A null sub-info stays null, and any other is replaced by its own Clone result cast
            // back to its declared type, which throws InvalidCastException if that Clone returns
            // another type.
            this.DalteRiaInitInfo = (source.DalteRiaInitInfo == null ? null : (InfoDalteRiaInit)source.DalteRiaInitInfo.Clone());
            this.TransactionGenInfo = ( source.TransactionGenInfo == null ? null : (InfoTransactionGeneration)source.TransactionGenInfo.Clone() );
            this.NTierInfo = ( source.NTierInfo == null ? null : (InfoNTier)source.NTierInfo.Clone() );
            this.WSProtocolInfo = ( source.WSProtocolInfo == null ? null : (InfoWebServiceProtocol)source.WSProtocolInfo.Clone() );
            this.TIInfo = ( source.TIInfo == null ? null : (InfoTI)source.TIInfo.Clone() );
        }

        #endregion
        
        #region Getter/Setter

        public InfoDalteRiaInit DalteRiaInitInfo { get; set; }
        public InfoTransactionGeneration TransactionGenInfo { get; set; }
        public InfoNTier NTierInfo { get; set; }
        public InfoWebServiceProtocol WSProtocolInfo { get; set; }       
        public InfoTI TIInfo { get; set; }
        #endregion

        #region Class InfoBase

        public override object Clone()
        {
            // Always builds an InfoContainerWCF through the copy constructor, so the result holds
            // its own clones of each non-null sub-info.
            return new InfoContainerWCF(this);
        }

        #endregion
    }
}
