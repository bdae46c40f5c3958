/*
 * Sets up the shared environment. The Site fixture reseeds the database, starts site.sh on port
 * 8090 in its own session, waits until Login.aspx answers, and kills that process group on
 * dispose. Classes in the site collection share one Site, and assembly-wide non-parallel runs keep
 * tests from overlapping on the one database. Browser plays a browser against the site: it keeps
 * cookies and rebuilds each postback from the last page's inputs and selects. A Get or Login must
 * therefore come before any Post.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Reseeds the database and serves the site (site.sh) on 127.0.0.1:8090 for the tests.</summary>
    public class Site : IDisposable
    {
        public const string Url = "http://127.0.0.1:8090/";
        /// <summary>
        /// Found once by walking up from the test binaries' folder to the first folder holding
        /// site.sh. All scripts run there, and uploaded files are checked under it.
        /// </summary>
        public static readonly string Root = FindRoot();
        Process site;

        public Site()
        {
            Seed();
            // setsid starts the site in a new session, making its process id also its group id,
            // which Dispose uses to signal the site's whole process group.
            site = Run("setsid", "bash site.sh", wait: false);
            // Polls about once a second, up to 120 times. If the site never answers, construction
            // still finishes and the first request fails.
            for (int i = 0; i < 120 && !Answers(); i++)
            {
                Thread.Sleep(1000);
            }
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "site.sh")))
            {
                // TrimEnd drops a trailing slash, so GetDirectoryName returns the parent rather
                // than the same folder.
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }

        static Process Run(string file, string arguments, bool wait = true)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments) { WorkingDirectory = Root, UseShellExecute = false };
            // Every child process gets PORT=8090, matching Url.
            info.EnvironmentVariables["PORT"] = "8090";
            Process process = Process.Start(info);
            if (wait)
            {
                process.WaitForExit();
            }
            return process;
        }

        public static void Seed()
        {
            // Blocks until db/setup exits and fails the calling test or fixture on any non-zero
            // exit code.
            Assert.Equal(0, Run("bash", "db/setup").ExitCode);
        }

        static bool Answers()
        {
            try
            {
                using (HttpClient http = new HttpClient())
                {
                    // Any exception, such as a refused connection, counts as not answering.
                    return http.GetAsync(Url + "Login.aspx").Result.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // The minus before the id, placed after --, makes kill signal the process group whose
            // id is the site's pid.
            Run("kill", "-TERM -- -" + site.Id);
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<Site> { }

    /// <summary>A browser's part: keeps the cookies, posts the form back with its fields as a browser would.</summary>
    public class Browser
    {
        /// <summary>
        /// The handler's CookieContainer keeps the session cookie across all requests of this
        /// Browser.
        /// </summary>
        HttpClient http = new HttpClient(new HttpClientHandler() { CookieContainer = new CookieContainer() });
        public string Address;
        public string Html;

        public Browser Get(string path)
        {
            return Read(http.GetAsync(Site.Url + path).Result);
        }

        /// <summary>
        /// Starts from the current page's Fields, overrides them with values, and sets the two
        /// event fields a postback script would set. Null values are dropped, and the result is
        /// posted as multipart to Address, so a page must be loaded first. For example, Post(null,
        /// "ASPxGridView1", "EDIT|1") resends every field and targets the grid with EDIT|1.
        /// </summary>
        public Browser Post(Dictionary<string, string> values = null, string target = "", string argument = "", string file = null)
        {
            Dictionary<string, string> fields = Fields();
            foreach (var value in values ?? new Dictionary<string, string>())
            {
                fields[value.Key] = value.Value;
            }
            fields["__EVENTTARGET"] = target;
            fields["__EVENTARGUMENT"] = argument;
            MultipartFormDataContent content = new MultipartFormDataContent();
            foreach (var field in fields.Where(f => f.Value != null))
            {
                content.Add(new StringContent(field.Value), field.Key);
            }
            if (file != null)
            {
                // The body is always the same four bytes, so only the file name varies between
                // uploads.
                content.Add(new ByteArrayContent(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }), "FileUpload1", file);
            }
            return Read(http.PostAsync(Address, content).Result);
        }

        Browser Read(HttpResponseMessage response)
        {
            // Any status other than 200 fails the test. Address takes the final URI after
            // redirects, so later posts go to the page that answered.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Address = response.RequestMessage.RequestUri.ToString();
            Html = response.Content.ReadAsStringAsync().Result;
            return this;
        }

        static Dictionary<string, string> Attributes(string tag)
        {
            // Reads only double-quoted name="value" pairs and HTML-decodes the values.
            return Regex.Matches(tag, "(\\w+)=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        }

        public Dictionary<string, string> Fields()
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (var input in Regex.Matches(Html, "<input[^>]*>").Cast<Match>().Select(m => Attributes(m.Value)))
            {
                // An input without a type counts as text. Hidden, text and password inputs are
                // always sent, other inputs only when checked, and a missing value posts as empty.
                string type = input.ContainsKey("type") ? input["type"] : "text";
                if (input.ContainsKey("name") && (new[] { "hidden", "text", "password" }.Contains(type) || input.ContainsKey("checked")))
                {
                    fields[input["name"]] = input.ContainsKey("value") ? input["value"] : "";
                }
            }
            foreach (Match select in Regex.Matches(Html, "<select name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                // The earliest option fitting either pattern supplies the value. Only one group
                // matches, so concatenating gives that one, and a select with no option gets an
                // empty value.
                Match option = Regex.Match(select.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"|<option value=\"([^\"]*)\"");
                fields[WebUtility.HtmlDecode(select.Groups[1].Value)] = WebUtility.HtmlDecode(option.Groups[1].Value + option.Groups[2].Value);
            }
            return fields;
        }

        /// <summary>The page's text, without tags and scripts.</summary>
        public string Text
        {
            // Removes scripts, turns tags into spaces, decodes entities and collapses whitespace,
            // so asserts can match cells as space-separated words such as "clerk 門市人員 D02".
            get { return Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(Html, "<script.*?</script>", "", RegexOptions.Singleline), "<[^>]*>", " ")), @"\s+", " "); }
        }

        public string Alert
        {
            // Returns the text of the first alert('...'); call, or an empty string when there is
            // none.
            get { return Regex.Match(Html, @"alert\('(.*?)'\);").Groups[1].Value; }
        }

        /// <summary>The posted name of the control whose ID ends the name.</summary>
        public string Name(string id)
        {
            // Searches posted fields first, then every name attribute in the page, and matches the
            // exact id or a name ending in $ plus the id. It throws when nothing matches.
            return Fields().Keys.Concat(Regex.Matches(Html, "name=\"([^\"]*)\"").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)))
                .First(name => name.EndsWith("$" + id) || name == id);
        }

        public Browser Login(string userId = "admin", string password = "0000")
        {
            // Loads Login.aspx for its hidden fields and cookies, then posts the credentials with
            // the login button's value, as a click would.
            return Get("Login.aspx").Post(new Dictionary<string, string>() { { "txtUserId", userId }, { "txtPasswd", password }, { "btnLogin", "登入" } });
        }
    }
}
