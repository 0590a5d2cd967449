// Stand-in for the DICOM gateway's end helper: while a gateway stand-in runs, it leaves a stop
// file in its folder, where the gateway beside it looks for one and then exits.
if (System.Diagnostics.Process.GetProcessesByName("DicomGW").Length > 0)
{
    System.IO.File.WriteAllText("DicomGW.stop", "");
}
