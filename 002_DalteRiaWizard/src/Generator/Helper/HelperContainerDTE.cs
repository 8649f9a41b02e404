using System;

using DalteRia.Toolkit.CodeGen;

using EnvDTE;

using DalteRia.Wizard.Generator.Info;
using Language = DalteRia.Wizard.Generator.Info.Language;

namespace DalteRia.Wizard.Generator.Helper
{
    /// <summary>
    /// Helper ptrs class to be assigned to TemplateParser as a Helper object to support DTE-specific features: DTEHelper
    /// </summary>
    public class HelperContainerDTE : DalteRia.Toolkit.CodeGen.ITemplateHelper, ICloneable
    {
        // *** Local variables ***
        private HelperDTE m_helperDTE = null;

        // *** Constructors ***
        /// <summary>
        /// Initializing constructor
        /// </summary>
        /// <param name="dte">DTE object</param>
        /// <param name="project">DTE project</param>
        /// <param name="eLanguage">Language</param>
        /// <param name="eReplacingMode">Replacing mode</param>
        public HelperContainerDTE(DTE dte, Project project, Language eLanguage, TargetFrameworkVersion eVersion, DalteRia.Wizard.Generator.Info.ReplacingMode eReplacingMode)
        {
            // This container owns the DTE helper, and the parser property reads and writes through
            // it, so it must never be null.
            m_helperDTE = new HelperDTE(dte, project, eLanguage, eVersion, eReplacingMode);
        }

        /// <summary>
        /// Initializing constructor that sets only language
        /// </summary>
        /// <param name="eLanguage"></param>
        /// <param name="eReplacingMode"></param>
        public HelperContainerDTE(Language eLanguage, DalteRia.Wizard.Generator.Info.ReplacingMode eReplacingMode) : this(null, null, eLanguage, TargetFrameworkVersion.Unknown, eReplacingMode)
        {
            // NOP
        }

        // Protected constructor for internal use
        protected HelperContainerDTE(HelperContainerDTE source)
        {
            // The DTE helper is cloned rather than shared, so later changes on the copy do not
            // reach the source.
            m_helperDTE = (HelperDTE)source.DTEHelper.Clone();
        }

        // *** Public Properties ***
        /// <summary>
        /// DTE-specific helper
        /// </summary>
        public HelperDTE DTEHelper
        {
            get { return m_helperDTE; }
            private set { m_helperDTE = value; }
        }
        /// <summary>
        /// Gets/sets internal parser (must be set to proper parser, for instance HelperContainerASPNET relies on CodeMerger's internal parser)
        /// </summary>
        public virtual TemplateParserBase TemplateParser
        {
            // The parser is not stored here; it lives on the DTE helper, so replacing that helper
            // also replaces the parser.
            get { return DTEHelper.TemplateParser; }
            set { DTEHelper.TemplateParser = value; }
        }

        // *** ICloneable members ***
        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>Clone copy of this object</returns>
        public virtual object Clone()
        {
            return new HelperContainerDTE(this);
        }
    }
}
