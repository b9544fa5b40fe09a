/*
 * Tests the licence checks. The base library throws a database-connection message when it has
 * expired. Trial and expired licences are refused with different iReturn codes, and a near end
 * date gives a countdown message. An empty key is read as unregistered.
 */
using System;
using Us.Core.FrameWork;
using Us.Core.FrameWork.BrateBex;
using Us.Core.FrameWork.Resources;
using Xunit;

namespace Us.Core.FrameWork.BrateBex.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void Expired_base_library_refuses_to_run()
        {
            // It must be exactly Exception, carrying the resource message.
            var e = Assert.Throws<Exception>(() => UsEDate.UsIsRunSysInfo());
            Assert.Equal(KRF_Tools.BrateBex_DatabaseConnectionError, e.Message);
        }

        [Fact]
        public void Trial_licence_refuses()
        {
            // Registration type "1" is the trial type, which is refused with iReturn -1.
            var trial = new UserLicInfo { sWebRegtype = "1" };

            Assert.False(UsRDate.UsSoftRunCheck(trial));
            var info = UsRDate.UsSoftUserInfo(trial);
            Assert.Equal(-1, info.iReturn);
            Assert.Equal(KRF_Tools.BrateBex_TrialVersionLimitation, info.sMsg);
        }

        [Fact]
        public void Expired_licence_refuses_and_reminders_count_down()
        {
            // The key is a pipe-separated record whose end-date field, 2020-12-31, is in the past.
            var lic = UsRUserLicInfocs.GetKey("note|2|ip|mac|80|url|2020-01-01|2020-12-31|0|soft|tel|unit|1.0|10|2020-01-01");
            var run = true;

            // run is passed by ref and cleared when the licence has expired. Expired licences give
            // iReturn -3.
            UsRUserLicInfocs.RCheckUserInfo(ref run, ref lic);

            Assert.False(run);
            Assert.Equal(-3, UsRDate.UsSoftUserInfo(lic).iReturn);
            // With the end date 10 days away the result is -2, and the message shows the remaining
            // days.
            lic.sWebEnddate = DateTime.Now.AddDays(10).ToString("yyyy-MM-dd");
            var soon = UsRDate.UsSoftUserInfo(lic);
            Assert.Equal(-2, soon.iReturn);
            Assert.Contains("10", soon.sMsg);
        }

        [Fact]
        public void Empty_key_is_unregistered()
        {
            // An empty key gives registration type "3" and iReturn 0.
            var none = UsRUserLicInfocs.GetKey("");
            Assert.Equal("3", none.sWebRegtype);
            Assert.Equal(0, UsRDate.UsSoftUserInfo(none).iReturn);
        }
    }
}
