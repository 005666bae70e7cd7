/*
 * Keeps string key-value pairs in an in-memory concurrent dictionary and writes the whole
 * dictionary to one file in the configured app data folder after every change. The dictionary is
 * filled lazily: the first read of Store calls Load, which decrypts the file with DPAPI and parses
 * it as JSON, or starts empty when the file is missing or unreadable. Persist, Delete and Clear
 * change the dictionary under a per-instance lock and then call Save, which serializes, protects
 * and rewrites the file under a static lock that all instances share.
 */
using Newtonsoft.Json;
using ObroRia.Common;
using ObroRia.Services.Interfaces;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ObroRia.Services.NetFramework
{
    public class PersistenceService : IPersistenceService
    {
        /// <summary>
        /// _writeLock keeps each change and its save together within one instance, while FILE_LOCK
        /// guards the file itself across every instance in the process.
        /// </summary>
        private readonly object _writeLock = new object();
        private static readonly object FILE_LOCK = new object();
        private ConcurrentDictionary<string, string> _store;
        /// <summary>
        /// Reading Store before anything is loaded triggers Load, which assigns through this
        /// setter, so _store stays null after first access only if Load throws.
        /// </summary>
        private ConcurrentDictionary<string, string> Store
        {
            get
            {
                if (_store == null)
                {
					 Load();
                }
                return _store;
            }
            set { _store = value; }
        }
        private ILoggerService LoggerService { get; set; }
        private IAppConfiguration AppConfiguration { get; set; }
        private string LocalFolder => AppConfiguration.AppDataPath;
        private string FileName => "store";
        internal string FilePath => Path.Combine(LocalFolder, FileName);

        public PersistenceService(ILoggerService loggerService, IAppConfiguration appConfiguration)
        {
            LoggerService = loggerService;
            AppConfiguration = appConfiguration;
        }

        public Result Delete(string key)
        {
            Result result;

            // A missing key returns NotFoundError without touching the file; otherwise the key
            // leaves memory first, so a failed save is reported even though the entry is already
            // gone.
            lock (_writeLock)
            {
                if (Store.ContainsKey(key))
                {
                    Store.TryRemove(key, out _);
                    result = Save();
                }
                else
                {
                    result = Result.Failure(ErrorType.NotFoundError);
                }
            }

			return result;
		}

        public Result<T> GetObject<T>(string key)
        {
            var getString = GetString(key);
            if (!getString.IsSuccess)
            {
                return Result<T>.Failure(getString.Error);
            }
            // Text that is not valid JSON for T is logged and reported as VaultCorruptedError,
            // while a missing key keeps the NotFoundError from GetString.
            try
            {
                return Result<T>.Success(JsonConvert.DeserializeObject<T>(getString.Value));
            }
            catch (Exception exc)
            {
                LoggerService.Log(exc);
                return Result<T>.Failure(ErrorType.VaultCorruptedError);
            }
        }

        public Result<string> GetString(string key)
        {
            // Reads take neither lock themselves; only a first access, through Load, can wait on
            // the file lock.
            if (Store.ContainsKey(key))
            {
                return Result<string>.Success(Store[key]);
            }
            return Result<string>.Failure(ErrorType.NotFoundError);
        }

        public Result Persist(string key, string value)
        {
            Result result;
            lock (_writeLock)
            {
                // An existing key is overwritten, and the whole dictionary, not just this entry,
                // is then written out.
                Store[key] = value;
                result = Save();
            }
            return result;
        }

        public Result Persist<T>(string key, T value)
        {
            var serialized = JsonConvert.SerializeObject(value);
            return Persist(key, serialized);
        }

        public Result Save()
        {
            // Store is read while FILE_LOCK is held, and if nothing is loaded yet Load takes
            // FILE_LOCK again on the same thread; Monitor locks are re-entrant, so this does not
            // deadlock.
            lock (FILE_LOCK)
            {
                try
                {
                    if (!Directory.Exists(LocalFolder))
                    {
                        Directory.CreateDirectory(LocalFolder);
                    }
                    // The dictionary is protected before File.Create truncates the file, so a
                    // failed protection leaves the old file as it was.
                    var serialized = JsonConvert.SerializeObject(Store);
                    var encryptedData = ProtectData(serialized);
                    using (var fs = File.Create(FilePath))
                    using (var bw = new BinaryWriter(fs))
                    {
                        bw.Write(encryptedData);
                    }
                }
                catch (Exception exc)
                {
                    LoggerService.Log(exc);
                    return Result.Failure(ErrorType.VaultCorruptedError);
                }
            }

            return Result.Success();
        }

        public Result Clear()
        {
            Result result;

            lock (_writeLock)
            {
                Store.Clear();
                result = Save();
            }
			
			return result;
		}

        /// <summary>
        /// Unlike Clear, which saves an encrypted empty dictionary, Erase removes the file, and
        /// File.Delete does not fail when it is already absent. Locks are taken in the same order
        /// as in the save path: _writeLock before FILE_LOCK.
        /// </summary>
        public Result Erase()
        {
            Result result;

            lock (_writeLock)
            {
                Store.Clear();

                lock (FILE_LOCK)
                {
                    try
                    {
                        File.Delete(FilePath);
                        result = Result.Success();
                    }
                    catch (Exception exc)
                    {
                        LoggerService.Log(exc);
                        result = Result.Failure(ErrorType.VaultCorruptedError);
                    }
                }
            }

            return result;
        }

        internal void Load()
        {
            // A missing file is the normal first-run case and yields an empty store without
            // logging.
            if (!File.Exists(FilePath))
            {
                Store = new ConcurrentDictionary<string, string>();
                return;
            }
            lock (FILE_LOCK)
            {
                using (var fs = File.OpenRead(FilePath))
                using (var br = new BinaryReader(fs))
                {
                    try
                    {
                        var decryptedData = UnprotectData(br.ReadBytes((int)fs.Length));
                        var dict = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(decryptedData);
                        // If the file holds JSON null, dict is null and the ConcurrentDictionary
                        // constructor throws ArgumentNullException, which lands in the catch like
                        // any other unreadable file.
                        Store = new ConcurrentDictionary<string, string>(dict);
                    }
                    catch (Exception exc)
                    {
                        // A decrypt or parse failure is logged and the store starts empty. The
                        // unreadable file is kept beside it, so the next save does not overwrite it.
                        LoggerService.Log(exc);
                        File.Copy(FilePath, FilePath + ".unreadable", true);
                    }
                    // _store is checked directly because going through Store would call Load
                    // again.
                    if (_store == null)
                    {
                        Store = new ConcurrentDictionary<string, string>();
                    }
                }
            }
        }

        internal byte[] ProtectData(string data)
        {
            // Text is encoded as UTF-16 before protection and UnprotectData decodes with the same
            // encoding, so the two must change together.
            var rawData = Encoding.Unicode.GetBytes(data);
            byte[] encryptedData = null;
            try
            {
                encryptedData = ProtectedData.Protect(rawData, null, DataProtectionScope.CurrentUser);
            }
            catch (Exception exc)
            {
                LoggerService.Log(exc);
                // User-scoped protection failures are passed on to the caller; data is never
                // written under machine scope.
                throw;
            }
            return encryptedData;
        }

        internal string UnprotectData(byte[] data)
        {
            byte[] unprotectedData = null;
            try
            {
                // If the machine-scope fallback also throws, that exception leaves this method and
                // Load treats the file as unreadable.
                unprotectedData = ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
            }
            catch (Exception exc)
            {
                LoggerService.Log(exc);
                // Lets a file written earlier under machine scope still be read.
                unprotectedData = ProtectedData.Unprotect(data, null, DataProtectionScope.LocalMachine);
            }
            return Encoding.Unicode.GetString(unprotectedData);
        }
    }
}
