/*
 * A theme and template contract. It adds templates from archives or streams, zips and unzips
 * folders, applies, reads, edits and deletes templates, and switches custom views, optionally at
 * runtime.
 */
using System.Collections.Generic;
using PelvoNia.BloggerDotCore.Service;
using System.IO;
using System.Threading.Tasks;

namespace PelvoNia.BloggerDotCore.Interface
{
    public interface ITemplateService
    {
        Task AddOperation(Stream stream, string FileName);
        Task Add(string ArchieveFile);
        Task Add(Stream fileStream, string FileName, string FolderName);
        Task ZipFile(string sourceFolder, string destinationArchieveFolder);
        Task UnZipFile(string sourceArchieveFolder, string destinationFolder);
        /// <summary>
        /// This overload unzips from a stream instead of from an archive path.
        /// </summary>
        Task UnZipFile(Stream sourceStream, string destinationFolder);
        Task Apply(string fileName);
        Task Delete(string fileName);
        Task<IEnumerable<Template>> GetThemes();
        Task<Template> GetTheme(string ThemeName, string fileName);
        Task<Template> Get(string FileName);
        Task UpdateTheme(string fileName, string themeName, string content);
        Task UpdateTemplate(string fileName, string content);
        /// <summary>
        /// WidgetService calls Refresh after each time it saves the layout file.
        /// </summary>
        Task Refresh();

        Task ApplyCustomView();
        Task ApplyCustomViewOnRuntime(string fileName);
        Task ApplyDordView();
        Task ApplyDordViewOnRuntime(string fileName);
    }
}
