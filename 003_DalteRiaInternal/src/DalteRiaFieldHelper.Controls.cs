using System;
using System.Windows.Forms;
using DalteRia;

namespace DalteRia.Internal
{
    public partial class DalteRiaFieldHelper
    {
        /// <summary>
        /// Callback from the native engine for the field's controls: a command notification (the
        /// WM_COMMAND the control sends), a key pressed in a control, or a question for the form the
        /// field is attached to, answered in lParam.
        /// </summary>
        unsafe private void EventHandlerV(_CtlEventE eCtlEvent, void* pData)
        {
            _CtlEventS* pEvent = (_CtlEventS*)pData;

            switch (eCtlEvent)
            {
                case _CtlEventE.CTLEVT_COMMAND:
                    OnCommand(pEvent->wParam, pEvent->lParam);
                    break;

                case _CtlEventE.CTLEVT_KEYDOWN:
                    {
                        Keys eKeyCode = Keys.None;
                        TrfKeyParamv(pEvent->wParam, ref eKeyCode);
                        OnKeyDown(new KeyEventArgs(eKeyCode));
                    }
                    break;

                case _CtlEventE.CTLEVT_GETFORM:
                    pEvent->lParam = (long)GetAttachedFormH((void*)pEvent->wParam);
                    break;
            }
        }

        /// <summary>
        /// Gives the windows back their own procedures, then has the engine destroy the controls and
        /// the ghost form. The field is looked up again at the next creation.
        /// </summary>
        unsafe private void CleanUpv()
        {
            if (m_uNbOfCtl > 0)
            {
                HWND__* hFldCtl = *m_pcwndChild;

                if (Module1.IsWindow(hFldCtl) != 0)
                {
                    HWND__* hwFirst = Module1.GetWindow(hFldCtl, Module1.GW_CHILD);

                    if (m_lChildWndProc != IntPtr.Zero)
                        Module1.SetWindowLongPtrA(hFldCtl, Module1.GWL_WNDPROC, m_lChildWndProc);
                    if (m_lFirstCmbChildWndProc != IntPtr.Zero && hwFirst != null)
                    {
                        Module1.SetWindowLongPtrA(hwFirst, Module1.GWL_WNDPROC, m_lFirstCmbChildWndProc);

                        HWND__* hwChild = Module1.GetWindow(hwFirst, Module1.GW_HWNDNEXT);
                        if (m_lSecCmbChildWndProc != IntPtr.Zero && hwChild != null)
                            Module1.SetWindowLongPtrA(hwChild, Module1.GWL_WNDPROC, m_lSecCmbChildWndProc);
                    }
                }

                Module1.FldCtlDestroyF(m_ginst);
            }

            if (m_formGhost != null)
            {
                Module1.FormDelFormF((_FormS*)m_formGhost);
                m_formGhost = null;
            }

            m_lChildWndProc = IntPtr.Zero;
            m_lFirstCmbChildWndProc = IntPtr.Zero;
            m_lSecCmbChildWndProc = IntPtr.Zero;
            m_pcwndChild = null;
            m_uNbOfCtl = 0;
            m_ginst = null;
            m_hFld = null;
            m_bChoiceListRead = false;
            m_uMaxChoiceSize = 0;
        }

        /// <summary>
        /// Has the engine build the field's controls inside the field's window, with the styles of the
        /// settings, then hooks the first one and gives them the field's font.
        /// </summary>
        unsafe private void CreateCtlv()
        {
            CtlType eCtlType = GetIntCtlTypee();

            if (m_hFld != null && m_uNbOfCtl == 0)
            {
                HWND__** pcwndChild = null;
                uint uNbOfCtl = 0;

                m_lFldStyle = ComputeUserStylel();
                m_bVisible = m_ctlFather.Visible;
                m_ginst = Module1.FldCtlCreateExP((HWND__*)m_ctlFather.Handle.ToPointer(), (_FldS*)m_hFld,
                            eCtlType, m_lFldStyle, m_eBorder != System.Windows.Forms.BorderStyle.None,
                            m_pCtlToRegister.Handle, &pcwndChild, &uNbOfCtl);

                if (m_ginst != null && uNbOfCtl > 0)
                {
                    m_pcwndChild = pcwndChild;
                    m_uNbOfCtl = uNbOfCtl;

                    if (eCtlType == CtlType.COMBO || eCtlType == CtlType.LISTBOX)
                    {
                        m_uMaxChoiceSize = Module1.FldGetMaxChoiceSizeU((_FldS*)m_hFld);
                        m_bChoiceListRead = true;
                    }

                    SubClassv(*m_pcwndChild);
                    SetFontAndColorv(0);
                }
            }
        }

        /// <summary>
        /// Looks the field up in the engine by its rowset and field names.
        /// </summary>
        unsafe private void FindFldv()
        {
            if (m_strRowsetName.Length > 0 && m_strFldName.Length > 0)
            {
                m_hFld = Module1.FldFindFldExP(m_strRowsetName, m_strFldName);
            }
        }

        /// <summary>
        /// Gives every control the field's font; bRedraw non-zero repaints them at once.
        /// </summary>
        unsafe private void SetFontAndColorv(int bRedraw)
        {
            for (uint i = 0; i < m_uNbOfCtl; i++)
            {
                Module1.SendMessage(m_pcwndChild[i], Module1.WM_SETFONT, (ulong)m_hFont, bRedraw);
                Module1.InvalidateRect(m_pcwndChild[i], null, bRedraw);
            }
        }

        /// <summary>
        /// The value was changed in a control: the engine marks the field changed and shows the value
        /// again, and the notifications that raises are not handled.
        /// </summary>
        unsafe private void SetFldChgv(uint uNotif)
        {
            m_iIgnoreCount++;

            try
            {
                Module1.FldSetChgF((_FldS*)m_hFld, uNotif);
            }
            finally
            {
                m_iIgnoreCount--;
            }
        }

        /// <summary>The list's selection becomes the field's value.</summary>
        unsafe private void GetListValv(long lParam)
        {
            SelectedIndex = Module1.SendMessage((HWND__*)lParam, Module1.LB_GETCURSEL, 0, 0);
        }

        /// <summary>A selection gives the choice at its index; typing gives the text.</summary>
        unsafe private void GetComboValv(uint uNotif, long lParam)
        {
            if (uNotif == Module1.CBN_SELCHANGE)
            {
                SelectedIndex = Module1.SendMessage((HWND__*)lParam, Module1.CB_GETCURSEL, 0, 0);
            }
            else
            {
                GetEditValv(lParam);
            }
        }

        /// <summary>The buttons of a radio group are numbered by choice: the clicked one gives the value.</summary>
        private void GetRadioValv(uint uIndex)
        {
            SelectedIndex = (int)uIndex;
        }

        /// <summary>Unchecked gives the first choice, checked the second.</summary>
        unsafe private void GetCheckValv(uint uIndex)
        {
            SelectedIndex = Module1.SendMessage(m_pcwndChild[uIndex], Module1.BM_GETCHECK, 0, 0) == 1 ? 1 : 0;
        }

        /// <summary>The control's text becomes the field's value.</summary>
        unsafe private void GetEditValv(long lParam)
        {
            FieldDef fieldDef = FieldDef;

            if (fieldDef != null)
            {
                int iLen = Module1.SendMessage((HWND__*)lParam, Module1.WM_GETTEXTLENGTH, 0, 0);
                char* pszText = stackalloc char[iLen + 1];

                Module1.SendMessage((HWND__*)lParam, Module1.WM_GETTEXT, (ulong)(iLen + 1), (long)pszText);
                fieldDef.Value = new string(pszText);
            }
        }
    }
}
