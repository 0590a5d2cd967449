using System.IO;
using Dradevio.Consoles.DataAccessors.MppsDataAccessor;
using Dradevio.Platform.Frameworks.Creators;
using Dradevio.Platform.Frameworks.Infos;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MppsTests
{
    public class PluginTests
    {
        // The host creates the plug-in, initializes it and asks it for its instance.
        [Fact]
        public void HostLoadsThePluginAndGetsTheMppsInstance()
        {
            var accessor = new MppsDataAccessor { platform = new PlatformAccessor(new StringWriter()) };

            Assert.Equal(PluginInitializeResult.SUCCEEDED, accessor.Initialize());
            Assert.Equal(PluginInitializeResult.SUCCEEDED, accessor.InitializeEnd());
            IDataAccessorCreator creator = accessor.QueryInterface<IDataAccessorCreator>();
            DataAccessorInstanceInfo info = Assert.Single(creator.GetDataAccessorInstanceInfoList());
            Assert.Equal(typeof(IMppsDataAccessorInterface), info.InstanceType);
            // The creator, the MPPS instance and the plug-in are all the accessor object itself.
            Assert.Same(accessor, Assert.IsAssignableFrom<IMppsDataAccessorInterface>(creator.GetDataAccessorInstance(info)));
            Assert.Same(accessor, creator.GetPlugin());
            // A type the plug-in does not serve gives null.
            Assert.Null(accessor.QueryInterface<IPlatformAccessor>());
            Assert.Equal("1.0.0.0", accessor.GetVersion());
        }

        // WriteLog routes by kind and flags to the platform's log and standard log.
        [Fact]
        public void WriteLogReachesThePlatformLogs()
        {
            var log = new StringWriter();
            // The accessor is dropped at once, yet the static Platform.WriteLog writes to this log
            // after Initialize.
            new MppsDataAccessor { platform = new PlatformAccessor(log) }.Initialize();

            // Kind 1 goes to the error log. With kind 0, the third argument sends the line to the
            // info log and the standard log, and the fifth sends it to the debug log.
            Platform.WriteLog("failed here", 1);
            Platform.WriteLog("step one", 0, false, false, true);
            Platform.WriteLog("step two", 0, true);

            string text = log.ToString();
            Assert.Contains("[ERROR] failed here", text);
            Assert.Contains("[DEBUG] step one", text);
            Assert.Contains("[INFO] step two", text);
            // The standard log gets kind 0 and level Regular_SDS, with an empty code, in the
            // format PlatformAccessor.Log writes.
            Assert.Contains("[STANDARD Regular_SDS kind=0 code=] step two", text);
            // The kind-1 error line is not copied to the standard log.
            Assert.DoesNotContain("STANDARD Regular_SDS kind=1", text);
        }
    }
}
