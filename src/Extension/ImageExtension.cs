/*
 * Converts images between file paths, streams, byte arrays, GDI+ Image objects and base64 data
 * URIs using System.Drawing, and renders text into PNG images. GetByteImage re-encodes a loaded
 * image as PNG bytes. CreateImageTextAsync draws text onto a new bitmap.
 * CreateImageWithWaterMark(Async) decodes that PNG, paints it at the bottom centre of a base image
 * and saves the result in the base image's format. GetImageAsync, CreateImageTextAsync, the
 * watermark and the SaveImageAsync methods run synchronously and return completed tasks, and the
 * synchronous text and watermark methods block on them through Result or Wait.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PelvoNia.Extension
{
    /// <summary>
    /// Useful Tools For Image
    /// </summary>
    public static class ImageExtension
    {
        /// <summary>
        /// Convert Image To Byte 
        /// First you have to give full path of a file 
        /// </summary>
        /// <param name="Path"></param>
        /// <returns></returns>
        public static byte[] GetByteImage(this string Path)
        {
            // A null or empty path gives null. Image.FromFile throws for a missing file or an
            // unreadable format.
            if (!string.IsNullOrEmpty(Path))
            {
                // Drawn through a full-colour copy, since GDI+ can't draw on an indexed image such as a GIF.
                using (var source = System.Drawing.Image.FromFile(Path))
                using (var img = new System.Drawing.Bitmap(source))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (var graph = System.Drawing.Graphics.FromImage(img))
                        {
                            graph.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                            graph.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                            graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            graph.Save();
                            // The PNG encoder writes the full-colour copy, so the bytes are PNG
                            // whatever format the file had.
                            img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            return ms.ToArray();
                        }
                    }
                }
            }
            return null;
        }
        public async static Task<byte[]> GetByteImageAsync(this string Path)
        {
            return await Task.Factory.StartNew(() =>
            {
                // Only null is checked here, so an empty path goes on to FromFile instead of
                // returning null.
                if (Path is not null)
                {
                    using (var source = System.Drawing.Image.FromFile(Path))
                    using (var img = new System.Drawing.Bitmap(source))
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (var graph = System.Drawing.Graphics.FromImage(img))
                            {
                                graph.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                                graph.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                graph.Save();
                                img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                return ms.ToArray();
                            }
                        }
                    }
                }
                return null;
            });
        }
        /// <summary>
        /// Convert Stream To Byte 
        /// </summary>
        /// <param name="Path"></param>
        /// <returns></returns>
        public static byte[] GetByteImage(this Stream Path)
        {
            // The caller keeps ownership of the stream, which is not closed here.
            if (Path != null)
            {
                using (var source = System.Drawing.Image.FromStream(Path))
                using (var img = new System.Drawing.Bitmap(source))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (var graph = System.Drawing.Graphics.FromImage(img))
                        {
                            graph.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                            graph.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                            graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            graph.Save();
                            img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            return ms.ToArray();
                        }
                    }
                }
            }
            return null;
        }
        public async static Task<byte[]> GetByteImageAsync(this Stream Path)
        {
            // The stream is read on another task, so the caller must not use or dispose it until
            // the returned task completes.
            return await Task.Factory.StartNew(() =>
            {
                if (Path != null)
                {
                    using (var source = System.Drawing.Image.FromStream(Path))
                    using (var img = new System.Drawing.Bitmap(source))
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (var graph = System.Drawing.Graphics.FromImage(img))
                            {
                                graph.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                                graph.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                graph.Save();
                                img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                return ms.ToArray();
                            }
                        }
                    }
                }
                return null;
            });
        }
        /// <summary>
        /// The stream is left open for the returned Image, since GDI+ images loaded from a stream
        /// may need it for later operations.
        /// </summary>
        public static System.Drawing.Image GetImage(this byte[] ImageByte)
        {
            if (ImageByte != null)
            {
                return System.Drawing.Image.FromStream(new MemoryStream(ImageByte));
            }
            return null;
        }
        public static Task<System.Drawing.Image> GetImageAsync(this byte[] ImageByte)
        {
            // A null array returns null itself, not a task.
            if (ImageByte != null)
            {
                return Task.FromResult(System.Drawing.Image.FromStream(new MemoryStream(ImageByte)));
            }
            return null;
        }
        public static System.Drawing.Image GetImage(this string Path)
        {
            if (Path is not null)
            {
                // GDI+ keeps the file locked until the returned Image is disposed, so the caller
                // must dispose it.
                var img = System.Drawing.Image.FromFile(Path);
                return img;
            }
            return null;
        }
        public static Task<System.Drawing.Image> GetImageAsync(this string Path)
        {
            if (Path is not null)
            {
                var img = System.Drawing.Image.FromFile(Path);
                return Task.FromResult(img);
            }
            return null;
        }
        public static Task<MemoryStream> CreateImageTextAsync(string Text, int Width, int Height, System.Drawing.FontFamily family, System.Drawing.Color color, System.Drawing.FontStyle style, System.Drawing.PointF point, float TextFontSize, string FullPath = null)
        {
            // The returned stream holds PNG data only when FullPath is null. Otherwise the bitmap
            // goes to the file and the stream stays empty.
            var MemoryStreamX = new MemoryStream();
            // A new Bitmap of this size is 32-bit ARGB with transparent pixels, so only the drawn
            // text is opaque.
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(Width, Height))
            {
                using (var gr = System.Drawing.Graphics.FromImage(bitmap))
                {
                    // TextFontSize is measured in pixels. point is the top-left corner of the
                    // text's layout.
                    System.Drawing.Font font = new System.Drawing.Font(family, TextFontSize, style, System.Drawing.GraphicsUnit.Pixel);
                    System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(color);
                    gr.DrawString(Text, font, brush, point);
                    if (FullPath is null)
                        bitmap.Save(MemoryStreamX, System.Drawing.Imaging.ImageFormat.Png);
                    else
                        bitmap.Save(Path.Combine(FullPath));
                }
            }
            return Task.FromResult(MemoryStreamX);
        }
        public static MemoryStream CreateImageText(this string Text, int Width, int Height, System.Drawing.FontFamily family, System.Drawing.Color color, System.Drawing.FontStyle style, System.Drawing.PointF point, float TextFontSize, string FullPath = null)
        {
            // The task is already complete when returned, so Result does not wait. Exceptions
            // surface directly because the method is not async.
            return CreateImageTextAsync(Text, Width, Height, family, color, style, point, TextFontSize, FullPath).Result;
        }
        public static Task CreateImageWithWaterMarkAsync(string Text, string ImageToAddWaterMark, string SaveFilePath, int Width, int Height, float TextFontSize, System.Drawing.FontFamily family, System.Drawing.Color color, System.Drawing.FontStyle style, System.Drawing.PointF point)
        {
            // The stream's position is left at the end after the write, so it is rewound to decode it.
            var Ms = CreateImageTextAsync(Text, Width, Height, family, color, style, point, TextFontSize).Result;
            Ms.Position = 0;
            // Drawn on a full-colour copy, since GDI+ can't draw on an indexed image such as a GIF.
            using (var Source = System.Drawing.Image.FromFile(ImageToAddWaterMark))
            using (var Img = new System.Drawing.Bitmap(Source))
            {
                // Decodes the PNG text image written by CreateImageTextAsync.
                using (var Text_IMG = System.Drawing.Image.FromStream(Ms))
                {
                    using (var Img_Graph = System.Drawing.Graphics.FromImage(Img))
                    {
                        using (var TextureBrush = new System.Drawing.TextureBrush(Text_IMG))
                        {
                            // The text image is centred horizontally and aligned to the bottom
                            // edge. Example: a base of 800x600 and text of 200x50 give X = 300, Y
                            // = 550.
                            int X = Img.Width / 2 - Text_IMG.Width / 2;
                            int Y = Img.Height - Text_IMG.Height;
                            // The translation moves the brush's tile origin to (X, Y), so the text
                            // image's top-left corner meets the rectangle's corner instead of
                            // tiling from (0, 0).
                            TextureBrush.TranslateTransform(X, Y);
                            // The rectangle is one pixel wider than the text image, so the tiling
                            // brush repeats the image's first column at the right edge.
                            Img_Graph.FillRectangle(TextureBrush, new System.Drawing.Rectangle(new System.Drawing.Point(X, Y), new System.Drawing.Size(Text_IMG.Width + 1, Text_IMG.Height)));
                            // SaveFilePath must differ from ImageToAddWaterMark, since FromFile
                            // holds that file open while Source is alive.
                            Img.Save(SaveFilePath, Source.RawFormat);
                        }
                    }
                }
            }
            return Task.FromResult(0);
        }
        public static Task CreateImageWithWaterMarkAsync(string Text, MemoryStream ms, string SaveFilePath, int Width, int Height, float TextFontSize, System.Drawing.FontFamily family, System.Drawing.Color color, System.Drawing.FontStyle style, System.Drawing.PointF point)
        {
            // Ms is the caller's stream and is decoded by FromStream. It must still hold the image
            // data and stay open, and it is not disposed here.
            var Ms = ms;
            var Ms1 = CreateImageTextAsync(Text, Width, Height, family, color, style, point, TextFontSize).Result;
            // Rewound for the same reason as in the path overload.
            Ms1.Position = 0;
            using (var Source = System.Drawing.Image.FromStream(Ms))
            using (var Img = new System.Drawing.Bitmap(Source))
            {
                using (var Text_IMG = System.Drawing.Image.FromStream(Ms1))
                {
                    using (var Img_Graph = System.Drawing.Graphics.FromImage(Img))
                    {
                        using (var TextureBrush = new System.Drawing.TextureBrush(Text_IMG))
                        {
                            int X = Img.Width / 2 - Text_IMG.Width / 2;
                            int Y = Img.Height - Text_IMG.Height;
                            TextureBrush.TranslateTransform(X, Y);
                            Img_Graph.FillRectangle(TextureBrush, new System.Drawing.Rectangle(new System.Drawing.Point(X, Y), new System.Drawing.Size(Text_IMG.Width + 1, Text_IMG.Height)));
                            // Saved in the source image's own format.
                            Img.Save(SaveFilePath, Source.RawFormat);
                        }
                    }
                }
            }
            return Task.FromResult(0);
        }
        public static void CreateImageWithWaterMark(string Text, string ImageToAddWaterMark, string SaveFilePath, int Width, int Height, float TextFontSize, System.Drawing.FontFamily family, System.Drawing.Color color, System.Drawing.FontStyle style, System.Drawing.PointF point)
        {
            // Exceptions are thrown synchronously by the non-async method, so they reach the
            // caller directly rather than wrapped in an AggregateException.
            CreateImageWithWaterMarkAsync(Text, ImageToAddWaterMark, SaveFilePath, Width, Height, TextFontSize, family, color, style, point).Wait();
        }
        public static void CreateImageWithWaterMark(this string Text, MemoryStream ms, string SaveFilePath, int Width, int Height, float TextFontSize, System.Drawing.FontFamily family, System.Drawing.Color color, System.Drawing.FontStyle style, System.Drawing.PointF point)
        {
            // Blocks on a task that is already complete when returned.
            CreateImageWithWaterMarkAsync(Text, ms, SaveFilePath, Width, Height, TextFontSize, family, color, style, point).Wait();
        }
        public static bool SaveImage(string ImageFile, string SavedFullPath)
        {
            bool Success = false;
            try
            {
                // Any failure, such as a missing file, an unreadable format or an unwritable
                // target, is caught and reported as false. Saving to ImageFile itself fails while
                // FromFile holds it open.
                using (var img = System.Drawing.Image.FromFile(ImageFile))
                {
                    // Image.Save with only a file name writes the image's own format, not one
                    // chosen from the extension.
                    img.Save(SavedFullPath);
                    Success = true;
                }
            }
            catch
            {
                Success = false;
            }
            return Success;
        }
        public static bool SaveImage(Stream ImageStream, string SavedFullPath)
        {
            bool Success = false;
            try
            {
                // The stream is not closed here, and any failure in decoding or saving gives
                // false.
                using (var img = System.Drawing.Image.FromStream(ImageStream))
                {
                    img.Save(SavedFullPath);
                    Success = true;
                }
            }
            catch
            {
                Success = false;
            }
            return Success;
        }
        public static Task<bool> SaveImageAsync(string ImageFile, string SavedFullPath)
        {
            bool Success = false;
            try
            {
                // Same as SaveImage. The work finishes before the completed task is returned.
                using (var img = System.Drawing.Image.FromFile(ImageFile))
                {
                    img.Save(SavedFullPath);
                    Success = true;
                }
            }
            catch
            {
                Success = false;
            }
            return Task.FromResult(Success);
        }
        public static Task<bool> SaveImageAsync(Stream ImageStream, string SavedFullPath)
        {
            bool Success = false;
            try
            {
                // Runs synchronously, like the path overload, and leaves the stream open.
                using (var img = System.Drawing.Image.FromStream(ImageStream))
                {
                    img.Save(SavedFullPath);
                    Success = true;
                }
            }
            catch
            {
                Success = false;
            }
            return Task.FromResult(Success);
        }
        public static string ConvertToImageBase64(this byte[] Imagebyte)
        {
            var Text = new StringBuilder();
            if (Imagebyte != null)
            {
                // The MIME type is always image/png, which matches the bytes from GetByteImage. A
                // null array gives "", and an empty array gives only the prefix.
                Text.Append("data:image/png;base64,");
                using (var _MemoryStream = new MemoryStream(Imagebyte))
                {
                    // Example: the bytes {1, 2, 3} encode as "AQID", giving
                    // "data:image/png;base64,AQID".
                    var base64Text = Convert.ToBase64String(_MemoryStream.ToArray());
                    Text.Append(base64Text);
                }
            }
            return Text.ToString();
        }
        public async static Task<string> ConvertToImageBase64Async(this byte[] Imagebyte)
        {
            // Runs ConvertToImageBase64 in a StartNew task and awaits the string.
            return await Task.Factory.StartNew(() => ConvertToImageBase64(Imagebyte));
        }
    }
}
