using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model.ImageProcessing;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace CALRIBEX.LANVARO.UI.API.Socket
{
    public class MediaStoreSocket
    {
        public DropImage Drop(string filename, byte[] data)
        {
            var image = new EntityImage();
            image.Filename = filename;
            // The entity is saved before the bytes are written to it, and the ID returned below is
            // read from this saved entity.
            image.Save();
            image.Write(data);

            return new DropImage()
            {
                ID = image.ID,
                IsImage = image.IsImage,
                Filename = image.Filename,
                Thumbnail = image.Thumbnail,
            };
        }

        public IEnumerable<DropImage> Query(string path)
        {
            var pointer = ContentPointer.Parse(path);

            var images = new List<DropImage>();
            // A path whose identifier is empty yields an empty list, and the store is not queried.
            if (!pointer.IsEmptyIdentifier)
            {
                // Related images come from SecuredEntityStore, whereas the other methods in this
                // class read through EntityStore.
                var related = SecuredEntityStore.Query(pointer);
                foreach (var i in related)
                {
                    images.Add(new DropImage()
                    {
                        Copyright = i.Copyright,
                        IsImage = i.IsImage,
                        Title = i.Title,
                        ID = i.ID,
                        Filename = i.Filename,
                        Thumbnail = i.Thumbnail
                    });
                }
            }

            return images;
        }

        public DropImage Load(Guid id)
        {
            var image = EntityStore.Load<EntityImage>(id);

            return new DropImage()
            {
                ID = image.ID,
                IsImage = image.IsImage,
                Filename = image.Filename,
                Thumbnail = image.Thumbnail,
                Copyright = image.Copyright,
                Title = image.Title
            };
        }

        public OriginalImage LoadOriginal(Guid id)
        {
            var image = EntityStore.Load<EntityImage>(id);

            return new OriginalImage()
            {
                ID = id,
                Original = image.GetOriginalBytes(),
                Optimized = image.GetOptimizedImage(),
                Filename = image.Filename,
                Copyright = image.Copyright,
                Title = image.Title
            };
        }

        public ImageRestriction GetImageRestrictions(ContentPointer pointer)
        {
            var restriction = new ImageRestriction();
            // The attribute is looked up on the property info of the pointer's navigation mapping,
            // and is null when that property does not carry it.
            var rules = pointer.NavigationMapping.PropertyInfo.GetCustomAttribute<EntityImageRestrictionsAttribute>();

            // Without the attribute, every property of the returned restriction keeps its default:
            // null extensions, zero sizes and the default Mode.
            if (rules != null)
            {
                if (rules.AllowedFileTypes != null)
                {
                    restriction.AllowedExtensions = rules.AllowedFileTypes;
                }
                else
                {
                    // The attribute is present but names no file types, so the extensions default
                    // to jpg, jpeg and png.
                    restriction.AllowedExtensions = new string[] { "jpg", "jpeg", "png" };
                }

                restriction.MinWidth = rules.MinWidth;
                restriction.MinHeight = rules.MinHeight;
                restriction.MaxSize = rules.MaxSize;
                restriction.Mode = rules.Mode;
            }

            return restriction;
        }

        public void Update(Guid id, byte[] data)
        {
            var image = EntityStore.Load<EntityImage>(id);
            // Only the optimized image is written. LoadOriginal and Download read the original
            // through GetOriginalBytes.
            image.WriteOptimized(data);
        }

        public void UpdateMeta(Guid id, string title, string copyright)
        {
            // The entity is loaded through an adapter from AdapterFactory, and the same adapter
            // saves it after the two fields change.
            var adapter = Adapter.AdapterFactory.CreateAdapter(true);
            var image = (EntityImage)adapter.Load(typeof(EntityImage), id);

            image.Title = title;
            image.Copyright = copyright;

            adapter.Save(image);
        }

        /// <summary>
        /// A single id returns that image's original bytes under its stored filename. Any other
        /// count returns a zip archive of the originals, and an empty list gives a zip with no
        /// entries.
        /// </summary>
        public FileContent Download(List<Guid> ids)
        {
            using (var memoryStream = new MemoryStream())
            {
                // Passing true for leaveOpen keeps memoryStream usable after the archive is
                // disposed.
                using (var zip = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                {
                    // This branch returns before any zip entry is created, so the archive stays
                    // empty and is discarded.
                    if (ids.Count == 1)
                    {
                        var image = EntityStore.Load<EntityImage>(ids.First());
                        var original = image.GetOriginalBytes();

                        return new FileContent(image.Filename, original);
                    }
                    else
                    {
                        foreach (var id in ids)
                        {
                            var image = EntityStore.Load<EntityImage>(id);
                            var filename = image.Filename;

                            // A filename with no extension gets ".jpg" appended, so "photo"
                            // becomes "photo.jpg" inside the zip.
                            if (string.IsNullOrEmpty(System.IO.Path.GetExtension(filename)))
                            {
                                filename = $"{filename}.jpg";
                            }

                            using (var entryStream = zip.CreateEntry(filename, CompressionLevel.Fastest).Open())
                            {
                                var original = image.GetOriginalBytes();

                                entryStream.Write(original, 0, original.Length);
                            }
                        }
                    }
                }

                // This runs after the ZipArchive using block has ended, so the archive has been
                // fully written into memoryStream before ToArray copies it.
                return new FileContent("afbeeldingen.zip", memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Upload limits taken from the property attribute. When that attribute is absent, all
        /// values are left at their defaults.
        /// </summary>
        public class ImageRestriction
        {
            public string[] AllowedExtensions { get; set; }

            public int MinWidth { get; set; }

            public int MinHeight { get; set; }

            public int MaxSize { get; set; }

            public ImageDimensionsMode Mode { get; set; }
        }

        /// <summary>
        /// Summary of an image returned by Drop, Query and Load, including its thumbnail bytes.
        /// </summary>
        public class DropImage
        {
            public Guid ID { get; set; }

            public string Filename { get; set; }

            public string Copyright { get; set; }

            public string Title { get; set; }

            public bool IsImage { get; set; }

            public byte[] Thumbnail { get; set; }
        }

        /// <summary>
        /// Full image data returned by LoadOriginal, carrying both the original and the optimized
        /// bytes.
        /// </summary>
        public class OriginalImage
        {
            public Guid ID { get; set; }

            public string Filename { get; set; }

            public string Copyright { get; set; }

            public string Title { get; set; }

            public byte[] Original { get; set; }

            public byte[] Optimized { get; set; }
        }
    }
}
