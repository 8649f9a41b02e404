/*
 * Pairs the shared generation options of InfoContainerBase with one InfoTI object. That object can
 * be set only through the full constructor or by copying, since the setter of TIInfo is private.
 */
using System;
using System.Collections.Generic;

namespace DalteRia.Wizard.Generator.Info
{
    public class InfoContainerTI : InfoContainerBase, System.ICloneable
    {
        #region Constructors

        public InfoContainerTI()
        {

        }

        public InfoContainerTI(
            Application app,
            ReplacingMode eReplacingMode,
            Language eLanguage,
            bool bDebug,
            bool bUseSignedAssemblies,
            TargetFrameworkVersion eTargetFrameworkVersion,
            InfoTI tiInfo)
            : base(app, eReplacingMode, eLanguage, bDebug, bUseSignedAssemblies, eTargetFrameworkVersion)
        {
            this.TIInfo = tiInfo;
        }

        /// <summary>
        /// The dictionary goes to the base only, so TIInfo is null afterwards.
        /// </summary>
        public InfoContainerTI(System.Collections.Generic.Dictionary<string, object> dictContext)
            : base(dictContext) { }

        protected InfoContainerTI(InfoContainerTI tiInfoContainer): base(tiInfoContainer)
        {
            // Uses as rather than a cast, so TIInfo ends up null instead of throwing if the clone
            // is not an InfoTI.
            this.TIInfo = tiInfoContainer.TIInfo == null ? null : (tiInfoContainer.TIInfo.Clone() as InfoTI);
        }

        #endregion

        #region Getter/Setter

        /// <summary>
        /// A private setter means code outside this class cannot replace the TI info once the
        /// container exists.
        /// </summary>
        public InfoTI TIInfo { get; private set; }

        #endregion

        #region Class InfoBase

        public override object Clone()
        {
            return new InfoContainerTI(this);
        }

        #endregion
    }
}
