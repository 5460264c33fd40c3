/*
 * Tests FileService uploads under the Blog's wwwroot: storing text, audio and image files, listing
 * them and filtering by category, date and name, deleting them by path or URL, and drawing a
 * watermark on images when WaterMarkEnable is set. WhitePng makes plain white images, so any
 * non-white pixel after upload comes from the watermark.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using PelvoNia.BloggerDotCore;
using Xunit;

namespace PelvoNia.Tests
{
    public class FileServiceTests
    {
        /// <summary>
        /// The stream is rewound so that the service reads the image from its first byte.
        /// </summary>
        private static MemoryStream WhitePng(int width, int height, ImageFormat format = null)
        {
            using var bitmap = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(bitmap)) graphics.Clear(Color.White);
            var stream = new MemoryStream();
            bitmap.Save(stream, format ?? ImageFormat.Png);
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Title supplies the [Blog] prefix seen in stored names.
        /// </summary>
        private static FileService Files(Blog blog, bool waterMark)
        {
            blog.Configuration.Add("Title", "Blog").Wait();
            blog.Configuration.Add("WaterMarkEnable", waterMark).Wait();
            return new FileService(blog.Configuration);
        }

        [Fact]
        public void UploadsAreStoredListedAndDeleted()
        {
            using var blog = new Blog();
            var files = Files(blog, false);
            Assert.Empty(files.GetFiles().Result);
            var text = Encoding.ASCII.GetBytes("hello");
            files.CreateFile(new MemoryStream(text), "my notes.txt", text.Length).Wait();
            // The size argument, not the stream's length, gives the reported size: 2,500,000 shows
            // as 2.5MB, and the 5-byte notes as 0.005KB.
            var song = files.CreateFileName(new MemoryStream(text), "song.mp3", 2_500_000, new FileMeta { Artist = "Ann", Album = "One", ReleaseDate = new DateTime(2020, 1, 2), FileType = "Audio" }).Result;
            files.CreateFile(WhitePng(10, 10), "photo.PNG", 1500).Wait();
            var copy = Path.Combine(blog.Root, "copy.txt");
            // The first listed file is the notes file, and it is copied to a path outside wwwroot.
            files.CreateFile(Path.Combine(blog.Root, "wwwroot", files.GetFiles().Result.First().FileName), copy).Wait();
            Assert.Equal("hello", File.ReadAllText(copy));

            var all = files.GetFiles().Result.ToList();
            Assert.Equal(3, all.Count);
            var notes = all[0];
            // my notes.txt becomes [Blog]my-notes: the title is prefixed, the space turns into a
            // hyphen and the extension is dropped.
            Assert.Equal(("[Blog]my-notes", "File", "0.005KB", ".txt"), (notes.Name, notes.Type, notes.Size, notes.Extension));
            Assert.Equal("hello", File.ReadAllText(notes.FilePath));
            var audio = files.GetFileByCategory("Audio").Result.Single();
            Assert.Equal(song, audio.FileName);
            Assert.Equal("2.5MB", audio.Size);
            Assert.StartsWith("Artist : Ann  Album: One", audio.MetaData);
            Assert.Equal(3, files.GetFileByDate(DateTime.Now.ToString("yyyy-MM-dd")).Result.Count());
            Assert.Empty(files.GetFileByDate(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd")).Result);
            // The name search ignores case and keeps only Image files; the upper-case .PNG still
            // counts as an image.
            Assert.Equal("[Blog]photo", files.GetFileByName("PHOTO", "Image").Result.Single().Name);

            files.DeleteFile(notes.FilePath).Wait();
            Assert.False(File.Exists(notes.FilePath));
            // Both a full URL and a /media/ path find the stored file by its name.
            files.DeleteFileFromUrl("http://blog.test/media/" + song).Wait();
            Assert.Equal("Image", files.GetFiles().Result.Single().Type);
            files.CreateFile(new MemoryStream(text), "again.txt", text.Length).Wait();
            files.DeleteFilesFromUrl(files.GetFiles().Result.Select(x => "/media/" + x.FileName)).Wait();
            Assert.Empty(files.GetFiles().Result);
            // After every listed file is deleted, one file that GetFiles does not list is still
            // left in wwwroot.
            Assert.Single(Directory.GetFiles(Path.Combine(blog.Root, "wwwroot")));
        }

        [Fact]
        public void ImagesAreWaterMarkedWhenEnabled()
        {
            using var blog = new Blog();
            var files = Files(blog, true);
            var name = files.CreateFileName(WhitePng(400, 300), "photo.png", 5000).Result;
            var gif = files.CreateFileName(WhitePng(160, 120, ImageFormat.Gif), "wave.gif", 3000).Result;
            using (var stored = new Bitmap(Path.Combine(blog.Root, "wwwroot", gif)))
            {
                Assert.Equal(ImageFormat.Gif, stored.RawFormat);
                // The GIF keeps its format, and rows 100 to 119 across its full width must contain
                // at least one non-white pixel.
                Assert.Contains(Enumerable.Range(0, 160).SelectMany(x => Enumerable.Range(100, 20).Select(y => stored.GetPixel(x, y).ToArgb())), argb => argb != Color.White.ToArgb());
            }

            using var saved = new Bitmap(Path.Combine(blog.Root, "wwwroot", name));
            Assert.Equal((400, 300), (saved.Width, saved.Height));
            // The size is unchanged and the top-left corner stays white, while more than 50
            // non-white pixels show that a watermark was drawn.
            Assert.Equal(Color.White.ToArgb(), saved.GetPixel(0, 0).ToArgb());
            var colored = 0;
            for (int x = 0; x < saved.Width; x++)
                for (int y = 0; y < saved.Height; y++)
                    if (saved.GetPixel(x, y).ToArgb() != Color.White.ToArgb()) colored++;
            Assert.True(colored > 50, "no watermark drawn");
        }
    }
}
