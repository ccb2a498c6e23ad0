/*
 * Serves an image stored as an EntityImage, identified by the GUID that forms the whole request
 * path. It sends either the original bytes or a version scaled to a "size" request value of the
 * form "WIDTHxHEIGHT", with an integer "mode" cast to ScaleMode. Only GET is accepted. Parsing and
 * lookup failures become status codes instead of exceptions: a missing image gives not found, and
 * a malformed GUID or size gives invalid request. GetCacheHash repeats the same parsing to return
 * the image's last-modified time, or null when any step fails.
 */
using System;
using CALRIBEX.LANVARO.API;
using CALRIBEX.LANVARO.API.Request;
using CALRIBEX.LANVARO.Model;

namespace CALRIBEX.LANVARO.UI.API
{
    public class ImageRenderer : Api, IAnonymousApi, IStaticContentApi, ICachableApi
    {
        public override void Execute(IAPIContext context)
        {
            if (context.Request.Method == APIMethod.GET)
            {
                try
                {
                    int width = 0;
                    int height = 0;

                    var size = context.Request.GetValue("size");

                    if (!string.IsNullOrEmpty(size))
                    {
                        // "200x100" gives width 200 and height 100. "200" sets only the width, so
                        // with height 0 the original image is served. "abcx1" makes int.Parse
                        // throw FormatException, and a number too large for int throws
                        // OverflowException.
                        var parts = size.Split('x');

                        if (parts.Length >= 1)
                        {
                            width = int.Parse(parts[0]);
                        }

                        if (parts.Length >= 2)
                        {
                            height = int.Parse(parts[1]);
                        }
                    }

                    var mode = (ScaleMode) context.Request.GetValue<int>("mode");
                    // A path that is not a GUID throws FormatException here and is reported as an
                    // invalid request; ObjectNotFoundException is handled as not found.
                    var entityImage = EntityStore.Load<EntityImage>(new Guid(context.Request.RequestPath));

                    byte[] bytes;

                    // Both dimensions must be positive, so zero or negative values such as "-5x10"
                    // fall back to the original bytes.
                    if (width > 0 && height > 0)
                    {
                        bytes = entityImage.GetImage(width, height, mode);
                    }
                    else
                    {
                        bytes = entityImage.GetOriginalBytes();
                    }

                    if (bytes != null)
                    {
                        // The MIME type is looked up from the stored filename, which is also
                        // passed along with the bytes.
                        APIWriter.WriteBinary(context.Response, bytes, MimeMapping.MimeUtility.GetMimeMapping(entityImage.Filename), entityImage.Filename);
                    }
                    else
                    {
                        context.Response.Status = new APIStatus(StatusCode.PATH_NOT_FOUND);
                    }
                }
                catch (ObjectNotFoundException)
                {
                    context.Response.Status = new APIStatus(StatusCode.PATH_NOT_FOUND);
                }
                catch (FormatException)
                {
                    context.Response.Status = new APIStatus(StatusCode.INVALID_REQUEST);
                }
                catch (OverflowException)
                {
                    context.Response.Status = new APIStatus(StatusCode.INVALID_REQUEST);
                }
            }
            else
            {
                throw new APIMethodNotAllowedException(context);
            }
        }

        public string GetCacheHash(IAPIContext context)
        {
            string output = null;

            try
            {
                var guid = new Guid(context.Request.RequestPath);

                int width = 0;
                int height = 0;

                var size = context.Request.GetValue("size");

                if (!string.IsNullOrEmpty(size))
                {
                    var parts = size.Split('x');

                    if (parts.Length >= 1)
                    {
                        width = int.Parse(parts[0]);
                    }

                    if (parts.Length >= 2)
                    {
                        height = int.Parse(parts[1]);
                    }
                }

                var mode = (ScaleMode)context.Request.GetValue<int>("mode");

                // Mirrors the branch in Execute, so the hash refers to the same variant Execute
                // sends: the scaled dimensions and mode for sized requests, the original
                // otherwise.
                if (width > 0 && height > 0)
                {
                    // The null-conditional yields null when no date comes back, and the caller
                    // then receives no hash.
                    output = EntityImage.GetLastModified(guid, width, height, mode)?.ToString("s");
                }

                else
                {
                    output = EntityImage.GetLastModified(guid)?.ToString("s");
                }
            }

            catch (ObjectNotFoundException)
            {
                output = null;
            }

            catch (FormatException)
            {
                output = null;
            }

            catch (OverflowException)
            {
                output = null;
            }

            return output;
        }
    }
}
