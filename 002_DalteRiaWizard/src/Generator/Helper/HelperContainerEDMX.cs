using System;

using DalteRia.Toolkit.CodeGen;
using EnvDTE;
using DalteRia.Wizard.Generator.Info;
using Language = DalteRia.Wizard.Generator.Info.Language;

namespace DalteRia.Wizard.Generator.Helper
{
    /// <summary>
    /// Helper ptrs class to be assigned to TemplateParser as a Helper object \
    /// to support DTE-specific and EDMX-specific features: DTEHelper and EDMXHelper are avail.)
    /// </summary>
    public class HelperContainerEDMX : HelperContainerDTE, ICloneable
    {
        // *** Local variables ***
        HelperEDMX m_helperEDMX = null;

        // *** Constructors ***
        /// <summary>
        /// Initializing constructor
        /// </summary>
        /// <param name="dte">DTE object</param>
        /// <param name="project">DTE project</param>
        /// <param name="eLanguage">Language</param>
        /// <param name="eReplacingMode">Replacing mode</param>
        public HelperContainerEDMX(DTE dte, Project project, Language eLanguage, TargetFrameworkVersion eVersion, DalteRia.Wizard.Generator.Info.ReplacingMode eReplacingMode)
            : base(dte, project, eLanguage, eVersion, eReplacingMode)
        {
            // This container derives straight from the DTE container, so it has no TI helper; only
            // DTE and EDMX helpers exist.
            m_helperEDMX = new HelperEDMX();
        }

        /// <summary>
        /// Initializing constructor that sets only language
        /// </summary>
        /// <param name="eLanguage"></param>
        /// <param name="eReplacingMode"></param>
        public HelperContainerEDMX(Language eLanguage, DalteRia.Wizard.Generator.Info.ReplacingMode eReplacingMode)
            : this(null, null, eLanguage, TargetFrameworkVersion.Unknown, eReplacingMode)
        {
            // NOP
        }

        // Protected constructor for internal use
        protected HelperContainerEDMX(HelperContainerEDMX source)
            : base(source)
        {
            // The EDMX helper is cloned after the base has cloned the DTE helper, so neither is
            // shared with the source.
            m_helperEDMX = (HelperEDMX)source.EDMXHelper.Clone();
        }

        // *** Public Properties ***
        /// <summary>
        /// Gets/sets internal parser (must be set to proper parser, for instance HelperContainerASPNET relies on CodeMerger's internal parser)
        /// </summary>
        public override TemplateParserBase TemplateParser
        {
            get { return base.TemplateParser; }
            // The base setter updates the DTE helper; this one also updates the EDMX helper, so
            // both use the same parser.
            set 
            {
                base.TemplateParser = value;
                m_helperEDMX.TemplateParser = value;
            }
        }

        /// <summary>
        /// EDMX-specific helper
        /// </summary>
        public HelperEDMX EDMXHelper
        {
            get { return m_helperEDMX; }
            private set { m_helperEDMX = value; }
        }

        // *** ICloneable members ***
        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>Clone copy of this object</returns>
        public override object Clone()
        {
            return new HelperContainerEDMX(this);
        }
    }
}
