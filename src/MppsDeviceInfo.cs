using Dradevio.Platform.Frameworks.Datas;

namespace Dradevio.Consoles.DataAccessors.Datas.Orders.Ris
{
    /// <summary>
    /// State of one connection channel of the MPPS service.
    /// </summary>
    public interface IMppsDeviceInfo
    {
        string ServiceType { get; set; }
        int CHNumber { get; set; }
        int DeviceStatus { get; set; }
        string ErrorCode { get; set; }
        bool Enabled { get; set; }
    }

    /// <summary>
    /// Device entry listed by GetDeviceInfo.
    /// </summary>
    public class MppsDeviceInfo : DataSource, IMppsDeviceInfo
    {
        public string ServiceType { get; set; }
        public int CHNumber { get; set; }
        public int DeviceStatus { get; set; }
        public string ErrorCode { get; set; }
        public bool Enabled { get; set; }
    }
}
