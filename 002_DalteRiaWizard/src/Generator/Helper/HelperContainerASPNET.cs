using System;

using DalteRia.Toolkit.CodeGen;
using EnvDTE;
using DalteRia.Wizard.Generator.Info;
using Language = DalteRia.Wizard.Generator.Info.Language;

namespace DalteRia.Wizard.Generator.Helper
{
    /// <summary>
    /// Helper ptrs class to be assigned to TemplateParser as a Helper object \
    /// to support DTE-specific, Tools.Interface-specific and ASP.NET-specific features: DTEHelper, TIHelper and ASPNETHelper are avail.)
    /// </summary>
    public class HelperContainerASPNET : HelperContainerTI, ICloneable
    {
        // *** Local variables ***
        HelperASPNET m_helperASPNET = null;

        // *** Constructors ***
        /// <summary>
        /// Initializing constructor
        /// </summary>
        /// <param name="dte">DTE object</param>
        /// <param name="project">DTE project</param>
        /// <param name="eLanguage">Language</param>
        /// <param name="eReplacingMode">Replacing mode</param>
        public HelperContainerASPNET(DTE dte, Project project, Language eLanguage, TargetFrameworkVersion eVersion, DalteRia.Wizard.Generator.Info.ReplacingMode eReplacingMode)
            : base(dte, project, eLanguage, eVersion, eReplacingMode)
        {
            // Derived constructors run after the base ones, so the DTE and TI helpers exist by
            // now; the ASP.NET helper starts without a parser.
            m_helperASPNET = new HelperASPNET();
        }

        /// <summary>
        /// Initializing constructor that sets only language
        /// </summary>
        /// <param name="eLanguage"></param>
        /// <param name="eReplacingMode"></param>
        public HelperContainerASPNET(Language eLanguage, DalteRia.Wizard.Generator.Info.ReplacingMode eReplacingMode)
            : this(null, null, eLanguage, TargetFrameworkVersion.Unknown, eReplacingMode)
        {
            // NOP
        }

        // Protected constructor for internal use
        protected HelperContainerASPNET(HelperContainerASPNET source)
            : base(source)
        {
            // Each helper is cloned on its own, so the copy shares no helper object with the
            // source.
            m_helperASPNET = (HelperASPNET)source.ASPNETHelper.Clone();
        }

        // *** Public Properties ***
        /// <summary>
        /// Gets/sets internal parser (must be set to proper parser, for instance HelperContainerASPNET relies on CodeMerger's internal parser)
        /// </summary>
        public override TemplateParserBase TemplateParser
        {
            get { return base.TemplateParser; }
            // Setting the parser goes through the base chain first, so the DTE, TI and ASP.NET
            // helpers all end up with the same parser.
            set 
            {
                base.TemplateParser = value;
                // The ASP.NET helper keeps its own reference, so setting the parser only on the
                // DTE helper would leave this one unchanged.
                m_helperASPNET.TemplateParser = value;
            }
        }

        /// <summary>
        /// ASP.NET-specific helper
        /// </summary>
        public HelperASPNET ASPNETHelper
        {
            get { return m_helperASPNET; }
            private set { m_helperASPNET = value; }
        }

        // *** ICloneable members ***
        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>Clone copy of this object</returns>
        public override object Clone()
        {
            return new HelperContainerASPNET(this);
        }
    }
}
