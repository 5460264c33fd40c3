/*
 * Manages blog themes kept as zip archives in a Templates folder and turns the chosen one into the
 * site's static files and Razor views. An upload is written to a temporary folder, unzipped and
 * checked for required entries, then moved or re-zipped into Templates. Applying a theme wipes
 * wwwroot, extracts the archive there, copies the "custom" and "dord" files into their own
 * folders, and calls Refresh. Refresh rebuilds the page views and _Layout.cshtml from the
 * extracted HTML and parses index.html into the shared Document field. Editing works either on the
 * live wwwroot files (Get, UpdateTemplate) or on entries inside a stored archive (GetTheme,
 * UpdateTheme). Every Task-returning method does its work synchronously and hands back a task that
 * has already finished.
 */
using PelvoNia.BloggerDotCore.Interface;
using PelvoNia.Extension;

using HtmlAgilityPack;

using Microsoft.Extensions.Hosting;

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PelvoNia.BloggerDotCore.Service
{
    /// <summary>
    /// Holds no state between calls except Document, which the last Refresh set.
    /// </summary>
    public class TemplateService : ITemplateService
    {
        private IHostEnvironment HostEnvironment;
        private IConfiguration Configuration;
        /// <summary>
        /// Parsed index.html from the last Refresh. FileProcess reads it, so Refresh has to run
        /// first or Document is still null.
        /// </summary>
        private PelvoNia.Extension.HtmlDocument Document;

        /// <summary>
        /// Target of Apply: it is emptied and refilled with the extracted theme, and the pages
        /// below are read from here.
        /// </summary>
        public string RootFolder => Path.Combine(HostEnvironment.ContentRootPath, "wwwroot");

        /// <summary>
        /// Source pages are looked up directly under wwwroot, so a theme's HTML must sit at the
        /// root of its archive. AddOperation re-zips uploads that wrap everything in one folder to
        /// get that layout.
        /// </summary>
        private string _landingTemplateFile => Path.Combine(RootFolder, "landing.html");

        private string _categoryTemplateFile => Path.Combine(RootFolder, "category.html");

        private string _pageTemplateFile => Path.Combine(RootFolder, "page.html");

        private string _postTemplateFile => Path.Combine(RootFolder, "post.html");

        private string _registerTemplateFile => Path.Combine(RootFolder, "register.html");

        private string _loginTemplateFile => Path.Combine(RootFolder, "login.html");

        private string _indexTemplateFile => Path.Combine(RootFolder, "index.html");

        private string _errorTemplateFile => Path.Combine(RootFolder, "error.html");

        /// <summary>
        /// Razor views that Refresh overwrites. WriteHtmlToFile writes only to files that already
        /// exist, so each of these views must exist beforehand or its update is skipped.
        /// </summary>
        public string LayoutPath => Path.Combine(HostEnvironment.ContentRootPath, "Views", "Shared", "_Layout.cshtml");
        public string IndexPagePath => Path.Combine(HostEnvironment.ContentRootPath, "Views", "Home", "Index.cshtml");
        public string CategoryPagePath => Path.Combine(HostEnvironment.ContentRootPath, "Views", "Home", "Category.cshtml");
        public string LabelPagePath => Path.Combine(HostEnvironment.ContentRootPath, "Views", "Home", "Label.cshtml");
        public string PagePagePath => Path.Combine(HostEnvironment.ContentRootPath, "Views", "Home", "Page.cshtml");
        public string RegisterPath => Path.Combine(HostEnvironment.ContentRootPath, "Views", "Account", "Register.cshtml");
        public string LoginPath => Path.Combine(HostEnvironment.ContentRootPath, "Views", "Account", "Login.cshtml");
        public string ErrorPath => Path.Combine(HostEnvironment.ContentRootPath, "Views", "Shared", "Error.cshtml");
        /// <summary>
        /// Single shared view that ApplyCustomViewOnRuntime fills with whichever custom page was
        /// asked for last.
        /// </summary>
        public string CustomPath => Path.Combine(HostEnvironment.ContentRootPath, "Views", "Home", "CustomView.cshtml");

        /// <summary>
        /// Single shared view that ApplyDordViewOnRuntime fills, in the same way as CustomPath.
        /// </summary>
        public string DordPath => Path.Combine(HostEnvironment.ContentRootPath, "Views", "Home", "DordView.cshtml");

        /// <summary>
        /// Reading any of these folder properties creates the folder if it is missing. Code that
        /// deletes a folder and then reads the property again therefore gets a fresh empty folder
        /// back.
        /// </summary>
        public string TemplateFolder
        {
            get
            {
                var folderName = Path.Combine(HostEnvironment.ContentRootPath, "Templates");
                if (!Directory.Exists(folderName))
                {
                    Directory.CreateDirectory(folderName);
                }
                return folderName;
            }
        }

        public string CustomFolder
        {
            get
            {
                var folderName = Path.Combine(HostEnvironment.ContentRootPath, "CustomView");
                if (!Directory.Exists(folderName))
                {
                    Directory.CreateDirectory(folderName);
                }
                return folderName;
            }
        }

        public string DordFolder
        {
            get
            {
                var folderName = Path.Combine(HostEnvironment.ContentRootPath, "DordView");
                if (!Directory.Exists(folderName))
                {
                    Directory.CreateDirectory(folderName);
                }
                return folderName;
            }
        }

        /// <summary>
        /// Scratch area for uploads. AddOperation deletes it before and after each upload, and the
        /// getter recreates it on the next read.
        /// </summary>
        public string TemporaryTemplateFolder
        {
            get
            {
                var folderName = Path.Combine(HostEnvironment.ContentRootPath, "TemporaryTemplates");
                if (!Directory.Exists(folderName))
                {
                    Directory.CreateDirectory(folderName);
                }
                return folderName;
            }
        }

        /// <summary>
        /// The host environment comes from the configuration object, so every path here hangs off
        /// its ContentRootPath.
        /// </summary>
        public TemplateService(IConfiguration configuration)
        {
            HostEnvironment = configuration.HostEnvironment;
            Configuration = configuration;
        }

        /// <summary>
        /// Rejects null and "" only; a string of spaces passes.
        /// </summary>
        private void ValueNotNull(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(value);
            }
        }

        /// <summary>
        /// Resolves name against baseFolder and rejects any result outside it. Example: base
        /// "/app/Templates" and name "../x.zip" resolve to "/app/x.zip", which lacks the prefix
        /// "/app/Templates/", so it throws. The appended separator keeps "/app/TemplatesOld/a.zip"
        /// from matching. The comparison ignores case.
        /// </summary>
        private string CombineInFolder(string baseFolder, string name)
        {
            string basePath = Path.GetFullPath(baseFolder);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, name));
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar) ? basePath : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("name must refer to an item inside the template folder", nameof(name));
            }
            return fullPath;
        }

        /// <summary>
        /// Reads the whole file into memory and leaves the stream positioned at its end. Callers
        /// use ToArray, which ignores the position, and they dispose the stream.
        /// </summary>
        private MemoryStream CopyToMemoryStream(string FileName)
        {
            MemoryStream stream = new MemoryStream();
            using (FileStream file = new FileStream(FileName, FileMode.Open))
            {
                file.CopyTo(stream);
            }
            return stream;
        }

        /// <summary>
        /// Passes only when the archive has all four entries. A banner image (name containing
        /// "banner" in any case, extension exactly ".jpg" or ".png"), index.html, readme.txt and
        /// error.html must all be present. Matching uses the entry's last path segment, so
        /// "blue/img/top-banner.png" counts. "Banner.JPG" does not count, because the extension
        /// check is case-sensitive.
        /// </summary>
        private bool ValidateTemplateFile(string FileName)
        {
            FileInfo info = new FileInfo(FileName);
            bool exceptedBannerImage = false;
            bool exceptedIndexFile = false;
            bool exceptedReadmeFile = false;
            bool exceptedErrorFile = false;
            using (ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(info.FullName))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    if (entry.Name.ToLower().Contains("banner") && (Path.GetExtension(entry.Name) == ".jpg" || Path.GetExtension(entry.Name) == ".png"))
                    {
                        exceptedBannerImage = true;
                    }
                    if (entry.Name.Equals("index.html"))
                    {
                        exceptedIndexFile = true;
                    }

                    if (entry.Name.Equals("readme.txt"))
                    {
                        exceptedReadmeFile = true;
                    }
                    if (entry.Name.Equals("error.html"))
                    {
                        exceptedErrorFile = true;
                    }
                }
            }

            if (exceptedBannerImage && exceptedIndexFile && exceptedReadmeFile && exceptedErrorFile)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Both paths take FileName's stem plus ".zip": "Blue.zip" gives
        /// TemporaryTemplates/Blue.zip and Templates/Blue.zip. The upload is refused when the
        /// Templates archive already exists. Otherwise it is saved and extracted in the temporary
        /// folder, validated, then moved or rebuilt into Templates.
        /// </summary>
        public Task AddOperation(Stream stream, string FileName)
        {
            string temporaryFileName = Path.Combine(TemporaryTemplateFolder, Path.GetFileNameWithoutExtension(FileName) + ".zip");
            string FileFullName = Path.Combine(TemplateFolder, Path.GetFileNameWithoutExtension(FileName) + ".zip");

            if (!File.Exists(FileFullName))
            {
                // What an earlier failed upload left in the temporary folder goes first.
                DeleteFolder(TemporaryTemplateFolder);
                //Copying to temporary folder
                Add(stream, FileName, TemporaryTemplateFolder).Wait();
                Task.Delay(100);
                // unzip to temporary folder
                UnZipFile(temporaryFileName, TemporaryTemplateFolder).Wait();
                Task.Delay(100);
                // Validation reads the uploaded zip itself, not the extracted files.
                bool valid = ValidateTemplateFile(temporaryFileName);
                if (valid)
                {
                    var folderinfo = new System.IO.DirectoryInfo(TemporaryTemplateFolder);
                    // Counts top-level folders produced by the extraction. More than one, or no
                    // folder named after the template, means the archive is stored unchanged.
                    var data = folderinfo.GetDirectories().Count();
                    // A zip whose files sit at its root, with no folder named after the template, is
                    // kept as it is.
                    if (data > 1 || !Directory.Exists(Path.Combine(TemporaryTemplateFolder, Path.GetFileNameWithoutExtension(FileName))))
                    {
                        // Moves the uploaded archive as is, overwriting any file already at the
                        // target.
                        File.Move(temporaryFileName, FileFullName, true);
                    }
                    else
                    {
                        // Exactly one top-level folder, named after the template, exists. Its
                        // contents are zipped without that folder as base, so "blue/index.html" is
                        // stored as "index.html" and Apply extracts it straight into wwwroot.
                        ZipFile(Path.Combine(TemporaryTemplateFolder, Path.GetFileNameWithoutExtension(FileName)), FileFullName);
                    }
                    Task.Delay(500).Wait();
                    // Nothing is left in the temporary folder after a successful upload.
                    DeleteFolder(TemporaryTemplateFolder);
                }
                else
                {
                    // On failed validation the temporary files are removed before throwing, so
                    // nothing reaches Templates.
                    DeleteFolder(TemporaryTemplateFolder);
                    throw new Exception("template must contain banner(.jpg or .png) , index(.html) , readme(.txt) or landing(.html) files and error(.html) file");
                }
            }
            else
            {
                throw new Exception("template already exist. upload new template with unique name");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Recursive delete; a missing folder is not an error.
        /// </summary>
        private void DeleteFolder(string FolderName)
        {
            if (System.IO.Directory.Exists(FolderName))
            {
                System.IO.Directory.Delete(FolderName, true);
            }
        }

        /// <summary>
        /// Copies an archive from disk into Templates under its own file name. The extension test
        /// is case-sensitive, so "theme.ZIP" is rejected with ArgumentNullException. An existing
        /// archive of the same name throws instead of being replaced.
        /// </summary>
        public Task Add(string ArchieveFile)
        {
            ValueNotNull(ArchieveFile);
            FileInfo Info = new FileInfo(ArchieveFile);
            if (Info.Extension.Equals(".zip"))
            {
                using (var FileDataStream = CopyToMemoryStream(ArchieveFile))
                {
                    string FilePath = CombineInFolder(TemplateFolder, Info.Name);

                    if (!File.Exists(FilePath))
                    {
                        using (FileStream FileStream = new FileStream(FilePath, FileMode.Create))
                        {
                            FileStream.Write(FileDataStream.ToArray());
                            FileStream.Flush();
                        }
                    }
                    else
                    {
                        throw new Exception("template already exist. upload new template with unique name");
                    }
                }
            }
            else
            {
                throw new ArgumentNullException("file stream cannot empty");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Buffers the whole stream from its current position and writes it as FileName's stem plus
        /// ".zip". With FolderName null it writes into Templates; AddOperation passes the temporary
        /// folder instead. A file already at the target path throws.
        /// </summary>
        public Task Add(Stream ArchieveFileStream, string FileName, string FolderName = null)
        {
            if (ArchieveFileStream != null)
            {
                using (MemoryStream FileDataStream = new MemoryStream())
                {
                    ArchieveFileStream.CopyTo(FileDataStream);
                    var filename = Path.GetFileNameWithoutExtension(FileName);
                    string FilePath = Path.Combine(FolderName ?? TemplateFolder, filename + ".zip");
                    if (!File.Exists(FilePath))
                    {
                        using (FileStream FileStream = new FileStream(FilePath, FileMode.Create))
                        {
                            FileStream.Write(FileDataStream.ToArray());
                            FileStream.Flush();
                        }
                    }
                    else
                    {
                        throw new Exception("template already exist. upload new template with unique name");
                    }
                }
            }
            else
            {
                throw new ArgumentNullException("file stream cannot empty");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// folderName is the template name without ".zip". Only the stored archive is removed, so
        /// the applied files in wwwroot stay as they are.
        /// </summary>
        public Task Delete(string folderName)
        {
            ValueNotNull(folderName);

            string FolderPath = CombineInFolder(TemplateFolder, folderName + ".zip");
            if (File.Exists(FolderPath))
            {
                File.Delete(FolderPath);
            }
            else
            {
                throw new FileNotFoundException();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the last path segment of every entry in the named archive; folder entries show
        /// up as empty strings. The archive is matched by name, ignoring case, and is expected to
        /// exist.
        /// </summary>
        private List<string> GetZipFolderandFile(string fileName)
        {
            Dictionary<string, string> folderAndFile = new Dictionary<string, string>();
            var AllFolders = new DirectoryInfo(TemplateFolder);
            var FolderandFiles = new List<string>();
            var zipFile = AllFolders.GetFiles("*.zip")?.FirstOrDefault(x => x.Name.Equals(fileName + ".zip", StringComparison.OrdinalIgnoreCase));
            using (ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(zipFile.FullName))
            {
                foreach (var item in zip.Entries.AsEnumerable())
                {
                    FolderandFiles.Add(Path.GetFileName(item.Name));
                }
            }

            return FolderandFiles;
        }

        /// <summary>
        /// Clears only files directly in wwwroot. Any file whose name contains "DordStream" (any
        /// case) survives the switch of theme.
        /// </summary>
        private void DeleteAllFiles()
        {
            DirectoryInfo Folder = new DirectoryInfo(RootFolder);
            var files = Folder.GetFiles();
            if (files != null)
            {
                foreach (var file in files)
                {
                    if (!file.Name.Contains("DordStream", StringComparison.OrdinalIgnoreCase))
                    {
                        file.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Removes every wwwroot subfolder except one named exactly "adminwwwroot"
        /// (case-sensitive), then the CustomView and DordView folders. Building those DirectoryInfo
        /// objects goes through the getters, which may first create the folders that are deleted
        /// here.
        /// </summary>
        private void DeleteAllFolder()
        {

            DirectoryInfo Folder = new DirectoryInfo(RootFolder);
            DirectoryInfo customFolder = new DirectoryInfo(CustomFolder);
            DirectoryInfo dordFolder = new DirectoryInfo(DordFolder);

            var AllFolders = Folder.GetDirectories().Where(x => x.Name != "adminwwwroot");
            foreach (var folder in AllFolders)
            {
                DeleteFolder(folder.FullName);
            }
            if (customFolder.Exists)
            {
                customFolder.Delete(true);
            }
            if (dordFolder.Exists)
            {
                dordFolder.Delete(true);
            }
        }

        /// <summary>
        /// Order matters. Old folders and files are cleared first so nothing from the previous
        /// theme lingers. The archive is then extracted with overwrite into wwwroot. The custom and
        /// dord copies are taken from the new files, and Refresh rebuilds the views from them last.
        /// The name is checked by CombineInFolder, so it cannot point outside Templates.
        /// </summary>
        public Task Apply(string fileName)
        {
            ValueNotNull(fileName);
            string zipTargetFolder = CombineInFolder(TemplateFolder, fileName + ".zip");
            string rootFolder = Path.Combine(RootFolder, fileName);
            DeleteAllFolder();

            DeleteAllFiles();

            UnZipFile(zipTargetFolder, RootFolder).Wait();
            ApplyCustomView().Wait();
            ApplyDordView().Wait();

            Refresh();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes only to an existing file and silently skips a missing one. StreamWriter truncates
        /// the file, and WriteLine adds a trailing newline.
        /// </summary>
        private void WriteHtmlToFile(string path, string HtmlContent)
        {
            if (File.Exists(path))
            {
                using (StreamWriter file_writer = new StreamWriter(path))
                {
                    file_writer.WriteLine(HtmlContent);
                    file_writer.Flush();
                }
            }
        }

        private string ReadFile(string fileLocation)
        {
            using (StreamReader fileReader = new StreamReader(fileLocation))
            {
                var data = fileReader.ReadToEnd();
                return data;
            }
        }

        /// <summary>
        /// Disposing the reader also disposes the stream, so zip entry streams opened by callers
        /// are closed here.
        /// </summary>
        private string ReadFile(Stream stream)
        {
            using (StreamReader fileReader = new StreamReader(stream))
            {
                var data = fileReader.ReadToEnd();
                return data;
            }
        }

        /// <summary>
        /// Overwrites existing files in destinationFolder and recreates any subfolders stored in
        /// the archive.
        /// </summary>
        public Task UnZipFile(string sourceArchieveFolder, string destinationFolder)
        {
            System.IO.Compression.ZipFile.ExtractToDirectory(sourceArchieveFolder, destinationFolder, true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stores the folder's contents without the folder itself, uncompressed.
        /// CreateFromDirectory throws if the destination archive already exists; AddOperation has
        /// already checked that it does not.
        /// </summary>
        public Task ZipFile(string sourceFolder, string destinationArchieveFolder)
        {
            System.IO.Compression.ZipFile.CreateFromDirectory(sourceFolder, destinationArchieveFolder, System.IO.Compression.CompressionLevel.NoCompression, false);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The ZipArchive takes ownership of sourceStream and disposes it when done.
        /// </summary>
        public Task UnZipFile(Stream sourceStream, string destinationFolder)
        {
            using (ZipArchive zip = new ZipArchive(sourceStream, ZipArchiveMode.Read))
            {
                zip.ExtractToDirectory(destinationFolder, true);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Buffers the image and hands its bytes to the ConvertToImageBase64 extension.
        /// </summary>
        private string ImageBase64(Stream stream)
        {
            string image_base64 = "";
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                image_base64 = memory.ToArray().ConvertToImageBase64();
            }
            return image_base64;
        }

        /// <summary>
        /// Builds one Template per archive in Templates, named after the file stem and dated by the
        /// file's creation time. If several banner entries exist, the last one read supplies Image.
        /// readme.txt is matched here ignoring case, unlike in ValidateTemplateFile. A readme of 79
        /// characters is kept whole; one of 120 is cut by StringLength(80) and followed by "
        /// ........".
        /// </summary>
        public Task<IEnumerable<Template>> GetThemes()
        {
            var rootFolder = new DirectoryInfo(TemplateFolder);
            IList<Template> templates = new List<Template>();
            var directories = rootFolder.GetFiles("*.zip");

            foreach (var item in directories)
            {
                var template = new Template();
                template.Name = Path.GetFileNameWithoutExtension(item.Name);
                using (ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(item.FullName))
                {
                    foreach (var entry in zip.Entries)
                    {

                        if (entry.Name.ToLower().Contains("banner", StringComparison.OrdinalIgnoreCase) && (Path.GetExtension(entry.Name) == ".jpg" || Path.GetExtension(entry.Name) == ".png"))
                        {
                            var data = Configuration["BlogAddress"].ToString();
                            template.Image = ImageBase64(entry.Open());
                        }
                        if (entry.Name.Equals("readme.txt", StringComparison.OrdinalIgnoreCase))
                        {
                            var content = ReadFile(entry.Open());
                            template.Description = content.Length < 80 ? content : content.StringLength(80) + " ........";
                        }
                    }
                    template.DateTime = item.CreationTime;
                    templates.Add(template);
                }
            }

            return Task.FromResult<IEnumerable<Template>>(templates);
        }

        /// <summary>
        /// Maps each .html, .txt, .js or .css entry's stem to its text. The first entry with a
        /// given stem wins, so with "index.html" and "index.js" only the one earlier in the archive
        /// is kept. Keys are case-sensitive.
        /// </summary>
        private Dictionary<string, string> GetZipFileWithContent(string ThemeName)
        {
            Dictionary<string, string> files = new Dictionary<string, string>();

            var rootFolder = new DirectoryInfo(TemplateFolder);
            var template = new Template();
            var Files = new List<string>();
            var zipFile = rootFolder.GetFiles("*.zip")?.FirstOrDefault(x => x.Name.Equals(ThemeName + ".zip", StringComparison.OrdinalIgnoreCase));
            using (ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(zipFile.FullName))
            {
                foreach (var entry in zip.Entries.AsEnumerable().Where(x => Path.GetExtension(x.Name) == ".html" || Path.GetExtension(x.Name) == ".txt" || Path.GetExtension(x.Name) == ".js" || Path.GetExtension(x.Name) == ".css"))
                {
                    if (!files.ContainsKey(Path.GetFileNameWithoutExtension(entry.Name)))
                    {
                        var content = ReadFile(entry.Open());
                        files.Add(Path.GetFileNameWithoutExtension(entry.Name), content);
                    }
                }
                return files;
            }
        }

        /// <summary>
        /// Returns the sorted list of editable stems and the text of fileName's entry. ThemeName
        /// must match an archive name ignoring case. fileName must be an exact stem key, or the
        /// dictionary lookup throws KeyNotFoundException.
        /// </summary>
        public Task<Template> GetTheme(string ThemeName, string fileName)
        {
            ValueNotNull(ThemeName);
            var rootFolder = new DirectoryInfo(TemplateFolder);
            var template = new Template();
            var zipFile = rootFolder.GetFiles("*.zip").FirstOrDefault(x => x.Name.Equals(ThemeName + ".zip", StringComparison.OrdinalIgnoreCase));
            template.Name = ThemeName;
            using (ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(zipFile.FullName))
            {
                template.HtmlFile = GetHtmlFile(zip.Entries);
                template.HtmlFile.Sort();
                var FilesAndContent = GetZipFileWithContent(ThemeName);
                template.Contents = FilesAndContent[fileName];
            }

            var data = Task.FromResult(template);

            return data;
        }

        /// <summary>
        /// Lists stems of the editable entry types, including entries in subfolders. Duplicates are
        /// kept, unlike in GetZipFileWithContent.
        /// </summary>
        private List<string> GetHtmlFile(IReadOnlyCollection<ZipArchiveEntry> zipArchiveEntries)
        {
            var rootFolder = new DirectoryInfo(TemplateFolder);
            var template = new Template();
            var Files = new List<string>();

            foreach (var entry in zipArchiveEntries.AsEnumerable().Where(x => Path.GetExtension(x.Name) == ".html" || Path.GetExtension(x.Name) == ".txt" || Path.GetExtension(x.Name) == ".js" || Path.GetExtension(x.Name) == ".css"))
            {
                Files.Add(Path.GetFileNameWithoutExtension(entry.Name));

            }

            return Files;

        }

        /// <summary>
        /// Lists only files directly in wwwroot, unlike GetFileWithPath, which searches subfolders.
        /// </summary>
        private List<string> GetHtmlFile()
        {
            var rootFolder = new DirectoryInfo(RootFolder);
            var files = new List<string>();

            foreach (var file in rootFolder.GetFiles().Where(x => x.Extension.Equals(".js") || x.Extension.Equals(".html") || x.Extension.Equals(".txt") || x.Extension.Equals(".css")))
            {
                files.Add(Path.GetFileNameWithoutExtension(file.Name));

            }

            return files;
        }

        /// <summary>
        /// Maps each stem to a full path, searching wwwroot recursively. The first file found for a
        /// stem wins, and GetFiles does not guarantee order, so a same-named file in a subfolder
        /// can be the one used.
        /// </summary>
        private Dictionary<string, string> GetFileWithPath()
        {
            var rootFolder = new DirectoryInfo(RootFolder);
            Dictionary<string, string> files = new Dictionary<string, string>();

            foreach (var file in rootFolder.GetFiles("*", SearchOption.AllDirectories).Where(x => x.Extension.Equals(".js") || x.Extension.Equals(".html") || x.Extension.Equals(".txt") || x.Extension.Equals(".css")))
            {

                if (!files.ContainsKey(Path.GetFileNameWithoutExtension(file.Name)))
                {
                    files.Add(Path.GetFileNameWithoutExtension(file.Name), file.FullName);
                }
            }

            return files;
        }

        /// <summary>
        /// Lists the top-level editable files of the applied theme and reads fileName's content.
        /// The path lookup is recursive, and an unknown stem throws KeyNotFoundException.
        /// </summary>
        public Task<Template> Get(string fileName)
        {
            var template = new Template();
            template.HtmlFile = GetHtmlFile();
            template.HtmlFile.Sort();
            template.Name = fileName;

            var FilesAndContent = GetFileWithPath();

            template.Contents = ReadFile(FilesAndContent[fileName]);
            return Task.FromResult(template);
        }

        /// <summary>
        /// Writes content over the live file, then updates the views that depend on it. Names
        /// containing "custom" refresh their CustomView copy, names containing "dord" their
        /// DordView copy, and anything else reruns Refresh. "custom" is tested first, so
        /// "dord-custom" takes the custom branch. Empty content is rejected.
        /// </summary>
        public Task UpdateTemplate(string FileName, string content)
        {
            ValueNotNull(content);

            var filesAndPath = GetFileWithPath();
            var fileFullPath = filesAndPath[FileName];
            WriteHtmlToFile(fileFullPath, content);
            if (FileName.Contains("custom", StringComparison.OrdinalIgnoreCase))
            {
                ApplyCustomViewOnUpdate(FileName);
            }

            else if (FileName.Contains("dord", StringComparison.OrdinalIgnoreCase))
            {
                ApplyDordViewOnUpdate(FileName);
            }
            else
            {
                Refresh();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Disposing the writer also closes the target stream; for a zip entry this finishes the
        /// entry before another is touched.
        /// </summary>
        private void WriteHtmlToStream(Stream stream, string content)
        {
            using (StreamWriter file_writer = new StreamWriter(stream))
            {
                file_writer.WriteLine(content);
                file_writer.Flush();
            }
        }

        /// <summary>
        /// Edits one entry inside a stored archive in place. The theme archive must exist, or
        /// opening the FileStream throws. The match on name or stem is case-sensitive: "index"
        /// finds "blue/index.html" and reuses that full path. The old entry is deleted and a new
        /// one is created at the same path, so the file moves to the end of the archive and gains a
        /// trailing newline.
        /// </summary>
        public Task UpdateTheme(string fileName, string themeName, string content)
        {
            string FilePath = CombineInFolder(TemplateFolder, themeName + ".zip");

            using (FileStream filestream = new FileStream(FilePath, FileMode.Open))
            {
                using (ZipArchive zip = new ZipArchive(filestream, ZipArchiveMode.Update))
                {
                    // The file is named with or without its extension, as GetTheme lists it; a name no
                    // entry has is written as a new file under that name.
                    var filePath = zip.Entries.FirstOrDefault(x => x.Name.Equals(fileName) || Path.GetFileNameWithoutExtension(x.Name).Equals(fileName))?.FullName ?? fileName;
                    var entry = zip.GetEntry(filePath);
                    if (entry != null)
                    {
                        entry.Delete();
                    }

                    var newEntry = zip.CreateEntry(filePath);
                    WriteHtmlToStream(newEntry.Open(), content);

                }

                return Task.CompletedTask;
            }


        }

        /// <summary>
        /// Fallback written to the login view when the theme has no login.html. The embedded Base64
        /// text is decoded with Encoding.Default.
        /// </summary>
        private string DefaultLoginContent()
        {
            StringBuilder content = new StringBuilder();

            string base64EncodedBytes = "QHsgTGF5b3V0PSIiOyANCiAgdmFyIHJldHVyblVybCA9IENvbnRleHQuUmVxdWVzdC5RdWVyeVsicmV0dXJudXJsIl07fQ0KQG1vZGVsIEJsb2dnZXJEb3RDb3JlLk1vZGVscy5Mb2dpbg0KPCFET0NUWVBFIGh0bWw+DQo8aHRtbCBsYW5nPSJlbiIgY2xhc3M9Im92ZXJmbG93LWF1dG8iPg0KPGhlYWQ+DQogICAgPG1ldGEgY2hhcnNldD0idXRmLTgiPg0KICAgIDxtZXRhIG5hbWU9InZpZXdwb3J0IiBjb250ZW50PSJ3aWR0aD1kZXZpY2Utd2lkdGgsIGluaXRpYWwtc2NhbGU9MS4wIj4NCiAgICA8bWV0YSBuYW1lPSJkZXNjcmlwdGlvbiIgY29udGVudD0iIj4NCiAgICA8bWV0YSBuYW1lPSJhdXRob3IiIGNvbnRlbnQ9IkJjd2VidG9uIFRlY2hub2xvZ2llcyI+DQogICAgPGxpbmsgcmVsPSJzaG9ydGN1dCBpY29uIiBocmVmPSJ+L2Zhdmljb24uaWNvIj4NCiAgICA8dGl0bGU+TG9naW4gLSBEb3JkU3RyZWFtPC90aXRsZT4NCg0KICAgIDxsaW5rIHJlbD0ic3R5bGVzaGVldCIgaHJlZj0iL2FkbWlud3d3cm9vdC9saWIvYm9vdHN0cmFwL2Rpc3QvY3NzL2Jvb3RzdHJhcC5taW4uY3NzIj4NCiAgICA8bGluayByZWw9InN0eWxlc2hlZXQiIGhyZWY9Ii9hZG1pbnd3d3Jvb3QvZm9udC1hd2Vzb21lL2Nzcy9hbGwubWluLmNzcyI+DQogICAgPGxpbmsgcmVsPSJzdHlsZXNoZWV0IiBocmVmPSIvYWRtaW53d3dyb290L2Nzcy9hY2NvdW50U3l0bGUuY3NzIj4NCjwvaGVhZD4NCjxib2R5IGlkPSJib2R5Ij4NCiAgICA8ZGl2IGNsYXNzPSJjb250YWluZXIgYmctdHJhbnNwYXJlbnQgcHQtMyBtYi00Ij4NCiAgICAgICAgPGRpdiBjbGFzcz0iY2FyZCBtci1hdXRvIHNoYWRvdy1sZyBsb2dpbi1jYXJkIj4NCiAgICAgICAgICAgIDxkaXYgY2xhc3M9ImNhcmQtaGVhZGVyIGJvcmRlci1ib3R0b20gcGItMiBiZy10cmFuc3BhcmVudCI+DQogICAgICAgICAgICAgICAgPGgzIGNsYXNzPSJjYXJkLXRpdGxlIHRleHQtY2VudGVyIj5Mb2dpbiBQYWdlPC9oMz4NCiAgICAgICAgICAgIDwvZGl2Pg0KICAgICAgICAgICAgPGRpdiBjbGFzcz0iY2FyZC1ib2R5IG10LTIgYm9yZGVyLTAiPg0KICAgICAgICAgICAgICAgIDxmb3JtIG1ldGhvZD0icG9zdCIgYXNwLXJvdXRlPSJMb2dpbiIgYXNwLXJvdXRlLXJldHVybnVybD0iQHJldHVyblVybCIgYXNwLWFudGlmb3JnZXJ5PSJmYWxzZSI+DQogICAgICAgICAgICAgICAgICAgIDxkaXYgYXNwLXZhbGlkYXRpb24tc3VtbWFyeT0iQWxsIiBjbGFzcz0iZm9ybS1ncm91cCBtYi0yIHRleHQtZGFuZ2VyIj4NCg0KICAgICAgICAgICAgICAgICAgICA8L2Rpdj4NCiAgICAgICAgICAgICAgICAgICAgPGRpdiBjbGFzcz0iZm9ybS1ncm91cCI+DQogICAgICAgICAgICAgICAgICAgICAgICA8bGFiZWwgY2xhc3M9ImNvbC1mb3JtLWxhYmVsLWxnIj5Vc2VyTmFtZTwvbGFiZWw+DQogICAgICAgICAgICAgICAgICAgICAgICA8aW5wdXQgdHlwZT0idGV4dCIgY2xhc3M9ImZvcm0tY29udHJvbCIgcGxhY2Vob2xkZXI9IlVzZXJuYW1lIiBhc3AtZm9yPSJVc2VyTmFtZSI+DQogICAgICAgICAgICAgICAgICAgIDwvZGl2Pg0KICAgICAgICAgICAgICAgICAgICA8ZGl2IGNsYXNzPSJmb3JtLWdyb3VwIj4NCiAgICAgICAgICAgICAgICAgICAgICAgIDxsYWJlbCBjbGFzcz0iY29sLWZvcm0tbGFiZWwtbGciPlBhc3N3b3JkPC9sYWJlbD4NCiAgICAgICAgICAgICAgICAgICAgICAgIDxpbnB1dCB0eXBlPSJwYXNzd29yZCIgY2xhc3M9ImZvcm0tY29udHJvbCIgcGxhY2Vob2xkZXI9IlBhc3N3b3JkIiBhc3AtZm9yPSJQYXNzd29yZCI+DQogICAgICAgICAgICAgICAgICAgIDwvZGl2Pg0KICAgICAgICAgICAgICAgICAgICA8ZGl2IGNsYXNzPSJpbnB1dC1ncm91cCBhbGlnbi1pdGVtcy1iYXNlbGluZSI+DQogICAgICAgICAgICAgICAgICAgICAgICA8aW5wdXQgdHlwZT0iY2hlY2tib3giIGNsYXNzPSJmb3JtLWNoZWNrIiBpZD0ic2hvd1Bhc3N3b3JkIj4NCiAgICAgICAgICAgICAgICAgICAgICAgIDxsYWJlbCBjbGFzcz0iY29sLWZvcm0tbGFiZWwtc20gbWwtMyI+U2hvdyBQYXNzd29yZDwvbGFiZWw+DQogICAgICAgICAgICAgICAgICAgIDwvZGl2Pg0KICAgICAgICAgICAgICAgICAgICA8ZGl2IGNsYXNzPSJmb3JtLWdyb3VwIG10LTEiPg0KICAgICAgICAgICAgICAgICAgICAgICAgPGEgYXNwLWNvbnRyb2xsZXI9IkFjY291bnQiIGFzcC1hY3Rpb249IlJlc2V0UGFzc3dvcmQiIGNsYXNzPSJuYXYtbGluayI+Rm9yZ2V0IFBhc3N3b3JkPC9hPg0KICAgICAgICAgICAgICAgICAgICA8L2Rpdj4NCg0KICAgICAgICAgICAgICAgICAgICA8ZGl2IGNsYXNzPSJmb3JtLWdyb3VwIG10LTMiPg0KICAgICAgICAgICAgICAgICAgICAgICAgPGJ1dHRvbiB0eXBlPSJzdWJtaXQiIGNsYXNzPSJidG4gYnRuLXByaW1hcnkgdGV4dC1jZW50ZXIiPkxvZ2luPC9idXR0b24+DQogICAgICAgICAgICAgICAgICAgIDwvZGl2Pg0KICAgICAgICAgICAgICAgIDwvZm9ybT4NCiAgICAgICAgICAgIDwvZGl2Pg0KICAgICAgICA8L2Rpdj4NCiAgICA8L2Rpdj4NCg0KDQoNCiAgICA8c2NyaXB0IHNyYz0iL2FkbWlud3d3cm9vdC9saWIvYm9vdHN0cmFwL2Rpc3QvanMvYm9vdHN0cmFwLmJ1bmRsZS5taW4uanMiPjwvc2NyaXB0Pg0KICAgIDxzY3JpcHQgc3JjPSIvYWRtaW53d3dyb290L2ZvbnQtYXdlc29tZS9qcy9hbGwubWluLmpzIj48L3NjcmlwdD4NCiAgICA8c2NyaXB0IHNyYz0iL2FkbWlud3d3cm9vdC9saWIvanF1ZXJ5L2Rpc3QvanF1ZXJ5Lm1pbi5qcyI+PC9zY3JpcHQ+DQogICAgPHNjcmlwdD4NCiAgICAgICAgd2luZG93Lm9ubG9hZCA9IGZ1bmN0aW9uICgpIHsNCg0KICAgICAgICAgICAgdmFyIGJvZHkgPSBkb2N1bWVudC5nZXRFbGVtZW50QnlJZCgiYm9keSIpOw0KICAgICAgICAgICAgYm9keS5zdHlsZS5oZWlnaHQgPSAkKHdpbmRvdykuaGVpZ2h0KCkgKyAicHgiOw0KICAgICAgICAgICAgdmFyIHBhc3N3b3JkID0gZG9jdW1lbnQuZ2V0RWxlbWVudEJ5SWQoIlBhc3N3b3JkIik7DQogICAgICAgICAgICB2YXIgc2hvd1Bhc3N3b3JkID0gZG9jdW1lbnQuZ2V0RWxlbWVudEJ5SWQoInNob3dQYXNzd29yZCIpOw0KICAgICAgICAgICAgc2hvd1Bhc3N3b3JkLm9uY2xpY2sgPSBmdW5jdGlvbiAoKSB7DQogICAgICAgICAgICAgICAgaWYgKHBhc3N3b3JkLnR5cGUgPT0gInRleHQiKSB7DQogICAgICAgICAgICAgICAgICAgIHBhc3N3b3JkLnR5cGUgPSAicGFzc3dvcmQiOw0KICAgICAgICAgICAgICAgIH0NCiAgICAgICAgICAgICAgICBlbHNlIHsNCiAgICAgICAgICAgICAgICAgICAgcGFzc3dvcmQudHlwZSA9ICJ0ZXh0IjsNCiAgICAgICAgICAgICAgICB9DQogICAgICAgICAgICB9DQogICAgICAgIH0NCiAgICA8L3NjcmlwdD4NCjwvYm9keT4NCjwvaHRtbD4NCg0K";
            byte[] data = System.Convert.FromBase64String(base64EncodedBytes);
            string decodedString = System.Text.Encoding.Default.GetString(data);
            return decodedString;
        }

        /// <summary>
        /// Turns one theme page into a Razor view at destinationPath. Every form gets
        /// asp-antiforgery="false", and each literal action="#" is removed. A full document
        /// (contains "&lt;!DOCTYPE html&gt;", any case) is prefixed with Layout="" so it does not
        /// render inside _Layout. A fragment keeps the layout. A missing page becomes an empty
        /// view, except login, which gets the built-in default.
        /// </summary>
        private void CheckIfFileExist(string fileName, string destinationPath)
        {
            StringBuilder content = new StringBuilder();
            if (File.Exists(fileName))
            {
                PelvoNia.Extension.HtmlDocument document = PelvoNia.Extension.HtmlDocument.CreateFromHtmlFile(fileName, true);
                var newdocument = AppendToAttributeToForm(document.HtmlString, "asp-antiforgery", "false").Replace("action=\"#\"", "");
                if (newdocument.Contains("<!DOCTYPE html>", StringComparison.OrdinalIgnoreCase))
                {
                    if (fileName.Contains("login.html", StringComparison.OrdinalIgnoreCase))
                    {
                        // Login pages read returnurl from the query and post to the Login route
                        // with it, so after signing in the user goes back where they came from.
                        content.AppendLine("@{ Layout=\"\"; \r\n  var returnUrl = Context.Request.Query[\"returnurl\"];}");
                        newdocument = AppendToAttributeToForm(newdocument, "asp-route", "Login");
                        newdocument = AppendToAttributeToForm(newdocument, "asp-route-returnurl", "@returnUrl");
                        newdocument = ReplaceErrorInForm(newdocument);
                    }

                    else if (fileName.Contains("register.html", StringComparison.OrdinalIgnoreCase))
                    {
                        content.AppendLine("@{ Layout=\"\";}");
                        newdocument = ReplaceErrorInForm(newdocument);
                    }
                    else
                    {
                        content.AppendLine("@{ Layout=\"\";}");
                    }
                    content.AppendLine(newdocument);
                }
                else
                {
                    // Fragment login pages get the returnurl route value but no asp-route
                    // attribute, unlike the full-document branch.
                    if (fileName.Contains("login.html", StringComparison.OrdinalIgnoreCase))
                    {
                        content.AppendLine("@{  var returnUrl = Context.Request.Query[\"returnurl\"];}");
                        newdocument = AppendToAttributeToForm(newdocument, "asp-route-returnurl", "@returnUrl");
                        newdocument = ReplaceErrorInForm(newdocument);
                    }

                    if (fileName.Contains("register.html", StringComparison.OrdinalIgnoreCase))
                    {
                        newdocument = ReplaceErrorInForm(newdocument);
                    }
                    content.AppendLine(newdocument);
                }
            }
            else
            {
                // Refresh passes this same path string, so exact Equals matches the missing-login
                // case.
                if (fileName.Equals(_loginTemplateFile))
                {
                    var defaultContent = DefaultLoginContent();
                    content.AppendLine(defaultContent);
                }
                else
                {
                    content.AppendLine(string.Empty);
                }
            }
            WriteHtmlToFile(destinationPath, content.ToString());
        }

        /// <summary>
        /// Replaces the first element with id "error" by a red asp-validation-summary div, so
        /// server-side errors show where the theme put its error box. Example: `&lt;p
        /// id="error"&gt;Wrong&lt;/p&gt;` becomes `&lt;div asp-validation-summary="All" ...&gt;
        /// &lt;/div&gt;`. The swap is a text replace on the re-serialized document. Without a form
        /// or an error element, Content comes back unchanged.
        /// </summary>
        private string ReplaceErrorInForm(string Content)
        {
            if (Content.Contains("<form"))
            {
                HtmlAgilityPack.HtmlDocument document = new HtmlAgilityPack.HtmlDocument();
                document.LoadHtml(Content);
                var node = document.DocumentNode.SelectSingleNode("//*[@id='error']");
                if (node != null)
                {
                    HtmlNode CloningNode = node.Clone();
                    HtmlNode NewNode = HtmlNode.CreateNode("<div asp-validation-summary=\"All\"  style=\"color:red; margin-top: 10px\"> </div>");
                    var htmlNode = CloningNode.OuterHtml;
                    var newNode = NewNode.OuterHtml;
                    Content = document.DocumentNode.OuterHtml.Replace(htmlNode, newNode);
                }
            }
            return Content;
        }

        public Task Refresh()
        {
            Document = PelvoNia.Extension.HtmlDocument.CreateFromHtmlFile(_indexTemplateFile, false);
            var items = Document.HtmlString;

            CheckIfFileExist(_landingTemplateFile, IndexPagePath);
            CheckIfFileExist(_registerTemplateFile, RegisterPath);
            CheckIfFileExist(_loginTemplateFile, LoginPath);
            CheckIfFileExist(_errorTemplateFile, ErrorPath);
            CheckIfFileExist(_categoryTemplateFile, CategoryPagePath);
            CheckIfFileExist(_postTemplateFile, LabelPagePath);
            CheckIfFileExist(_pageTemplateFile, PagePagePath);

            items = ReplaceAndAddRenderBody(items);

            WriteHtmlToFile(LayoutPath, AppendToAttributeToForm(items, "asp-antiforgery", "false"));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Accepts exactly three placeholder spellings: "&lt;dordbody/&gt;", "&lt;dordbody /&gt;"
        /// and "&lt;dordbody&gt;&lt;/dordbody&gt;". Any other form, such as uppercase or with
        /// attributes, stays in the layout as is.
        /// </summary>
        private string ReplaceAndAddRenderBody(string mainHtmlContent)
        {
            return mainHtmlContent.Replace("<dordbody/>", "@RenderBody()").Replace("<dordbody />", "@RenderBody()").Replace("<dordbody></dordbody>", "@RenderBody()");
        }

        private string AddRenderBody(string mainHtmlContent, string htmlContent)
        {
            string html = "@RenderBody()";
            if (mainHtmlContent.Contains(html))
            {
                mainHtmlContent = mainHtmlContent.Replace(htmlContent, string.Empty);
            }
            else
            {
                mainHtmlContent = mainHtmlContent.Replace(htmlContent, html);
            }
            return mainHtmlContent;
        }

        /// <summary>
        /// Extracts the children of tagName from Document into Views/{viewType}/{name}.cshtml,
        /// written only if that view exists. The tag's outer HTML in outputHtml is replaced through
        /// AddRenderBody. An empty or missing tag leaves both untouched.
        /// </summary>
        private void FileProcess(string fileNameWithoutExtenstion, string viewType, string tagName, ref string outputHtml)
        {
            var childrenInnerHtmlTag = Document.GetChildrenByTagName(tagName);
            if (!string.IsNullOrEmpty(childrenInnerHtmlTag))
            {
                string createViewPath = Path.Combine(HostEnvironment.ContentRootPath, "Views", viewType, fileNameWithoutExtenstion + ".cshtml");
                var childrenAndSelfOuterHtmlTag = Document.GetChildrenAndSelfByTagName(tagName);
                var newMainContent = AddRenderBody(outputHtml, childrenAndSelfOuterHtmlTag);
                outputHtml = newMainContent;
                WriteHtmlToFile(createViewPath, AppendToAttributeToForm(childrenInnerHtmlTag, "asp-antiforgery", "false"));
            }
        }

        /// <summary>
        /// Sets the attribute on every form, overwriting any existing value. The node is changed
        /// inside the parsed document, so each serialization already carries the change, and the
        /// final Content is the document after all forms were updated. The "&lt;form" check is
        /// case-sensitive; content without it is returned unparsed.
        /// </summary>
        public string AppendToAttributeToForm(string Content, string attributeName, string attributeValue)
        {
            if (Content.Contains("<form"))
            {
                HtmlAgilityPack.HtmlDocument document = new HtmlAgilityPack.HtmlDocument();
                document.LoadHtml(Content);
                var Nodes = document.DocumentNode.SelectNodes("//form");
                foreach (var node in Nodes)
                {
                    HtmlNode CloningNode = node.Clone();
                    var htmlNode = CloningNode.OuterHtml;
                    node.SetAttributeValue(attributeName, attributeValue);
                    var newNode = node.OuterHtml;
                    Content = document.DocumentNode.OuterHtml.Replace(htmlNode, newNode);
                }
            }
            return Content;
        }

        /// <summary>
        /// Top-level wwwroot files whose name contains "custom" in any case, whatever their
        /// extension.
        /// </summary>
        private List<string> GetCustomViewFile()
        {
            List<string> fileList = new List<string>();
            if (Directory.Exists(RootFolder))
            {
                var files = new DirectoryInfo(RootFolder).GetFiles().Where(x => x.Name.Contains("custom", StringComparison.OrdinalIgnoreCase));
                foreach (var file in files)
                {
                    fileList.Add(file.FullName);
                }
            }

            return fileList;
        }

        private void DeleteCustomView()
        {
            if (Directory.Exists(CustomFolder))
            {
                Directory.Delete(CustomFolder, true);
            }
        }

        /// <summary>
        /// Copies each match into CustomFolder. Reading CustomFolder recreates the folder that
        /// DeleteCustomView just removed. File.Copy does not overwrite, so the folder must start
        /// empty.
        /// </summary>
        private void CreateCustonView()
        {
            List<string> FileList = GetCustomViewFile();
            if (FileList.Any())
            {
                var content = new StringBuilder();
                foreach (var file in FileList)
                {
                    string destinationPath = Path.Combine(CustomFolder, Path.GetFileName(file));
                    string sourceFile = Path.Combine(RootFolder, Path.GetFileName(file));
                    File.Copy(sourceFile, destinationPath);
                }
            }
        }

        /// <summary>
        /// Delete then copy, so files from an earlier theme do not linger and the copies never hit
        /// an existing file.
        /// </summary>
        public Task ApplyCustomView()
        {
            DeleteCustomView();
            CreateCustonView();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Renders one custom page into the shared CustomView.cshtml. fileName is the stem, and
        /// fileName.html must exist in CustomFolder. Every file whose stem equals fileName,
        /// ignoring case, is appended to the same builder and the view rewritten. A full document
        /// gets Layout="". Failures come back as a faulted task rather than a thrown exception.
        /// </summary>
        public Task ApplyCustomViewOnRuntime(string fileName)
        {
            if (File.Exists(Path.Combine(CustomFolder, fileName + ".html")))
            {
                DirectoryInfo customFolder = new DirectoryInfo(CustomFolder);
                var customFiles = customFolder.GetFiles();
                StringBuilder content = new StringBuilder();
                foreach (var file in customFiles)
                {
                    string fileNameWithoutExt = Path.GetFileNameWithoutExtension(file.FullName);
                    if (fileNameWithoutExt.Equals(fileName, StringComparison.OrdinalIgnoreCase))
                    {
                        string filePath = file.FullName;
                        if (filePath is not null)
                        {
                            PelvoNia.Extension.HtmlDocument document = PelvoNia.Extension.HtmlDocument.CreateFromHtmlFile(filePath, true);
                            var newdocument = AppendToAttributeToForm(document.HtmlString, "asp-antiforgery", "false");
                            if (newdocument.Contains("<!DOCTYPE html>", StringComparison.OrdinalIgnoreCase))
                            {
                                content.AppendLine("@{ Layout=\"\";}");
                            }
                            content.AppendLine(newdocument);
                            WriteHtmlToFile(CustomPath, content.ToString());
                        }
                        else
                        {
                            return Task.FromException(new Exception("url not found"));
                        }
                    }
                }
            }
            else
            {
                return Task.FromException(new Exception("url not found"));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Copies the edited wwwroot/fileName.html over its copy in CustomFolder. When no copy
        /// exists nothing changes; a missing source gives a faulted task.
        /// </summary>
        private Task ApplyCustomViewOnUpdate(string fileName)
        {
            string filePath = Path.Combine(RootFolder, fileName + ".html");
            if (File.Exists(filePath))
            {
                DirectoryInfo customFolder = new DirectoryInfo(CustomFolder);
                var customFile = customFolder.GetFiles().FirstOrDefault(x => x.Name.Equals(fileName + ".html", StringComparison.OrdinalIgnoreCase));
                if (customFile != null)
                {
                    using (StreamReader readfile = new StreamReader(filePath))
                    {
                        using (StreamWriter writefile = new StreamWriter(customFile.FullName))
                        {
                            var content = readfile.ReadToEnd();
                            writefile.Write(content);
                            writefile.Flush();
                        }
                        readfile.BaseStream.Seek(0, SeekOrigin.Begin);
                    }
                }
            }
            else
            {
                return Task.FromException(new Exception("url not found"));
            }
            return Task.CompletedTask;
        }

        //Dord Section
        private List<string> GetDordViewFile()
        {
            // Top-level wwwroot files whose name contains "dord" in any case. Names containing
            // "DordStream" match too, so files kept by DeleteAllFiles are copied into DordView as
            // well.
            List<string> fileList = new List<string>();
            if (Directory.Exists(RootFolder))
            {
                var files = new DirectoryInfo(RootFolder).GetFiles().Where(x => x.Name.Contains("dord", StringComparison.OrdinalIgnoreCase));
                foreach (var file in files)
                {
                    fileList.Add(file.FullName);
                }
            }

            return fileList;
        }

        private void DeleteDordView()
        {
            if (Directory.Exists(DordFolder))
            {
                Directory.Delete(DordFolder, true);
            }
        }

        /// <summary>
        /// Reading DordFolder recreates the folder DeleteDordView removed. File.Copy does not
        /// overwrite, so the folder must start empty.
        /// </summary>
        private void CreateDordView()
        {
            List<string> FileList = GetDordViewFile();
            if (FileList.Any())
            {
                foreach (var file in FileList)
                {
                    string destinationPath = Path.Combine(DordFolder, Path.GetFileName(file));
                    string sourceFile = Path.Combine(RootFolder, Path.GetFileName(file));
                    File.Copy(sourceFile, destinationPath);
                }
            }
        }

        /// <summary>
        /// Same delete-then-copy order as ApplyCustomView, for the dord files.
        /// </summary>
        public Task ApplyDordView()
        {
            DeleteDordView();
            CreateDordView();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same steps as ApplyCustomViewOnRuntime, reading from DordFolder and writing the shared
        /// DordView.cshtml. A missing file gives a faulted task with "url not found".
        /// </summary>
        public Task ApplyDordViewOnRuntime(string fileName)
        {
            if (File.Exists(Path.Combine(DordFolder, fileName + ".html")))
            {
                DirectoryInfo dordFolder = new DirectoryInfo(DordFolder);
                var dordFiles = dordFolder.GetFiles();
                StringBuilder content = new StringBuilder();
                foreach (var file in dordFiles)
                {
                    string fileNameWithoutExt = Path.GetFileNameWithoutExtension(file.FullName);
                    if (fileNameWithoutExt.Equals(fileName, StringComparison.OrdinalIgnoreCase))
                    {
                        string filePath = file.FullName;
                        if (filePath is not null)
                        {
                            PelvoNia.Extension.HtmlDocument document = PelvoNia.Extension.HtmlDocument.CreateFromHtmlFile(filePath, true);
                            var newdocument = AppendToAttributeToForm(document.HtmlString, "asp-antiforgery", "false");
                            if (newdocument.Contains("<!DOCTYPE html>", StringComparison.OrdinalIgnoreCase))
                            {
                                content.AppendLine("@{ Layout=\"\";}");
                            }
                            content.AppendLine(newdocument);
                            WriteHtmlToFile(DordPath, content.ToString());
                        }
                        else
                        {
                            return Task.FromException(new Exception("url not found"));
                        }
                    }
                }
            }
            else
            {
                return Task.FromException(new Exception("url not found"));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Copies the edited wwwroot/fileName.html over its DordView copy when one exists. A
        /// missing source gives a faulted task.
        /// </summary>
        private Task ApplyDordViewOnUpdate(string fileName)
        {
            string filePath = Path.Combine(RootFolder, fileName + ".html");
            if (File.Exists(filePath))
            {
                DirectoryInfo dordFolder = new DirectoryInfo(DordFolder);
                var dordFile = dordFolder.GetFiles().FirstOrDefault(x => x.Name.Equals(fileName + ".html", StringComparison.OrdinalIgnoreCase));
                if (dordFile != null)
                {
                    using (StreamReader readfile = new StreamReader(filePath))
                    {
                        using (StreamWriter writefile = new StreamWriter(dordFile.FullName))
                        {
                            var content = readfile.ReadToEnd();
                            writefile.Write(content);
                            writefile.Flush();
                        }
                        readfile.BaseStream.Seek(0, SeekOrigin.Begin);
                    }
                }
            }
            else
            {
                return Task.FromException(new Exception("url not found"));
            }
            return Task.CompletedTask;
        }
    }
}
