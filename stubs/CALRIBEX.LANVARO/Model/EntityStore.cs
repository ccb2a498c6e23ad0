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
    public static class EntityHelper
    {
        public static void Save(IEntity entity, bool flag)
        {
            throw new NotImplementedException();
        }
    }

    public class EntityStatus
    {

    }

    public static class EntityStore
    {
        public static bool Exists(Guid id)
        {
            throw new NotImplementedException();
        }

        public static bool Exists<T>(Guid id)
        {
            throw new NotImplementedException();
        }

        public static void Flush()
        {
            throw new NotImplementedException();
        }

        public static Type GetStoreType(Type type)
        {
            throw new NotImplementedException();
        }

        public static IEntity Load(Guid? id)
        {
            throw new NotImplementedException();
        }

        public static T Load<T>(Guid id)
        {
            throw new NotImplementedException();
        }

        public static IQueryable Query(Type type)
        {
            throw new NotImplementedException();
        }

        public static void Rollback()
        {
            throw new NotImplementedException();
        }
    }

    public class FileContent
    {
        public FileContent(string filename, byte[] data)
        {
        }
    }

    public interface IArchivableEntity
    {
        bool IsArchived();
    }

    public interface IEntity
    {
        Guid ID { get; }
    }

    public interface IIconProvider
    {
        string GetIconName();
    }

    public interface IImageContainer
    {
        byte[] GetImage(int width, int height);
    }

    public interface IPoco
    {
        Guid ID { get; }
    }

    public interface IStatusContainer
    {
        EntityStatus GetStatus();
    }

    public interface ITimelineContainer
    {

    }

    public interface IUnArchivableEntity
    {
        bool IsArchived();
    }

    public interface IUrlContainer
    {
        string GetUrl();
    }

    public class ModelException : System.Exception
    {
        public ModelException(string message) : base(message)
        {
        }
    }

    public class ObjectNotFoundException : System.Exception
    {

    }

    public class Path
    {

    }

    public static class PocoStore
    {
        public static T Load<T>(Guid id)
        {
            throw new NotImplementedException();
        }

        public static object Load(Guid? id, Type type)
        {
            throw new NotImplementedException();
        }

        public static IQueryable<T> Query<T>()
        {
            throw new NotImplementedException();
        }
    }

    public static class QueryableExtensions
    {
        public static IQueryable QuickSearch(this IQueryable source, string searchString)
        {
            throw new NotImplementedException();
        }

        public static ArrayList ToArrayList(this IQueryable source)
        {
            throw new NotImplementedException();
        }
    }

    public class QuerySettings
    {
        public string QuickSearchString { get; set; }

        public int Take { get; set; }
    }

    public static class SecuredEntityStore
    {
        public static void Archive(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public static int Count(ContentPointer pointer, QuerySettings settings)
        {
            throw new NotImplementedException();
        }

        public static int CountAll(ContentPointer pointer, QuerySettings settings)
        {
            throw new NotImplementedException();
        }

        public static void Delete(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public static object Load(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public static IQueryable<dynamic> Query(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public static IQueryable<dynamic> Query(ContentPointer pointer, QuerySettings settings)
        {
            throw new NotImplementedException();
        }

        public static IQueryable QueryAll(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public static IQueryable QueryAll(ContentPointer pointer, QuerySettings settings)
        {
            throw new NotImplementedException();
        }

        public static Guid Save(ContentPointer pointer, ExpandoObject values)
        {
            throw new NotImplementedException();
        }

        public static void UnArchive(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }
    }

    public static class TypeExtensions
    {
        public static bool Inherits<T>(this Type type)
        {
            throw new NotImplementedException();
        }
    }

    public static class ValueConverter
    {
        public static object FromStringValue(Type type, string value)
        {
            throw new NotImplementedException();
        }

        public static object ToSerializationValue(object value)
        {
            throw new NotImplementedException();
        }
    }
}

namespace CALRIBEX.LANVARO.Model.Attribute
{
    public class ConditionalAvailabilityAttribute : System.Attribute
    {
        public ConditionalAvailabilityMode Mode { get; set; }

        public string PropertyName { get; set; }

        public object Value { get; set; }
    }

    public enum ConditionalAvailabilityMode
    {
    }
}
