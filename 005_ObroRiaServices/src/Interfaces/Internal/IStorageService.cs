/*
 * Declares the storage operations the services rely on: reading and writing text, writing raw
 * bytes, existence checks, deletion, directory creation and zip extraction, with async variants
 * for some.
 */
namespace ObroRia.Services.Interfaces.Internal
{
    public interface IStorageService
    {
        string ReadFile(string file);
        string ReadFileShareWrite(string file);
        System.Threading.Tasks.Task<string> ReadFileAsync(string file);
        void WriteFile(string file, string content);
        System.Threading.Tasks.Task WriteFileAsync(string file, string content);
        /// <summary>
        /// Byte-array counterparts of the text write methods.
        /// </summary>
        void WriteData(string file, byte[] data);
        System.Threading.Tasks.Task WriteDataAsync(string file, byte[] data);
        bool FileExists(string file);
        void DeleteFile(string file);
        bool DirectoryExists(string path);

        void CreateDirectory(string path);

        void ExtractZip(string archivePath, string outputPath);
    }
}
