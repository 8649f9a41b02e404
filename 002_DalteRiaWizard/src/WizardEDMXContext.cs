/*
 * Builds the template parser for the EDMX wizard context from new EDMX info and helper containers,
 * and returns it along with an out parameter array.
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
   public class WizardEDMXContext : EditableWizardContext
   {
      public WizardEDMXContext(string strId, string strDescription)
         : base(strId, strDescription)
      { }

      public override TemplateParserBase CreateTemplateParser(IWin32Window owner, bool bDebug, List<ResultInfo> listResultInfo, out object[] arrParams)
      {
         InfoContainerEDMX objInfoContainer = new InfoContainerEDMX();
         // C# output and ReplacingMode.AskBeforeReplace are fixed here, independent of bDebug or
         // the owner window.
         HelperContainerEDMX objHelperContainer = new HelperContainerEDMX(Language.CSharp, ReplacingMode.AskBeforeReplace);
         EditorTemplateParser<InfoContainerEDMX, HelperContainerEDMX> templateParser = new EditorTemplateParser<InfoContainerEDMX, HelperContainerEDMX>(objInfoContainer, objHelperContainer, new string[] { "DalteRia.Wizard.Generator", "DalteRia.Wizard.Generator.Info", "DalteRia.Wizard.Generator.Helper" }, null, bDebug, listResultInfo);
         // The array has one slot, and it is left null, so callers receive a single null element
         // rather than an initial parameter object.
         arrParams = new object[1];
         return templateParser;
      }
   }
}
