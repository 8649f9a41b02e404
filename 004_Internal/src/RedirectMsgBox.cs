/*
 * Collects message texts so they can be appended to error strings. Texts arrive either from a
 * native callback or directly through AddError, and are handed out joined by CRLF. A single static
 * instance registers its callback for the current AppDomain id through
 * Module1.DLibSetMsgBoxRedirectV when it is created. Dispose unregisters the callback and clears
 * the singleton. After that, AddError or GetRedirectP(true) creates and registers a new instance.
 */
using System;
using System.Collections.Generic;
using DalteRia;

unsafe class RedirectMsgBox : IDisposable
{
    /// <summary>
    /// Singleton object
    /// </summary>
    static RedirectMsgBox m_pRedirectMsgBox;

    /// <summary>
    /// Keeps the registered delegate referenced while it is registered, so the GC cannot collect
    /// it.
    /// </summary>
    PDNETMBOXREDIRECTB m_pDNetMBoxRedirectB;
    List<String> m_listErrors;
    /// <summary>
    /// AppDomain id passed at registration. Callbacks carrying a different id are ignored.
    /// </summary>
    Int32 m_iDomainId;

    private RedirectMsgBox()
    {
        m_listErrors = new List<String>(64);
        m_iDomainId = AppDomain.CurrentDomain.Id;
        PDNETMBOXREDIRECTB pDelegate = DNetMBoxRedirectB;
        m_pDNetMBoxRedirectB = pDelegate;
        Module1.DLibSetMsgBoxRedirectV(m_iDomainId, pDelegate);
    }

    /// <summary>
    /// Copies pszMsg as a null-terminated ANSI string. The title, type and result pointer are not
    /// used, and 1 is returned in every case.
    /// </summary>
    private Int32 DNetMBoxRedirectB(Int32 iUniqueId,
        sbyte* pszTitle, sbyte* pszMsg,
        UInt32 uType, UInt32* puResult)
    {
        if (m_iDomainId == iUniqueId)
        {
            this.m_listErrors.Add(new string(pszMsg));
        }	
        return 1;
    }

    void RmvCallbacks()
    {
        if (m_pDNetMBoxRedirectB != null)
        {
            // Registering null for this domain id removes the callback. Clearing the singleton
            // afterwards lets a later call create a fresh, registered instance.
            Module1.DLibSetMsgBoxRedirectV(m_iDomainId, null);
            m_pDNetMBoxRedirectB = null;
            m_pRedirectMsgBox = null;
        }
    }

    /// <summary>
    /// With bCreate false, this only returns the current instance, which may be null.
    /// </summary>
    public static RedirectMsgBox GetRedirectP(Boolean bCreate)
    {
        if (m_pRedirectMsgBox == null && bCreate)
        {
            m_pRedirectMsgBox = new RedirectMsgBox();
        }

        return m_pRedirectMsgBox;
    }

    /// <summary>
    /// Creates the singleton if needed, so adding an error also registers the native callback.
    /// </summary>
    public static void AddError(String strMsg)
    {
        if (m_pRedirectMsgBox == null)
        {
            m_pRedirectMsgBox = new RedirectMsgBox();
        }

        RedirectMsgBox rmb = m_pRedirectMsgBox;

        if (rmb != null)
            rmb.m_listErrors.Add(strMsg);
    }

    /// <summary>
    /// Example: the messages "a" and "b" give "a\r\nb". The result is "" when there is no instance
    /// or no messages.
    /// </summary>
    public static string GetExtraInfo(Boolean bClear)
    {
        String strRes = "";

        if (m_pRedirectMsgBox != null)
        {
            RedirectMsgBox rmb = m_pRedirectMsgBox;

            if (rmb != null)
            {
                String str;

                foreach (String sstr in rmb.m_listErrors)
                {
                    str = sstr;

                    if (strRes == String.Empty)
                    {
                        strRes = str;
                    }
                    else
                    {
                        strRes = strRes + "\r\n" + str;
                    }
                }

                if (bClear)
                {
                    rmb.m_listErrors.Clear();
                }
            }
        }

        return strRes;
    }

    /// <summary>
    /// Example: "Failed" with the collected message "x" becomes "Failed\r\nx". The collected
    /// messages are cleared, so each one is appended only once.
    /// </summary>
    public static String AddExtraInfo(String strSrc)
    {
        string str = RedirectMsgBox.GetExtraInfo(true);

        if (!String.IsNullOrEmpty(str))
        {
            strSrc = strSrc + "\r\n" + str;
        }

        return strSrc; 
    }

    #region IDisposable Members

    protected virtual void Dispose(Boolean bDisposing)
    {
        if (bDisposing)
        {
            RmvCallbacks();
        }
    }

    #region Method IDisposable::Dispose
    /// <summary>
    /// Performs application-defined tasks associated with freeing,
    /// releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion

    #endregion
}
