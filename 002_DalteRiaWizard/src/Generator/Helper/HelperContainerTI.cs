using System;

using DalteRia.Toolkit.CodeGen;
using EnvDTE;
using DalteRia.Wizard.Generator.Info;
using Language = DalteRia.Wizard.Generator.Info.Language;

namespace DalteRia.Wizard.Generator.Helper
{
    /// <summary>
    /// Helper ptrs class to be assigned to TemplateParser as a Helper DTE-object \
    /// to support DTE-specific and Tools.Interface-specific features (DTEHelper and TIHelper are avail.)
    /// </summary>
    public class HelperContainerTI : HelperContainerDTE, ICloneable
    {
        // *** Local variables ***
        HelperTI m_helperTI = null;

        // *** Constructors ***
        /// <summary>
        /// Initializing constructor
        /// </summary>
        /// <param name="dte">DTE object</param>
        /// <param name="project">DTE project</param>
        /// <param name="eLanguage">Language</param>
        /// <param name="eReplacingMode">Replacing mode</param>
        public HelperContainerTI(DTE dte, Project project, Language eLanguage, TargetFrameworkVersion eVersion, DalteRia.Wizard.Generator.Info.ReplacingMode eReplacingMode)
            : base(dte, project, eLanguage, eVersion, eReplacingMode)
        {
            // The base constructor has already built the DTE helper before this runs; the TI
            // helper starts without a parser until the property is set.
            m_helperTI = new HelperTI();
        }

        /// <summary>
        /// Initializing constructor that sets only language
        /// </summary>
        /// <param name="eLanguage"></param>
        /// <param name="eReplacingMode"></param>
        public HelperContainerTI(Language eLanguage, DalteRia.Wizard.Generator.Info.ReplacingMode eReplacingMode)
            : this(null, null, eLanguage, TargetFrameworkVersion.Unknown, eReplacingMode)
        {
            // NOP
        }

        // Protected constructor for internal use
        protected HelperContainerTI(HelperContainerTI source)
            : base(source)
        {
            // The base copy constructor clones the DTE helper first; the TI helper is then cloned
            // separately, so source and copy share neither helper.
            m_helperTI = (HelperTI)source.TIHelper.Clone();
        }

        // *** Public Properties ***
        /// <summary>
        /// Gets/sets internal parser (must be set to proper parser, for instance HelperContainerASPNET relies on CodeMerger's internal parser)
        /// </summary>
        public override TemplateParserBase TemplateParser
        {
            get { return base.TemplateParser; }
            // The parser is pushed to both the DTE helper and the TI helper so they stay on the
            // same parser; subclasses must chain to this setter to keep that.
            set 
            { 
                // Calling the base setter first keeps the DTE helper in step before the TI helper.
                base.TemplateParser = value;
                m_helperTI.TemplateParser = value; 
            }
        }
        /// <summary>
        /// Tools.Interface-specific helper
        /// </summary>
        public HelperTI TIHelper
        {
            get { return m_helperTI; }
            private set { m_helperTI = value; }
        }

        // *** ICloneable members ***
        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>Clone copy of this object</returns>
        public override object Clone()
        {
            return new HelperContainerTI(this);
        }
    }
}
