/*
 * Connects a WinForms control (m_ctlFather) to a native field and ghost form reached through
 * Module1, so the native child windows behave like one managed control. Raw Win32 mouse messages
 * and WM_COMMAND notifications are turned into the parent control's events, and each change
 * notification first copies the native value into the field. Window style bits are built from the
 * control's properties, native child windows are subclassed with their replaced procedures saved
 * in internal fields, and focus changes select or unselect the field in a lazily created ghost
 * form. The shared state is m_hFld, m_formGhost, m_uNbOfCtl and m_pcwndChild; Dispose releases the
 * font, brush and registration object.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalteRia;

namespace DalteRia.Internal
{
    /// <summary>
    /// This class will be instantiated for each DalteRia control that is dropped onto a form.
    /// </summary>
    public partial class DalteRiaFieldHelper : DalteRiaFieldHelperBase, IDisposable
    {
        /// <summary>
        /// Registration object that carries this instance's EventHandlerV and SetFocusB callbacks;
        /// ReleaseNativeResourcesv detaches both callbacks before disposing it.
        /// </summary>
        private CtlToRegister m_pCtlToRegister = null;

        /// <summary>
        /// Array of native child window handles; only its first element is ever dereferenced, and
        /// only after m_uNbOfCtl has been checked as nonzero.
        /// </summary>
        unsafe private HWND__** m_pcwndChild = null;

        /// <summary>
        /// Number of native child controls; zero means no native window exists, so every
        /// SendMessage path and both focus callbacks check it first.
        /// </summary>
        private uint m_uNbOfCtl = 0;
        private bool m_bVisible = true;
        private int m_lFldStyle = 0;

        /// <summary>
        /// While nonzero, OnCommand drops every notification, so no value is read and no event is
        /// raised.
        /// </summary>
        private int m_iIgnoreCount = 0;
        private int m_lBestSizeInPix = 0;
        unsafe private void* m_ginst = null;
        private int m_ulFldAttr = 0;

        /// <summary>
        /// Native ghost form created on first need by CreateGhostFormv; it stays null while the
        /// control has no parent form.
        /// </summary>
        unsafe private void* m_formGhost = null;

        private bool m_bChoiceListRead = false;

        /// <summary>
        /// Native field handle; GetIntCtlTypee calls FindFldv whenever this is null, so the lookup
        /// keeps retrying until a field is found.
        /// </summary>
        unsafe private void* m_hFld = null;

        private uint m_uMaxChoiceSize = 0;

        /// <summary>
        /// Cached background brush; it is deleted and nulled when BackColor changes and again on
        /// release.
        /// </summary>
        unsafe private void* m_hBackBrush = null;
        /// <summary>
        /// GDI font created by Font.ToHfont and owned here; it is deleted before each replacement
        /// and on release.
        /// </summary>
        unsafe private HFONT__* m_hFont = null;

        /// <summary>
        /// Window procedures replaced by SubClassv; all three are zeroed at the start of every
        /// SubClassv call and only the ones for windows actually subclassed get set.
        /// </summary>
        internal IntPtr m_lChildWndProc = IntPtr.Zero;
        internal IntPtr m_lFirstCmbChildWndProc = IntPtr.Zero;
        internal IntPtr m_lSecCmbChildWndProc = IntPtr.Zero;

        internal bool m_bIgnoreSetFocus = false;

        /// <summary>
        /// Coordinates come from the low and high 16 bits of lParam, e.g. lParam 0x00320014 gives
        /// X=20, Y=50. A button-up raises MouseUp and then Click, a double-click raises only
        /// DoubleClick, and the click count passed is always 1.
        /// </summary>
        unsafe internal void OnMouseMsg(int iMsg, UInt64 wParam, long lParam)
        {
            MouseButtons eButton = new MouseButtons();
            Int32 iXPos;
            Int32 iYPos;
            iXPos = (UInt16)((UInt32)lParam & 0xffff);
            iYPos = (UInt16)((UInt32)lParam >> 16);
            switch (iMsg)
            {
                case Module1.WM_MOUSEMOVE:
                    TrfMouseParamv(wParam, ref eButton);
                    MouseEventArgs ev = new MouseEventArgs(eButton, 1, iXPos, iYPos, 1);
                    if (ev != null) m_ctlFather.OnMouseMove(ev); else break;

                    break;

                case Module1.WM_LBUTTONDOWN:
                case Module1.WM_MBUTTONDOWN:
                case Module1.WM_RBUTTONDOWN:
                    TrfMouseParamv(wParam, ref eButton);
                    MouseEventArgs ev2 = new MouseEventArgs(eButton, 1, iXPos, iYPos, 1);
                    m_ctlFather.OnMouseDown(ev2);

                    break;

                case Module1.WM_LBUTTONUP:
                case Module1.WM_MBUTTONUP:
                case Module1.WM_RBUTTONUP:
                    TrfMouseParamv(wParam, ref eButton);
                    MouseEventArgs ev3 = new MouseEventArgs(eButton, 1, iXPos, iYPos, 1);
                    if (ev3 != null) m_ctlFather.OnMouseUp(ev3);
                    m_ctlFather.OnClick(EventArgs.Empty);

                    break;

                case Module1.WM_LBUTTONDBLCLK:
                case Module1.WM_MBUTTONDBLCLK:
                case Module1.WM_RBUTTONDBLCLK:
                    m_ctlFather.OnDoubleClick(EventArgs.Empty);

                    break;
            }
        }

        /// <summary>
        /// Registers the two callbacks, takes a GDI font from the parent's current font, and clears
        /// the rowset and field names. If any step throws, done stays false and the finally block
        /// calls Dispose to free what was already acquired, then the exception continues to the
        /// caller.
        /// </summary>
        unsafe public DalteRiaFieldHelper(DalteRiaField ctlFather)
            : base(ctlFather)
        {
            bool done = false;

            try
            {
                m_pCtlToRegister = new CtlToRegister(this, null);

                if (m_pCtlToRegister != null)
                {
                    m_pCtlToRegister.m_pEventHandlerV =
                        new CtlToRegister.EVENTHANDLERV(EventHandlerV);
                    m_pCtlToRegister.m_pSetFocusB =
                        new CtlToRegister.SETFOCUSB(SetFocusB);
                }

                // set default values
                m_hFont = (HFONT__*)(m_ctlFather.Font.ToHfont().ToPointer());
                m_strRowsetName = "";
                m_strFldName = "";

                done = true;
            }
            finally
            {
                if (done == false)
                {
                    Dispose();
                }
            }
        }

        /// <summary>
        /// CleanUpv runs first. Each handle is nulled right after it is deleted, so a second call
        /// skips what is already freed.
        /// </summary>
        unsafe private void ReleaseNativeResourcesv()
        {
            CleanUpv();

            if (m_pCtlToRegister != null)
            {
                m_pCtlToRegister.m_pEventHandlerV = null;
                m_pCtlToRegister.m_pSetFocusB = null;
                ((IDisposable)m_pCtlToRegister).Dispose();
                m_pCtlToRegister = null;
            }

            if (m_hBackBrush != null)
            {
                Module1.DeleteObject(m_hBackBrush);
                m_hBackBrush = null;
            }

            if (m_hFont != null)
            {
                Module1.DeleteObject(m_hFont);
                m_hFont = null;
            }
        }

        /// <summary>
        /// The setter writes the choice value only when the field has a choice list and the index
        /// is below its count, and only if the value differs. The getter returns -1 without a
        /// choice list; otherwise the native side converts the current value to an index.
        /// </summary>
        unsafe public override int SelectedIndex
        {
            set
            {
                if (FieldDef != null && FieldDef.IsChoiceAvailable != false &&
                      FieldDef.ChoiceList != null && value < FieldDef.ChoiceList.Count)
                {
                    string sValue =
                        FieldDef.ChoiceList.GetValue(value);
                    if (FieldDef.Value != sValue)
                    {
                        FieldDef.Value = sValue;
                    }
                }
            }
            get
            {
                int iIndex = -1;

                if (FieldDef != null && FieldDef.IsChoiceAvailable != false &&
                    FieldDef.ChoiceList != null)
                {
                    iIndex = (int)Module1.FldCnvValToChoiceIndexU((_FldS*)m_hFld);
                }

                return iIndex;
            }
        }

        unsafe public override bool DroppedDown
        {
            get
            {
                bool bDroppedDown = false;

                // Child window only for combobox
                if (GetIntCtlTypee() == CtlType.COMBO && m_uNbOfCtl > 0)
                {
                    // CB_GETDROPPEDSTATE returns 1 while the list is open; any other result reads
                    // as closed.
                    bDroppedDown = Module1.SendMessage(
                        *m_pcwndChild, Module1.CB_GETDROPPEDSTATE, 0, 0) == 1 ? true : false;
                }
                return bDroppedDown;
            }
            set
            {
                // Child window only for combobox
                if (GetIntCtlTypee() == CtlType.COMBO && m_uNbOfCtl != 0)
                {
                    // CB_SHOWDROPDOWN takes 1 to open the list and 0 to close it.
                    int iShowDropDown = value == false ? 0 : 1;
                    Module1.SendMessage(*m_pcwndChild, Module1.CB_SHOWDROPDOWN, (ulong)iShowDropDown, 0);
                }
            }
        }

        /// <summary>
        /// Has an effect only on a combo that has a native window; for other types the width is
        /// ignored.
        /// </summary>
        unsafe public override void SetDropDownWidth(int iVal)
        {
            // Child window only for combobox
            if (GetIntCtlTypee() == CtlType.COMBO && m_uNbOfCtl > 0)
            {
                Module1.SendMessage(*m_pcwndChild, Module1.CB_SETDROPPEDWIDTH, (ulong)iVal, 0);
            }
        }


        /// <summary>
        /// The combo message packs the start into the low word and the end into the high word of
        /// lParam, e.g. Start=2, Length=3 gives (5 &lt;&lt; 16) + 2 = 0x00050002. The edit message
        /// takes start and end as separate arguments. Other control types ignore the call.
        /// </summary>
        unsafe public override void Select(int Start, int Length)
        {
            CtlType eCtlType = GetIntCtlTypee();

            if (m_uNbOfCtl > 0)
            {
                if (eCtlType == CtlType.COMBO)
                {
                    // Child window only for combobox and edit
                    Module1.SendMessage(*m_pcwndChild, Module1.CB_SETEDITSEL, (uint)0,
                                        (long)((UInt32)(Start + Length) << 16) + (UInt32)(UInt16)Start);
                }
                else if (eCtlType == CtlType.EDIT)
                {
                    Module1.SendMessage(*m_pcwndChild, Module1.EM_SETSEL, (ulong)Start,
                                        (long)(Start + Length));
                }
            }
        }


        /// <summary>
        /// Creates the native control only when a type can be resolved and the library reports the
        /// program as started; otherwise it waits for RecreateCtlv.
        /// </summary>
        public override void OnCreateControl()
        {
            if (GetIntCtlTypee() != CtlType.NOTDEFINED)
            {
                if (IsDalteRiaInitializedb() != false)
                {
                    CreateCtlv();
                }
            }
        }


        /// <summary>
        /// The old HFONT is deleted before the new one is taken from the changed Font, so only one
        /// font handle is held; SetFontAndColorv then applies it to the native control.
        /// </summary>
        unsafe public override void OnFontChanged()
        {
            if (m_hFont != null)
            {
                Module1.DeleteObject(m_hFont);
            }
            m_hFont = (HFONT__*)(m_ctlFather.Font.ToHfont().ToPointer());
            SetFontAndColorv(1);
        }

        /// <summary>
        /// Only drops the cached brush; no new brush is created here.
        /// </summary>
        unsafe public override void OnBackColorChanged()
        {
            if (m_hBackBrush != null)
            {
                Module1.DeleteObject(m_hBackBrush);
                m_hBackBrush = null;
            }
        }

        /// <summary>
        /// Selects this field in the ghost form when focus arrives. If the field is already the
        /// active one, nothing is done, so a selection that itself moves focus back here through
        /// SetFocusB cannot loop.
        /// </summary>
        unsafe public override void OnGotFocus1()
        {
            void* fldLastActive;

            if (m_formGhost == null)
            {
                CreateGhostFormv();
            }

            if (m_formGhost != null)
            {
                fldLastActive =
                    Module1.FormGetActiveFldExP((_FormS*)m_formGhost);

                // avoid focus loop
                if (fldLastActive != m_hFld &&
                     m_hFld != null)
                {
                    //////////////
                    // select fld
                    Module1.FormGrpExSelFldF((_FormS*)m_formGhost,
                            (_FldS*)m_hFld, 0, 0,
                            1, 0, 1);
                }
            }
        }

        /// <summary>
        /// Formats the field's current value before leaving it, then unselects by passing a null
        /// field to the ghost form.
        /// </summary>
        unsafe public override void OnLostFocus1()
        {
            if (m_formGhost == null)
            {
                CreateGhostFormv();
            }

            // avoid updating if not valid
            if (m_hFld != null)
            {
                Module1.FldFormatValF(null, null, (_FldS*)m_hFld);
            }

            /////////////
            // Unselect fld
            Module1.FormGrpExSelFldF((_FormS*)m_formGhost,
                            null, 0, 0,
                            0, 0, 0);
        }

        unsafe public override void OnKeyDown(KeyEventArgs e)
        {
            // Always true; it is only used as the comparand, so the dropdown branch runs when
            // m_bAutoDropDown is true.
            bool bProcessed = true;

            if (m_uNbOfCtl > 0)
            {
                _FldS* pFld = (_FldS*)m_hFld;

                if (pFld != null && Module1.FldIsSelectableB(pFld) != 0)
                {
                    CtlType eCtlType = GetIntCtlTypee();

                    //////////////
                    // close dropdown (same as windows Ctl)
                    if (eCtlType == CtlType.COMBO && m_bAutoDropDown == bProcessed)
                    {
                        // Return closes the list (0) and any other key opens it (1).
                        int iClose = e.KeyCode == Keys.Return ? 0 : 1;
                        Module1.SendMessage(*m_pcwndChild, Module1.CB_SHOWDROPDOWN, (ulong)iClose, 0);
                    }

                    // KeyData must equal Delete exactly, so Shift+Delete or Ctrl+Delete do not
                    // clear the value. List, radio, check and drop-down-list combos have no
                    // editable text and are cleared through Text; edits and editable combos are
                    // left to native handling.
                    if (e.KeyData == Keys.Delete)
                    {
                        switch (eCtlType)
                        {
                            case CtlType.LISTBOX:
                            case CtlType.RADIO:
                            case CtlType.CHECK:
                                m_ctlFather.Text = "";
                                break;

                            case CtlType.COMBO:
                                if (m_eComboType == ComboBoxStyle.DropDownList)
                                {
                                    m_ctlFather.Text = "";
                                }
                                break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Always destroys the current native control, but builds a new one only when the parent
        /// has a window handle and the library is started, then invalidates so the parent repaints.
        /// </summary>
        public override void RecreateCtlv()
        {
            // destroy
            CleanUpv();

            if (m_ctlFather.IsHandleCreated != false &&
                m_ctlFather.Handle != IntPtr.Zero &&
                IsDalteRiaInitializedb() != false)
            {
                //////////////
                // Create ctl
                CreateCtlv();
                m_ctlFather.Invalidate();
            }
        }


        /// <summary>
        /// Called from the native side when a field asks for focus. It returns true and focuses the
        /// parent control only when the request comes from the ghost form or a null window and
        /// names this field while native controls exist; every other case returns false.
        /// </summary>
        unsafe private bool SetFocusB(void* hwnd, void* hFld)
        {
            bool bFocus;

            if (m_formGhost == null)
            {
                CreateGhostFormv();
            }

            // avoid focus loop
            // this fld in form is a lay out fld ?
            if (hwnd == m_formGhost || hwnd == null)
            {
                // some ctl
                if (hFld == m_hFld &&
                     m_uNbOfCtl != 0)
                {
                    //////////////////
                    // Change focus only on win ctl for multiple wi ctl
                    // because pp does not sent when mouse click
                    // a child win.
                    bFocus = true;
                    m_ctlFather.Focus();
                }
                else
                {
                    bFocus = false;
                }
            }
            else
            {
                bFocus = false;
            }

            return bFocus;
        }


        /// <summary>
        /// Returns the ghost form only for this instance's own field with native controls present,
        /// otherwise null; the ghost form may itself still be null.
        /// </summary>
        unsafe private void* GetAttachedFormH(void* hFld)
        {
            void* hForm = null;

            if (m_hFld == hFld &&
                m_uNbOfCtl != 0)
            {
                hForm = m_formGhost;
            }

            return hForm;
        }

        /// <summary>
        /// An explicit m_eCtlType wins. Otherwise the field's default type is used, and NOTDEFINED
        /// from the field becomes EDIT. The result stays NOTDEFINED only when no field can be
        /// found.
        /// </summary>
        unsafe private CtlType GetIntCtlTypee()
        {
            CtlType eCtlType;

            if (m_hFld == null)
            {
                FindFldv();
            }

            eCtlType = m_eCtlType;

            // not a fld
            if (eCtlType == CtlType.NOTDEFINED)
            {
                _FldS* pFldS = (_FldS*)m_hFld;

                // Ctl attached ?
                if (pFldS != null)
                {
                    eCtlType = Module1.FldGetDefCtlTypeE(pFldS);
                    eCtlType = eCtlType != CtlType.NOTDEFINED ?
                            eCtlType : CtlType.EDIT;
                }
            }

            return eCtlType;
        }

        private bool IsDalteRiaInitializedb()
        {
            return Module1.LibIsProgramStarted();
        }

        /// <summary>
        /// Builds the style bits from the control's properties, e.g. an EDIT with Right alignment,
        /// multiline and ScrollBars.Both yields ES_RIGHT | ES_MULTILINE | WS_HSCROLL | WS_VSCROLL.
        /// Types not listed get 0.
        /// </summary>
        private int ComputeUserStylel()
        {
            int lStyle = 0;

            bool br = true;
            if (m_eBorder != System.Windows.Forms.BorderStyle.None)
            {
                // The result is discarded; the only effect is the FindFldv lookup when no field is
                // attached yet.
                GetIntCtlTypee();
            }

            switch (GetIntCtlTypee())
            {
                default:
                    break;
                // Edit & combo, listbox specific
                case CtlType.LISTBOX:
                    {
                        ScrollBars eScrollBars = m_eScrollBars;

                        lStyle |= (eScrollBars & ScrollBars.Vertical) == ScrollBars.None ?
                                       0 : (Int32)EditCtlStyle.WS_VSCROLL;

                        lStyle |= (eScrollBars & ScrollBars.Horizontal) != ScrollBars.None ?
                               (Int32)EditCtlStyle.WS_HSCROLL : 0;
                    }
                    break;

                case CtlType.COMBO:
                    {
                        lStyle |= m_bAutoHScroll == false ? 0 : (Int32)ComboBoxTypeStyle.CBS_AUTOHSCROLL;

                        switch (m_eComboType)
                        {
                            case ComboBoxStyle.DropDown:
                                lStyle |= (Int32)(ComboBoxTypeStyle.CBS_DROPDOWN);
                                break;

                            case ComboBoxStyle.DropDownList:
                                lStyle |= (Int32)(ComboBoxTypeStyle.CBS_DROPDOWNLIST);
                                break;

                            // Any style other than DropDown and DropDownList, i.e. Simple, maps to
                            // CBS_SIMPLE.
                            default:
                                lStyle |= (Int32)(ComboBoxTypeStyle.CBS_SIMPLE);
                                break;
                        }

                    }
                    break;

                case CtlType.RADIO:
                case CtlType.CHECK:
                    // br is always true, so BS_LEFTTEXT is set exactly when m_bLeftText is true.
                    lStyle |= m_bLeftText != br ? 0 : (Int32)ButtonCtlStyle.BS_LEFTTEXT;
                    break;

                case DalteRia.CtlType.EDIT:
                    {
                        switch (m_eAlignment)
                        {
                            case HorizontalAlignment.Right:
                                lStyle |= (Int32)EditCtlStyle.ES_RIGHT;
                                break;
                            case HorizontalAlignment.Center:
                                lStyle |= (Int32)EditCtlStyle.ES_CENTER;
                                break;
                        }

                        // specific to multiline edit ctl
                        // for single line, no task but extra scroll with selecttion on
                        if (m_bShowSelection != false)
                        {
                            lStyle |= (Int32)EditCtlStyle.ES_NOHIDESEL;
                        }
                        if (m_bMultipleLines != false)
                        {
                            lStyle |= (Int32)EditCtlStyle.ES_MULTILINE;
                        }
                        if (m_bAutoHScroll != false)
                        {
                            lStyle |= (Int32)EditCtlStyle.ES_AUTOHSCROLL;
                        }
                        if (m_bAutoVScroll != false)
                        {
                            lStyle |= (Int32)EditCtlStyle.ES_AUTOVSCROLL;
                        }

                        ScrollBars eScrollBars = m_eScrollBars;

                        if ((eScrollBars & ScrollBars.Horizontal) != ScrollBars.None)
                        {
                            lStyle |= (Int32)EditCtlStyle.WS_HSCROLL;
                        }
                        if ((eScrollBars & ScrollBars.Vertical) != ScrollBars.None)
                        {
                            lStyle |= (Int32)EditCtlStyle.WS_VSCROLL;
                        }
                    }
                    break;

                // Read-only and multiline-edit types take only alignment and selection display;
                // the multiline, scroll and auto-scroll bits are not added for them.
                case DalteRia.CtlType.READONLYEDIT:
                case DalteRia.CtlType.MULTILINEEDIT:
                    {
                        switch (m_eAlignment)
                        {
                            case HorizontalAlignment.Right:
                                lStyle |= (Int32)EditCtlStyle.ES_RIGHT;
                                break;
                            case HorizontalAlignment.Center:
                                lStyle |= (Int32)EditCtlStyle.ES_CENTER;
                                break;
                        }

                        if (m_bShowSelection != false)
                        {
                            lStyle |= (Int32)EditCtlStyle.ES_NOHIDESEL;
                        }
                    }
                    break;
            }

            return lStyle;
        }

        /// <summary>
        /// The high word of wParam is the notification code and the low word is the control id,
        /// e.g. wParam 0x00010003 gives uNotif 1 and uIndex 3. In each case the native value is
        /// copied into the field first, the field is marked changed, and only then are the events
        /// raised, so handlers see the new value. The return value is always 0.
        /// </summary>
        unsafe private int OnCommand(UInt64 wParam, long lParam)
        {
            if (m_iIgnoreCount == 0)
            {
                CtlType eCtlType;
                UInt32 uNotif;
                UInt32 uIndex;
                uNotif = (UInt32)((UInt32)wParam >> 16);
                uIndex = (UInt32)((UInt16)wParam);

                eCtlType = GetIntCtlTypee();

                switch (eCtlType)
                {
                    default:
                        break;

                    case CtlType.LISTBOX:
                        {
                            if (uNotif == Module1.LBN_SELCHANGE)
                            {
                                GetListValv(lParam);
                                SetFldChgv(Module1.LBN_SELCHANGE);
                                m_ctlFather.OnSelectedIndexChanged(EventArgs.Empty);
                            }
                        }
                        break;

                    case CtlType.COMBO:
                        {
                            if (uNotif == Module1.CBN_EDITCHANGE ||
                                uNotif == Module1.CBN_SELCHANGE)
                            {
                                GetComboValv(uNotif, lParam);
                                SetFldChgv(uNotif);

                                if (uNotif == Module1.CBN_EDITCHANGE)
                                {
                                    m_ctlFather.OnTextChanged();
                                }
                                else
                                {
                                    // A drop-down-list combo has no editable text, so only
                                    // SelectedIndexChanged is raised for it.
                                    if (m_eComboType != ComboBoxStyle.DropDownList)
                                    {
                                        m_ctlFather.OnTextChanged();
                                    }

                                    m_ctlFather.OnSelectedIndexChanged(EventArgs.Empty);
                                }
                            }
                        }
                        break;

                    case CtlType.RADIO:
                        {
                            if (uNotif == Module1.BN_CLICKED)
                            {
                                GetRadioValv(uIndex);
                                SetFldChgv(Module1.BN_CLICKED);
                                m_ctlFather.OnCheckedChanged(EventArgs.Empty);
                                m_ctlFather.OnSelectedIndexChanged(EventArgs.Empty);
                            }
                        }
                        break;

                    case CtlType.CHECK:
                        {
                            if (uNotif == Module1.BN_CLICKED)
                            {
                                GetCheckValv(uIndex);
                                SetFldChgv(Module1.BN_CLICKED);
                                m_ctlFather.OnCheckedChanged(EventArgs.Empty);
                                m_ctlFather.OnSelectedIndexChanged(EventArgs.Empty);
                            }
                        }
                        break;

                    case CtlType.EDIT:
                    case CtlType.READONLYEDIT:
                    case CtlType.MULTILINEEDIT:
                        {
                            if (uNotif == Module1.EN_CHANGE ||
                                 uNotif == 0x1000)
                            {
                                GetEditValv(lParam);
                                SetFldChgv(uNotif);
                                m_ctlFather.OnTextChanged();
                            }
                        }
                        break;
                }
            }

            return 0;
        }


        /// <summary>
        /// Flags are combined, e.g. left and right both held gives Left | Right; no button held
        /// gives None.
        /// </summary>
        private void TrfMouseParamv(UInt64 wParam,  ref MouseButtons eButton)
        {
            eButton = MouseButtons.None;

            if ((wParam & Module1.MK_LBUTTON) != 0)
            {
                eButton = MouseButtons.Left;
            }
            if ((wParam & Module1.MK_MBUTTON) != 0)
            {
                eButton |= MouseButtons.Middle;
            }
            if ((wParam & Module1.MK_RBUTTON) != 0)
            {
                eButton |= MouseButtons.Right;
            }
        }

        /// <summary>
        /// The key code is the low 16 bits of wParam. Modifiers come from GetKeyState, whose result
        /// is negative while a key is down, so they reflect the keyboard state when the message is
        /// handled.
        /// </summary>
        private void TrfKeyParamv(UInt64 wParam, ref Keys eKeyCode)
        {
            eKeyCode = (Keys)((UInt16)wParam);

            // Ctrl is not sent with keydown msg
            if (Module1.GetKeyState(Module1.VK_SHIFT) < 0)
            {
                eKeyCode |= Keys.Shift;
            }
            if (Module1.GetKeyState(Module1.VK_CONTROL) < 0)
            {
                eKeyCode |= Keys.Control;
            }
            if (Module1.GetKeyState(Module1.VK_MENU) < 0)
            {
                eKeyCode |= Keys.Alt;
            }
        }


        /// <summary>
        /// Nothing is subclassed when the handle is no longer a window.
        /// </summary>
        unsafe private void SubClassv(void* hFldCtl)
        {
            m_lChildWndProc = IntPtr.Zero;
            m_lFirstCmbChildWndProc = IntPtr.Zero;
            m_lSecCmbChildWndProc = IntPtr.Zero;

            // check it's still a valid window (not deleted by user)
            if (Module1.IsWindow((HWND__*)hFldCtl) != 0)
            {
                // A combo with child windows has its first child subclassed, and also the child's
                // next sibling if there is one; the combo window itself is subclassed only when
                // the first child has no sibling or there is no child at all. Every other type
                // subclasses its own window. Each replaced procedure is kept in the matching
                // field.
                if (GetIntCtlTypee() == CtlType.COMBO)
                {
                    HWND__* hwFirst = Module1.GetWindow((HWND__*)hFldCtl, Module1.GW_CHILD);

                    if (hwFirst != null)
                    {
                        // !=  for combo list ?
                        m_lFirstCmbChildWndProc =
                           (IntPtr)Module1.GetWindowLongPtrA(hwFirst, Module1.GWL_WNDPROC);

                        Module1.SetWindowLongPtrA(hwFirst, Module1.GWL_WNDPROC, Module1.FirstCmbChildSubclassProc);

                        HWND__* hwChild = Module1.GetWindow(hwFirst, Module1.GW_HWNDNEXT);
                        if (hwChild != null)
                        {

                            // !=  for combo list ?
                            m_lSecCmbChildWndProc =
                               (IntPtr)Module1.GetWindowLongPtrA(hwChild, Module1.GWL_WNDPROC);
                            Module1.SetWindowLongPtrA(hwChild, Module1.GWL_WNDPROC, Module1.SecCmbChildSubclassProc);

                        }
                        else
                        {
                            m_lChildWndProc = (IntPtr)
                               Module1.GetWindowLongPtrA((HWND__*)hFldCtl, Module1.GWL_WNDPROC);
                            Module1.SetWindowLongPtrA((HWND__*)hFldCtl, Module1.GWL_WNDPROC, Module1.FldCtlSubclassProc);
                        }
                    }
                    else
                    {
                        m_lChildWndProc =
                           (IntPtr)Module1.GetWindowLongPtrA((HWND__*)hFldCtl, Module1.GWL_WNDPROC);
                        Module1.SetWindowLongPtrA((HWND__*)hFldCtl, Module1.GWL_WNDPROC, Module1.FldCtlSubclassProc);
                    }

                }
                else
                {
                    m_lChildWndProc = (IntPtr)
                           Module1.GetWindowLongPtrA((HWND__*)hFldCtl, Module1.GWL_WNDPROC);
                    Module1.SetWindowLongPtrA((HWND__*)hFldCtl, Module1.GWL_WNDPROC, Module1.FldCtlSubclassProc);
                }
            }
        }

        /// <summary>
        /// Does nothing when the ghost form exists or the control is not on a form; reading
        /// formParent.Handle creates the form's window handle if it does not have one yet.
        /// </summary>
        unsafe private void CreateGhostFormv()
        {
            if (m_formGhost == null)
            {
                Form formParent = m_ctlFather.FindForm();

                if (null != formParent)
                {
                    IntPtr hwndParent = formParent.Handle;
                    m_formGhost = Module1.FormCreateGhostFormExP(hwndParent.ToPointer(), 2 /*FRM_PARENT_VBACTX*/);
                }
            }
        }

        /// <summary>
        /// Releases only when disposing is true. base.Dispose sits in finally, so the base cleanup
        /// still runs if releasing the native resources throws.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                try
                {
                    ReleaseNativeResourcesv();
                }
                finally
                {
                    base.Dispose();
                }
            }
        }

        /// <summary>
        /// Sealed so that every disposal goes through Dispose(true); SuppressFinalize follows
        /// because the resources are already released.
        /// </summary>
        public sealed override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
