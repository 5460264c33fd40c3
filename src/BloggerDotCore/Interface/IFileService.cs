/*
 * A file storage contract. Files are created from a path or a stream, listed as FileModel by date,
 * name, category or all, and deleted by full path or by URL.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace PelvoNia.BloggerDotCore.Interface
{
    public interface IFileService
    {
        Task CreateFile(string sourcePath, string destinationPath);
        Task CreateFile(Stream sourceStream, string fileNameWithExtension, string destinationPath);
        /// <summary>
        /// This overload takes a file size and an optional FileMeta, which defaults to null, but no
        /// destination path.
        /// </summary>
        Task CreateFile(Stream sourceStream, string fileNameWithExtension, long fileSize, FileMeta fileMeta = null);
        /// <summary>
        /// Takes the same inputs as the previous overload but returns a string.
        /// </summary>
        Task<string> CreateFileName(Stream sourceStream, string fileNameWithExtension, long fileSize, FileMeta fileMeta = null);
        Task<IEnumerable<FileModel>> GetFileByDate(string Date);
        Task<IEnumerable<FileModel>> GetFiles();
        Task<IEnumerable<FileModel>> GetFileByName(string Name, string Category);
        Task<IEnumerable<FileModel>> GetFileByCategory(string Category);
        Task DeleteFile(string FullPath);
       
        Task DeleteFileFromUrl(string Url);
        Task DeleteFilesFromUrl(IEnumerable<string> Urls);
    }
}
