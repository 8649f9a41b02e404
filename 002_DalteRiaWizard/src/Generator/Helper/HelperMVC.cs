using System;

namespace DalteRia.Wizard.Generator.Helper
{
    /// <summary>
    /// MVC specific helper class
    /// </summary>
    public class HelperMVC : DalteRia.Toolkit.CodeGen.ITemplateHelper, ICloneable
    {
        // *** Local variables ***
        private DalteRia.Toolkit.CodeGen.TemplateParserBase m_templateParser;

        // *** Constructors ***
        /// <summary>
        /// Initializing constructor
        /// </summary>
        public HelperMVC()
        {
            // NOP
        }

        // Protected constructor for internal use
        protected HelperMVC(HelperMVC source)
        {
            // The copy shares the same parser instance as the source.
            TemplateParser = source.TemplateParser;
        }

        // *** ICloneable members ***
        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>Clone copy of this object</returns>
        public virtual object Clone()
        {
            return new HelperMVC(this);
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
    }
}
