using System.Xml.XPath;
using DalteRia.Toolkit.CodeGen;
using DalteRia.Wizard.Generator.Helper;
using DalteRia.Wizard.Generator.Info;
using Language = DalteRia.Wizard.Generator.Info.Language;
using DalteRia.Toolkit;
using System.Windows.Forms;
using System.Collections.Generic;
using EnvDTE;
using System;

namespace DalteRia.Wizard
{
    /// <summary>
    /// Wizard Context for DalteRia.EntityObjects V2.0 for V8
    /// </summary>
    public class WizardWCFContext : EditableWizardContext
    {
        public WizardWCFContext(string strId, string strDescription)
            : base(strId, strDescription)
        {
        }        
        
        /// <summary>
        /// Create the Template Parser.
        /// How to create the generator and get the parameters.
        /// </summary>
        /// <param name="owner">A MessageBox owner.</param>
        /// <param name="bDebug">True if using Debug mode, otherwise False.</param>
        /// <param name="arrParams">Output Array Parameters will be passed to CodeGenerator's constructor</param>
        /// <returns>The Template Parser</returns>
        public override TemplateParserBase CreateTemplateParser(IWin32Window owner, bool bDebug, List<ResultInfo> listResultInfo, out object[] arrParams)
        {
            InfoContainerWCF info = new InfoContainerWCF();
            HelperContainerWCF helper = new HelperContainerWCF(Language.CSharp, ReplacingMode.AskBeforeReplace);
            
            // The namespace list matches the workflow context, so templates compiled for either
            // context see the same generator, info and helper types.
            var templParser = new EditorTemplateParser<InfoContainerWCF, HelperContainerWCF>(info, helper,
                new string[] { "DalteRia.Wizard.Generator", "DalteRia.Wizard.Generator.Info", "DalteRia.Wizard.Generator.Helper" },
                null, bDebug, listResultInfo); 
           
            // An empty array rather than null, so code reading the parameters can rely on a
            // non-null array.
            arrParams = new object[0];

            return templParser;
        }
    }
}
