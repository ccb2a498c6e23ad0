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

namespace CALRIBEX.LANVARO.Mapping
{
    public class Class : CALRIBEX.LANVARO.Mapping.NavigatableItem
    {
        public string Artwork { get; set; }

        public bool CanSearch { get; set; }

        public IEnumerable<MethodMapping> Exporters { get; set; }

        public string GetArtWork(object instance)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Path> GetDefaultOutput()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Path> GetQuickFilters()
        {
            throw new NotImplementedException();
        }

        public CALRIBEX.LANVARO.Mapping.Schema.Schema GetSchema()
        {
            throw new NotImplementedException();
        }

        public string GetStringValue(object instance, Path path)
        {
            throw new NotImplementedException();
        }

        public object GetValue(object instance, string path)
        {
            throw new NotImplementedException();
        }

        public bool GlobalSearch { get; set; }

        public bool IsAbstract { get; set; }

        public IEnumerable<MethodMapping> Methods { get; set; }

        public ModuleItem ModuleItem { get; set; }

        public IEnumerable<Property> Properties { get; set; }

        public IEnumerable<Relation> Relations { get; set; }

        public void SetDirtyValue(object instance, string path, object value)
        {
            throw new NotImplementedException();
        }
    }

    public class ContentPointer
    {
        public string ContextType { get; set; }

        public ContentPointer GetParentPointer()
        {
            throw new NotImplementedException();
        }

        public ContentPointer GetPointer(string name)
        {
            throw new NotImplementedException();
        }

        public ContentPointer GetPointer(Path path)
        {
            throw new NotImplementedException();
        }

        public bool HasIdentifier { get; set; }

        public bool HasNavigationPath { get; set; }

        public Guid? Identifier { get; set; }

        public bool IsCollectionPointer { get; set; }

        public bool IsEmptyIdentifier { get; set; }

        public bool IsStored { get; set; }

        public Class Mapping { get; set; }

        public MappingType MappingType { get; set; }

        public Class NavigationClass { get; set; }

        public ValueItem NavigationMapping { get; set; }

        public T NavigationMappingAs<T>() where T : class
        {
            throw new NotImplementedException();
        }

        public bool NavigationMappingIs<T>()
        {
            throw new NotImplementedException();
        }

        public Path NavigationPath { get; set; }

        public static ContentPointer Parse(string path)
        {
            throw new NotImplementedException();
        }
    }

    public class EnumParameterMapping : CALRIBEX.LANVARO.Mapping.PropertyParameterMapping
    {
        public IEnumerable<KeyValuePair<int, string>> GetValues()
        {
            throw new NotImplementedException();
        }
    }

    public class EnumProperty : CALRIBEX.LANVARO.Mapping.Property
    {
        public IEnumerable<KeyValuePair<int, string>> Values { get; set; }
    }

    public interface IRelatedMapping
    {
        Class Mapping { get; }
    }

    public static class MappingExtensions
    {
        public static Class GetMapping(this Type type)
        {
            throw new NotImplementedException();
        }

        public static ContentPointer GetPointer(this IEntity entity)
        {
            throw new NotImplementedException();
        }

        public static ContentPointer GetPointer(this IPoco poco)
        {
            throw new NotImplementedException();
        }
    }

    public static class MappingStore
    {
        public static IEnumerable<Class> GetBaseTypes(Class mapping, bool a, bool b)
        {
            throw new NotImplementedException();
        }

        public static IEnumerable<Class> GetDerivedTypes(Class mapping, bool a, bool b)
        {
            throw new NotImplementedException();
        }

        /// <summary><c>~/x</c> of an assembly is served as <c>~/assets/{assembly name in lower case}/x</c>.</summary>
        public static string GetEmbeddedResourceUrl(Assembly assembly, string resourceUrl)
        {
            return resourceUrl.StartsWith("~/") ? "~/assets/" + assembly.GetName().Name.ToLowerInvariant() + "/" + resourceUrl.Substring(2) : resourceUrl;
        }

        public static bool IsInstanceValid(object instance)
        {
            throw new NotImplementedException();
        }
    }

    public enum MappingType
    {
        Method,
        BeginWith,
        Primary
    }

    public class MethodMapping : CALRIBEX.LANVARO.Mapping.NavigatableItem
    {
        public string Artwork { get; set; }

        public string ConfirmMessage { get; set; }

        public string GroupName { get; set; }

        public object Invoke(object instance, Dictionary<string, object> values)
        {
            throw new NotImplementedException();
        }

        public string InvokedMessage { get; set; }

        public bool IsBinaryResponse { get; set; }

        public bool IsExtension { get; set; }

        public bool IsGlobalMethod { get; set; }

        public IEnumerable<PropertyParameterMapping> Properties { get; set; }

        public IEnumerable<RelatedItemParameterMapping> Relations { get; set; }
    }

    public class ModelMapping
    {
        public IEnumerable<Class> GetModel(bool flag)
        {
            throw new NotImplementedException();
        }

        public bool HasSettingEnvironments()
        {
            throw new NotImplementedException();
        }

        public void RegisterDescriptionTranslation<T>()
        {
            throw new NotImplementedException();
        }

        public void RegisterPoco<T>()
        {
            throw new NotImplementedException();
        }

        public void RegisterTitleTranslation<T>()
        {
            throw new NotImplementedException();
        }
    }

    public class ModuleItem
    {
        public string Description { get; set; }

        public bool IsModule { get; set; }

        public bool IsSettings { get; set; }

        public string Label { get; set; }

        public string ModuleName { get; set; }

        public string SubModuleName { get; set; }
    }

    public class NavigatableItem : CALRIBEX.LANVARO.Mapping.ValueItem
    {
        public bool CanRead { get; set; }

        public Path GetFullPath()
        {
            throw new NotImplementedException();
        }

        public ContentPointer GetPointer()
        {
            throw new NotImplementedException();
        }

        public bool IsPersistent { get; set; }

        public bool IsSearchable { get; set; }

        public T NavigateTo<T>(string name) where T : ValueItem
        {
            throw new NotImplementedException();
        }

        public ValueItem NavigateTo(string name)
        {
            throw new NotImplementedException();
        }

        public Path Path { get; set; }
    }

    public class PrimaryRelatedCollection : CALRIBEX.LANVARO.Mapping.RelatedCollectionBase
    {

    }

    public class Property : CALRIBEX.LANVARO.Mapping.ValueItem
    {

    }

    public class PropertyParameterMapping : CALRIBEX.LANVARO.Mapping.ValueItem
    {

    }

    public class RelatedCollection : CALRIBEX.LANVARO.Mapping.RelatedCollectionBase
    {

    }

    public class RelatedCollectionBase : CALRIBEX.LANVARO.Mapping.Relation
    {
        public bool IsSortable { get; set; }

        public int MinLength { get; set; }
    }

    public class RelatedItem : CALRIBEX.LANVARO.Mapping.Relation
    {
        public Class Mapping { get; set; }
    }

    public class RelatedItemParameterMapping : CALRIBEX.LANVARO.Mapping.NavigatableItem
    {
        public Class Mapping { get; set; }
    }

    public class Relation : CALRIBEX.LANVARO.Mapping.NavigatableItem
    {
        public bool HasInsertPath { get; set; }

        public bool IsParentReference { get; set; }
    }

    public class ValueItem
    {
        public ConditionalAvailabilityAttribute ConditionalAvailability { get; set; }

        public Type ContentType { get; set; }

        public string ContextType { get; set; }

        public IEnumerable<object> ContextTypeVariables { get; set; }

        public string Description { get; set; }

        public string Example { get; set; }

        public object GetValue(object instance)
        {
            throw new NotImplementedException();
        }

        public Guid ID { get; set; }

        public bool IsEntityType { get; set; }

        public bool IsEnum { get; set; }

        public bool IsPocoType { get; set; }

        public bool IsRequired { get; set; }

        public string Label { get; set; }

        public MappingType MappingType { get; set; }

        public int MaxLength { get; set; }

        public string Name { get; set; }

        public PropertyInfo PropertyInfo { get; set; }

        public Type Type { get; set; }

        public string ValidationExpression { get; set; }

        public string ValidationMessage { get; set; }
    }
}

namespace CALRIBEX.LANVARO.Mapping.Schema
{
    public class Schema
    {

    }

    public class SchemaAdditionalProperties
    {
        public bool CanSearch { get; set; }
    }

    public class SchemaItem
    {
        public SchemaAdditionalProperties AdditionalProperties { get; set; }

        public string Description { get; set; }

        public string Label { get; set; }

        public string Path { get; set; }
    }

    public class SchemaProperty : CALRIBEX.LANVARO.Mapping.Schema.SchemaItem
    {
        public Guid ID { get; set; }

        public string Name { get; set; }

        public SchemaItem Relation { get; set; }
    }
}
