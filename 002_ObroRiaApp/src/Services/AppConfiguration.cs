/*
 * Gathers environment facts once, in the constructor, into get-only properties: a per-machine
 * device name, the OS version string, the executing assembly version and a data folder chosen by
 * the production flag. The device name is a GUID kept in machine-scoped isolated storage; it is
 * read if present, and otherwise generated and written, so later runs see the same value as long
 * as storage works.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using ObroRia.Services.Interfaces;

namespace ObroRia.App.Services
{
    class AppConfiguration : IAppConfiguration
    {
        /// <summary>
        /// The parameterless form is non-production with the Release stream, so its data path is
        /// the staging folder.
        /// </summary>
        public AppConfiguration() : this(false) { }

        public AppConfiguration(bool isProd, BuildStream stream = BuildStream.Release)
        {
            IsProd = isProd;
            Stream = stream;
            DeviceName = LoadDeviceName();
            OSVersionNumber = System.Environment.OSVersion.VersionString;
            // OSFriendlyName is always an empty string here.
            OSFriendlyName = "";
            AppVersion = Assembly.GetExecutingAssembly().GetName().Version;
            // With isProd true this is LocalApplicationData\ObroRia. Otherwise it is
            // LocalApplicationData\ObroRia-staging.
            AppDataPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), isProd ? @"ObroRia" : @"ObroRia-staging");
        }

        public string DeviceName { get; }

        public bool IsProd { get; }

        public BuildStream Stream { get; }

        public string OSVersionNumber { get; }

        public string OSFriendlyName { get; }

        public Version AppVersion { get; }

        public string AppDataPath { get; }

        private const string DeviceNameFile = @"devicename";

        /// <summary>
        /// Any read error falls through to generating a GUID, and that GUID is returned whether or
        /// not the write succeeds.
        /// </summary>
        private string LoadDeviceName()
        {
            // A machine-scoped store, so every user account on the machine reads the same file.
            using (var machineStorage = IsolatedStorageFile.GetMachineStoreForDomain())
            {
                if (machineStorage.FileExists(DeviceNameFile))
                {
                    try
                    {
                        using (var fileStream = new IsolatedStorageFileStream(DeviceNameFile, FileMode.Open, FileAccess.Read, machineStorage))
                        {
                            using (var reader = new StreamReader(fileStream))
                            {
                                // The whole file content is returned as is, with no trimming or
                                // format check.
                                return reader.ReadToEnd();
                            }
                        }
                    }
                    catch (IsolatedStorageException)
                    {
                        // Must use default
                    }
                    catch (IOException)
                    {
                        // Must use default
                    }
                }

                // A new name is a standard 36-character hyphenated GUID string.
                var name = Guid.NewGuid().ToString();

                try
                {
                    using (var fileStream = new IsolatedStorageFileStream(DeviceNameFile, FileMode.OpenOrCreate, FileAccess.Write, machineStorage))
                    {
                        using (var writer = new StreamWriter(fileStream))
                        {
                            writer.Write(name);
                        }
                    }
                }
                catch (IsolatedStorageException)
                {
                    // Unfortunate, we won't be able to save it. We'll just generate a new GUID every time...
                }
                catch (IOException)
                {
                    // Unfortunate, we won't be able to save it. We'll just generate a new GUID every time...
                }

                return name;
            }
        }
    }
}
