/*
 * Keeps a local package of site icons and maps page URLs to icon files on disk.
 * DownloadFaviconsAsync fetches the package over HTTP with If-Modified-Since, unpacks it under the
 * app data folder, and parses its index into a host-keyed table plus a list of further entries for
 * hosts already in the table. It runs on demand and on vault unlock while no table is loaded.
 * GetFaviconFilePath, HasFaviconForUrl and GetMatchingItems read that table, and they return null
 * or an empty list until it is loaded, while the placeholder colour and letter need no table.
 */
using Newtonsoft.Json;
using ObroRia.Common;
using ObroRia.Services.Exceptions;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObroRia.Services.Implementations
{
    public class FaviconService : IFaviconService
    {
        private static readonly string FAVICON_DOWNLOAD_URL = @"https://favicons.example/favicons/v1.3/favicons.zip";
        /// <summary>
        /// Sixteen colours; GetPlaceholderColourHex picks one by hash, so a given uuid always gets
        /// the same colour.
        /// </summary>
        private static readonly string[] MATERIAL_COLOURS = new string[] { "#E91E63", "#F44336", "#7272A6", "#9C27B0", "#673AB7", "#03A9F4", "#1684DE", "#3F51B5", "#7295A6", "#00BCD4", "#70DE2C", "#00C853", "#009688", "#FFC107", "#FF9800", "#FF5722" };

        public event EventHandler<EventArgs> FaviconsChanged;
        private IPersistenceService PersistenceService { get; }
        private IStorageService StorageService { get; }
        private IAppConfiguration AppConfiguration { get; }
        private IHostResolverService HostResolver { get; }
        private IVaultService VaultService { get; }
        private ILoggerService Logger { get; }

        private Dictionary<string, Favicon> _favicons;
        /// <summary>
        /// Every assignment, including the one after each index parse in DownloadFaviconsAsync,
        /// raises FaviconsChanged so listeners can refresh icons.
        /// </summary>
        private Dictionary<string, Favicon> Favicons
        {
            get => _favicons;
            set
            {
                _favicons = value;
                FaviconsChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        // hostname (only one matching favicon per hostname, but can be any number for path)
        // but some websites have multiple hosts as aliases? e.g. chatter.salesforce.com -> gs0.salesforce.com
        private List<KeyValuePair<string, Favicon>> FaviconAliases;
        private HttpClient _httpClient;
        /// <summary>
        /// Created on first use and then shared by every download, which is why
        /// DownloadFaviconsAsync sets the If-Modified-Since default header on both branches, so a
        /// date from an earlier call is not reused.
        /// </summary>
        private HttpClient HttpClient
        {
            get
            {
                if (_httpClient is null)
                {
                    _httpClient = new HttpClient();
                }
                return _httpClient;
            }
            set => _httpClient = value;
        }

        private string FaviconFolderPath => Path.Combine(AppConfiguration.AppDataPath, "favicons");
        private string FaviconIndexFile => Path.Combine(FaviconFolderPath, "index.json");
        /// <summary>
        /// The package sits beside the favicons folder and is unpacked into the app data folder, so
        /// the archive must hold favicons/index.json for FaviconIndexFile to exist afterwards.
        /// </summary>
        private string FaviconPackageFile => Path.Combine(AppConfiguration.AppDataPath, "favicons.zip");

        public FaviconService(IPersistenceService persistence, IStorageService storage, IAppConfiguration appConfig, IHostResolverService hostResolver, IVaultService vaultService, ILoggerService logger)
        {
            PersistenceService = persistence;
            StorageService = storage;
            AppConfiguration = appConfig;
            HostResolver = hostResolver;
            VaultService = vaultService;
            Logger = logger;

            VaultService.VaultUnlocked += VaultService_VaultUnlocked;
        }

        private static class PersistenceKey
        {
            public static readonly string FaviconLastUpdated = "favicon_lastupdated";
        }

        private async void VaultService_VaultUnlocked(object sender, EventArgs e)
        {
            // Only checks that no table is loaded, so an unlock after a successful load does not
            // download again; since the handler is async void, the Result is dropped.
            if (Favicons is null)
            {
                await DownloadFaviconsAsync();
            }
        }

        public async Task<Result> DownloadFaviconsAsync()
        {
            // The stored value is DateTime.UtcNow.Ticks from an earlier successful download; read
            // back with a zero offset, it becomes the UTC date sent as If-Modified-Since.
            var lastModifiedResult = PersistenceService.GetObject<long>(PersistenceKey.FaviconLastUpdated);
            DateTimeOffset? lastModified;
            if (lastModifiedResult.IsSuccess)
            {
                lastModified = new DateTimeOffset(lastModifiedResult.Value, TimeSpan.Zero);
            }
            else
            {
                lastModified = null;
            }

            // The timestamp is persisted only when a new package arrived, so a 304 or a failed
            // request keeps the previous date for the next attempt.
            if (await DownloadFaviconPackage(lastModified))
            {
                PersistenceService.Persist(PersistenceKey.FaviconLastUpdated, DateTime.UtcNow.Ticks);
                await ExtractFaviconPackage();
            }

            // A failed or unchanged download still succeeds here if an index from an earlier run
            // is on disk; only a missing index fails.
            if (!StorageService.FileExists(FaviconIndexFile))
            {
                return Result.Failure(ErrorType.StorageInvalidState);
            }

            (Favicons, FaviconAliases) = await ProcessFaviconIndex();
            if (Favicons is null)
            {
                return Result.Failure(ErrorType.StorageInvalidState);
            }

            return Result.Success();
        }

        public string GetFaviconFilePath(string url)
        {
            if (Favicons is null || url is null)
            {
                return null;
            }

            url = url.ToLower();
            string host = HostResolver.GetTopLevelHost(url);
            if (host is null)
            {
                return null;
            }

            // An exact-port match on the primary entry means a more specific entry may exist for
            // this host, so the alias list is searched for an exact-host match, falling back to the
            // primary entry; otherwise the primary entry is used as is, and is null when the host
            // is unknown.
            var favicon = Favicons.TryGetValue(host, out var tempFavicon)
                && HostResolver.MatchesHost(tempFavicon.Url, url) == Models.VaultItems.HostMatch.ExactMatch
                ? FaviconAliases?.FirstOrDefault(kvp => kvp.Key == host && HostResolver.MatchesHost(kvp.Value.Url, url) == Models.VaultItems.HostMatch.ExactMatch).Value ?? tempFavicon
                : tempFavicon;

            if (favicon is null)
            {
                return null;
            }

            // An entry whose file is missing on disk yields null, so HasFaviconForUrl is false for
            // it as well.
            string path = Path.Combine(FaviconFolderPath, favicon.Filename);
            if (!StorageService.FileExists(path))
            {
                return null;
            }

            return path;
        }

        public string GetPlaceholderColourHex(string uuid)
        {
            // Example: for uuid "a", DJB2Hash gives 5381 * 33 + 97 = 177670, and 177670 % 16 = 6,
            // so the colour at index 6 is returned.
            return MATERIAL_COLOURS[Math.Abs(DJB2Hash(uuid)) % MATERIAL_COLOURS.Length];
        }

        public string GetPlaceholderText(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "";
            }
            return name.Substring(0, 1).ToUpper();
        }

        public bool HasFaviconForUrl(string url)
        {
            return !(GetFaviconFilePath(url) is null);
        }

        private int DJB2Hash(string s)
        {
            // Starts at 5381 and, for each character, computes h * 33 + c (the shift by 5 plus h),
            // accumulating in an int.
            return s.Aggregate(5381, (h, c) => (h << 5) + h + c);
        }

        private void Log(string message)
        {
            Logger.Log("FaviconService: " + message);
        }

        private async Task LogErrorResponseAsync(HttpResponseMessage m, [System.Runtime.CompilerServices.CallerMemberName] string functionName = "")
        {
            // CallerMemberName fills in the calling method's name; the status code, reason and
            // body text are logged at Warn level.
            Logger.Log($"FaviconService: {functionName} error {(int)m.StatusCode} {m.ReasonPhrase}: \n {await m.Content.ReadAsStringAsync()}", LogLevel.Warn);
        }

        // returns true if a new package was downloaded
        private async Task<bool> DownloadFaviconPackage(DateTimeOffset? lastModified)
        {
            // The conditional request is made only when both an index and a stored date exist, so
            // a missing index forces a full download whatever the date.
            if (StorageService.FileExists(FaviconIndexFile) && lastModified != null)
            {
                HttpClient.DefaultRequestHeaders.IfModifiedSince = lastModified;
            }
            else
            {
                // immediately download the going-to-expire favicon bundle as there isn't one already
                HttpClient.DefaultRequestHeaders.IfModifiedSince = null;
            }

            try
            {
                // OBRORIA_FAVICON_ROOT (a test setting) puts another root, e.g. a server on this machine, in place of the package link's host and keeps its path.
                var root = Environment.GetEnvironmentVariable("OBRORIA_FAVICON_ROOT");
                HttpResponseMessage response = await HttpClient.GetAsync(root is null ? FAVICON_DOWNLOAD_URL : root + new Uri(FAVICON_DOWNLOAD_URL).AbsolutePath);
                if (response.IsSuccessStatusCode)
                {
                    byte[] faviconPackageData = await response.Content.ReadAsByteArrayAsync();
                    await StorageService.WriteDataAsync(FaviconPackageFile, faviconPackageData);
                    return true;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.NotModified)
                {
                    // existing package is already up to date
                }
                else
                {
                    await LogErrorResponseAsync(response);
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                // TaskCanceledException is how HttpClient reports a request that timed out.
                Log(e.ToString());
            }

            // Reached on 304, on any other failing status, and on a timeout or request failure;
            // false means there is nothing new to extract.
            return false;
        }

        // returns true if index is extracted (changed/created), or a favicon folder already exists
        private async Task<bool> ExtractFaviconPackage()
        {
            if (StorageService.FileExists(FaviconPackageFile))
            {
                // Run on the thread pool so unpacking does not block the caller; any package file
                // present is unpacked, including one left from an earlier run.
                await Task.Run(() => StorageService.ExtractZip(FaviconPackageFile, AppConfiguration.AppDataPath));
            }

            return StorageService.FileExists(FaviconIndexFile);
        }

        private async Task<(Dictionary<string, Favicon>, List<KeyValuePair<string, Favicon>>)> ProcessFaviconIndex()
        {
            var index = JsonConvert.DeserializeObject<List<Favicon>>(await StorageService.ReadFileAsync(FaviconIndexFile));
            var favicons = new Dictionary<string, Favicon>();
            var aliases = new List<KeyValuePair<string, Favicon>>();
            // Entries are taken in index order: if two entries resolve to the same host h, the
            // earlier one is stored under h in the table and the later one is added to the alias
            // list as (h, entry). Entries whose host cannot be resolved are logged and dropped.
            foreach (var favicon in index)
            {
                string host = HostResolver.GetTopLevelHost(favicon.Url);
                if (host is null)
                {
                    Logger.Log("Invalid favicon url " + favicon.Url);
                }
                else if (favicons.ContainsKey(host))
                {
                    aliases.Add(new KeyValuePair<string, Favicon>(host, favicon));
                }
                else
                {
                    favicons[host] = favicon;
                }
            }

            return (favicons, aliases);
        }

        // gets the name of the website from the filename which is the hostname
        // e.g. github.com.ico -> Github
        // could also use favicon.url
        private string GetName(Favicon favicon)
        {
            // Uppercases the first character and keeps the rest up to, not including, the last
            // dot: "abc.png" has its last dot at 3, so Substring(1, 2) gives "bc" and the result
            // is "Abc".
            return char.ToUpper(favicon.Filename[0]).ToString() + favicon.Filename.Substring(1, favicon.Filename.LastIndexOf('.') - 1);
        }

        public List<(string name, string image, string url)> GetMatchingItems(string query)
        {
            // Host keys are matched by prefix, and at most five entries are returned in the
            // dictionary's enumeration order; each image path comes from GetFaviconFilePath and is
            // null when the icon file is missing.
            return Favicons?.Where(f => f.Key.StartsWith(query))
                .Take(5)
                .Select((i) =>
                {
                    string name = GetName(i.Value);
                    string image = GetFaviconFilePath(i.Value.Url);
                    return (name, image, i.Value.Url);
                }).ToList() ?? new List<(string, string, string)>();
        }

        /// <summary>
        /// One index entry: the page URL the icon belongs to, the icon's file name inside the
        /// favicons folder (read from the JSON "name" field), and a size.
        /// </summary>
        private class Favicon
        {
            [JsonProperty("url")]
            public string Url { get; set; }
            [JsonProperty("name")]
            public string Filename { get; set; }
            [JsonProperty("size")]
            public int Size { get; set; }

            public Favicon(string url, string filename, int size)
            {
                Url = url;
                Filename = filename;
                Size = size;
            }
        }
    }
}
