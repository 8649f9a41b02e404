namespace DalteRia.Wizard
{
    /// <summary>
    /// Contains file template names
    /// </summary>
    public class WpfTemplateFileInfo
    {
        /// <summary>
        /// A node template file name.
        /// </summary>
        public string NodeTemplateFile { get; set; }
        /// <summary>
        /// A output node file name format.
        /// </summary>
        public string NodeOutputFileFormat { get; set; }
        /// <summary>
        /// A popup template file name.
        /// </summary>
        public string PopupTemplateFile { get; set; }
        /// <summary>
        /// A output popup file name format.
        /// </summary>
        public string PopupOutputFileFormat { get; set; }
        /// <summary>
        /// A ListView popup item template file name.
        /// </summary>
        public string LvPopupTemplateFile { get; set; }
        /// <summary>
        /// A output ListView popup item file name format.
        /// </summary>
        public string LvPopupOutputFileFormat { get; set; }
        /// <summary>
        /// A node designer live view template file name.
        /// </summary>
        public string NodeDesignerTemplateFile { get; set; }
        /// <summary>
        /// A output node designer live view file name format.
        /// </summary>
        public string NodeDesignerOutputFileFormat { get; set; }
        /// <summary>
        /// A popup designer live view template file name.
        /// </summary>
        public string PopupDesignerTemplateFile { get; set; }
        /// <summary>
        /// A output popup designer live view file name format.
        /// </summary>
        public string PopupDesignerOutputFileFormat { get; set; }
        /// <summary>
        /// A ListView popup item designer live view template file name.
        /// </summary>
        public string LvPopupDesignerTemplateFile { get; set; }
        /// <summary>
        /// A output ListView popup item designer live view file name format.
        /// </summary>
        public string LvPopupDesignerOutputFileFormat { get; set; }

    }
}
