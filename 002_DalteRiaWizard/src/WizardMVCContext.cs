/*
 * Builds the template parser for the MVC wizard context by pairing new MVC info and helper
 * containers in an EditorTemplateParser, and returns a one-element parameter array.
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
   public class WizardMVCContext : EditableWizardContext
   {
      public WizardMVCContext(string strId, string strDescription)
         : base(strId, strDescription)
      { }

      public override TemplateParserBase CreateTemplateParser(IWin32Window owner, bool bDebug, List<ResultInfo> listResultInfo, out object[] arrParams)
      {
         InfoContainerMVC objInfoContainer = new InfoContainerMVC();
         HelperContainerMVC objHelperContainer = new HelperContainerMVC(Language.CSharp, ReplacingMode.AskBeforeReplace);
         // The namespace list, the null argument, bDebug and listResultInfo are passed exactly as
         // in the other wizard contexts.
         EditorTemplateParser<InfoContainerMVC, HelperContainerMVC> templateParser = new EditorTemplateParser<InfoContainerMVC, HelperContainerMVC>(objInfoContainer, objHelperContainer, new string[] { "DalteRia.Wizard.Generator", "DalteRia.Wizard.Generator.Info", "DalteRia.Wizard.Generator.Helper" }, null, bDebug, listResultInfo);
         arrParams = new object[1];
         // Both properties start null; the casts give them the types that an uncast null could not
         // supply.
         arrParams[0] = new { treeDefNode = (RowsetTreeDefNode)null, rowsetDef = (RowsetDef)null };
         return templateParser;
      }
   }
}
