using System;

namespace DalteRia.Wizard.Generator.Helper
{
    /// <summary>
    /// WCF specific helper class
    /// </summary>
    public class HelperWCF : DalteRia.Toolkit.CodeGen.ITemplateHelper, ICloneable
    {
        // *** Local variables ***
        private DalteRia.Toolkit.CodeGen.TemplateParserBase m_templateParser;

        // *** Constructors ***
        /// <summary>
        /// Initializing constructor
        /// </summary>
        public HelperWCF()
        {
            // NOP
        }

        // Protected constructor for internal use
        protected HelperWCF(HelperWCF source)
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
            return new HelperWCF(this);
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
