using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Dradevio.Consoles.DataAccessors.Datas.Orders;
using Dradevio.Consoles.DataAccessors.MppsDataAccessor;
using Dradevio.Platform.Frameworks.Datas;
using Xunit;

namespace MppsTests
{
    public class SendTests : Host
    {
        public SendTests()
        {
            // Each test starts the accessor first. Start loads the TugID table that maps a DICOM
            // tag such as 00100020 to a study key such as GPPS0030, which the requests are built
            // from.
            Accessor.Start();
        }

        /// <summary>
        /// Puts the exposure values under GPCS and GEPK keys and one detail under the list named
        /// ExposureConditionDetail. The modification flag GPCS0007 is set only when one is given,
        /// so null leaves the key absent.
        /// </summary>
        private static ExposureConditionIndex Exposure(string protocol, string modificationFlag, bool taken)
        {
            var detail = new ExposureConditionDetail
            {
                EXIexpdst1 = 1000, EXXInFaceDistance = 900, EXIexpvlt = 80, EXIexpcrnt = 250, EXIexpmas = 10,
                XRIexpuam = 10000, EXRxexpcrntu = 1, EXIexptime = 40, EXRflttype = "NONE", EXRfltmtl = "AL",
                OPDoutdvs = ImageOutputDevice.BLUEFILM
            };
            detail.OutputCondition.opdp_1.OPDcopy = 2;
            // Image size 4 is what ConvertFilmSizeID turns into 14INX17IN, which is checked under
            // tag 20100050.
            detail.OutputCondition.opdp_1.OPDimgsz = 4;
            detail.SetValue("GPCS0014", "12");
            var exposure = new ExposureConditionIndex { IsTakenPicture = taken };
            exposure.SetValue("GPCS0001", protocol);
            exposure.SetValue("GPCS0003", "XR_" + protocol);
            exposure.SetValue("GPCS0004", protocol + " view");
            exposure.SetValue("GPCS0006", "99LOCAL");
            exposure.SetValue("GEPK0003", "P002");
            // The UID ends in the protocol's length: PA gives 1.2.3.4.2, the value looked for
            // under 00081155, while LAT and AP both give 1.2.3.4.3.
            exposure.SetValue("GEPK0010", "1.2.3.4." + protocol.Length);
            if (modificationFlag != null)
            {
                exposure.SetValue("GPCS0007", modificationFlag);
            }
            exposure.Lists.Add(new DataSourceList { Name = "ExposureConditionDetail", Items = { detail } });
            return exposure;
        }

        /// <summary>
        /// The PA exposure's flag is the parameter, so a test can leave it out; LAT has flag 1 and
        /// AP, the untaken one, has flag 0. Dates come with dashes and the time with colons, for
        /// the accessor to turn into DICOM forms: 1970-01-02 becomes 19700102.
        /// </summary>
        private static DataSource Study(string firstModificationFlag = "0")
        {
            ExposureConditionIndex[] exposures = { Exposure("PA", firstModificationFlag, true), Exposure("LAT", "1", true), Exposure("AP", "0", false) };
            var study = new DataSource();
            study.SetValue("GPPS0030", "P0001");
            study.SetValue("GPPS0033", "DOE^JOHN");
            study.SetValue("GPPS0036", "1970-01-02");
            study.SetValue("GPPS0037", "M");
            study.SetValue("GPPS0043", "2024-05-06");
            study.SetValue("GPPS0044", "09:30:00");
            // The first series holds the two taken exposures and the second holds only the untaken
            // AP.
            var first = new Series { expIndexList = { exposures[0], exposures[1] } };
            first.SetValue("GPSE0001", "1.2.3.1");
            var second = new Series { expIndexList = { exposures[2] } };
            second.SetValue("GPSE0001", "1.2.3.2");
            study.Lists.Add(new DataSourceList { Name = "Series", Items = { first, second } });
            study.Lists.Add(new DataSourceList { Name = "ExposureConditionIndex", Items = { exposures[0], exposures[1], exposures[2] } });
            return study;
        }

        /// <summary>
        /// Passes no detail condition and drops the error code, the error message and the detail
        /// text.
        /// </summary>
        private MppsFuncDaResult Send(DataSource study, MppsStatusType type, out string uid, out int nRet)
        {
            return Accessor.sendMPPS(out uid, study, null, type, out nRet, out _, out _, out _);
        }

        /// <summary>
        /// Treats the request file whose path sorts last as the newest. Returns its raw text for
        /// string checks on tags, and its deserialized QueueRoot for checks on the tree.
        /// </summary>
        private static QueueRoot LastRequest(out string text)
        {
            string path = Directory.GetFiles(MppsDataAccessor.ScuReqFolder).OrderBy(p => p).Last();
            text = File.ReadAllText(path);
            using (var reader = new StringReader(text))
            {
                return (QueueRoot)new XmlSerializer(typeof(QueueRoot)).Deserialize(reader);
            }
        }

        // N-CREATE from the study, then N-SET with the start's UID.
        [Fact]
        public void StartThenCompletionAndDiscontinuation()
        {
            DataSource study = Study();

            Assert.Equal(MppsFuncDaResult.SUCCESS, Send(study, MppsStatusType.IN_PROGRESS, out string uid, out int nRet));
            Assert.Equal(0, nRet);
            Assert.StartsWith("1.2.392.200036.9107.307.1001.", uid);
            QueueRoot request = LastRequest(out string text);
            Assert.Contains("<tag id=\"00100020\">P0001</tag>", text);
            // The name is sent in DICOM person-name form, with empty ideographic and phonetic
            // groups after the two = signs.
            Assert.Contains("<tag id=\"00100010\">DOE^JOHN==</tag>", text);
            Assert.Contains("<tag id=\"00100030\">19700102</tag>", text);
            Assert.Contains("<tag id=\"00400252\">IN PROGRESS</tag>", text);
            // LAT carries modification flag 1, so its code comes from the code table, not from its
            // own GPCS0003 value XR_LAT.
            Assert.Contains("<tag id=\"00080100\">XR_CHEST_LAT</tag>", text);
            Assert.Equal(2, request.InfoGroup[1].InfoGroup[1].tagArray[0].itemListArray.Length);
            Assert.Contains("<tag id=\"00081155\">1.2.3.4.2</tag>", text);
            // The dose sequence holds two items, while the study has three exposures of which only
            // two are taken.
            Assert.Equal(2, request.InfoGroup[2].tagArray.Single(t => t.id == "0040030E").itemListArray.Length);
            Assert.Contains("<tag id=\"20100050\">14INX17IN</tag>", text);

            study.SetValue("GPPS0080", uid);
            Assert.Equal(MppsFuncDaResult.SUCCESS, Send(study, MppsStatusType.MP_IS_COMPLETED, out _, out nRet));
            Assert.Equal("COMPLETED", LastRequest(out text).CommonInfo.mpps_type);
            Assert.Contains("<tag id=\"00001000\">" + uid + "</tag>", text);
            // Both discontinuation kinds produce the same request.
            foreach (MppsStatusType type in new[] { MppsStatusType.MP_IS_DISCONTINUED, MppsStatusType.DISCONTINUED })
            {
                Assert.Equal(MppsFuncDaResult.SUCCESS, Send(study, type, out _, out nRet));
                Assert.Equal("DISCONTINUED", LastRequest(out text).CommonInfo.mpps_type);
                Assert.Contains("<tag id=\"00400252\">DISCONTINUED</tag>", text);
            }
        }

        [Fact]
        public void ExposureWithoutModificationFlagIsSent()
        {
            // With GPCS0007 absent on the PA exposure, the request is still made and answered.
            Assert.Equal(MppsFuncDaResult.SUCCESS, Send(Study(null), MppsStatusType.IN_PROGRESS, out _, out int nRet));
            Assert.Equal(0, nRet);
        }

        // A short row in the conversion table is passed over, and each exposure of a modified
        // protocol gets its code, however the host holds the protocol's value.
        [Fact]
        public void ModifiedProtocolIsLookedUpForEachOfItsExposures()
        {
            string table = Path.GetTempFileName();
            // The first row has only two fields; ReadRisMwm2ExpDicom still gives 0, and the second
            // row is used for the rest of this test.
            File.WriteAllText(table, "99LOCAL,XR_SHORT\n99LOCAL,XR_CHEST_LAT,Chest lateral,CHEST,P002\n");
            Assert.Equal(0, Accessor.ReadRisMwm2ExpDicom(table));
            File.Delete(table);
            DataSource study = Study();
            // new string gives a separate instance equal to "LAT", so a lookup that matched by
            // reference would miss this fourth exposure.
            study.GetDataSourceList("ExposureConditionIndex").Add(Exposure(new string("LAT".ToCharArray()), "1", true));

            Assert.Equal(MppsFuncDaResult.SUCCESS, Send(study, MppsStatusType.IN_PROGRESS, out _, out _));
            itemListClass[] protocols = LastRequest(out _).InfoGroup[1].InfoGroup[0].tagArray[0].itemListArray;
            // Exactly two entries must carry the table's code in their second tag: the original
            // LAT and the added one. The ?. operators count null entries as no match.
            Assert.Equal(2, protocols.Count(item => item?.tagArray[1]?.tag == "XR_CHEST_LAT"));
        }

        // A connection status gives nRet 1, a data error marks the channel until a good reply.
        [Fact]
        public void GatewayErrorsAreReportedOnTheDevice()
        {
            // The first device channel, the same object whose ValueChanged a host listens to.
            var device = Accessor.DaEntitys[0];
            int notices = 0;
            device.ValueChanged += (sender, e) => notices++;

            device.Enabled = false;
            Assert.Equal(MppsFuncDaResult.FAILURE_QUERY, Send(Study(), MppsStatusType.IN_PROGRESS, out _, out int nRet));
            Assert.Equal(1, nRet);
            device.Enabled = true;

            Assert.Equal(MppsFuncDaResult.FAILURE_QUERY, Send(Study(), MppsStatusType.MP_IS_COMPLETED, out _, out nRet));
            Assert.Equal(2, nRet);
            Assert.Equal(255, device.DeviceStatus);
            Assert.NotNull(device.ErrorCode);
            Assert.Contains("event 0110", Log.ToString());

            // A good reply clears the mark: status 1 and no error code. Over the whole test
            // ValueChanged fires twice in all.
            Assert.Equal(MppsFuncDaResult.SUCCESS, Send(Study(), MppsStatusType.IN_PROGRESS, out _, out nRet));
            Assert.Equal(1, device.DeviceStatus);
            Assert.Null(device.ErrorCode);
            Assert.Equal(2, notices);
        }

        [Fact]
        public void NoReplyInTimeIsATimeout()
        {
            // With the running gateway ended and a gateway path that leads to no program, no reply
            // comes. The accessor waits out its timeout, returns TIMEOUT with nRet 1 and publishes
            // event 35522.
            Accessor.End();
            MppsDataAccessor.DicomGwexePath = "NoGateway";

            Assert.Equal(MppsFuncDaResult.TIMEOUT, Send(Study(), MppsStatusType.IN_PROGRESS, out _, out int nRet));
            Assert.Equal(1, nRet);
            Assert.Contains("event 35522", Log.ToString());
        }

        // Without the Affected SOP Instance UID flag, the UID comes from the gateway's reply.
        [Fact]
        public void UidComesFromTheReplyWhenTheAccessorMakesNone()
        {
            MppsDataAccessor.bAffectedSOPInstanceUID = "0";

            Assert.Equal(MppsFuncDaResult.SUCCESS, Send(Study(), MppsStatusType.IN_PROGRESS, out string uid, out _));
            Assert.StartsWith("2.25.", uid);
        }
    }
}
