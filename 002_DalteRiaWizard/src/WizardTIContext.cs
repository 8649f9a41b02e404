/*
 * Builds the template parser for the TI wizard context from new TI info and helper containers, and
 * returns it with one anonymous parameter object through the out array.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using EnvDTE;
using DalteRia.Toolkit;
using DalteRia.Toolkit.CodeGen;
using DalteRia.Wizard.Generator.Helper;
using DalteRia.Wizard.Generator.Info;
using Language = DalteRia.Wizard.Generator.Info.Language;

namespace DalteRia.Wizard
{
   public class WizardTIContext : EditableWizardContext
   {
      public WizardTIContext(string strId, string strDescription)
         : base(strId, strDescription)
      { }

      public override TemplateParserBase CreateTemplateParser(IWin32Window owner, bool bDebug, List<ResultInfo> listResultInfo, out object[] arrParams)
      {
         InfoContainerTI objInfoContainer = new InfoContainerTI();
         // The helpers are created for C# with ReplacingMode.AskBeforeReplace, whatever the
         // arguments are.
         HelperContainerTI objHelperContainer = new HelperContainerTI(Language.CSharp, ReplacingMode.AskBeforeReplace);
         // listResultInfo is handed to the parser rather than filled here, and bDebug passes
         // straight through.
         EditorTemplateParser<InfoContainerTI, HelperContainerTI> templateParser = new EditorTemplateParser<InfoContainerTI, HelperContainerTI>(objInfoContainer, objHelperContainer, new string[] { "DalteRia.Wizard.Generator", "DalteRia.Wizard.Generator.Info", "DalteRia.Wizard.Generator.Helper" }, null, bDebug, listResultInfo);
         arrParams = new object[1];
         // Unlike the MVC parameters, this object adds rowsetTreeDef; all three properties start
         // null, with their types set by the casts.
         arrParams[0] = new { rowsetTreeDef = (RowsetTreeDef)null, treeDefNode = (RowsetTreeDefNode)null, rowsetDef = (RowsetDef)null };
         return templateParser;
      }
   }
}
