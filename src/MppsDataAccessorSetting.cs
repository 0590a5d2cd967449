/*
 * Holds the plug-in's settings as XmlSerializer reads them from MppsDataAccessorSetting.xml. Every
 * value, the timeout and the flags included, stays a string, so each reader of a field parses it.
 */
using System;

namespace Dradevio.Consoles.DataAccessors.Settings.MppsDataAccessor
{
    /// <summary>
    /// Settings read from MppsDataAccessorSetting.xml.
    /// </summary>
    [Serializable()]
    public class MppsDataAccessorSetting
    {
        public string ScuReqFolder;
        public string ScuResFolder;
        public string nTimeOut;
        public string AppEntityTitle;
        public string Modality;
        public string DicomGwexePath;
        public string DicomGwEndexePath;
        public string ShotDetailInfoSendFlg;
        public string bAffectedSOPInstanceUID;
        public string bSOPInstanceUID;
        public string TugIdfilePath;
        public string SerialNo;
        public string RisCodeTablePath;
        public string ChannelLock;
    }
}
