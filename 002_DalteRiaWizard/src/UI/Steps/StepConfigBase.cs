/*
 * Holds a wizard step's UI settings: an optional visibility flag, names of controls to hide or
 * disable, and default translation lines. ApplyUISetting translates a step's control texts, then
 * walks its control tree and hides or disables each control whose Name is listed, first recording
 * that control's prior Visible or Enabled value. RestoreUISetting puts those values back and
 * forgets them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DalteRia.Toolkit;
using DalteRia.Toolkit.WF;


namespace DalteRia.Wizard.UI.Steps
{
    public class StepConfigBase
    {
        private bool? m_bStepVisible;
        private List<string> m_lstHideControls;
        private List<string> m_lstDisableControls;
        /// <summary>
        /// Original Visible and Enabled values of the controls changed by the last ApplyUISetting,
        /// keyed by control and emptied by RestoreUISetting.
        /// </summary>
        private Dictionary<Control, bool> m_dictHiddenCtl;
        private Dictionary<Control, bool> m_dictDisabledCtl;
        private string[] m_strDefaultTranslation;

        /// <summary>
        /// The default constructor leaves StepVisible null.
        /// </summary>
        public StepConfigBase()
            : this(null)
        {
        }

        public StepConfigBase(bool? bStepVisible)
        {
            ListOfControlToHide = new List<string>();
            ListOfControlToDisable = new List<string>();

            m_dictDisabledCtl = new Dictionary<Control, bool>();
            m_dictHiddenCtl = new Dictionary<Control, bool>();

            StepVisible = bStepVisible;
        }

        public bool? StepVisible
        {
            get { return m_bStepVisible; }
            set { m_bStepVisible = value; }
        }

        public List<string> ListOfControlToHide
        {
            get { return m_lstHideControls; }
            private set { m_lstHideControls = value; }
        }

        public List<string> ListOfControlToDisable
        {
            get { return m_lstDisableControls; }
            private set { m_lstDisableControls = value; }
        }

        public virtual string[] DefaultTranslation
        {
            get { return m_strDefaultTranslation; }
            set { m_strDefaultTranslation = value; }
        }

        public void RestoreUISetting()
        {
            foreach (Control ctl in m_dictHiddenCtl.Keys)
            {
                ctl.Visible = m_dictHiddenCtl[ctl];
            }
            foreach (Control ctl in m_dictDisabledCtl.Keys)
            {
                ctl.Enabled = m_dictDisabledCtl[ctl];
            }

            m_dictDisabledCtl.Clear();
            m_dictHiddenCtl.Clear();
        }

        /// <summary>
        /// Depth-first walk over ctl and all its descendants, matching Control.Name exactly. A name
        /// in both lists only hides the control, because disabling is checked only when the hide
        /// list does not match.
        /// </summary>
        private void ExtractControls(Control ctl, List<string> listCtlToHide, List<string> listCtlToDisable)
        {
            if (listCtlToHide.Contains(ctl.Name))
            {
                m_dictHiddenCtl.Add(ctl, ctl.Visible);
            }
            else if (listCtlToDisable.Contains(ctl.Name))
            {
                m_dictDisabledCtl.Add(ctl, ctl.Enabled);
            }

            foreach (Control c in ctl.Controls)
            {
                ExtractControls(c, listCtlToHide, listCtlToDisable);
            }
        }

        public virtual ControlTextTranslator ApplyUISetting(Control ctlStep)
        {
            // Restores the previous application first, so the recorded originals are the real
            // values and not the hidden or disabled state left by an earlier call. This also
            // empties the dictionaries, so Add does not meet duplicate keys.
            RestoreUISetting();

            ControlTextTranslator translator;

            string[] strDefaultTranslation = DefaultTranslation;
            translator = new ControlTextTranslator(strDefaultTranslation);
            translator.TranslateControl(ctlStep);

            ExtractControls(ctlStep, ListOfControlToHide, ListOfControlToDisable);

            foreach (Control ctl in m_dictDisabledCtl.Keys)
            {
                ctl.Enabled = false;
            }

            foreach (Control ctl in m_dictHiddenCtl.Keys)
            {
                ctl.Visible = false;
            }
            return translator;
        }
    }
}
