// Stand-in for the LANVARO host: a plain, in-memory replacement of the host types this module calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Security.AuditLog;
using CALRIBEX.LANVARO.Security.Principal;

namespace CALRIBEX.LANVARO.Model
{
    // The in-memory store of one Application: entities and pocos by id. Saves wait in Pending until Flush; Rollback drops them.
    // Pending is the current unit of work's (one socket call, see BeginWork), else the application's.
    internal class StoreData
    {
        private static readonly ConditionalWeakTable<Application, StoreData> stores = new ConditionalWeakTable<Application, StoreData>();

        private static readonly AsyncLocal<Dictionary<Guid, object>> work = new AsyncLocal<Dictionary<Guid, object>>();

        private readonly Dictionary<Guid, object> pending = new Dictionary<Guid, object>();

        public readonly Dictionary<Guid, object> Saved = new Dictionary<Guid, object>();

        public Dictionary<Guid, object> Pending => work.Value ?? pending;

        public bool IsConfigured;

        public static void BeginWork()
        {
            work.Value = new Dictionary<Guid, object>();
        }

        public static StoreData Current => stores.GetValue(Application.Current, a => new StoreData());

        public object Get(Guid id)
        {
            lock (this)
            {
                return Pending.TryGetValue(id, out object o) ? o : Saved.GetValueOrDefault(id);
            }
        }

        public List<object> All(Type type)
        {
            lock (this)
            {
                return Saved.Keys.Union(Pending.Keys).Select(Get).Where(o => o != null && type.IsInstanceOfType(o)).ToList();
            }
        }

        public void Put(Guid id, object value, bool flush)
        {
            lock (this)
            {
                if (value is IAuditable auditable)
                {
                    AuditLogEntry.Add(auditable, Get(id) == null ? "Created" : "Changed", value.ToString());
                }
                Pending[id] = value;
                if (flush)
                {
                    Flush();
                }
            }
        }

        public void Flush()
        {
            lock (this)
            {
                foreach (var item in Pending)
                {
                    if (item.Value == null)
                    {
                        Saved.Remove(item.Key);
                    }
                    else
                    {
                        Saved[item.Key] = item.Value;
                    }
                }
                Pending.Clear();
            }
        }

        // gives the object its ID (a new one where it has none) through the ID property or its backing field
        public static Guid EnsureId(object instance)
        {
            PropertyInfo idProperty = instance.GetType().GetProperty("ID");
            Guid id = (Guid)idProperty.GetValue(instance);
            if (id == Guid.Empty)
            {
                id = Guid.NewGuid();
                if (idProperty.SetMethod != null)
                {
                    idProperty.SetValue(instance, id);
                }
                else
                {
                    for (Type t = instance.GetType(); t != null; t = t.BaseType)
                    {
                        t.GetField("<ID>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(instance, id);
                    }
                }
            }
            return id;
        }

        public static IQueryable ToQueryable(Type type, IEnumerable items)
        {
            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
            foreach (object item in items)
            {
                list.Add(item);
            }
            return list.AsQueryable();
        }

        // converts a value from JSON or CSV (string, number, list, id) to the given type; entities are loaded by id
        public static object Convert(Type type, object value)
        {
            Type u = Nullable.GetUnderlyingType(type) ?? type;
            if (value is string s && s.Length == 0 && u != typeof(string))
            {
                value = typeof(IEnumerable).IsAssignableFrom(u) ? new object[0] : null;
            }
            if (value == null)
            {
                return type.IsValueType && u == type ? Activator.CreateInstance(type) : null;
            }
            if (u.IsInstanceOfType(value))
            {
                return value;
            }
            if (typeof(IEntity).IsAssignableFrom(u))
            {
                Guid id = Guid.Parse(value.ToString());
                return id == Guid.Empty ? null : EntityStore.Load(id);
            }
            if (u != typeof(string) && typeof(IEnumerable).IsAssignableFrom(u))
            {
                Type element = u.IsArray ? u.GetElementType() : u.GetGenericArguments().FirstOrDefault() ?? typeof(object);
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (object item in value is string str ? str.Split(';') : value as IEnumerable ?? new[] { value })
                {
                    list.Add(Convert(element, item));
                }
                if (u.IsArray)
                {
                    Array array = Array.CreateInstance(element, list.Count);
                    list.CopyTo(array, 0);
                    return array;
                }
                return u.IsAssignableFrom(list.GetType()) ? list : Activator.CreateInstance(u, list);
            }
            string text = System.Convert.ToString(value, CultureInfo.InvariantCulture);
            if (u.IsEnum)
            {
                return long.TryParse(text, out long number) ? Enum.ToObject(u, number) : Enum.Parse(u, text, true);
            }
            if (u == typeof(Guid))
            {
                return Guid.Parse(text);
            }
            if (u == typeof(DateTime))
            {
                return value is DateTimeOffset offset ? offset.DateTime : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (u == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            }
            return System.Convert.ChangeType(value, u, CultureInfo.InvariantCulture);
        }
    }

    public static class EntityHelper
    {
        /// <summary>Saves (inserts) the entity, giving it an ID where it has none; flush = true keeps it at once, else at EntityStore.Flush.</summary>
        public static void Save(IEntity entity, bool flush)
        {
            StoreData.Current.Put(StoreData.EnsureId(entity), entity, flush);
        }
    }

    public class EntityStatus
    {
        public EntityStatus(string label, string color)
        {
            Label = label;
            Color = color;
        }

        public string Label { get; set; }

        public string Color { get; set; }
    }

    public static class EntityStore
    {
        public static bool Exists(Guid id)
        {
            return StoreData.Current.Get(id) is IEntity;
        }

        public static bool Exists<T>(Guid id)
        {
            return StoreData.Current.Get(id) is T;
        }

        public static void Flush()
        {
            StoreData.Current.Flush();
        }

        public static Type GetStoreType(Type type)
        {
            return type;
        }

        public static IEntity Load(Guid? id)
        {
            return Load<IEntity>(id ?? Guid.Empty);
        }

        public static T Load<T>(Guid id)
        {
            if (StoreData.Current.Get(id) is T instance)
            {
                return instance;
            }
            throw new ObjectNotFoundException(string.Format("No {0} with id {1}", typeof(T).Name, id));
        }

        public static IQueryable Query(Type type)
        {
            return StoreData.ToQueryable(type, StoreData.Current.All(type));
        }

        public static IQueryable<T> Query<T>()
        {
            return StoreData.Current.All(typeof(T)).Cast<T>().AsQueryable();
        }

        /// <summary>Removes the entity (kept at Flush).</summary>
        public static void Delete(IEntity entity)
        {
            StoreData.Current.Put(entity.ID, null, false);
        }

        public static void Rollback()
        {
            lock (StoreData.Current)
            {
                StoreData.Current.Pending.Clear();
            }
        }
    }

    public class FileContent
    {
        public FileContent(string filename, byte[] data)
        {
            Filename = filename;
            Data = data;
        }

        public string Filename { get; set; }

        public byte[] Data { get; set; }
    }

    public interface IArchivableEntity
    {
        bool IsArchived();

        void Archive();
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

        void UnArchive();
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
        public ObjectNotFoundException()
        {
        }

        public ObjectNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>A member path of the model: property names joined by dots (e.g. <c>Country.Name</c>); a class path is its lower case name.</summary>
    public class Path
    {
        public Path(params string[] names)
        {
            Names = names.SelectMany(n => n.Split('.', '/')).Where(n => n.Length > 0).ToList();
        }

        public List<string> Names { get; }

        public override string ToString()
        {
            return string.Join(".", Names);
        }
    }

    public static class PocoStore
    {
        public static T Load<T>(Guid id)
        {
            return (T)Load(id, typeof(T));
        }

        public static object Load(Guid? id, Type type)
        {
            object instance = StoreData.Current.Get(id ?? Guid.Empty);
            if (instance is IPoco && type.IsInstanceOfType(instance))
            {
                return instance;
            }
            throw new ObjectNotFoundException(string.Format("No {0} with id {1}", type.Name, id));
        }

        public static IQueryable<T> Query<T>()
        {
            return StoreData.Current.All(typeof(T)).Cast<T>().AsQueryable();
        }

        /// <summary>Saves the poco at once (giving it an ID where it has none).</summary>
        public static void Save(IPoco poco)
        {
            StoreData.Current.Put(StoreData.EnsureId(poco), poco, true);
        }

        /// <summary>Deletes the poco at once.</summary>
        public static void Delete(IPoco poco)
        {
            StoreData.Current.Put(poco.ID, null, true);
        }
    }

    public static class QueryableExtensions
    {
        /// <summary>Keeps the items whose label (ToString) or any public string property contains the search string, ignoring case.</summary>
        public static IQueryable QuickSearch(this IQueryable source, string searchString)
        {
            if (string.IsNullOrEmpty(searchString))
            {
                return source;
            }
            return StoreData.ToQueryable(source.ElementType, source.Cast<object>().Where(i => i != null && Matches(i, searchString)).ToList());
        }

        private static bool Matches(object item, string searchString)
        {
            return new[] { item.ToString() }
                .Concat(item.GetType().GetProperties().Where(p => p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0).Select(p => p.GetValue(item) as string))
                .Any(s => s != null && s.Contains(searchString, StringComparison.OrdinalIgnoreCase));
        }

        public static ArrayList ToArrayList(this IQueryable source)
        {
            return new ArrayList(source.Cast<object>().ToList());
        }
    }

    public class QuerySettings
    {
        public string QuickSearchString { get; set; }

        public int Skip { get; set; }

        public int Take { get; set; }
    }

    /// <summary>The store as the signed-in caller may use it: every call checks Application.Current.User first. Writes are kept at once (flushed).</summary>
    public static class SecuredEntityStore
    {
        private static void Ensure(bool allowed, ContentPointer pointer)
        {
            if (!Application.Current.User.IsSignedIn)
            {
                throw new NotAuthenticatedException();
            }
            if (!allowed)
            {
                throw new NotAuthorizedException("Not allowed: " + pointer);
            }
        }

        private static object LoadStored(ContentPointer pointer)
        {
            return pointer.Mapping.IsPocoType ? PocoStore.Load(pointer.Identifier, pointer.Mapping.ContentType) : EntityStore.Load(pointer.Identifier);
        }

        public static void Archive(ContentPointer pointer)
        {
            Ensure(Application.Current.User.CanArchive(pointer), pointer);
            var instance = (IArchivableEntity)LoadStored(pointer);
            instance.Archive();
            EntityHelper.Save((IEntity)instance, true);
        }

        public static int Count(ContentPointer pointer, QuerySettings settings)
        {
            return Items(pointer, settings, false, false).Count;
        }

        public static int CountAll(ContentPointer pointer, QuerySettings settings)
        {
            return Items(pointer, settings, true, false).Count;
        }

        public static void Delete(ContentPointer pointer)
        {
            Ensure(Application.Current.User.CanDelete(pointer), pointer);
            LoadStored(pointer);
            StoreData.Current.Put(pointer.Identifier.Value, null, true);
        }

        /// <summary>Loads the object the pointer names: the stored one, a new one for the empty id, or the value of its member path.</summary>
        public static object Load(ContentPointer pointer)
        {
            Ensure(Application.Current.User.CanRead(pointer), pointer);
            object instance = pointer.IsEmptyIdentifier ? Activator.CreateInstance(pointer.Mapping.ContentType) : LoadStored(pointer);
            return pointer.HasNavigationPath ? pointer.Mapping.GetValue(instance, pointer.NavigationPath.ToString()) : instance;
        }

        // the items a pointer names: the related value or collection members of a stored instance, else every stored object of the class;
        // without all, archived ones are left out; then the quick search, the order by label and (paged) skip and take
        private static List<object> Items(ContentPointer pointer, QuerySettings settings, bool all, bool paged)
        {
            Ensure(Application.Current.User.CanRead(pointer), pointer);
            IEnumerable<object> items;
            if (pointer.IsStored && pointer.HasNavigationPath && pointer.NavigationMapping is Relation)
            {
                object value = pointer.Mapping.GetValue(LoadStored(pointer), pointer.NavigationPath.ToString());
                items = value == null ? new object[0] : pointer.NavigationMapping is RelatedCollectionBase ? ((IEnumerable)value).Cast<object>() : new[] { value };
            }
            else
            {
                items = StoreData.Current.All(pointer.NavigationClass.ContentType);
            }
            if (!all)
            {
                items = items.Where(i => !(i is IArchivableEntity a && a.IsArchived()));
            }
            if (settings != null)
            {
                items = StoreData.ToQueryable(pointer.NavigationClass.ContentType, items).QuickSearch(settings.QuickSearchString).Cast<object>();
            }
            items = items.OrderBy(i => i.ToString(), StringComparer.OrdinalIgnoreCase);
            if (paged && settings != null)
            {
                items = items.Skip(settings.Skip);
                if (settings.Take > 0)
                {
                    items = items.Take(settings.Take);
                }
            }
            return items.ToList();
        }

        public static IQueryable<dynamic> Query(ContentPointer pointer)
        {
            return Query(pointer, null);
        }

        public static IQueryable<dynamic> Query(ContentPointer pointer, QuerySettings settings)
        {
            return Items(pointer, settings, false, true).AsQueryable();
        }

        public static IQueryable QueryAll(ContentPointer pointer)
        {
            return QueryAll(pointer, null);
        }

        public static IQueryable QueryAll(ContentPointer pointer, QuerySettings settings)
        {
            return StoreData.ToQueryable(pointer.NavigationClass.ContentType, Items(pointer, settings, true, true));
        }

        /// <summary>Saves the values (by property name, any case) into the instance the pointer names; a new one for the empty id. Returns its id.</summary>
        public static Guid Save(ContentPointer pointer, ExpandoObject values)
        {
            object instance;
            if (!pointer.IsStored)
            {
                Ensure(Application.Current.User.CanInsert(pointer), pointer);
                instance = Activator.CreateInstance(pointer.NavigationClass.ContentType);
            }
            else
            {
                Ensure(Application.Current.User.CanUpdate(pointer), pointer);
                instance = LoadStored(pointer);
            }
            Class mapping = EntityStore.GetStoreType(instance.GetType()).GetMapping();
            foreach (var value in values)
            {
                ValueItem item = mapping.NavigateTo(value.Key);
                if (item?.PropertyInfo != null && item.PropertyInfo.SetMethod != null && !(item is MethodMapping))
                {
                    item.PropertyInfo.SetValue(instance, StoreData.Convert(item.PropertyInfo.PropertyType, value.Value));
                }
            }
            Guid id = StoreData.EnsureId(instance);
            StoreData.Current.Put(id, instance, true);
            return id;
        }

        public static void UnArchive(ContentPointer pointer)
        {
            Ensure(Application.Current.User.CanUnArchive(pointer), pointer);
            var instance = (IUnArchivableEntity)LoadStored(pointer);
            instance.UnArchive();
            EntityHelper.Save((IEntity)instance, true);
        }
    }

    public static class TypeExtensions
    {
        public static bool Inherits<T>(this Type type)
        {
            return typeof(T).IsAssignableFrom(type);
        }
    }

    public static class ValueConverter
    {
        /// <summary>The value of a CSV cell as the type; an empty cell is null (SetDirtyValue makes it the member's default).</summary>
        public static object FromStringValue(Type type, string value)
        {
            return string.IsNullOrEmpty(value) && type != typeof(string) ? null : StoreData.Convert(type, value);
        }

        /// <summary>The plain value to write: an entity as its id, a date as ISO 8601, a list joined by ';', anything else as it is.</summary>
        public static object ToSerializationValue(object value)
        {
            if (value is IEntity entity)
            {
                return entity.ID;
            }
            if (value is DateTime date)
            {
                return date.ToString("o", CultureInfo.InvariantCulture);
            }
            if (value is IEnumerable list && !(value is string))
            {
                return string.Join(";", list.Cast<object>());
            }
            return value;
        }
    }
}

namespace CALRIBEX.LANVARO.Model.Attribute
{
    /// <summary>On a model property: it is available (Mode) only while the property PropertyName has the value Value.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public class ConditionalAvailabilityAttribute : System.Attribute
    {
        public ConditionalAvailabilityMode Mode { get; set; }

        public string PropertyName { get; set; }

        public object Value { get; set; }
    }

    public enum ConditionalAvailabilityMode
    {
        Visible,
        Enabled
    }
}
