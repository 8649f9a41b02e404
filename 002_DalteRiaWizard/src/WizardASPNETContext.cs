/*
 * Builds the template parser for the ASP.NET wizard context: an EditorTemplateParser over new
 * ASP.NET info and helper containers, plus one anonymous parameter object returned through the out
 * array.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using EnvDTE;
using DalteRia.Toolkit.CodeGen;
using DalteRia.Wizard.Generator.Helper;
using DalteRia.Wizard.Generator.Info;
using Language = DalteRia.Wizard.Generator.Info.Language;

namespace DalteRia.Wizard
{
   public class WizardASPNETContext : EditableWizardContext
   {
      public WizardASPNETContext(string strId, string strDescription)
         : base(strId, strDescription)
      { }

      public override TemplateParserBase CreateTemplateParser(IWin32Window owner, bool bDebug, List<ResultInfo> listResultInfo, out object[] arrParams)
      {
         InfoContainerASPNET objInfoContainer = new InfoContainerASPNET();
         // The language and replacing mode are fixed here and are not taken from any of the
         // method's arguments.
         HelperContainerASPNET objHelperContainer = new HelperContainerASPNET(Language.CSharp, ReplacingMode.AskBeforeReplace);
         // Each call builds its own container pair and parser.
         EditorTemplateParser<InfoContainerASPNET, HelperContainerASPNET> templateParser = new EditorTemplateParser<InfoContainerASPNET, HelperContainerASPNET>(objInfoContainer, objHelperContainer, new string[] { "DalteRia.Wizard.Generator", "DalteRia.Wizard.Generator.Info", "DalteRia.Wizard.Generator.Helper" }, null, bDebug, listResultInfo);
         arrParams = new object[1];
         // Casting each null gives that anonymous property a type, since a bare null in an
         // anonymous object would not compile; the two create flags start true and
         // bCreateGetResultsInsertEdit starts false.
         arrParams[0] = new { bCreateControls = true, bCreateGetResultsInsertEdit = false, bCreateService = true, rowsetDef = (RowsetDef)null, treeDefNode = (RowsetTreeDefNode)null };
         return templateParser;
      }
   }
}
