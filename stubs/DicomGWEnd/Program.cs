// Stand-in for the DICOM gateway's end helper: it leaves a stop file in its folder that names the
// running gateway stand-ins; each of them that finds its own process id there exits.
using System.Diagnostics;
using System.IO;
using System.Linq;

File.WriteAllLines("DicomGW.stop", Process.GetProcessesByName("DicomGW").Select(p => p.Id.ToString()));
