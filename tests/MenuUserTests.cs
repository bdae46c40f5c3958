/*
 * Exercises SYS_MenuUser.aspx, where the grid lists users and an expanded row shows and grants
 * that user's menus. Each test logs in, drives the grid with FILTER, EXPAND or combo postbacks,
 * and reads the rendered text or alert. The constructor's reseeding gives every test admin holding
 * this menu and clerk without it.
 */
using System.Collections.Generic;
using Xunit;

namespace Tests
{
    /// <summary>SYS_MenuUser.aspx: open, list, filter, show and grant menus (rows: 0 admin, 1 clerk).</summary>
    [Collection("site")]
    public class MenuUserTests
    {
        Browser browser = new Browser();

        public MenuUserTests() { Site.Seed(); }

        [Fact]
        public void UserWithoutTheMenuIsSentToMainPage()
        {
            // Logs in as clerk with the default 0000. Clerk has no SYS_MenuUser grant, so it is
            // sent to MainPage instead.
            Assert.EndsWith("MainPage.aspx?Sel=SYS_MenuUser", browser.Login("clerk").Address);
        }

        [Fact]
        public void UsersAreListedWithNamesForCodes()
        {
            string text = browser.Login().Text;
            // Codes in each row appear as names for level, store and flag, and the client list
            // ends with a comma.
            Assert.Contains("admin 系統管理員 D01 管理者 台北店 否 總店LINE,分店LINE,", text);
            Assert.Contains("clerk 門市人員 D02 一般 台中店 否", text);
        }

        [Fact]
        public void StoreFilterShowsOnlyThatStoresUsers()
        {
            browser.Login();
            // The option's value is the filter expression itself, HTML-encoded in the page.
            // Posting it raw as FILTER narrows the grid, and an empty FILTER restores it.
            Assert.Contains("<option value=\"[NO_STORE] = &#39;S02&#39;\">台中店</option>", browser.Html);
            string text = browser.Post(null, "ASPxGridView1", "FILTER|[NO_STORE] = 'S02'").Text;
            Assert.Contains("clerk", text);
            Assert.DoesNotContain("系統管理員", text);
            Assert.Contains("系統管理員", browser.Post(null, "ASPxGridView1", "FILTER|").Text);
        }

        [Fact]
        public void ExpandedUserShowsItsMenus()
        {
            string text = browser.Login().Post(null, "ASPxGridView1", "EXPAND|0").Text;
            Assert.Contains("SYS_MenuUser 使用者權限 系統", text);
        }

        [Fact]
        public void MenuIsGrantedOnceAndOnlyWhenChosen()
        {
            browser.Login().Post(null, "ASPxGridView1", "EXPAND|1");
            string combo = browser.Name("ASPxComboBox3");
            // With nothing chosen, the grant is refused. Choosing SYS_Dept grants it once, a
            // second grant reports that it exists, and the database count stays at 1.
            Assert.Equal("請先選取作業名稱", browser.Post(null, combo).Alert);
            var chosen = new Dictionary<string, string>() { { combo, "SYS_Dept" } };
            Assert.Equal("新增作業成功", browser.Post(chosen, combo).Alert);
            Assert.Contains("SYS_Dept 部門資料 系統", browser.Text);
            Assert.Equal("作業已存在 (SYS_Dept)", browser.Post(chosen, combo).Alert);
            Assert.Equal(1, new mainlib.mainfunc().CheckUserMenu("clerk", "SYS_Dept"));
        }
    }
}
