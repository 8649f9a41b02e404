using System;

using DalteRia.Toolkit.CodeGen;
using EnvDTE;
using DalteRia.Wizard.Generator.Info;
using Language = DalteRia.Wizard.Generator.Info.Language;

namespace DalteRia.Wizard.Generator.Helper
{
    /// <summary>
    /// Helper ptrs class to be assigned to TemplateParser as a Helper object to support DTE-specific and Tools.Interface-specific and WCF specific \
    /// features: DTEHelper, TIHelper and WCFHelper are avail.)
    /// </summary>
    public class HelperContainerWCF : HelperContainerTI, ICloneable
    {
        // *** Local variables ***
        HelperWCF m_helperWCF = null;

        // *** Constructors ***
        /// <summary>
        /// Initializing constructor
        /// </summary>
        /// <param name="dte">DTE object</param>
        /// <param name="project">DTE project</param>
        /// <param name="eLanguage">Language</param>
        /// <param name="eReplacingMode">Replacing mode</param>
        public HelperContainerWCF(DTE dte, Project project, Language eLanguage, TargetFrameworkVersion eVersion, DalteRia.Wizard.Generator.Info.ReplacingMode eReplacingMode)
            : base(dte, project, eLanguage, eVersion, eReplacingMode)
        {
            // The DTE and TI helpers already exist from the base constructors; the WCF helper
            // starts without a parser.
            m_helperWCF = new HelperWCF();
        }

        /// <summary>
        /// Initializing constructor that sets only language
        /// </summary>
        /// <param name="eLanguage"></param>
        /// <param name="eReplacingMode"></param>
        public HelperContainerWCF(Language eLanguage, DalteRia.Wizard.Generator.Info.ReplacingMode eReplacingMode)
            : this(null, null, eLanguage, TargetFrameworkVersion.Unknown, eReplacingMode)
        {
            // NOP
        }

        // Protected constructor for internal use
        protected HelperContainerWCF(HelperContainerWCF source)
            : base(source)
        {
            // Each helper is cloned separately, so the copy and the source never share a helper
            // object.
            m_helperWCF = (HelperWCF)source.WCFHelper.Clone();
        }

        // *** Public Properties ***
        /// <summary>
        /// Gets/sets internal parser (must be set to proper parser, for instance HelperContainerWCF relies on CodeMerger's internal parser)
        /// </summary>
        public override TemplateParserBase TemplateParser
        {
            get { return base.TemplateParser; }
            // The base chain passes the parser to the DTE and TI helpers; this line adds the WCF
            // helper so all three agree.
            set
            {
                base.TemplateParser = value;
                m_helperWCF.TemplateParser = value;
            }
        }

        /// <summary>
        /// WCF-specific helper
        /// </summary>
        public HelperWCF WCFHelper
        {
            get { return m_helperWCF; }
            private set { m_helperWCF = value; }
        }

        // *** ICloneable members ***
        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>Clone copy of this object</returns>
        public override object Clone()
        {
            return new HelperContainerWCF(this);
        }
    }
}
