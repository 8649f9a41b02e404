// Stand-in for the Windows API (user32, gdi32) that DalteRiaFieldHelper (003) and Module1 (004)
// call, with its message and style constants: the other part of the partial class Module1. Under
// Mono a window is a Windows Forms control: a message is carried out on the control it is sent to,
// and a window procedure set with SetWindowLongPtrA is kept for the window and called through
// CallWindowProcA, but Mono never sends a control's own messages to it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal partial class Module1
{
    internal const int WM_SETFOCUS = 0x0007;
    internal const int WM_GETTEXT = 0x000D;
    internal const int WM_GETTEXTLENGTH = 0x000E;
    internal const int WM_SETFONT = 0x0030;
    internal const int WM_GETDLGCODE = 0x0087;
    internal const int WM_MOUSEMOVE = 0x0200;
    internal const int WM_LBUTTONDOWN = 0x0201;
    internal const int WM_LBUTTONUP = 0x0202;
    internal const int WM_LBUTTONDBLCLK = 0x0203;
    internal const int WM_RBUTTONDOWN = 0x0204;
    internal const int WM_RBUTTONUP = 0x0205;
    internal const int WM_RBUTTONDBLCLK = 0x0206;
    internal const int WM_MBUTTONDOWN = 0x0207;
    internal const int WM_MBUTTONUP = 0x0208;
    internal const int WM_MBUTTONDBLCLK = 0x0209;
    internal const int DLGC_WANTALLKEYS = 0x0004;

    internal const uint EM_SETSEL = 0x00B1;
    internal const uint BM_GETCHECK = 0x00F0;
    internal const uint CB_SETEDITSEL = 0x0142;
    internal const uint CB_GETCURSEL = 0x0147;
    internal const uint CB_SHOWDROPDOWN = 0x014F;
    internal const uint CB_GETDROPPEDSTATE = 0x0157;
    internal const uint CB_SETDROPPEDWIDTH = 0x0160;
    internal const uint LB_GETCURSEL = 0x0188;

    internal const uint LBN_SELCHANGE = 1;
    internal const uint CBN_SELCHANGE = 1;
    internal const uint CBN_EDITCHANGE = 5;
    internal const uint BN_CLICKED = 0;
    internal const uint EN_CHANGE = 0x0300;

    internal const ulong MK_LBUTTON = 0x0001;
    internal const ulong MK_RBUTTON = 0x0002;
    internal const ulong MK_MBUTTON = 0x0010;

    internal const int VK_SHIFT = 0x10;
    internal const int VK_CONTROL = 0x11;
    internal const int VK_MENU = 0x12;

    internal const int GWL_WNDPROC = -4;
    internal const uint GW_HWNDNEXT = 2;
    internal const uint GW_CHILD = 5;

    internal unsafe delegate int WNDPROC(HWND__ * hWnd, uint iMsg, uint wParam, int lParam);

    // The window procedures 003 installs, as function pointers; the delegates are kept alive here.
    static readonly WNDPROC s_pFldCtlSubclassProc, s_pFirstCmbChildSubclassProc, s_pSecCmbChildSubclassProc, s_pDefWindowProc;
    internal static readonly IntPtr FldCtlSubclassProc, FirstCmbChildSubclassProc, SecCmbChildSubclassProc;
    /// <summary>The procedure every window starts with: the control's own handling of the message.</summary>
    static readonly IntPtr s_hDefWindowProc;
    static readonly Dictionary<IntPtr, IntPtr> s_dictWndProc = new Dictionary<IntPtr, IntPtr>();

    unsafe static Module1()
    {
        s_pFldCtlSubclassProc = SubClassControlL;
        s_pFirstCmbChildSubclassProc = SubClassComboL;
        s_pSecCmbChildSubclassProc = SubClassSecComboL;
        s_pDefWindowProc = DefWindowProcL;
        FldCtlSubclassProc = Marshal.GetFunctionPointerForDelegate(s_pFldCtlSubclassProc);
        FirstCmbChildSubclassProc = Marshal.GetFunctionPointerForDelegate(s_pFirstCmbChildSubclassProc);
        SecCmbChildSubclassProc = Marshal.GetFunctionPointerForDelegate(s_pSecCmbChildSubclassProc);
        s_hDefWindowProc = Marshal.GetFunctionPointerForDelegate(s_pDefWindowProc);
    }

    static unsafe Control CtlFromHwnd(HWND__ * hWnd)
    {
        return hWnd == null ? null : Control.FromHandle((IntPtr)hWnd);
    }

    unsafe static int DefWindowProcL(HWND__ * hWnd, uint iMsg, uint wParam, int lParam)
    {
        return SendMessage(hWnd, iMsg, wParam, lParam);
    }

    /// <summary>
    /// Carries out the messages the field helper sends on the control of the window.
    /// </summary>
    internal static unsafe int SendMessage(HWND__ * hWnd, uint iMsg, ulong wParam, long lParam)
    {
        Control ctl = CtlFromHwnd(hWnd);
        ComboBox combo = ctl as ComboBox;
        int iResult = 0;

        if (ctl == null)
        {
            return 0;
        }

        switch (iMsg)
        {
            case WM_GETTEXTLENGTH:
                iResult = ctl.Text.Length;
                break;
            case WM_GETTEXT:
                {
                    string strText = ctl.Text;
                    iResult = Math.Min(strText.Length, (int)wParam - 1);
                    for (int i = 0; i < iResult; i++)
                    {
                        ((char *)lParam)[i] = strText[i];
                    }
                    ((char *)lParam)[Math.Max(iResult, 0)] = '\0';
                }
                break;
            case WM_SETFONT:
                // Mono's Font.FromHfont does not take back the handles of Font.ToHfont; the field
                // helper sends the font of the field, the control's parent.
                if (wParam != 0 && ctl.Parent != null)
                {
                    ctl.Font = ctl.Parent.Font;
                }
                break;
            case EM_SETSEL:
                if (ctl is TextBoxBase)
                {
                    ((TextBoxBase)ctl).Select((int)wParam, (int)(lParam - (long)wParam));
                    iResult = 1;
                }
                break;
            case BM_GETCHECK:
                iResult = ctl is CheckBox && ((CheckBox)ctl).Checked || ctl is RadioButton && ((RadioButton)ctl).Checked ? 1 : 0;
                break;
            case LB_GETCURSEL:
                iResult = ctl is ListBox ? ((ListBox)ctl).SelectedIndex : -1;
                break;
            case CB_GETCURSEL:
                iResult = combo != null ? combo.SelectedIndex : -1;
                break;
            case CB_SETEDITSEL:
                if (combo != null)
                {
                    int iStart = (int)(lParam & 0xffff), iEnd = (int)((lParam >> 16) & 0xffff);
                    combo.Select(iStart, iEnd - iStart);
                    iResult = 1;
                }
                break;
            case CB_SHOWDROPDOWN:
                if (combo != null)
                {
                    combo.DroppedDown = wParam != 0;
                    iResult = 1;
                }
                break;
            case CB_GETDROPPEDSTATE:
                iResult = combo != null && combo.DroppedDown ? 1 : 0;
                break;
            case CB_SETDROPPEDWIDTH:
                if (combo != null)
                {
                    combo.DropDownWidth = (int)wParam;
                    iResult = combo.DropDownWidth;
                }
                break;
        }
        return iResult;
    }

    /// <summary>GW_CHILD: the first child control; GW_HWNDNEXT: the next control of the same parent.</summary>
    internal static unsafe HWND__ * GetWindow(HWND__ * hWnd, uint uCmd)
    {
        Control ctl = CtlFromHwnd(hWnd), next = null;

        if (ctl != null && uCmd == GW_CHILD && ctl.Controls.Count > 0)
        {
            next = ctl.Controls[0];
        }
        else if (ctl != null && uCmd == GW_HWNDNEXT && ctl.Parent != null)
        {
            int i = ctl.Parent.Controls.IndexOf(ctl);
            next = i + 1 < ctl.Parent.Controls.Count ? ctl.Parent.Controls[i + 1] : null;
        }
        return next == null ? null : (HWND__ *)next.Handle;
    }

    internal static unsafe HWND__ * GetParent(HWND__ * hWnd)
    {
        Control ctl = CtlFromHwnd(hWnd);

        return ctl == null || ctl.Parent == null ? null : (HWND__ *)ctl.Parent.Handle;
    }

    internal static unsafe int IsWindow(HWND__ * hWnd)
    {
        Control ctl = CtlFromHwnd(hWnd);

        return ctl != null && !ctl.IsDisposed ? 1 : 0;
    }

    internal static unsafe IntPtr GetWindowLongPtrA(HWND__ * hWnd, int nIndex)
    {
        IntPtr pProc;

        if (nIndex != GWL_WNDPROC || IsWindow(hWnd) == 0)
        {
            return IntPtr.Zero;
        }
        lock (s_dictWndProc)
        {
            return s_dictWndProc.TryGetValue((IntPtr)hWnd, out pProc) ? pProc : s_hDefWindowProc;
        }
    }

    /// <summary>Sets the window's procedure and returns the one it had.</summary>
    internal static unsafe IntPtr SetWindowLongPtrA(HWND__ * hWnd, int nIndex, IntPtr pNewProc)
    {
        IntPtr pOldProc = GetWindowLongPtrA(hWnd, nIndex);

        if (pOldProc != IntPtr.Zero)
        {
            lock (s_dictWndProc)
            {
                s_dictWndProc[(IntPtr)hWnd] = pNewProc;
            }
        }
        return pOldProc;
    }

    internal static unsafe int CallWindowProcA(void * pPrevProc, HWND__ * hWnd, uint iMsg, uint wParam, int lParam)
    {
        if ((IntPtr)pPrevProc == s_hDefWindowProc)
        {
            return DefWindowProcL(hWnd, iMsg, wParam, lParam);
        }
        return ((WNDPROC)Marshal.GetDelegateForFunctionPointer((IntPtr)pPrevProc, typeof(WNDPROC)))(hWnd, iMsg, wParam, lParam);
    }

    internal static unsafe int InvalidateRect(HWND__ * hWnd, tagRECT * lpRect, int bErase)
    {
        Control ctl = CtlFromHwnd(hWnd);

        if (ctl == null)
        {
            return 0;
        }
        ctl.Invalidate();
        return 1;
    }

    /// <summary>The fonts come from Font.ToHfont, whose handle Mono's Font keeps: nothing to free.</summary>
    internal static unsafe int DeleteObject(void * hObject)
    {
        return hObject != null ? 1 : 0;
    }

    /// <summary>Negative while the key is down; only the modifier keys are known.</summary>
    internal static short GetKeyState(int nVirtKey)
    {
        Keys eMod = nVirtKey == VK_SHIFT ? Keys.Shift : nVirtKey == VK_CONTROL ? Keys.Control : nVirtKey == VK_MENU ? Keys.Alt : Keys.None;

        return eMod != Keys.None && (Control.ModifierKeys & eMod) == eMod ? unchecked((short)0x8000) : (short)0;
    }
}
