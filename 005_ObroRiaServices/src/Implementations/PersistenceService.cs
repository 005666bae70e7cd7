/*
 * Keeps a string-keyed string store in memory and mirrors it to one file under
 * AppConfiguration.AppDataPath, encrypted with ProtectedData at current-user scope. The Store
 * property loads the dictionary on first use. Persist, Delete and Clear each take the instance
 * write lock, change the dictionary, then call Save. Save serializes the whole dictionary to JSON,
 * protects it and overwrites the file under a static file lock. Typed values go through Newtonsoft
 * JSON both ways, so Persist<T> and GetObject<T> round-trip an object, while Erase empties memory
 * and deletes the file instead of rewriting it.
 */
using ObroRia.Common;
using ObroRia.Services.Interfaces;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObroRia.Services.Implementations
{
    public class PersistenceService : IPersistenceService
    {
        /// <summary>
        /// Static, so every instance of this service in the process takes the same lock around file
        /// reads, writes and deletes.
        /// </summary>
        private static readonly object FILE_LOCK = new object();
        /// <summary>
        /// Per instance; held across both the dictionary change and the following Save, so one
        /// writer's change cannot slip in between another's change and its save.
        /// </summary>
        private readonly object _writeLock = new object();

        /// <summary>
        /// Null until Load runs; Load always leaves it non-null, whether or not the file could be
        /// read.
        /// </summary>
        private ConcurrentDictionary<string, string> _store;
        private ConcurrentDictionary<string, string> Store
        {
            get
            {
                // The first read of Store, from any method, loads the file, so constructing the
                // service does no disk work.
                if (_store == null)
                {
                    Load();
                }

                return _store;
            }
            set
            {
                _store = value;
            }
        }

        private ILoggerService LoggerService { get; set; }
        private IAppConfiguration AppConfiguration { get; set; }

        private string LocalFolder => AppConfiguration.AppDataPath;

        private string FileName => "store";

        internal string FilePath
        {
            get
            {
                return Path.Combine(LocalFolder, FileName);
            }
        }

        public PersistenceService(ILoggerService loggerService,
            IAppConfiguration appConfiguration)
        {
            LoggerService = loggerService;
            AppConfiguration = appConfiguration;
        }



        /// <summary>
        /// A missing key gives NotFound without touching the file; otherwise the result is whatever
        /// Save returns.
        /// </summary>
        public Result Delete(string key)
        {
            lock (_writeLock)
            {
                if (Store.ContainsKey(key))
                {
                    Store.TryRemove(key, out string _);
                    return Save();
                }
                return Result.Failure(ErrorType.NotFound);
            }
        }

        /// <summary>
        /// A missing key passes through the NotFound error from GetString; a stored string that is
        /// not valid JSON for T is logged and reported as Undefined.
        /// </summary>
        public Result<T> GetObject<T>(string key)
        {
            var stringResult = GetString(key);
            if (!stringResult.IsSuccess)
            {
                return Result<T>.Failure(stringResult.Error);
            }

            T result;
            try
            {
                result = JsonConvert.DeserializeObject<T>(stringResult.Value);
            }
            catch (Exception ex)
            {
                LoggerService.Log(ex);
                return Result<T>.Failure(ErrorType.Undefined);
            }

            return Result<T>.Success(result);
        }

        public Result<string> GetString(string key)
        {
            if (!Store.ContainsKey(key))
            {
                return Result<string>.Failure(ErrorType.NotFound);
            }

            return Result<string>.Success(Store[key]);
        }

        public Result Persist(string key, string value)
        {
            lock (_writeLock)
            {
                // Adds or overwrites the key; if Save then fails, the new value stays in memory
                // and only the returned Failure shows the file was not updated.
                Store[key] = value;
                return Save();
            }
        }

        public Result Persist<T>(string key, T value)
        {
            var strValue = JsonConvert.SerializeObject(value);
            return Persist(key, strValue);
        }

        /// <summary>
        /// Rewrites the whole dictionary on every call, not just the changed key. It takes only the
        /// file lock, so it can also be called on its own to flush the current store.
        /// </summary>
        public Result Save()
        {
            lock (FILE_LOCK)
            {
                try
                {


                    if (!Directory.Exists(LocalFolder))
                    {
                        // Created on the first write so File.Create has a folder to write into.
                        Directory.CreateDirectory(LocalFolder);
                    }
                    // The store is protected before File.Create truncates the existing file, so a
                    // failed protection leaves the old file as it was.
                    var json = JsonConvert.SerializeObject(Store);
                    var encryptedData = ProtectData(json);
                    using (var st = File.Create(FilePath))
                    using (var bw = new BinaryWriter(st))
                    {
                        // Writes the protected bytes raw, with no length prefix, so Load can read
                        // the file back as exactly its full length.
                        bw.Write(encryptedData);
                    }
                }
                catch (Exception ex)
                {
                    LoggerService.Log(ex);
                    return Result.Failure(ErrorType.Undefined);
                }
            }
            return Result.Success();
        }

        public Result Clear()
        {
            lock (_writeLock)
            {
                Store.Clear();
                return Save();
            }
        }

        /// <summary>
        /// Unlike Clear, the emptied store is not written; the file is deleted instead, and a
        /// missing file is not an error for File.Delete.
        /// </summary>
        public Result Erase()
        {
            lock (_writeLock)
            {
                Store.Clear();
                lock (FILE_LOCK)
                {
                    try
                    {
                        File.Delete(FilePath);
                        return Result.Success();
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Log(ex);
                        return Result.Failure(ErrorType.Undefined);
                    }
                }
            }
        }


        /// <summary>
        /// A missing file gives an empty store. An unreadable, undecryptable or unparsable file is
        /// logged, copied to "store.unreadable" so that the next Save does not lose it, and also gives
        /// an empty store.
        /// </summary>
        internal void Load()
        {
            if (!File.Exists(FilePath))
            {
                Store = new ConcurrentDictionary<string, string>();
                return;
            }

            lock (FILE_LOCK)
            {
                using (var st = File.OpenRead(FilePath))
                using (var br = new BinaryReader(st))
                {
                    try
                    {
                        // Reads the whole file as one protected blob, the counterpart of the raw
                        // write in Save.
                        var str = UnprotectData(br.ReadBytes((int)st.Length));
                        // A file holding the JSON literal null gives a null dictionary, which the
                        // ConcurrentDictionary constructor rejects, so it reaches the catch like
                        // any other bad file.
                        var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(str);
                        Store = new ConcurrentDictionary<string, string> (dict);
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Log(ex);
                        // Overwrites any earlier copy, so only the latest unreadable file is kept.
                        File.Copy(FilePath, FilePath + ".unreadable", true);
                    }
                    // Checks the field rather than Store, because reading Store while _store is
                    // null would call Load again.
                    if (_store == null)
                    {
                        Store = new ConcurrentDictionary<string, string>();
                    }
                }
            }
        }

        internal byte[] ProtectData(string data)
        {
            // UTF-16 via Encoding.Unicode; UnprotectData decodes with the same encoding.
            var cleartext = Encoding.Unicode.GetBytes(data);
            byte[] encryptedData = null;
            try
            {
                encryptedData = ProtectedData.Protect(cleartext, null, DataProtectionScope.CurrentUser);
            }
            catch (Exception ex)
            {
                LoggerService.Log(ex);
                // If user-scoped protection throws, the failure is passed on to the caller.
                throw;
            }

            return encryptedData;
        }

        internal string UnprotectData(byte[] data)
        {
            byte[] decryptedData = null;
            try
            {
                decryptedData = ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
            }
            catch (Exception ex)
            {
                LoggerService.Log(ex);
                // Falls back to machine scope, so a file written in that scope can still
                // be read.
                decryptedData = ProtectedData.Unprotect(data, null, DataProtectionScope.LocalMachine);
            }

            return Encoding.Unicode.GetString(decryptedData);
        }

    }
}
