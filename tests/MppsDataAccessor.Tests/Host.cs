using System;
using System.Diagnostics;
using System.IO;
using Dradevio.Consoles.DataAccessors.MppsDataAccessor;
using Dradevio.Platform.Frameworks.Creators;

namespace MppsTests
{
    /// <summary>
    /// Plays the host: runs in the build output, beside the shipped settings and the gateway
    /// stand-in, hands the accessor a platform that logs to Log, and ends the gateway afterwards.
    /// </summary>
    public class Host : IDisposable
    {
        public readonly StringWriter Log = new StringWriter();
        public readonly MppsDataAccessor Accessor;

        public Host()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Accessor = new MppsDataAccessor { platform = new PlatformAccessor(Log) };
            Accessor.Initialize();
        }

        public void Dispose()
        {
            Accessor.End();
            // End does not wait for the end helper when no gateway runs: let it finish before
            // the next test starts a gateway that it would stop.
            foreach (Process helper in Process.GetProcessesByName("DicomGWEnd"))
            {
                helper.WaitForExit();
            }
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        }
    }
}
