using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using ObroRia.Services.Interfaces.Internal;

namespace ObroRia.Services.Implementations
{
    /// <summary>
    /// Plain file-system access; text is read and written as UTF-8.
    /// </summary>
    public class StorageService : IStorageService
    {
        public string ReadFile(string file)
        {
            return File.ReadAllText(file, Encoding.UTF8);
        }

        public string ReadFileShareWrite(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public async Task<string> ReadFileAsync(string file)
        {
            using (var reader = new StreamReader(file, Encoding.UTF8))
            {
                return await reader.ReadToEndAsync();
            }
        }

        public void WriteFile(string file, string content)
        {
            File.WriteAllText(file, content, Encoding.UTF8);
        }

        public async Task WriteFileAsync(string file, string content)
        {
            using (var writer = new StreamWriter(file, false, Encoding.UTF8))
            {
                await writer.WriteAsync(content);
            }
        }

        public void WriteData(string file, byte[] data)
        {
            File.WriteAllBytes(file, data);
        }

        public async Task WriteDataAsync(string file, byte[] data)
        {
            using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
            {
                await stream.WriteAsync(data, 0, data.Length);
            }
        }

        public bool FileExists(string file)
        {
            return File.Exists(file);
        }

        public void DeleteFile(string file)
        {
            File.Delete(file);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Files already in outputPath are replaced, so a newer archive updates an older copy.
        /// </summary>
        public void ExtractZip(string archivePath, string outputPath)
        {
            using (var archive = ZipFile.OpenRead(archivePath))
            {
                foreach (var entry in archive.Entries)
                {
                    var path = Path.Combine(outputPath, entry.FullName);
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, true);
                }
            }
        }
    }
}
