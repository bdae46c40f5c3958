/*
 * Checks login outcomes through the site and the mainlib.mainfunc helpers against the seeded
 * database. LoginTests belongs to the site collection and uses the running site. MainfuncTests has
 * no collection attribute and calls mainfunc directly, relying only on Site.Seed. Because
 * parallelization is disabled for the assembly, its reseeding never overlaps the site tests.
 */
using Xunit;

namespace Tests
{
    [Collection("site")]
    public class LoginTests
    {
        public LoginTests() { Site.Seed(); }

        [Fact]
        public void AdminWithPassword0000IsSentToSYS_MenuUser()
        {
            // Login defaults to admin with 0000, and a successful login lands on SYS_MenuUser.
            Browser browser = new Browser().Login();
            Assert.EndsWith("SYS_MenuUser.aspx?Sel=SYS_MenuUser", browser.Address);
            Assert.Contains("系統管理員", browser.Text);
        }

        /// <summary>
        /// Each row is one refused case: wrong password, empty account, and empty password. All of
        /// them must end back on Login.aspx.
        /// </summary>
        [Theory]
        [InlineData("admin", "1234")]
        [InlineData("", "0000")]
        [InlineData("admin", "")]
        public void WrongPasswordOrEmptyIdIsRefused(string userId, string password)
        {
            Browser browser = new Browser().Login(userId, password);
            Assert.EndsWith("Login.aspx", browser.Address);
            Assert.Contains("帳號或密碼錯誤", browser.Text);
        }
    }

    public class MainfuncTests
    {
        /// <summary>
        /// Used directly, without a Browser or HTTP.
        /// </summary>
        mainlib.mainfunc smf = new mainlib.mainfunc();

        public MainfuncTests() { Site.Seed(); }

        [Fact]
        public void CheckUserMenuCountsTheUsersMenusOfThatName()
        {
            Assert.Equal(1, smf.CheckUserMenu("admin", "SYS_MenuUser"));
            Assert.Equal(0, smf.CheckUserMenu("clerk", "SYS_MenuUser"));
            Assert.Equal(0, smf.CheckUserMenu("admin", "SYS_Dept"));
        }

        [Fact]
        public void GetCAPTCHAGivesTheStoredPasswordAndNothingForNoPassword()
        {
            using (dblib.NEWPMSEntities pms = new dblib.NEWPMSEntities())
            {
                // GetCAPTCHA of 0000 must equal admin's stored password, while a different input
                // must give a different result and an empty input an empty string.
                string stored = System.Linq.Enumerable.Single(pms.SYS_userdat, a => a.USER_ID == "admin").USER_PASSWD;
                Assert.Equal(stored, smf.GetCAPTCHA(new mainlib.WcfCAPTCHA() { PUBLICKEY = "CAPTCHA_KEY_PLACEHOLDER", MIXKEY = "0000" }));
            }
            Assert.NotEqual(smf.GetCAPTCHA(new mainlib.WcfCAPTCHA() { PUBLICKEY = "CAPTCHA_KEY_PLACEHOLDER", MIXKEY = "0001" }),
                            smf.GetCAPTCHA(new mainlib.WcfCAPTCHA() { PUBLICKEY = "CAPTCHA_KEY_PLACEHOLDER", MIXKEY = "0000" }));
            Assert.Equal("", smf.GetCAPTCHA(new mainlib.WcfCAPTCHA() { PUBLICKEY = "CAPTCHA_KEY_PLACEHOLDER", MIXKEY = "" }));
        }

        [Fact]
        public void CodesAreLookedUpByName()
        {
            // Codes map to names. An unknown store code such as S99 gives an empty name rather
            // than null.
            Assert.Equal("管理者", smf.GetSYS_USEDLEVEL("3"));
            Assert.Equal("否", smf.GetSYS_YNflag("N"));
            Assert.Equal("台北店", smf.GetPOS_NM_STORE(new dblib.cPOS_NM_STORE() { NO_STORE = "S01" }).NM_STORE);
            Assert.Equal("S02", smf.GetPOS_NO_STORE(new dblib.cPOS_NM_STORE() { NM_STORE = "台中店" }).NO_STORE);
            Assert.Equal("", smf.GetPOS_NM_STORE(new dblib.cPOS_NM_STORE() { NO_STORE = "S99" }).NM_STORE);
            dblib.cSYS_PROCDAT proc = smf.GetProcText("SYS_MenuUser");
            Assert.Equal("使用者權限", proc.PROC_TEXT);
            Assert.Equal("系統", proc.SYS_GROUP);
        }
    }
}
