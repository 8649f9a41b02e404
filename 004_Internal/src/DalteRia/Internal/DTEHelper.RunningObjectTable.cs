/*
 * Finds COM objects and process facts through native Windows calls. GetDTEFromROT walks the
 * running object table, matching each moniker's display name against a prefix and a process id.
 * GetParentProcessId reads the parent id from the process's basic information. Each logs any
 * exception through LogException and falls back to null or 0, so callers check for those values
 * rather than catch.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DalteRia.Internal
{
    partial class DTEHelper
    {
        [DllImport("ole32.dll")]
        private static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable pprot);

        [DllImport("ole32.dll")]
        private static extern int CreateBindCtx(int reserved, out IBindCtx ppbc);

        /// <summary>
        /// NtQueryInformationProcess fills this record by layout, so the field order and the IntPtr
        /// widths must stay as they are; its size goes to the call through Marshal.SizeOf.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_BASIC_INFORMATION
        {
            public IntPtr ExitStatus;
            public IntPtr PebBaseAddress;
            public IntPtr AffinityMask;
            public IntPtr BasePriority;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass,
            ref PROCESS_BASIC_INFORMATION processInformation, int processInformationLength, out int returnLength);

        /// <summary>
        /// The first object of the running object table whose display name holds strProgIdPrefix and
        /// ends with ":" + strProcessId, as Visual Studio registers its DTE ("!VisualStudio.DTE.10.0:1234").
        /// Null when there is none, or no running object table (outside Windows).
        /// </summary>
        private static Object GetDTEFromROT(string strProgIdPrefix, string strProcessId)
        {
            Object pDTE = null;
            IRunningObjectTable pROT;
            IBindCtx pCtx;
            IEnumMoniker pEnum;
            // IEnumMoniker.Next fills an array, so a one-slot array is reused to take the monikers
            // one at a time.
            IMoniker[] pMonikers = new IMoniker[1];
            string strName;

            try
            {
                if (GetRunningObjectTable(0, out pROT) == 0 && CreateBindCtx(0, out pCtx) == 0)
                {
                    pROT.EnumRunning(out pEnum);

                    // The loop ends at the first match, once pDTE is set, or when Next returns
                    // non-zero because no monikers are left.
                    while (pDTE == null && pEnum.Next(1, pMonikers, IntPtr.Zero) == 0)
                    {
                        pMonikers[0].GetDisplayName(pCtx, null, out strName);

                        // The colon in the suffix keeps ids apart: for id "1234", a name ending
                        // ":11234" fails, because it ends with "11234" and not ":1234".
                        if (strName.IndexOf(strProgIdPrefix, StringComparison.Ordinal) != -1 &&
                            strName.EndsWith(":" + strProcessId, StringComparison.Ordinal))
                        {
                            pROT.GetObject(pMonikers[0], out pDTE);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException("GetDTEFromROT", ex);
            }

            return pDTE;
        }

        /// <summary>
        /// The id of the process that started this one (Visual Studio for a process it launched), or
        /// 0 when it cannot be read.
        /// </summary>
        private static int GetParentProcessId()
        {
            int iParentId = 0;

            try
            {
                PROCESS_BASIC_INFORMATION pbi = new PROCESS_BASIC_INFORMATION();
                int iLen;

                // Information class 0 asks for the basic information record; on a non-zero status
                // iParentId stays 0.
                if (NtQueryInformationProcess(Process.GetCurrentProcess().Handle, 0, ref pbi, Marshal.SizeOf(pbi), out iLen) == 0)
                {
                    iParentId = pbi.InheritedFromUniqueProcessId.ToInt32();
                }
            }
            catch (Exception ex)
            {
                LogException("GetParentProcessId", ex);
            }

            return iParentId;
        }
    }
}
