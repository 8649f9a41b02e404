using System;
using System.Text;

namespace DalteRia.Wizard.Generator.Helper
{
    /// <summary>
    /// Typed instances specific helper class
    /// </summary>
    public class HelperTI : DalteRia.Toolkit.CodeGen.ITemplateHelper, ICloneable
    {
        // *** Local variables ***
        private DalteRia.Toolkit.CodeGen.TemplateParserBase m_templateParser;

        // *** Constructors ***
        /// <summary>
        /// Initializing constructor
        /// </summary>
        public HelperTI()
        {
            // NOP
        }

        // Protected constructor for internal use
        protected HelperTI(HelperTI source)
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
            return new HelperTI(this);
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

        // *** Public functions ***
        /// <summary>
        /// Turns a rowset tree name into the identifier its typed class is named after.
        /// </summary>
        public static string PurifyRowsetTreeName(string strName)
        {
            return PurifyName(strName);
        }

        /// <summary>
        /// Turns a rowset name into the identifier its typed class is named after.
        /// </summary>
        public static string PurifyRowsetName(string strName)
        {
            return PurifyName(strName);
        }

        // *** Local functions ***
        // Letters, digits and '_' are kept, any other character becomes '_'; a name starting with
        // a digit gets a leading '_'. For example "Order-Line 2" gives "Order_Line_2".
        private static string PurifyName(string strName)
        {
            StringBuilder sb = new StringBuilder(strName.Length + 1);
            if (strName.Length > 0 && char.IsDigit(strName[0]))
            {
                sb.Append('_');
            }
            foreach (char c in strName)
            {
                sb.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            }
            return sb.ToString();
        }
    }
}
