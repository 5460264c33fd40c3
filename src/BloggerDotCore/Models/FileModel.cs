/*
 * Describes a listed file: its name parts, path, and size and type as display strings. It holds
 * its date both raw and formatted, and media details in FileMeta; FileMedia is a plain index/value
 * pair.
 */
using System;

namespace PelvoNia.BloggerDotCore {
    public class FileModel {
        public string Name { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string FileFirstLetterName { get; set; }
        public string Extension { get; set; }
        public string Size { get; set; }
        public string Type { get; set; }
        public DateTime DateTime { get; set; }
        public string FormattedDate { get; set; }
        public FileMeta Meta { get; set; }
        public string MetaData { get; set; }

        /// <summary>
        /// A static shortcut that passes the file name straight to FileService.FileType and returns
        /// its answer unchanged.
        /// </summary>
        public static string FileType(string FileName) => FileService.FileType(FileName);
    }

    public class FileMeta {
        public string Artist { get; set; }
        public string Album { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string FileType { get; set; }
    }

    public class FileMedia {
        public string Index { get; set; }
        public string Value { get; set; }
    }
}
