using System;

using DalteRia.Toolkit.CodeGen;
using EnvDTE;
using DalteRia.Wizard.Generator.Info;
using Language = DalteRia.Wizard.Generator.Info.Language;

namespace DalteRia.Wizard.Generator.Helper
{
    /// <summary>
    /// Helper ptrs class to be assigned to TemplateParser as a Helper object to support DTE-specific and Tools.Interface-specific and MVC specific \
    /// features: DTEHelper, TIHelper and MVCHelper are avail.)
    /// </summary>
    public class HelperContainerMVC : HelperContainerTI, ICloneable
    {
        // *** Local variables ***
        HelperMVC m_helperMVC = null;

        // *** Constructors ***
        /// <summary>
        /// Initializing constructor
        /// </summary>
        /// <param name="dte">DTE object</param>
        /// <param name="project">DTE project</param>
        /// <param name="eLanguage">Language</param>
        /// <param name="eReplacingMode">Replacing mode</param>
        public HelperContainerMVC(DTE dte, Project project, Language eLanguage, TargetFrameworkVersion eVersion, DalteRia.Wizard.Generator.Info.ReplacingMode eReplacingMode)
            : base(dte, project, eLanguage, eVersion, eReplacingMode)
        {
            // By now the base constructors have built the DTE and TI helpers; the MVC helper gets
            // its parser only when the property is set.
            m_helperMVC = new HelperMVC();
        }

        /// <summary>
        /// Initializing constructor that sets only language
        /// </summary>
        /// <param name="eLanguage"></param>
        /// <param name="eReplacingMode"></param>
        public HelperContainerMVC(Language eLanguage, DalteRia.Wizard.Generator.Info.ReplacingMode eReplacingMode)
            : this(null, null, eLanguage, TargetFrameworkVersion.Unknown, eReplacingMode)
        {
            // NOP
        }

        // Protected constructor for internal use
        protected HelperContainerMVC(HelperContainerMVC source)
            : base(source)
        {
            // After the base chain clones the DTE and TI helpers, the MVC helper is cloned too, so
            // the copy shares no helper.
            m_helperMVC = (HelperMVC)source.MVCHelper.Clone();
        }

        // *** Public Properties ***
        /// <summary>
        /// Gets/sets internal parser (must be set to proper parser, for instance HelperContainerMVC relies on CodeMerger's internal parser)
        /// </summary>
        public override TemplateParserBase TemplateParser
        {
            get { return base.TemplateParser; }
            // Chaining to the base setter passes the parser on to the DTE and TI helpers before
            // the MVC helper gets it.
            set
            {
                base.TemplateParser = value;
                m_helperMVC.TemplateParser = value;
            }
        }

        /// <summary>
        /// MVC-specific helper
        /// </summary>
        public HelperMVC MVCHelper
        {
            get { return m_helperMVC; }
            private set { m_helperMVC = value; }
        }

        // *** ICloneable members ***
        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>Clone copy of this object</returns>
        public override object Clone()
        {
            return new HelperContainerMVC(this);
        }
    }
}
