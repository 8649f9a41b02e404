/*
 * Installs this object as the calling thread's COM message filter so calls that a busy COM server
 * rejects get retried instead of failing. Register should run before such calls, and Revoke passes
 * null to remove the filter again.
 */
using System;
using System.Runtime.InteropServices;

namespace setup
   {
	public class MessageFilter : IOleMessageFilter    
	   {

		[DllImport("Ole32.dll")]
			private static extern int 
			CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);

		public void Register()
			{
			IOleMessageFilter oldFilter = null;
			int hr = CoRegisterMessageFilter(this, out oldFilter);
			}

		public void Revoke()
			{
			IOleMessageFilter oldFilter = null;
			int hr = CoRegisterMessageFilter(null, out oldFilter);
			}

		int IOleMessageFilter.HandleInComingCall(int dwCallType, IntPtr hTaskCaller,
			int dwTickCount, IntPtr lpInterfaceInfo)
			{
			return 0;
			}

		int IOleMessageFilter.RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount,
			int dwRejectType)
			{
			// In COM, reject type 2 is SERVERCALL_RETRYLATER. Returning 200 asks COM to retry
			// after 200 ms, while -1 cancels the call.
			if (dwRejectType == 2)
				return 200;
			else
				return -1;
			}

		int IOleMessageFilter.MessagePending(IntPtr hTaskCallee, int dwTickCount,
			int dwPendingType)
			{
			return 2;
			}
		}
   }
