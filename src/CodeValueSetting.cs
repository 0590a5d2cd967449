using System;
using System.Xml.Serialization;

namespace Dradevio.Consoles.DataAccessors.MppsDataAccessor
{
    /// <summary>
    /// Setting information of Dicom tag.
    /// </summary>
    [Serializable()]
    public class CodeValueSetting
    {
        /// <summary>
        /// Dicom Tag Definition.
        /// </summary>
        public String CodeValueAdjust;

    }
}
