using System.Xml.XPath;
using DalteRia.Toolkit.CodeGen;
using DalteRia.Wizard.Generator;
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
    public class WizardWFContext : EditableWizardContext
    {
        public WizardWFContext(string strId, string strDescription)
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
            InfoContainerWF info = new InfoContainerWF();
            HelperContainerWF helper = new HelperContainerWF(Language.CSharp, ReplacingMode.AskBeforeReplace);

            var templParser = new EditorTemplateParser<InfoContainerWF, HelperContainerWF>(info, helper,
                new string[] { "DalteRia.Wizard.Generator", "DalteRia.Wizard.Generator.Info", "DalteRia.Wizard.Generator.Helper" },
                null, bDebug, listResultInfo);

            // The factory ignores both the parser and the previous generator it is given, so every
            // call yields a fresh WFCodeGenerator.
            Func<TemplateParser<InfoContainerWF, HelperContainerWF>, WFCodeGenerator, WFCodeGenerator> f =
                (tempParser, wfCodeGenOld) => new WFCodeGenerator();

            arrParams = new object[1];
            // The settings travel as one anonymous object, so whatever reads them must match these
            // property names and types exactly; renaming a property here breaks that match without
            // a compile error.
            arrParams[0] = new
            {
                GeneratorFactory = f,
                FirstOption = true,
                SecondOption = true,
                TemplateFile = (TemplateFileInfo)null,
                Node = (InfoNodeThick)null,
                Rowset = (RowsetDef)null
            };

            return templParser;
        }               
    }
}
