// Stand-in for the maker's DICOM gateway. The real gateway relays each MPPS request to the RIS;
// this one answers each request file itself, with a reply file in the form the plug-in reads.
// It runs in its own folder, beside the host's settings, until the end helper names it in a stop file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Dradevio.Consoles.DataAccessors.MppsDataAccessor;
using Dradevio.Consoles.DataAccessors.Settings.MppsDataAccessor;

const string StopFile = "DicomGW.stop";
MppsDataAccessorSetting setting;
using (FileStream stream = File.OpenRead("Platform/Applications/Plugins/DataAccessors/MppsDataAccessor/MppsDataAccessorSetting.xml"))
{
    setting = (MppsDataAccessorSetting)new XmlSerializer(typeof(MppsDataAccessorSetting)).Deserialize(stream);
}
var serializer = new XmlSerializer(typeof(QueueRoot));
var answered = new HashSet<string>();

string processId = Environment.ProcessId.ToString();

while (!(File.Exists(StopFile) && File.ReadAllLines(StopFile).Contains(processId)))
{
    foreach (string requestPath in Directory.GetFiles(setting.ScuReqFolder, "MppsScu_*_Request_*.txt"))
    {
        string name = System.IO.Path.GetFileName(requestPath);
        if (answered.Contains(name))
        {
            continue;
        }
        QueueRoot request;
        try
        {
            using (FileStream stream = File.OpenRead(requestPath))
            {
                request = (QueueRoot)serializer.Deserialize(stream);
            }
        }
        catch (Exception)
        {
            // The plug-in may still be writing it: read it on a later pass.
            continue;
        }

        tagClass[] tags = request.InfoGroup?.FirstOrDefault(g => g?.type == "MPPS_REQ")?.tagArray ?? new tagClass[0];
        string uid = tags.FirstOrDefault(t => t?.id == "00001000")?.tag;
        string status = "0000";
        string message = "";
        if (string.IsNullOrEmpty(request.CommonInfo.target))
        {
            status = "37352";
            message = "no channel is enabled";
        }
        else if (tags.Any(t => t?.id == "00400252" && t.tag == "IN PROGRESS"))
        {
            uid ??= "2.25." + new BigInteger(Guid.NewGuid().ToByteArray(), isUnsigned: true);
        }
        else if (string.IsNullOrEmpty(uid))
        {
            status = "0110";
            message = "no SOP Instance UID for N-SET";
        }

        var reply = new QueueRoot
        {
            datetime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
            sqnum = request.sqnum,
            type = "MPPS-SCU-RES",
            CommonInfo = new CommonInfoClass
            {
                mpps_type = request.CommonInfo.mpps_type,
                target = request.CommonInfo.target,
                status = status,
                err_code = status,
                err_message = message
            },
            InfoGroup = new[] { new InfoGroupClass { type = "MPPS_REQ", tagArray = new[] { new tagClass { id = "00001000", tag = uid } } } }
        };
        string replyPath = System.IO.Path.Combine(setting.ScuResFolder, name.Replace("Request", "Response"));
        using (XmlWriter writer = XmlWriter.Create(replyPath + ".tmp"))
        {
            serializer.Serialize(writer, reply);
        }
        File.Move(replyPath + ".tmp", replyPath, true);
        answered.Add(name);
        Console.WriteLine("DicomGW: {0} {1} answered with status {2}", name, request.CommonInfo.mpps_type, status);
    }
    Thread.Sleep(100);
}
