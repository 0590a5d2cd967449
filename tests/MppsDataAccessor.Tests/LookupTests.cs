using Dradevio.Consoles.DataAccessors.MppsDataAccessor;
using Xunit;

namespace MppsTests
{
    public class LookupTests : Host
    {
        // The DB code and VR of a tag come from the TugID table that Start loads.
        [Fact]
        public void TagLookupGivesDbCodeAndVr()
        {
            Accessor.Start();

            Assert.Equal(new[] { "GPPS0030" }, Accessor.TagCode2Dbcode("00100020", out string type));
            Assert.Equal("LO", type);
        }

        // The gateway's status rule: "0000" succeeds, a connection code gives 1, any other code 2.
        [Fact]
        public void StatusCheckSortsConnectionAndDataErrors()
        {
            Accessor.Start();

            Assert.Equal(0, Accessor.StatusChk("0000"));
            Assert.Equal(1, Accessor.StatusChk("37681"));
            Assert.Equal(2, Accessor.StatusChk("0110"));
        }

        [Fact]
        public void ValuesConvertToDicomForms()
        {
            Assert.Equal("20240506", Accessor.ConvertDate("2024-05-06"));
            Assert.Equal("", Accessor.ConvertDate("06/05/2024"));
            Assert.Equal("093000", Accessor.ConvertTime("0930"));
            Assert.Equal("", Accessor.ConvertTime("9.30am"));
            Assert.Equal("14INX17IN", Accessor.ConvertFilmSizeID(4));
            Assert.Equal("", Accessor.ConvertFilmSizeID(11));
        }

        // Requests made within one second get distinct names.
        [Fact]
        public void QueueFileNamesCountUpWithinOneSecond()
        {
            Assert.NotEqual(Accessor.CreateQueFileName("SCP"), Accessor.CreateQueFileName("SCP"));
        }
    }
}
