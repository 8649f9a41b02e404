using System;

namespace DalteRia.Wizard.Generator.Helper
{
    /// <summary>
    /// Windows Forms specific helper class: holds the designer code generator of the form being
    /// generated.
    /// </summary>
    public class HelperWF : DalteRia.Toolkit.CodeGen.ITemplateHelper, ICloneable
    {
        // *** Local variables ***
        private DalteRia.Toolkit.CodeGen.TemplateParserBase m_templateParser;
        private WFCodeGenerator m_wfGenerator;

        // *** Constructors ***
        /// <summary>
        /// Initializing constructor
        /// </summary>
        public HelperWF()
        {
            m_wfGenerator = new WFCodeGenerator();
        }

        // Protected constructor for internal use
        protected HelperWF(HelperWF source)
        {
            // The copy shares the parser, but gets a generator of its own, so a form generated
            // through a cloned parser starts with no controls.
            TemplateParser = source.TemplateParser;
            m_wfGenerator = new WFCodeGenerator();
        }

        // *** ICloneable members ***
        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>Clone copy of this object</returns>
        public virtual object Clone()
        {
            return new HelperWF(this);
        }

        // *** Public Properties ***
        /// <summary>
        /// Gets/sets internal parser
        /// </summary>
        public DalteRia.Toolkit.CodeGen.TemplateParserBase TemplateParser
        {
            get { return m_templateParser; }
            set { m_templateParser = value; }
        }

        /// <summary>
        /// Designer code generator of this helper
        /// </summary>
        public WFCodeGenerator WFGenerator
        {
            get { return m_wfGenerator; }
        }
    }
}
