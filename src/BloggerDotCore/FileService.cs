/*
 * Stores uploaded media under the content root's wwwroot folder and keeps an index file there with
 * one encrypted FileModel record per stored file. An upload cleans the name, builds a FileModel,
 * names the stored file "[Title]name__hash.ext" from the model's hash code, writes the bytes,
 * watermarked when it is an image and watermarking is on, and then appends "hash:hex~" to the
 * index. The query methods read and decrypt the whole index on each call and filter in memory.
 * DeleteFile reads the hash back out of the file name to drop its index record. Methods that
 * return a Task finish all their work before returning.
 */
using Microsoft.Extensions.Hosting;
using PelvoNia.BloggerDotCore.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Drawing;
using PelvoNia.Extension;
using System.Text;

namespace PelvoNia.BloggerDotCore {
    public class FileService : IFileService {
        IConfiguration Configuration;
        public IHostEnvironment HostEnvironment { get; }
        /// <summary>
        /// Read fresh on every use; the stored value must be a bool, or the cast throws.
        /// </summary>
        bool isWaterMarkEnable => (bool)Configuration["WaterMarkEnable"];
        /// <summary>
        /// Uploaded files and the index both live here, and DeleteFileFromUrl resolves names
        /// against it.
        /// </summary>
        string RootFolder => Path.Combine(HostEnvironment.ContentRootPath, "wwwroot");
        /// <summary>
        /// Index of uploads, one "hash:hex~" record per file, where hex is the encrypted FileModel.
        /// </summary>
        string MediaFile => Path.Combine(RootFolder, "DraroTra_FileMedia.media");
        /// <summary>
        /// The configured title, used as the "[Title]" prefix of stored names and as the watermark
        /// text.
        /// </summary>
        string Text => Configuration["Title"].ToString();
        public FileService(IConfiguration configuration) {
            Configuration = configuration;
            HostEnvironment = configuration.HostEnvironment;
        }
        /// <summary>
        /// Shares every step with CreateFileName, which also returns the stored name, so a change
        /// to naming or the record format must be made in both. The stream is disposed here and by
        /// the inner CreateFile.
        /// </summary>
        public Task CreateFile(
            Stream sourceStream,
            string fileNameWithExtension,
            long fileLength,
            FileMeta fileMeta = null
            ) {
            using (sourceStream) {
                SecurityUtilities securityUtilities = new SecurityUtilities();

                string extension = Path.GetExtension(fileNameWithExtension);
                // Underscores become hyphens so the uploaded name itself carries no "__", leaving
                // the one placed before the hash for DeleteFile to split on.
                string fileName = Path.GetFileNameWithoutExtension(fileNameWithExtension).Replace("_", "-").Replace(" ", "-").Replace(@"  ", "-").StringLength(200);


                FileModel fileModel = new FileModel();
                fileModel.FileFirstLetterName = fileName?.FirstOrDefault().ToString();
                fileModel.FormattedDate = DateTime.Now.ToLongDateString();
                fileModel.DateTime = DateTime.Now;
                fileModel.Extension = extension;
                // Decimal division keeps fractions: 250000 bytes gives 250 with KB, and 1500000
                // bytes gives 1.5 with MB. Anything under one MB takes the KB branch.
                fileModel.Size = Math.Abs((decimal)fileLength / 1000000.00M) < 1 ? $"{Math.Abs((decimal)fileLength / 1000)}KB" : $"{Math.Abs((decimal)fileLength / 1000000.00M)}MB";
                // FileType gets only the extension, which Path.GetExtension returns unchanged, so
                // ".PNG" still maps to Image.
                fileModel.Type = FileType(extension);
                fileModel.Meta = fileMeta;
                if (fileMeta != null) {
                    fileModel.MetaData = $"Artist : {fileMeta.Artist}  Album: {fileMeta.Album}  ReleasedDate: {fileMeta.ReleaseDate.ToLongDateString()}  Type: {fileMeta.FileType}";
                }
                else {
                    fileModel.MetaData = string.Empty;
                }
                // This hash is the record key in the index and is also part of the stored file
                // name, which is how DeleteFile finds the matching record.
                int hashfileModel = fileModel.GetHashCode();
                string hashCode = "__" + hashfileModel.ToString();

                // Example: title "Blog", upload "my photo.png" and hash -1234 give
                // "[Blog]my-photo__-1234.png".
                string path_ = "[" + Text + "]" + fileName + hashCode + extension;
                string destinationPath = Path.Combine(RootFolder, path_);

                fileModel.FileName = path_;
                fileModel.FilePath = destinationPath;
                fileModel.Name = "[" + Text + "]" + fileName?.StringLength(80);

                // The whole model, FilePath included, is encrypted, so GetFiles can rebuild every
                // field from the index alone.
                byte[] encryptedBytes = securityUtilities.EncryptObject(fileModel);

                string dataInhexString = Convert.ToHexString(encryptedBytes);

                // Neither the integer hash nor hex digits contain ':' or '~', so GetFileMedias can
                // split records on '~' and fields on ':' without escaping.
                string iv = $"{hashfileModel}:{dataInhexString}" + "~";

                // The bytes are written before the record is appended, so a failed write throws
                // before any index record is added.
                this.CreateFile(sourceStream, fileNameWithExtension, destinationPath).Wait();
                this.AppendText(MediaFile, iv);
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Same as the upload overload of CreateFile, but returns the stored name
        /// "[Title]name__hash.ext", relative to wwwroot.
        /// </summary>
        public Task<string> CreateFileName(
    Stream sourceStream,
    string fileNameWithExtension,
    long fileLength,
    FileMeta fileMeta = null
    ) {
            string path_ = string.Empty;
            using (sourceStream) {
                SecurityUtilities securityUtilities = new SecurityUtilities();

                string extension = Path.GetExtension(fileNameWithExtension);
                string fileName = Path.GetFileNameWithoutExtension(fileNameWithExtension).Replace("_", "-").Replace(" ", "-").Replace(@"  ", "-").StringLength(200);


                FileModel fileModel = new FileModel();
                fileModel.FileFirstLetterName = fileName?.FirstOrDefault().ToString();
                fileModel.FormattedDate = DateTime.Now.ToLongDateString();
                fileModel.DateTime = DateTime.Now;
                fileModel.Extension = extension;
                fileModel.Size = Math.Abs((decimal)fileLength / 1000000.00M) < 1 ? $"{Math.Abs((decimal)fileLength / 1000)}KB" : $"{Math.Abs((decimal)fileLength / 1000000.00M)}MB";
                fileModel.Type = FileType(extension);
                fileModel.Meta = fileMeta;
                if (fileMeta != null) {
                    fileModel.MetaData = $"Artist : {fileMeta.Artist}  Album: {fileMeta.Album}  ReleasedDate: {fileMeta.ReleaseDate.ToLongDateString()}  Type: {fileMeta.FileType}";
                }
                else {
                    fileModel.MetaData = string.Empty;
                }
                int hashfileModel = fileModel.GetHashCode();
                string hashCode = "__" + hashfileModel.ToString();

                path_ = "[" + Text + "]" + fileName + hashCode + extension;
                string destinationPath = Path.Combine(RootFolder, path_);

                fileModel.FileName = path_;
                fileModel.FilePath = destinationPath;
                fileModel.Name = "[" + Text + "]" + fileName?.StringLength(80);

                byte[] encryptedBytes = securityUtilities.EncryptObject(fileModel);

                string dataInhexString = Convert.ToHexString(encryptedBytes);

                string iv = $"{hashfileModel}:{dataInhexString}" + "~";

                this.CreateFile(sourceStream, fileNameWithExtension, destinationPath).Wait();
                this.AppendText(MediaFile, iv);
            }
            return Task.FromResult<string>(path_);
        }
        /// <summary>
        /// FileMode.Append creates the index on the first upload. ASCII is enough because records
        /// hold only digits, '-', hex letters, ':' and '~'.
        /// </summary>
        void AppendText(string path, string Content) {
            using (FileStream Stream = new FileStream(path, FileMode.Append)) {
                byte[] toBytes = Encoding.ASCII.GetBytes(Content);
                Stream.Write(toBytes);
                Stream.Flush();
            }
        }
        /// <summary>
        /// Passes sourcePath as the name, so its extension decides whether the copy is watermarked.
        /// </summary>
        public Task CreateFile(string sourcePath, string destinationPath) {
            using (FileStream sourceStream = new FileStream(sourcePath, FileMode.Open)) {
                this.CreateFile(sourceStream, sourcePath, destinationPath).Wait();
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Buffers the whole source in memory, then either hands an image to the watermark routine
        /// or writes the raw bytes. In the raw branch, FileMode.Create replaces any existing file
        /// at destinationPath.
        /// </summary>
        public Task CreateFile(Stream sourceStream, string fileNameWithExtension, string destinationPath) {
            using (MemoryStream memoryStream = new MemoryStream()) {
                using (sourceStream) {
                    sourceStream.CopyTo(memoryStream);
                    // CopyTo leaves the position at the end, so the stream is rewound before
                    // Image.FromStream reads it. ToArray returns all bytes regardless of Position.
                    memoryStream.Position = 0;
                    byte[] content = memoryStream.ToArray();

                    if (FileType(fileNameWithExtension).Equals("Image") && isWaterMarkEnable) {
                        using (Image image = Image.FromStream(memoryStream)) {
                            // The band is 9.5% of the image height, and a third of that is passed
                            // as well: a 1000 px tall image gives 95 and, by integer division, 31.
                            int height = (int)((double)image.Height * 0.095);
                            int width = image.Width;
                            Text.CreateImageWithWaterMark(memoryStream, destinationPath, width, height, height / 3, FontFamily.GenericMonospace, Color.Red, FontStyle.Underline, new Point(0, 0));
                        }
                    }
                    else {
                        using (FileStream fileStream = new FileStream(destinationPath, FileMode.Create)) {
                            fileStream.Write(content);
                            fileStream.Flush();
                        }
                    }

                }
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// An unparsable date returns an empty list. Otherwise files match on day, month and year,
        /// and time of day is ignored.
        /// </summary>
        public Task<IEnumerable<FileModel>> GetFileByDate(string Date) {
            DateTime date;
            IEnumerable<FileModel> fileModels = new List<FileModel>();
            if (DateTime.TryParse(Date, out date)) {
                fileModels = GetFiles().Result.Where(x => x.DateTime.Day.Equals(date.Day) && x.DateTime.Year.Equals(date.Year) && x.DateTime.Month.Equals(date.Month));
            }
            return Task.FromResult(fileModels);
        }
        public Task<IEnumerable<FileModel>> GetFileByCategory(string Category) {
            // Exact, case-sensitive match against the stored Type, which is "Image", "Audio",
            // "Video", "File" or empty.
            var FileModels = GetFiles().Result.Where(x => x.Type.Equals(Category));
            return Task.FromResult(FileModels);
        }
        public Task<IEnumerable<FileModel>> GetFileByName(string Name, string Category) {
            // Filters within the category by a case-insensitive substring of Name, so the
            // "[Title]" prefix is searched too.
            var FileModels = GetFileByCategory(Category).Result.Where(x => x.Name.Contains(Name, StringComparison.OrdinalIgnoreCase));
            return Task.FromResult(FileModels);
        }
        string ReadMediaFile() {
            string media = string.Empty;
            // The first upload creates the index, so a blog with no files has none yet.
            if (!File.Exists(MediaFile)) {
                return media;
            }
            using (StreamReader sr = new StreamReader(MediaFile)) {
                media = sr.ReadToEnd();
                sr.BaseStream.Seek(0, SeekOrigin.Begin);
            }
            return media;
        }
        /// <summary>
        /// Turns the index text into Index/Value pairs in file order; an absent or empty index
        /// gives an empty list.
        /// </summary>
        public List<FileMedia> GetFileMedias() {
            string mediaContent = ReadMediaFile();
            string[] split = mediaContent.Split("~", StringSplitOptions.RemoveEmptyEntries);
            List<FileMedia> fileMedias = new List<FileMedia>();
            foreach (var item in split) {
                string[] pairs = item.Split(":", StringSplitOptions.RemoveEmptyEntries);
                FileMedia media = new FileMedia();
                media.Index = pairs[0];
                media.Value = pairs[1];
                fileMedias.Add(media);
            }
            return fileMedias;
        }
        public Task<IEnumerable<FileModel>> GetFiles() {
            SecurityUtilities securityUtilities = new SecurityUtilities();
            IList<FileModel> fileModelList = new List<FileModel>();
            IEnumerable<FileMedia> fileMedias = GetFileMedias();
            foreach (var item in fileMedias) {
                // Every call decrypts every record, so the cost grows with the number of uploads.
                FileModel fileModel = securityUtilities.DecryptObject<FileModel>(Convert.FromHexString(item.Value));
                fileModelList.Add(fileModel);
            }
            return Task.FromResult<IEnumerable<FileModel>>(fileModelList);
        }

        /// <summary>
        /// Matches the extension case-insensitively. Unknown or missing extensions give an empty
        /// string, which CreateFile treats as not an image.
        /// </summary>
        public static string FileType(string FileName) {
            string fileType = string.Empty;
            string extension = Path.GetExtension(FileName);
            switch (extension.ToLowerInvariant()) {
                case ".bmp":
                case ".flashpix":
                case ".gif":
                case ".jpeg":
                case ".pict":
                case ".png":
                case ".tiff":
                case ".jpg":
                case ".ico":
                    fileType = "Image";
                    break;

                case ".au":
                case ".midi":
                case ".mp3":
                case ".wav":
                case ".wma":
                case ".m4a":
                    fileType = "Audio";
                    break;
                case ".avi":
                case ".dv":
                case ".m4v":
                case ".mp4":
                case ".ogg":
                case ".webm":
                case ".mov":
                    fileType = "Video";
                    break;
                case ".docx":
                case ".pdf":
                case ".txt":
                case ".css":
                case ".html":
                case ".js":
                case ".zip":
                case ".exe":
                case ".mdf":
                case ".sql":
                    fileType = "File";
                    break;

            }
            return fileType;
        }
        string ConvertFileMediaToString(IEnumerable<FileMedia> fileMedias) {
            StringBuilder values = new StringBuilder();
            foreach (var item in fileMedias) {
                values.Append($"{item.Index}:{item.Value}" + $"~");
            }
            return values.ToString();
        }
        /// <summary>
        /// Deletes the file, then, for paths containing "__", removes the index record whose Index
        /// equals the hash after it. Files without "__" leave the index untouched.
        /// </summary>
        public Task DeleteFile(string FullPath) {

            if (!string.IsNullOrEmpty(FullPath)) {
                if (File.Exists(FullPath)) {
                    File.Delete(FullPath);
                    Task.Delay(100).Wait();
                    if (FullPath.Contains("__")) {
                        string fileName = Path.GetFileNameWithoutExtension(FullPath);
                        // Example: "[Blog]my-photo__-1234" splits into "[Blog]my-photo" and
                        // "-1234", which parses to -1234.
                        string[] fileNameHashcode = fileName.Split("__", StringSplitOptions.RemoveEmptyEntries);



                        int index = int.Parse(fileNameHashcode[1]);
                        var fileMedias = GetFileMedias();
                        // Only the first record with that hash is removed, and a hash with no
                        // record leaves the index file unwritten.
                        int indexOfItem = fileMedias.FindIndex(x => int.Parse(x.Index) == index);
                        if (indexOfItem != -1) {
                            fileMedias.RemoveAt(indexOfItem);
                            var content = ConvertFileMediaToString(fileMedias);
                            // Rewrites the whole index without the removed record, replacing the
                            // previous contents.
                            using (StreamWriter sw = new StreamWriter(MediaFile)) {
                                sw.Write(content);
                                sw.Flush();
                            }
                        }
                    }
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Keeps only the final name segment of Url and looks for it in wwwroot, so any directory
        /// part is ignored: ".../media/x.png" deletes wwwroot/x.png.
        /// </summary>
        public Task DeleteFileFromUrl(string Url) {
            if (!string.IsNullOrEmpty(Url)) {
                FileInfo fileInfo = new FileInfo(Url);
                string FullPath = Path.Combine(RootFolder, fileInfo.Name);
                this.DeleteFile(FullPath).Wait();
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// A null list does nothing; otherwise the URLs are deleted one after another.
        /// </summary>
        public Task DeleteFilesFromUrl(IEnumerable<string> Urls) {
            if (Urls != null) {
                foreach (var Url in Urls) {
                    this.DeleteFileFromUrl(Url).Wait();
                }
            }
            return Task.CompletedTask;
        }
    }
}
