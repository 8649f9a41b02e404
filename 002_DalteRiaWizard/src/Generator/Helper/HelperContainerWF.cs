using System;

using DalteRia.Toolkit.CodeGen;
using EnvDTE;
using DalteRia.Wizard.Generator.Info;
using Language = DalteRia.Wizard.Generator.Info.Language;

namespace DalteRia.Wizard.Generator.Helper
{
    /// <summary>
    /// Helper ptrs class to be assigned to TemplateParser as a Helper object to support DTE-specific and Tools.Interface-specific and WF-specific
    /// features: DTEHelper, TIHelper and WFHelper are avail.)
    /// </summary>
    public class HelperContainerWF : HelperContainerTI, ICloneable
    {
        // *** Local variables ***
        HelperWF m_helperWF = null;

        // *** Constructors ***
        /// <summary>
        /// Initializing constructor
        /// </summary>
        /// <param name="dte">DTE object</param>
        /// <param name="project">DTE project</param>
        /// <param name="eLanguage">Language</param>
        /// <param name="eReplacingMode">Replacing mode</param>
        public HelperContainerWF(DTE dte, Project project, Language eLanguage, TargetFrameworkVersion eVersion, DalteRia.Wizard.Generator.Info.ReplacingMode eReplacingMode)
            : base(dte, project, eLanguage, eVersion, eReplacingMode)
        {
            // The DTE and TI helpers are built by the base constructors first; the WF helper has
            // no parser until the property is set.
            m_helperWF = new HelperWF();
        }

        /// <summary>
        /// Initializing constructor that sets only language
        /// </summary>
        /// <param name="eLanguage"></param>
        /// <param name="eReplacingMode"></param>
        public HelperContainerWF(Language eLanguage, DalteRia.Wizard.Generator.Info.ReplacingMode eReplacingMode)
            : this(null, null, eLanguage, TargetFrameworkVersion.Unknown, eReplacingMode)
        {
            // NOP
        }

        // Protected constructor for internal use
        protected HelperContainerWF(HelperContainerWF source)
            : base(source)
        {
            // The WF helper is cloned after the base chain clones the others, so nothing is shared
            // with the source.
            m_helperWF = (HelperWF)source.WFHelper.Clone();
        }

        // *** Public Properties ***
        /// <summary>
        /// Gets/sets internal parser (must be set to proper parser, for instance HelperContainerMVC relies on CodeMerger's internal parser)
        /// </summary>
        public override TemplateParserBase TemplateParser
        {
            get { return base.TemplateParser; }
            // The parser goes to the DTE and TI helpers through the base setter and then to the WF
            // helper, keeping them all on one parser.
            set
            {
                base.TemplateParser = value;
                m_helperWF.TemplateParser = value;
            }
        }

        /// <summary>
        /// WF-specific helper
        /// </summary>
        public HelperWF WFHelper
        {
            get { return m_helperWF; }
            private set { m_helperWF = value; }
        }

        // *** ICloneable members ***
        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>Clone copy of this object</returns>
        public override object Clone()
        {
            return new HelperContainerWF(this);
        }
    }
}
