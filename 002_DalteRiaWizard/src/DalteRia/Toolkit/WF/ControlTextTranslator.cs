using System.Windows.Forms;

namespace DalteRia.Toolkit.WF
{
  /// <summary>
  /// Windows Forms translator: a control whose name is a key of the dictionary gets the key's
  /// text; controls without a key keep theirs.
  /// </summary>
  public class ControlTextTranslator : ControlTextTranslatorBase, IControlTextTranslator
  {
    public ControlTextTranslator(params string[] arrTranslations)
      : base(arrTranslations)
    {
    }

    /// <summary>
    /// Translates the control and all the controls it contains.
    /// </summary>
    public void TranslateControl(Control ctl)
    {
      string strText = GetItemText(ctl.Name);
      if (strText != null)
      {
        ctl.Text = strText;
      }

      foreach (Control ctlChild in ctl.Controls)
      {
        TranslateControl(ctlChild);
      }
    }
  };
}
