/*
 * Abstract base for a wizard context: a subclass supplies the template parser, and the Id and
 * Description given to the constructor can't be changed from outside.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using DalteRia.Toolkit.CodeGen;

namespace DalteRia.Wizard
{
    public abstract class EditableWizardContext
    {
        /// <summary>
        /// Each subclass builds the parser here; being an out parameter, arrParams must be assigned
        /// on every return path.
        /// </summary>
        public abstract TemplateParserBase CreateTemplateParser(IWin32Window owner, bool bDebug, List<ResultInfo> listResultInfo, out object[] arrParams);

        protected EditableWizardContext(string strId, string strDescription)
        {
            Id = strId;
            Description = strDescription;
        }

        public string Id
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            private set;
        }
    }
}
