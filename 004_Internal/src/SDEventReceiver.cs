/*
 * Handles AppDomain unload and process exit: releases the message redirection and notifies
 * Module1.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Data.SqlTypes;
using Microsoft.Win32.SafeHandles;
using System.Runtime.CompilerServices;
using DalteRia;

struct SDEventReceiver
{
    static public void AppDomainUnloadEventHandlerV(Object sender, EventArgs e)
    {
        AppDomain app = sender as AppDomain;

        if (app != null)
        {
            // false means an existing instance is disposed without creating a new one.
            RedirectMsgBox mb = RedirectMsgBox.GetRedirectP(false);

            if (mb != null)
            {
                mb.Dispose();
            }

            // The domain's hash code, cast to UInt32, identifies it to the native flush call.
            Module1.DNetResDispFlushVMV((UInt32)app.GetHashCode());
        }
    }

    static public void ProcessExitEventHandlerV(Object sender, EventArgs e)
    {
        Module1.bProcessExited = true;
    }

    static public bool BRegistred = false;
}
