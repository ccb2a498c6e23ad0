// Stand-in for the LANVARO host: an uploaded file (image or not) with its original, optimized, thumbnail and scaled bytes.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CALRIBEX.LANVARO.Model.ImageProcessing;
using SkiaSharp;

namespace CALRIBEX.LANVARO.Model
{
    /// <summary>
    /// An uploaded file. The entity (saved with EntityHelper.Save) holds the metadata and the thumbnail; the bytes live in
    /// the application's file store by id, as files on disk would. Write keeps the original and, when it decodes as an image,
    /// an optimized copy (at most 1920 pixels a side) and a thumbnail (at most ThumbnailSize a side). Scaled images are made
    /// from the optimized copy on request, in the format of the original (png and webp stay, others become jpeg).
    /// </summary>
    public class EntityImage : IEntity
    {
        public const int ThumbnailSize = 200;

        private const int OptimizedSize = 1920;

        private static readonly ConditionalWeakTable<Application, ConcurrentDictionary<Guid, Files>> stores = new ConditionalWeakTable<Application, ConcurrentDictionary<Guid, Files>>();

        private class Files
        {
            public byte[] Original;
            public byte[] Optimized;
            public DateTime Written;
            public DateTime OptimizedWritten;
        }

        private static ConcurrentDictionary<Guid, Files> Store => stores.GetValue(Application.Current, a => new ConcurrentDictionary<Guid, Files>());

        private Files GetFiles() => Store.TryGetValue(ID, out var files) ? files : new Files();

        public Guid ID { get; set; } = Guid.NewGuid();

        public string Filename { get; set; }

        public string Title { get; set; }

        public string Copyright { get; set; }

        public bool IsImage { get; set; }

        public byte[] Thumbnail { get; set; }

        [Browsable(false)]
        public void Save()
        {
            EntityHelper.Save(this, true);
        }

        public void Write(byte[] data)
        {
            var now = DateTime.UtcNow;
            var size = Measure(data);

            IsImage = size != null;
            Store[ID] = new Files() { Original = data, Written = now, OptimizedWritten = now, Optimized = IsImage ? Bound(data, OptimizedSize) : null };
            Thumbnail = IsImage ? Bound(data, ThumbnailSize) : null;
            Save();
        }

        public void WriteOptimized(byte[] data)
        {
            var files = GetFiles();

            files.Optimized = data;
            files.OptimizedWritten = DateTime.UtcNow;
            Store[ID] = files;
            Thumbnail = Bound(data, ThumbnailSize);
            Save();
        }

        public byte[] GetOriginalBytes() => GetFiles().Original;

        public byte[] GetOptimizedImage() => GetFiles().Optimized;

        public byte[] GetImage(int width, int height, ScaleMode mode)
        {
            var optimized = GetOptimizedImage();

            return optimized == null ? null : Scale(optimized, width, height, mode);
        }

        public static DateTime? GetLastModified(Guid id)
        {
            return Store.TryGetValue(id, out var files) ? files.Written : (DateTime?)null;
        }

        /// <summary>A scaled image changes when the optimized copy it is made from does; a file that is no image has none.</summary>
        public static DateTime? GetLastModified(Guid id, int width, int height, ScaleMode mode)
        {
            return Store.TryGetValue(id, out var files) && files.Optimized != null ? files.OptimizedWritten : (DateTime?)null;
        }

        private static SKSizeI? Measure(byte[] data)
        {
            using (var codec = data == null ? null : SKCodec.Create(new SKMemoryStream(data)))
            {
                return codec?.Info.Size;
            }
        }

        /// <summary>The image made at most max pixels a side, its shape kept, never enlarged.</summary>
        private static byte[] Bound(byte[] data, int max)
        {
            var size = Measure(data);

            if (size == null)
            {
                return null;
            }

            var s = Math.Min(1f, (float)max / Math.Max(size.Value.Width, size.Value.Height));

            return Scale(data, Math.Max(1, (int)Math.Round(size.Value.Width * s)), Math.Max(1, (int)Math.Round(size.Value.Height * s)), ScaleMode.Stretch);
        }

        /// <summary>Fit: the whole image within width x height, its shape kept (one side may come out shorter).
        /// Crop: fills width x height exactly, its shape kept, the overflow cut off evenly on both sides.
        /// Stretch: exactly width x height, the shape not kept.</summary>
        public static byte[] Scale(byte[] data, int width, int height, ScaleMode mode)
        {
            using (var codec = SKCodec.Create(new SKMemoryStream(data)))
            using (var source = codec == null ? null : SKBitmap.Decode(codec))
            {
                if (source == null)
                {
                    return null;
                }

                float sx = (float)width / source.Width, sy = (float)height / source.Height;
                var part = new SKRect(0, 0, source.Width, source.Height);

                if (mode == ScaleMode.Fit)
                {
                    var s = Math.Min(sx, sy);
                    width = Math.Max(1, (int)Math.Round(source.Width * s));
                    height = Math.Max(1, (int)Math.Round(source.Height * s));
                }
                else if (mode == ScaleMode.Crop)
                {
                    var s = Math.Max(sx, sy);
                    part = SKRect.Create((source.Width - width / s) / 2, (source.Height - height / s) / 2, width / s, height / s);
                }

                var format = codec.EncodedFormat == SKEncodedImageFormat.Png || codec.EncodedFormat == SKEncodedImageFormat.Webp ? codec.EncodedFormat : SKEncodedImageFormat.Jpeg;

                using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
                using (var paint = new SKPaint() { FilterQuality = SKFilterQuality.High, IsAntialias = true })
                {
                    surface.Canvas.DrawBitmap(source, part, new SKRect(0, 0, width, height), paint);

                    using (var image = surface.Snapshot())
                    using (var encoded = image.Encode(format, 90))
                    {
                        return encoded.ToArray();
                    }
                }
            }
        }
    }

    /// <summary>How GET media/{id}?size=WxH&amp;mode=N scales: 0 Fit (contain), 1 Crop (cover), 2 Stretch.</summary>
    public enum ScaleMode
    {
        Fit = 0,
        Crop = 1,
        Stretch = 2
    }
}

namespace CALRIBEX.LANVARO.Model.Attribute
{
    /// <summary>What an image property accepts (MediaStoreSocket.GetImageRestrictions): the file extensions (jpg, jpeg and png
    /// when none are named), the smallest width and height in pixels with how they apply, and the largest file size in bytes.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EntityImageRestrictionsAttribute : System.Attribute
    {
        public string[] AllowedFileTypes { get; set; }

        public int MaxSize { get; set; }

        public int MinHeight { get; set; }

        public int MinWidth { get; set; }

        public ImageDimensionsMode Mode { get; set; }
    }
}

namespace CALRIBEX.LANVARO.Model.ImageProcessing
{
    /// <summary>How MinWidth/MinHeight of an image restriction apply: at least that size, exactly that size, or that shape.</summary>
    public enum ImageDimensionsMode
    {
        Minimum = 0,
        Exact = 1,
        AspectRatio = 2
    }
}
