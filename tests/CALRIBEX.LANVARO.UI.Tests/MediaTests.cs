/*
 * Exercises the media socket and the GET media/{id} image renderer end to end, on a fresh TestHost
 * signed in as admin. Images are drawn in memory by MakeImage and sent as base64 through Ok and
 * Upload. Answers are checked by decoding the returned bytes with Bytes and Size. A few tests call
 * EntityImage directly to check scaling and modification times without HTTP. Each test uploads its
 * own files, so none depends on another's data.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using CALRIBEX.LANVARO.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;

namespace CALRIBEX.LANVARO.UI.Tests
{
    /// <summary>The media socket and the image renderer (GET media/{id}), signed in over HTTP, on images made here.</summary>
    public class MediaTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own application and
        /// in-memory store.
        /// </summary>
        private readonly TestHost host = new TestHost();

        /// <summary>
        /// Access token from configuring the host; Ok sends it with every socket call.
        /// </summary>
        private readonly string token;

        /// <summary>
        /// The 400x300 reference upload; tests compare answered bytes against it to show the
        /// original comes back unchanged.
        /// </summary>
        private readonly byte[] png = MakeImage(400, 300);

        public MediaTests()
        {
            token = host.SignIn();
        }

        public void Dispose() => host.Dispose();

        /// <summary>A width x height image in the given format, left half red, right half blue.</summary>
        private static byte[] MakeImage(int width, int height, SKEncodedImageFormat format = SKEncodedImageFormat.Png)
        {
            using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
            using (var paint = new SKPaint() { Color = SKColors.Blue })
            {
                surface.Canvas.Clear(SKColors.Red);
                // The blue rectangle starts at width / 2 and spans width - width / 2 pixels, so
                // for an odd width such as 5 it covers columns 2 to 4 and no column is left
                // unpainted.
                surface.Canvas.DrawRect(width / 2, 0, width - width / 2, height, paint);
                using (var image = surface.Snapshot())
                using (var data = image.Encode(format, 95))
                {
                    return data.ToArray();
                }
            }
        }

        /// <summary>
        /// Expects decodable image bytes; for anything else Decode yields null and the property
        /// access throws.
        /// </summary>
        private static (int, int) Size(byte[] data)
        {
            using (var bitmap = SKBitmap.Decode(data))
            {
                return (bitmap.Width, bitmap.Height);
            }
        }

        /// <summary>
        /// Fails the test unless the status is 200, and puts the answered body into the failure
        /// message so the server's error text shows.
        /// </summary>
        private JToken Ok(string method, object args)
        {
            var (status, body) = host.Call("media", method, args, token);
            Assert.True(status == 200, "media." + method + ": " + body);
            return body;
        }

        /// <summary>
        /// Byte arrays serialize to base64 in JSON, which Bytes reverses on the way back.
        /// </summary>
        private string Upload(string filename, byte[] data) => (string)Ok("drop", new { filename, data })["id"];

        private static byte[] Bytes(JToken value) => Convert.FromBase64String((string)value);

        [Fact]
        public void Drop()
        {
            // A landscape PNG and a portrait JPEG with the same sides, so the thumbnail bounds are
            // checked in both orientations and both formats.
            foreach (var (name, data) in new[] { ("a.png", png), ("b.jpg", MakeImage(300, 400, SKEncodedImageFormat.Jpeg)) })
            {
                var dropped = Ok("drop", new { filename = name, data });
                Assert.NotEqual(Guid.Empty, (Guid)dropped["id"]);
                Assert.True((bool)dropped["isImage"]);
                var (w, h) = Size(Bytes(dropped["thumbnail"]));
                // Max and min are used so that the same two assertions fit the landscape and the
                // portrait image.
                Assert.Equal(EntityImage.ThumbnailSize, Math.Max(w, h));
                Assert.Equal(150, Math.Min(w, h));
            }

            var text = Ok("drop", new { filename = "notes.txt", data = Encoding.UTF8.GetBytes("hello") });
            Assert.False((bool)text["isImage"]);
            // Non-image files are stored but get no thumbnail; the key must be present as JSON
            // null, since a missing key would make .Type throw.
            Assert.Equal(JTokenType.Null, text["thumbnail"].Type);
            Assert.Equal(401, host.Call("media", "drop", new { filename = "a.txt", data = new byte[1] }).Status);
        }

        [Fact]
        public void LoadAndUpdate()
        {
            var id = Upload("a.png", png);
            // Right after a drop, the optimized copy keeps the full 400x300 size and the original
            // bytes are answered unchanged.
            var original = Ok("loadOriginal", new { id });
            Assert.Equal(png, Bytes(original["original"]));
            Assert.Equal((400, 300), Size(Bytes(original["optimized"])));

            var edited = MakeImage(50, 50);
            // update replaces the optimized image, which the thumbnail follows; the dropped
            // original is kept, as the later loadOriginal shows.
            Ok("update", new { id, data = edited });
            Ok("updateMeta", new { id, title = "Sea", copyright = "Me" });
            var loaded = Ok("load", new { id });
            Assert.Equal(("Sea", "Me", "a.png"), ((string)loaded["title"], (string)loaded["copyright"], (string)loaded["filename"]));
            // The 50x50 edit is below thumbnail size and comes back at 50x50, so thumbnails are
            // not enlarged.
            Assert.Equal((50, 50), Size(Bytes(loaded["thumbnail"])));
            original = Ok("loadOriginal", new { id });
            Assert.Equal(edited, Bytes(original["optimized"]));
            Assert.Equal(png, Bytes(original["original"]));
            Assert.Equal(404, host.Call("media", "load", new { id = Guid.NewGuid() }, token).Status);
        }

        [Fact]
        public void QueryAndRestrictions()
        {
            var logo = Upload("logo.png", png);
            Upload("other.png", png);
            // Saving a customer at the empty-id path creates it and answers its new id as the
            // body; its logo field holds the uploaded media id.
            var anna = (string)host.Call("entity", "save", new { path = "customer/" + EntityTests.Empty, newValues = new { name = "Anna", logo } }, token).Body;

            // Querying the logo field of that customer answers exactly the one referenced file,
            // not the second upload.
            Assert.Collection(Ok("query", new { path = "customer/" + anna + "/logo" }), i => Assert.True((string)i["id"] == logo && (bool)i["isImage"]));
            // A customer that was never saved yields an empty list rather than an error.
            Assert.Empty(Ok("query", new { path = "customer/" + EntityTests.Empty + "/logo" }));

            var restrictions = Ok("getImageRestrictions", new { pointer = "customer/" + anna + "/logo" });
            Assert.Equal(new[] { "jpg", "jpeg", "png" }, restrictions["allowedExtensions"].ToObject<string[]>());
            // A 64x64 minimum and a maximum size of 1048576 bytes, which is 1 MiB.
            Assert.Equal((64, 64, 1048576, 0), ((int)restrictions["minWidth"], (int)restrictions["minHeight"], (int)restrictions["maxSize"], (int)restrictions["mode"]));
        }

        [Fact]
        public void Download()
        {
            var a = Upload("a.png", png);
            // A text upload with no extension, to see how the archive names it.
            var b = Upload("b", Encoding.UTF8.GetBytes("text"));
            using (var client = new HttpClient())
            {
                // A separate HttpClient is used so the raw bytes and headers can be read;
                // TestHost.Call would try to parse the body as JSON.
                HttpResponseMessage Post(params string[] ids)
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, host.Url + "api/socket");
                    request.Content = new StringContent(JsonConvert.SerializeObject(new { socket = "media", method = "download", args = new { ids } }), Encoding.UTF8, "application/json");
                    request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
                    return client.Send(request);
                }

                var one = Post(a);
                // One id answers the file itself under its upload filename; Trim strips the quotes
                // the header value may carry.
                Assert.Equal("a.png", one.Content.Headers.ContentDisposition.FileName.Trim('"'));
                Assert.Equal(png, one.Content.ReadAsByteArrayAsync().Result);

                var both = Post(a, b);
                // Two or more ids answer a zip archive under a fixed name.
                Assert.Equal("afbeeldingen.zip", both.Content.Headers.ContentDisposition.FileName.Trim('"'));
                using (var zip = new ZipArchive(both.Content.ReadAsStreamAsync().Result))
                {
                    // Entries follow the order of the ids; the extensionless upload is named b.jpg
                    // in the archive, while its bytes stay the uploaded text.
                    Assert.Equal(new[] { "a.png", "b.jpg" }, zip.Entries.Select(e => e.FullName));
                    var text = new StreamReader(zip.GetEntry("b.jpg").Open()).ReadToEnd();
                    Assert.Equal("text", text);
                }
            }
        }

        [Fact]
        public void Renderer()
        {
            var id = Upload("a.png", png);
            var original = host.Get("media/" + id);
            Assert.Equal(200, (int)original.StatusCode);
            Assert.Equal("image/png", original.Content.Headers.ContentType.MediaType);
            Assert.Equal(png, original.Content.ReadAsByteArrayAsync().Result);

            // Mode 0 fits 400x300 inside 40x20 with factor min(40/400, 20/300) = 1/15, giving
            // 26.7x20, which rounds to 27x20; modes 1 and 2 fill the whole 40x20 box.
            foreach (var (mode, size) in new[] { (0, (27, 20)), (1, (40, 20)), (2, (40, 20)) })
            {
                var scaled = host.Get("media/" + id + "?size=40x20&mode=" + mode);
                Assert.Equal(size, Size(scaled.Content.ReadAsByteArrayAsync().Result));
            }
            // one number is a width alone: the original
            Assert.Equal(png, host.Get("media/" + id + "?size=40").Content.ReadAsByteArrayAsync().Result);

            // Sending the answered ETag back in If-None-Match gets 304 Not Modified.
            var etag = host.Get("media/" + id + "?size=40x20").Headers.ETag.ToString();
            Assert.Equal(304, (int)host.Get("media/" + id + "?size=40x20", etag).StatusCode);
            Assert.Equal(400, (int)host.Get("media/not-a-guid").StatusCode);
            Assert.Equal(400, (int)host.Get("media/" + id + "?size=axb").StatusCode);
            // 99999999999 exceeds int.MaxValue; an overflowing size is answered 400, like a
            // non-numeric one.
            Assert.Equal(400, (int)host.Get("media/" + id + "?size=99999999999x20").StatusCode);
            Assert.Equal(404, (int)host.Get("media/" + Guid.NewGuid()).StatusCode);
            // A non-image asked for at a size answers 404, as there is nothing to scale.
            Assert.Equal(404, (int)host.Get("media/" + Upload("b.txt", new byte[] { 65 }) + "?size=40x20").StatusCode);
            using (var client = new HttpClient())
            {
                Assert.Equal(405, (int)client.PostAsync(host.Url + "media/" + id, new StringContent("")).Result.StatusCode);
            }
        }

        [Fact]
        public void ScaleModes()
        {
            var image = MakeImage(100, 50);
            // Fit keeps the 2:1 aspect inside 40x40, so 100x50 becomes 40x20; Stretch ignores the
            // aspect.
            Assert.Equal((40, 20), Size(EntityImage.Scale(image, 40, 40, ScaleMode.Fit)));
            Assert.Equal((40, 40), Size(EntityImage.Scale(image, 40, 40, ScaleMode.Stretch)));
            using (var crop = SKBitmap.Decode(EntityImage.Scale(image, 40, 40, ScaleMode.Crop)))
            {
                // the outer quarters are cut away evenly: red and blue fill a half each
                Assert.Equal((40, 40), (crop.Width, crop.Height));
                // Crop scales 100x50 to 80x40 and drops 20 columns on each side, keeping source
                // columns 25 to 75, so x 5 lies in the red half and x 35 in the blue.
                Assert.Equal((SKColors.Red, SKColors.Blue), (crop.GetPixel(5, 20), crop.GetPixel(35, 20)));
            }

            // The output keeps the input's encoded format, which the codec reports without
            // decoding the pixels.
            using (var codec = SKCodec.Create(new SKMemoryStream(EntityImage.Scale(MakeImage(10, 10, SKEncodedImageFormat.Jpeg), 5, 5, ScaleMode.Fit))))
            {
                Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
            }
            // Undecodable bytes make Scale answer null instead of throwing.
            Assert.Null(EntityImage.Scale(new byte[] { 1, 2, 3 }, 5, 5, ScaleMode.Fit));
        }

        [Fact]
        public void LastModified()
        {
            var id = Guid.Parse(Upload("a.png", png));
            var written = EntityImage.GetLastModified(id);
            Assert.NotNull(written);
            // Right after the drop, a scaled variant reports the same time as the original.
            Assert.Equal(written, EntityImage.GetLastModified(id, 40, 20, ScaleMode.Crop));

            Ok("update", new { id, data = MakeImage(50, 50) });
            Assert.Equal(written, EntityImage.GetLastModified(id));
            // After update the original's time stays the same while the scaled variant's time
            // moves past it, so scaled times follow the optimized image.
            Assert.True(EntityImage.GetLastModified(id, 40, 20, ScaleMode.Crop) > written);

            Assert.Null(EntityImage.GetLastModified(Guid.NewGuid()));
            var text = Guid.Parse(Upload("b.txt", new byte[] { 65 }));
            Assert.NotNull(EntityImage.GetLastModified(text));
            // A non-image has a time for its original but none for any scaled size.
            Assert.Null(EntityImage.GetLastModified(text, 40, 20, ScaleMode.Fit));
        }
    }
}
