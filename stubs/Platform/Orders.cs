// Stand-in for the host's order data classes: a series, an exposure and its detail.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Dradevio.Platform.Frameworks.Datas;

namespace Dradevio.Consoles.DataAccessors.Datas.Orders
{
    public class Series : DataSource
    {
        [XmlElement("Exposure", typeof(ExposureConditionIndex))]
        public List<DataSource> expIndexList = new List<DataSource>();
    }

    public class ExposureConditionIndex : DataSource
    {
        public bool IsTakenPicture;
    }

    public class ExposureConditionDetail : DataSource
    {
        public int EXIexpdst1;
        public int EXXInFaceDistance;
        public double EXIexpvlt;
        public double? EXIexpcrnt;
        public double? EXIexpmas;
        public double? XRIexpuam;
        public int EXRxexpcrntu;
        public double? EXIexptime;
        public string EXRflttype;
        public string EXRfltmtl;
        public ImageOutputDevice OPDoutdvs;
        public OutputConditionInfo OutputCondition = new OutputConditionInfo();

        /// <summary>
        /// The print parameters of the output condition.
        /// </summary>
        public OutputPrintParameter opdp_1
        {
            get { return OutputCondition.opdp_1; }
        }
    }

    public class OutputConditionInfo
    {
        public OutputPrintParameter opdp_1 = new OutputPrintParameter();
    }

    public class OutputPrintParameter
    {
        public short OPDcopy;
        public short OPDimgsz;
    }

    [Flags]
    public enum ImageOutputDevice
    {
        BLUEFILM = 1
    }
}
