using System.Windows.Forms;

namespace DalteRia.Toolkit.WF
{
  /// <summary>
  /// Define the Macro to be implemented for localization/translation support
  /// </summary>
  public interface IControlTextTranslator
  {
    /// <summary>
    /// Called with a control whose text should be replaced by the current culture's wording.
    /// </summary>
    void TranslateControl(Control ctl);
    string GetItemText(string strItemName, string strAttrName);
  };
}
