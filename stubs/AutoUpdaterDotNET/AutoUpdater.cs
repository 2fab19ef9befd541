// Stand-in for the auto update package AutoUpdater.NET, which is not served here: it reads the
// update XML (<item><version/><url/></item>) and, when that version is newer than the program's,
// asks whether to update now and opens the download url.
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public class BasicAuthentication
    {
        public BasicAuthentication(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public string Username { get; }
        public string Password { get; }

        internal AuthenticationHeaderValue ToHeader()
            => new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(Username + ":" + Password)));
    }

    public static class AutoUpdater
    {
        /// <summary>
        /// Never read here; AutoUpdater.NET uses it to show a Remind Later button.
        /// </summary>
        public static bool ShowRemindLaterButton { get; set; } = true;
        public static bool ReportErrors { get; set; }
        public static BasicAuthentication BasicAuthChangeLog { get; set; }
        public static BasicAuthentication BasicAuthDownload { get; set; }
        public static BasicAuthentication BasicAuthXML { get; set; }

        /// <summary>Checks for an update in the background.</summary>
        public static void Start(string appCast) => Task.Run(() => Check(appCast));

        private static async Task Check(string appCast)
        {
            try
            {
                using var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = BasicAuthXML?.ToHeader();
                var item = XDocument.Parse(await client.GetStringAsync(appCast)).Root;
                var version = Version.Parse(item.Element("version").Value.Trim());
                var url = item.Element("url").Value.Trim();
                var installed = Assembly.GetEntryAssembly()?.GetName().Version;
                if (installed != null && version <= installed) return;

                // In this stub, a yes/no box replaces AutoUpdater.NET's update dialog and the
                // shell opens the url, so BasicAuthDownload is never used. The library downloads
                // the update itself.
                if (MessageBox.Show("Version " + version + " is available (installed: " + installed + "). Update now?",
                        "Update", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                if (ReportErrors) MessageBox.Show("Error checking for updates: " + e.Message, "Update", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
