using Dradevio.Platform.Frameworks.Datas;
using Dradevio.Platform.Frameworks.Infos;

namespace Dradevio.Consoles.DataAccessors.MppsDataAccessor
{
    /// <summary>
    /// MPPS operations that the host calls on the data-accessor instance.
    /// </summary>
    public interface IMppsDataAccessorInterface
    {
        MppsFuncDaResult Start();
        MppsFuncDaResult StartWatch();
        MppsFuncDaResult EndWatch();
        MppsFuncDaResult sendMPPS(out string strSopInstanceUid, DataSource PatientStudy,
                                  DataSource DetailCondision, MppsStatusType Type,
                                  out int nRet, out int nErrorCode, out string strErrorMessage, out string strDetailMessage);
        MppsFuncDaResult End();
        int RequstSytemEnd();
        Result GetDeviceInfo(out DataSource[] DeviceInfoList);
    }

    /// <summary>
    /// Result of an MPPS operation.
    /// </summary>
    public enum MppsFuncDaResult
    {
        SUCCESS,
        FAILURE,
        FAILURE_QUERY,
        TIMEOUT
    }

    /// <summary>
    /// MPPS message kind. sendMPPS drops the "MP_IS_" prefix of the name for the request kind and
    /// the status, so the names stay as spelled.
    /// </summary>
    public enum MppsStatusType
    {
        IN_PROGRESS,
        MP_IS_COMPLETED,
        MP_IS_DISCONTINUED,
        DISCONTINUED
    }
}
