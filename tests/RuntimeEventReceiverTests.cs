using System;
using System.Diagnostics;
using System.Linq;
using DalteRia;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>
    /// Once the native library has started in a domain, unloading the domain runs
    /// SDEventReceiver's handler: the domain's message boxes are no longer redirected and the
    /// resource dispenser closes its applications.
    /// </summary>
    [Collection("Runtime")]
    public class RuntimeEventReceiverTests
    {
        [Fact]
        public void UnloadingTheDomainFlushesItsApplications()
        {
            TraceLines lines = new TraceLines();
            AppDomain domain = AppDomain.CreateDomain("runtime-unload", null, AppDomain.CurrentDomain.SetupInformation);
            DomainOpener opener = (DomainOpener)domain.CreateInstanceAndUnwrap(typeof(DomainOpener).Assembly.FullName, typeof(DomainOpener).FullName);

            Assert.Equal("ORDERENTRY", opener.Open(lines));
            Assert.DoesNotContain(lines.ToArray(), l => l.Contains("flushed"));

            AppDomain.Unload(domain);

            string[] arrLines = lines.ToArray();
            Assert.Contains(arrLines, l => l.Contains("no longer redirected"));
            Assert.Contains(arrLines, l => l.Contains("flushed, 1 application(s) closed"));
        }
    }

    /// <summary>Opens an application in the domain it is created in, tracing there to the given listener.</summary>
    public class DomainOpener : MarshalByRefObject
    {
        public string Open(TraceListener listener)
        {
            bool bNew;
            Trace.Listeners.Add(listener);
            Application app = new Application("SALES", "ORDERENTRY", "REPOSITORY", "SALESDATA", "ADMIN", "admin", LanguageCode.English, 0, 0, 0, out bNew, null);
            return app.ProgramName;
        }
    }
}
