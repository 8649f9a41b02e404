using System.Collections.Generic;
using System.Windows.Forms;
using DalteRia.Toolkit.CodeGen;
using DalteRia.Wizard.Generator.Helper;
using DalteRia.Wizard.Generator.Info;
using DalteRia.Wizard.Generator.UICustomization.WPF.Converter;

namespace DalteRia.Wizard
{
    public class WizardWPFContext : EditableWizardContext
    {
        public WizardWPFContext(string strId, string strDescription)
            : base(strId, strDescription)
        {
        }

        public override TemplateParserBase CreateTemplateParser(IWin32Window owner, bool bDebug, List<ResultInfo> listResultInfo, out object[] arrParams)
        {
            // Pairs the WPF info and helper containers; generated code is C#, and existing files
            // are replaced only after asking. The three namespaces are the ones templates may
            // reference.
            TemplateParserBase result = new EditorTemplateParser<
                InfoContainerWPF, HelperContainerWPF>(new InfoContainerWPF(), new HelperContainerWPF(Language.CSharp, ReplacingMode.AskBeforeReplace),
                new[] { "DalteRia.Wizard.Generator", "DalteRia.Wizard.Generator.Info", "DalteRia.Wizard.Generator.Helper" },
                null, bDebug, listResultInfo);
            // The template form receives exactly one parameter object, carrying three flags and no
            // initial node or file info; the parser takes it, as the other contexts' settings, as a
            // property of an anonymous object: the global parameter FormParams.
            arrParams = new object[1]
                {
                    new { FormParams = new TemplateFormParams<bool, bool, bool, InfoNodeThick, TemplateFileInfo>(true, true, false, null, null) }
                };

            return result;
        }
    }
}
