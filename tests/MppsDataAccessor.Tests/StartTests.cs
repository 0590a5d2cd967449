/*
 * Tests drive the accessor from the Host base class through Start and End, then check the queue
 * folders on disk, the running DicomGW processes, the device list and the text collected in Log.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dradevio.Consoles.DataAccessors.Datas.Orders.Ris;
using Dradevio.Consoles.DataAccessors.MppsDataAccessor;
using Dradevio.Platform.Frameworks.Datas;
using Xunit;

namespace MppsTests
{
    public class StartTests : Host
    {
        // Start on the shipped settings empties the queues, runs the gateway and
        // lists the two PPS channels.
        [Fact]
        public void StartRunsTheGatewayAndListsTheChannels()
        {
            Directory.CreateDirectory("MppsQueue/Response");
            // The stale file gives Start something to remove, so the empty check below shows a
            // cleared folder rather than one that was never filled.
            File.WriteAllText("MppsQueue/Response/stale.txt", "");

            Assert.Equal(MppsFuncDaResult.SUCCESS, Accessor.Start());

            Assert.Empty(Directory.GetFiles("MppsQueue/Response"));
            Assert.True(Directory.Exists("MppsQueue/Request"));
            Assert.NotEmpty(Process.GetProcessesByName("DicomGW"));
            Accessor.GetDeviceInfo(out DataSource[] devices);
            // Each entry joins channel number, enabled flag and status, and Assert.Equal compares
            // the sequences in order.
            Assert.Equal(new[] { "1 True 1", "2 False 1" },
                devices.Cast<IMppsDeviceInfo>().Select(d => d.CHNumber + " " + d.Enabled + " " + d.DeviceStatus));
        }

        [Fact]
        public void StartWithoutSettingsFailsAndRaisesTheSettingsEvent()
        {
            string empty = Directory.CreateTempSubdirectory().FullName;
            // With a fresh empty folder as working directory, Start finds no settings there.
            Directory.SetCurrentDirectory(empty);

            Assert.Equal(MppsFuncDaResult.FAILURE, Accessor.Start());

            Assert.Contains("event 35521", Log.ToString());
            // The previous directory is restored before deletion, since the other tests rely on
            // relative paths.
            Directory.SetCurrentDirectory(System.AppContext.BaseDirectory);
            Directory.Delete(empty, true);
        }

        // End runs the end helper, and the gateway leaves without being killed.
        [Fact]
        public void EndStopsTheGatewayThroughItsEndHelper()
        {
            Accessor.Start();

            Assert.Equal(MppsFuncDaResult.SUCCESS, Accessor.End());

            Assert.Empty(Process.GetProcessesByName("DicomGW"));
            // The missing kill message shows the gateway ended through End rather than being
            // forced.
            Assert.DoesNotContain("DicomGW process kill", Log.ToString());
        }
    }
}
