using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ObroRia.Models.Network;
using ObroRia.Tests.App;
using Xunit;

namespace ObroRia.Tests
{
    /// <summary>
    /// The update check and the favicon package, through the app's own services, against a folder
    /// served by `python3 -m http.server` as the README tells (OBRORIA_UPDATE_ROOT, OBRORIA_FAVICON_ROOT).
    /// </summary>
    public class FileServerJobTests
    {
        /// <summary>Serves the folder on a free loopback port with the setting at its root while the job runs, then stops the server by its id.</summary>
        private static async Task ServeAsync(string folder, string setting, Func<string, Task> job)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var server = Process.Start(new ProcessStartInfo("python3", $"-m http.server {port} --bind 127.0.0.1 --directory {folder}") { RedirectStandardError = true });
            Environment.SetEnvironmentVariable(setting, $"http://127.0.0.1:{port}");
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { try { using var c = new TcpClient("127.0.0.1", port); return true; } catch (SocketException) { return false; } }, 10000));
                await job($"http://127.0.0.1:{port}");
            }
            finally
            {
                Environment.SetEnvironmentVariable(setting, null);
                server.Kill();
            }
        }

        // The manifest at the release stream's path names the release notes and the installer.
        [Fact]
        public async Task UpdateCheckDownloadsANewerVersionAndFindsTheSameVersionUpToDate()
        {
            using var device = new Device();
            var update = device.Services.AutoUpdateService;
            var version = device.Services.AppConfiguration.AppVersion;
            var folder = Path.Combine(device.DataHome, "site");
            var manifest = Path.Combine(folder, "app/release/downloads/windows/update.json");
            Directory.CreateDirectory(Path.GetDirectoryName(manifest));
            File.WriteAllText(Path.Combine(folder, "notes.json"), "{\"notes\": [\"Faster sync\"]}");
            File.WriteAllBytes(Path.Combine(folder, "setup.exe"), new byte[] { 1, 2, 3 });
            await ServeAsync(folder, "OBRORIA_UPDATE_ROOT", async root =>
            {
                string Manifest(Version v) => $"{{\"version\": \"{v}\", \"releaseNotesUrl\": \"{root}/notes.json\", \"installerUrl\": \"{root}/setup.exe\", \"installer32Url\": \"{root}/setup.exe\"}}";
                File.WriteAllText(manifest, Manifest(new Version(version.Major + 1, 0, 0, 0)));
                Assert.True(await update.CheckForUpdateAsync());
                Assert.Equal(UpdateStatus.UpdateReady, update.Status);
                Assert.Contains("- Faster sync", update.ReleaseNotes);
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(update.InstallerFilePath));

                File.WriteAllText(manifest, Manifest(version));
                Assert.False(await update.CheckForUpdateAsync());
                Assert.Equal(UpdateStatus.UpToDate, update.Status);
            });
        }

        // The package is a zip of a favicons folder: index.json (url, name, size) and the icons it names.
        [Fact]
        public async Task FaviconPackageGivesItsSiteAnIconAndASuggestion()
        {
            using var device = new Device();
            var favicons = device.Services.FaviconService;
            var package = Path.Combine(device.DataHome, "site", "favicons/v1.3/favicons.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(package));
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            {
                using (var index = new StreamWriter(zip.CreateEntry("favicons/index.json").Open()))
                {
                    index.Write("[{\"url\": \"https://www.example.com\", \"name\": \"example.com.png\", \"size\": 32},"
                        + " {\"url\": \"https://mail.example.com\", \"name\": \"mail.example.com.png\", \"size\": 32}]");
                }
                zip.CreateEntry("favicons/example.com.png").Open().Dispose();
                zip.CreateEntry("favicons/mail.example.com.png").Open().Dispose();
            }
            // A server that never answers: the request times out and the download fails.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            var httpClient = favicons.GetType().GetProperty("HttpClient", BindingFlags.NonPublic | BindingFlags.Instance);
            httpClient.SetValue(favicons, new HttpClient { Timeout = TimeSpan.FromMilliseconds(300) });
            Environment.SetEnvironmentVariable("OBRORIA_FAVICON_ROOT", $"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}");
            try
            {
                Assert.False((await favicons.DownloadFaviconsAsync()).IsSuccess);
            }
            finally
            {
                Environment.SetEnvironmentVariable("OBRORIA_FAVICON_ROOT", null);
                silent.Stop();
                httpClient.SetValue(favicons, null);
            }
            await ServeAsync(Path.Combine(device.DataHome, "site"), "OBRORIA_FAVICON_ROOT", async root => Assert.True((await favicons.DownloadFaviconsAsync()).IsSuccess));
            Assert.True(favicons.HasFaviconForUrl("https://www.example.com/login"));
            var icon = Path.Combine(device.Services.AppConfiguration.AppDataPath, "favicons", "example.com.png");
            Assert.Equal(icon, favicons.GetFaviconFilePath("https://www.example.com/login"));
            Assert.Equal(("Example.com", icon, "https://www.example.com"), Assert.Single(favicons.GetMatchingItems("exam")));
        }
    }
}
