using System;
using System.Windows.Forms;
using DalteRia;

namespace DalteRia.Internal
{
    /// <summary>
    /// What a DalteRiaField holds in m_helper: the names of the field it shows, the settings of its
    /// control, and the calls the field hands on to the control.
    /// </summary>
    public abstract class DalteRiaFieldHelperBase : IDisposable
    {
        protected DalteRiaField m_ctlFather;
        protected string m_strRowsetName = "";
        protected string m_strFldName = "";
        protected CtlType m_eCtlType = CtlType.NOTDEFINED;
        protected BorderStyle m_eBorder = BorderStyle.Fixed3D;
        protected ScrollBars m_eScrollBars = ScrollBars.None;
        protected bool m_bAutoHScroll = true;
        protected bool m_bAutoVScroll = false;
        protected bool m_bLeftText = false;
        protected bool m_bShowSelection = false;
        protected bool m_bMultipleLines = false;
        protected bool m_bAutoDropDown = false;
        protected ComboBoxStyle m_eComboType = ComboBoxStyle.DropDown;
        protected HorizontalAlignment m_eAlignment = HorizontalAlignment.Left;

        protected DalteRiaFieldHelperBase(DalteRiaField ctlFather)
        {
            m_ctlFather = ctlFather;
        }

        // The settings the field sets; a change takes effect when the field recreates its control.
        public string RowsetName { get { return m_strRowsetName; } set { m_strRowsetName = value ?? ""; } }
        public string FieldName { get { return m_strFldName; } set { m_strFldName = value ?? ""; } }
        public CtlType ControlType { get { return m_eCtlType; } set { m_eCtlType = value; } }

        /// <summary>
        /// The field's definition in the application of this thread; null while there is none or the
        /// names do not name a field.
        /// </summary>
        public FieldDef FieldDef
        {
            get
            {
                Application app = Application.GetApplication();

                if (app == null || m_strRowsetName.Length == 0 || m_strFldName.Length == 0)
                    return null;

                return app.FieldDef(m_strRowsetName, m_strFldName);
            }
        }

        public abstract int SelectedIndex { get; set; }
        public abstract bool DroppedDown { get; set; }
        public abstract void SetDropDownWidth(int iVal);
        public abstract void Select(int Start, int Length);
        public abstract void OnCreateControl();
        public abstract void OnFontChanged();
        public abstract void OnBackColorChanged();
        public abstract void OnGotFocus1();
        public abstract void OnLostFocus1();
        public abstract void OnKeyDown(KeyEventArgs e);
        public abstract void RecreateCtlv();

        public virtual void Dispose()
        {
            m_ctlFather = null;
        }
    }
}
