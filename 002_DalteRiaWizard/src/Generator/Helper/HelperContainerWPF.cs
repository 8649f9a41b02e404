using System;

using DalteRia.Toolkit.CodeGen;
using EnvDTE;
using DalteRia.Wizard.Generator.Info;
using Language = DalteRia.Wizard.Generator.Info.Language;

namespace DalteRia.Wizard.Generator.Helper
{
    /// <summary>
    /// Helper ptrs class to be assigned to TemplateParser as a Helper object to support DTE-specific and Tools.Interface-specific and WPF specific \
    /// features: DTEHelper, TIHelper and WPFHelper are avail.)
    /// </summary>
    public class HelperContainerWPF : HelperContainerTI, ICloneable
    {
        // *** Local variables ***
        HelperWPF m_helperWPF = null;

        // *** Constructors ***
        /// <summary>
        /// Initializing constructor
        /// </summary>
        /// <param name="dte">DTE object</param>
        /// <param name="project">DTE project</param>
        /// <param name="eLanguage">Language</param>
        /// <param name="eReplacingMode">Replacing mode</param>
        public HelperContainerWPF(DTE dte, Project project, Language eLanguage, TargetFrameworkVersion eVersion, DalteRia.Wizard.Generator.Info.ReplacingMode eReplacingMode)
            : base(dte, project, eLanguage, eVersion, eReplacingMode)
        {
            // The DTE and TI helpers already exist from the base constructors; the WPF helper
            // starts without a parser.
            m_helperWPF = new HelperWPF();
        }

        /// <summary>
        /// Initializing constructor that sets only language
        /// </summary>
        /// <param name="eLanguage"></param>
        /// <param name="eReplacingMode"></param>
        public HelperContainerWPF(Language eLanguage, DalteRia.Wizard.Generator.Info.ReplacingMode eReplacingMode)
            : this(null, null, eLanguage, TargetFrameworkVersion.Unknown, eReplacingMode)
        {
            // NOP
        }

        // Protected constructor for internal use
        protected HelperContainerWPF(HelperContainerWPF source)
            : base(source)
        {
            // The WPF helper is cloned after the base chain, so the copy shares no helper with the
            // source.
            m_helperWPF = (HelperWPF)source.WPFHelper.Clone();
        }

        // *** Public Properties ***
        /// <summary>
        /// Gets/sets internal parser (must be set to proper parser, for instance HelperContainerMVC relies on CodeMerger's internal parser)
        /// </summary>
        public override TemplateParserBase TemplateParser
        {
            get { return base.TemplateParser; }
            // Going through the base setter keeps the DTE and TI helpers on the same parser as the
            // WPF helper.
            set
            {
                base.TemplateParser = value;
                m_helperWPF.TemplateParser = value;
            }
        }

        /// <summary>
        /// WPF-specific helper
        /// </summary>
        public HelperWPF WPFHelper
        {
            get { return m_helperWPF; }
            private set { m_helperWPF = value; }
        }

        // *** ICloneable members ***
        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>Clone copy of this object</returns>
        public override object Clone()
        {
            return new HelperContainerWPF(this);
        }
    }
}
