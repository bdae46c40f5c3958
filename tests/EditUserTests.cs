/*
 * Drives the ASPxGridView1 edit form through Browser postbacks and checks each outcome against the
 * user rows that User reads from the database. Each test logs in as admin and opens the form with
 * a NEW, EDIT or DELETE grid argument. Field values are then posted through Update, which sends
 * the UPDATE command. Password runs a plain password through smf.GetCAPTCHA, so the test can
 * compare it with the stored USER_PASSWD. The constructor reseeds before every test, so each test
 * starts from the admin and clerk rows.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>ASPxGridView1's edit form: add, edit, delete users and set a photo (rows: 0 admin, 1 clerk).</summary>
    [Collection("site")]
    public class EditUserTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh Browser with its
        /// own cookies and last page, which Update and Name read.
        /// </summary>
        Browser browser = new Browser();
        mainlib.mainfunc smf = new mainlib.mainfunc();

        public EditUserTests() { Site.Seed(); }

        /// <summary>
        /// Opens a new context on each call, so it sees what the site has just written. It returns
        /// null when no row matches, which the delete test relies on, and throws if two rows share
        /// the id.
        /// </summary>
        static dblib.SYS_userdat User(string userId)
        {
            using (dblib.NEWPMSEntities pms = new dblib.NEWPMSEntities())
            {
                return pms.SYS_userdat.SingleOrDefault(a => a.USER_ID == userId);
            }
        }

        string Password(string password)
        {
            return smf.GetCAPTCHA(new mainlib.WcfCAPTCHA() { PUBLICKEY = "CAPTCHA_KEY_PLACEHOLDER", MIXKEY = password });
        }

        /// <summary>
        /// Takes name/value pairs. A name starting with ASPxGridView1 is posted as given, and any
        /// other name is resolved through browser.Name on the current page. For example,
        /// Update("cbUSER_PREM", "2") posts the full posted name of cbUSER_PREM with value 2. An
        /// odd count throws at values[i + 1]. With no pairs, only the fields already on the page
        /// are sent.
        /// </summary>
        Browser Update(params string[] values)
        {
            var posted = new Dictionary<string, string>();
            for (int i = 0; i < values.Length; i += 2)
            {
                posted[values[i].StartsWith("ASPxGridView1") ? values[i] : browser.Name(values[i])] = values[i + 1];
            }
            return browser.Post(posted, "ASPxGridView1", "UPDATE");
        }

        [Fact]
        public void NewUserIsValidatedThenStored()
        {
            var fields = browser.Login().Post(null, "ASPxGridView1", "NEW").Fields();
            Assert.Equal("0000", fields["ASPxGridView1$ed1"]);
            Assert.Equal("S01", fields[browser.Name("cbNO_STORE")]);
            Assert.Equal("1", fields[browser.Name("cbUSER_PREM")]);

            // Posting the empty new form must be refused, with both account and name flagged.
            Assert.Contains("新增錯誤(帳號)(名稱)", Update().Text);
            Assert.Contains("請輸入帳號", browser.Text);
            Assert.Contains("帳號admin已存在", Update("ASPxGridView1$ed0", "admin", "ASPxGridView1$ed2", "X").Text);

            // Password and department are not posted, so the asserts below check the values the
            // site fills in: the default 0000 and D01.
            Update("ASPxGridView1$ed0", "u1", "ASPxGridView1$ed2", "新人", "cbNO_STORE", "S02", "cbCANCEL", "Y",
                   "ASPxGridView1$ceditClient_ID$ASPxCheckBoxList1$1", "L02");
            dblib.SYS_userdat user = User("u1");
            Assert.Equal(Password("0000"), user.USER_PASSWD);
            Assert.Equal("系統管理員", user.CREATE_ID);
            Assert.Equal("S02", user.NO_STORE);
            Assert.Equal("Y", user.CANCEL);
            Assert.Equal("D01", user.USER_DEPT);
            Assert.Equal("L02,", user.Client_ID);
            // Allows up to five minutes either way between the site's timestamp and the test
            // clock.
            Assert.True(System.Math.Abs((System.DateTime.Now - user.CREATE_DT).TotalMinutes) < 5);
        }

        [Fact]
        public void EditedUserKeepsWhatIsNotChanged()
        {
            // EDIT|1 opens the second grid row, clerk. When editing, the account box must be
            // read-only.
            browser.Login().Post(null, "ASPxGridView1", "EDIT|1");
            Assert.Contains("readonly=\"ReadOnly\" name=\"ASPxGridView1$ed0\"", browser.Html);
            Assert.Contains("修改錯誤(密碼)(名稱)", Update("ASPxGridView1$ed1", "", "ASPxGridView1$ed2", "").Text);

            // Each change starts from a newly opened edit form of row 1.
            browser.Post(null, "ASPxGridView1", "EDIT|1");
            Update("ASPxGridView1$ed2", "改名", "cbUSER_PREM", "2");
            dblib.SYS_userdat user = User("clerk");
            Assert.Equal("改名", user.USER_NAME);
            // The password left as shown keeps the stored value, and CREATE_ID is not replaced by
            // the editor's id.
            Assert.Equal(Password("0000"), user.USER_PASSWD);
            Assert.Equal(2, user.USER_PREM);
            Assert.Equal("admin", user.CREATE_ID);

            browser.Post(null, "ASPxGridView1", "EDIT|1");
            Update("ASPxGridView1$ed1", "1234");
            Assert.Equal(Password("1234"), User("clerk").USER_PASSWD);
        }

        [Fact]
        public void DeletedUserLosesItsMenus()
        {
            // Deleting row 0 (admin) must remove the user and its menu grants while leaving clerk.
            browser.Login().Post(null, "ASPxGridView1", "DELETE|0");
            Assert.Null(User("admin"));
            Assert.Equal(0, smf.CheckUserMenu("admin", "SYS_MenuUser"));
            Assert.NotNull(User("clerk"));
        }

        [Fact]
        public void PhotoIsUploadedThenSet()
        {
            browser.Login().Post(null, "ASPxGridView1", "EDIT|1");
            // Uploading with no file and updating with nothing uploaded each give their own alert.
            Assert.Equal("請先讀取檔案。", browser.Post(new Dictionary<string, string>() { { "btnFileUpload", "上傳" } }).Alert);
            Assert.Equal("請先上傳圖片。", browser.Post(new Dictionary<string, string>() { { "ASPxButton2", "更新" } }).Alert);

            // A non-image file name is refused and nothing is written under src/image/user.
            Assert.Equal("請上傳圖片檔。", browser.Post(new Dictionary<string, string>() { { "btnFileUpload", "上傳" } }, file: "notes.txt").Alert);
            Assert.False(File.Exists(Path.Combine(Site.Root, "src/image/user/notes.txt")));

            string saved = Path.Combine(Site.Root, "src/image/user/test-clerk.jpg");
            // Removes any existing copy, so that File.Exists below proves this upload wrote the
            // file.
            File.Delete(saved);
            Assert.Equal("上傳成功。", browser.Post(new Dictionary<string, string>() { { "btnFileUpload", "上傳" } }, file: "test-clerk.jpg").Alert);
            Assert.True(File.Exists(saved));
            Assert.Equal("異動完成。", browser.Post(new Dictionary<string, string>() { { "ASPxButton2", "更新" } }).Alert);
            Assert.Equal("test-clerk.jpg", User("clerk").IMG);
            Assert.Contains("src=\"image/user/test-clerk.jpg\"", browser.Html);
            File.Delete(saved);
        }
    }
}
