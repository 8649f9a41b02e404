/*
 * Exercises the engine's process-wide Application calls: the message text a failed login leaves,
 * the refusal of an identical failed login repeated too soon, and the threading mode, close-all
 * and memory trace calls. Each test opens the same program through Open, changing only the
 * password and an optional start callback. Dispose closes every open application after each test.
 * GetErrorExtraInfo empties its text once read, so a test reads it first to drop older text. The
 * memory trace output is gathered by a TraceLines listener on Trace.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using DalteRia;
using Xunit;

// The engine keeps process-wide state (the thread's application, the resource dispenser's
// applications, the threading mode): test classes must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalteRia.Tests
{
    /// <summary>The engine's message boxes, failed logins, threading mode, close-all and memory trace.</summary>
    [Collection("Runtime")]
    public class RuntimeApplicationTests : IDisposable
    {
        /// <summary>
        /// Runs after each test: CloseAll(0) closes any application the test left open, so the next
        /// test starts with none.
        /// </summary>
        public void Dispose()
        {
            Application.CloseAll(0);
        }

        /// <summary>
        /// Opens the ORDERENTRY program as ADMIN. A wrong password makes the constructor throw
        /// OtherErrException; delProgStarting, when not null, is called while the program starts.
        /// </summary>
        static Application Open(string strPassword, ProgStartingEventHandler delProgStarting)
        {
            bool bNew;
            return new Application("SALES", "ORDERENTRY", "REPOSITORY", "SALESDATA", "ADMIN", strPassword, LanguageCode.English, 0, 0, 0, out bNew, delProgStarting);
        }

        [Fact]
        public void EngineMessageBoxOfAFailedLoginIsReturnedOnceByGetErrorExtraInfo()
        {
            // Drops any text an earlier call left, so the checks below see only this login's text.
            Application.GetErrorExtraInfo();

            Assert.Throws<OtherErrException>(() => Open("wrong-for-job2", null));

            Assert.Contains("Invalid user name or password", Application.GetErrorExtraInfo());
            // A second read returns empty, so the text is cleared once it is read.
            Assert.Equal("", Application.GetErrorExtraInfo());
        }

        [Fact]
        public void SameFailedLoginWithin5SecondsIsRefusedWithoutATry()
        {
            Assert.Throws<OtherErrException>(() => Open("wrong-for-job3", null));
            Application.GetErrorExtraInfo();

            // The same credentials again within 5 seconds are refused before any login is tried,
            // so the exception says so and no message box text is left.
            OtherErrException ex = Assert.Throws<OtherErrException>(() => Open("wrong-for-job3", null));

            Assert.Contains("less than 5 seconds ago", ex.Message);
            Assert.Equal("", Application.GetErrorExtraInfo());

            // A different wrong password is not refused early; the login is tried and fails with
            // the usual text.
            Assert.Throws<OtherErrException>(() => Open("other-wrong-for-job3", null));
            Assert.Contains("Invalid user name or password", Application.GetErrorExtraInfo());
        }

        [Fact]
        public void ThreadingModeCloseAllAndMemoryTraceGoThroughTheNativeEngine()
        {
            // The mode is process-wide, so it is restored in finally for later tests.
            ThreadingMode eOld = Application.ThreadingMode;
            try
            {
                Application.ThreadingMode = ThreadingMode.MultiThreaded;
                Assert.Equal(ThreadingMode.MultiThreaded, Application.ThreadingMode);

                ParamException exParam = Assert.Throws<ParamException>(() => Application.ThreadingMode = (ThreadingMode)2);
                Assert.Equal("eThreadingMode", exParam.m_strParamName);

                OtherErrException exInCall = null;
                Application app = Open("admin", (s, e) =>
                {
                    // While the program is starting, a mode change is refused with a nonzero error
                    // code, and the mode stays MultiThreaded.
                    exInCall = Assert.Throws<OtherErrException>(() => Application.ThreadingMode = ThreadingMode.SingleThreaded);
                });
                Assert.NotEqual(0, exInCall.m_iErrCode);
                Assert.Equal(ThreadingMode.MultiThreaded, Application.ThreadingMode);

                Assert.Same(app, Application.GetApplication());
                Assert.True(Application.CloseAll(0));
                Assert.False(app.IsProgramStarted());
                Assert.Null(Application.GetApplication());
            }
            finally
            {
                Application.ThreadingMode = eOld;
            }

            TraceLines lines = new TraceLines();
            Trace.Listeners.Add(lines);
            try
            {
                Application.MemTraceDumpStat();
                Application.MemTraceMarkStart();
                Application.MemTraceMarkEnd();
                Application.MemTraceDump();
            }
            finally
            {
                // Removed in finally so the listener does not stay on the shared Trace.Listeners.
                Trace.Listeners.Remove(lines);
            }
            Assert.Contains(lines.Lines, l => l.Contains("block(s) in use") && l.Contains("allocation(s)"));
            // Nothing is allocated between MarkStart and MarkEnd, so Dump reports 0 blocks from
            // that interval.
            Assert.Contains(lines.Lines, l => l.Contains("0 block(s) allocated in the interval still in use"));
        }
    }

    /// <summary>Collects the lines written to Trace; usable from another application domain.</summary>
    public class TraceLines : TraceListener
    {
        public readonly List<string> Lines = new List<string>();

        public override void Write(string message) { lock (Lines) Lines.Add(message); }
        public override void WriteLine(string message) { lock (Lines) Lines.Add(message); }

        public string[] ToArray() { lock (Lines) return Lines.ToArray(); }
    }
}
