// Example host: plays the host platform's part for the MPPS plug-in. It loads the plug-in, starts
// it, sends MPPS for the study in the file named by the first argument, once for each MPPS type
// named by the next arguments, lists the devices and ends the plug-in.
// Usage: MppsHost <study.xml> [IN_PROGRESS|MP_IS_COMPLETED|MP_IS_DISCONTINUED|DISCONTINUED]...
using System;
using System.IO;
using System.Xml.Serialization;
using Dradevio.Consoles.DataAccessors.Datas.Orders.Ris;
using Dradevio.Consoles.DataAccessors.MppsDataAccessor;
using Dradevio.Platform.Frameworks.Creators;
using Dradevio.Platform.Frameworks.Datas;
using Dradevio.Platform.Frameworks.Infos;

string studyPath = System.IO.Path.GetFullPath(args[0]);
Directory.SetCurrentDirectory(AppContext.BaseDirectory);
string logPath = System.IO.Path.GetFullPath("MppsHost.log");
using var log = new StreamWriter(logPath);
Console.WriteLine("Platform log: " + logPath);

var plugin = new MppsDataAccessor { platform = new PlatformAccessor(log) };
plugin.Initialize();
plugin.InitializeEnd();
IDataAccessorCreator creator = plugin.QueryInterface<IDataAccessorCreator>();
DataAccessorInstanceInfo info = creator.GetDataAccessorInstanceInfoList()[0];
var mpps = (IMppsDataAccessorInterface)creator.GetDataAccessorInstance(info);
Console.WriteLine("Start: " + mpps.Start());

DataSource study;
using (FileStream stream = File.OpenRead(studyPath))
{
    study = (DataSource)new XmlSerializer(typeof(DataSource)).Deserialize(stream);
}
for (int i = 1; i < args.Length; i++)
{
    MppsStatusType type = Enum.Parse<MppsStatusType>(args[i]);
    MppsFuncDaResult result = mpps.sendMPPS(out string uid, study, null, type, out int nRet, out int errorCode, out string errorMessage, out _);
    Console.WriteLine("{0}: {1} nRet={2} error={3} [{4}] SOP Instance UID={5}", type, result, nRet, errorCode, errorMessage, uid);
    if (type == MppsStatusType.IN_PROGRESS)
    {
        study.SetValue("GPPS0080", uid);
    }
}

mpps.GetDeviceInfo(out DataSource[] devices);
foreach (IMppsDeviceInfo device in devices)
{
    Console.WriteLine("Device {0} channel {1}: enabled={2} status={3}", device.ServiceType, device.CHNumber, device.Enabled, device.DeviceStatus);
}
mpps.End();
