// Stand-in for the LANVARO host: a plain, in-memory replacement of the host types this module calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CALRIBEX.LANVARO.API;
using CALRIBEX.LANVARO.API.Request;
using CALRIBEX.LANVARO.EntityServices.MQL;
using CALRIBEX.LANVARO.Model.ImageProcessing;
using CALRIBEX.LANVARO.Config;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Mapping.Schema;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Security;
using CALRIBEX.LANVARO.Security.Principal;
using CALRIBEX.LANVARO.Statistics;

namespace CALRIBEX.LANVARO.Model
{
    public class EntityImage : CALRIBEX.LANVARO.Model.IEntity
    {
        public string Copyright { get; set; }

        public string Filename { get; set; }

        public byte[] GetImage(int width, int height, ScaleMode mode)
        {
            throw new NotImplementedException();
        }

        public static DateTime? GetLastModified(Guid id)
        {
            throw new NotImplementedException();
        }

        public static DateTime? GetLastModified(Guid id, int width, int height, ScaleMode mode)
        {
            throw new NotImplementedException();
        }

        public byte[] GetOptimizedImage()
        {
            throw new NotImplementedException();
        }

        public byte[] GetOriginalBytes()
        {
            throw new NotImplementedException();
        }

        public Guid ID { get; set; }

        public bool IsImage { get; set; }

        public void Save()
        {
            throw new NotImplementedException();
        }

        public byte[] Thumbnail { get; set; }

        public string Title { get; set; }

        public void Write(byte[] data)
        {
            throw new NotImplementedException();
        }

        public void WriteOptimized(byte[] data)
        {
            throw new NotImplementedException();
        }
    }

    public enum ScaleMode
    {
    }
}

namespace CALRIBEX.LANVARO.Model.Attribute
{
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
    public enum ImageDimensionsMode
    {
    }
}
