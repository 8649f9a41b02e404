/*
 * Holds six pairs of values, each a template file path and an output file name format. The pairs
 * cover node, popup and Lv popup output, plus a designer counterpart of each. The class only
 * stores these strings and neither reads nor checks any of them.
 */
namespace DalteRia.Wizard
{
    public class TemplateFileInfo
    {
        public string NodeTemplateFile { get; set; }

        public string NodeOutputFileFormat { get; set; }

        public string PopupTemplateFile { get; set; }

        public string PopupOutputFileFormat { get; set; }

        public string LvPopupTemplateFile { get; set; }

        public string LvPopupOutputFileFormat { get; set; }

        public string NodeDesignerTemplateFile { get; set; }

        public string NodeDesignerOutputFileFormat { get; set; }

        public string PopupDesignerTemplateFile { get; set; }

        public string PopupDesignerOutputFileFormat { get; set; }

        public string LvPopupDesignerTemplateFile { get; set; }

        public string LvPopupDesignerOutputFileFormat { get; set; }
    }
}
