// Stand-in for the LANVARO host: a plain, in-memory replacement of the host types this module calls.
//
// The model mapping, built by reflection from the types modules register (the plainest rule):
// - A class is a type registered with mapping.Model.RegisterEntity<T>(module, settings, globalSearch, icon) or RegisterPoco<T>(),
//   and every type these reach. Its path is its type name in lower case (`customer`), its label the name in words (`Vip customer`).
// - A property is a public read/write instance property (not `ID`) of a plain type: string, bool, a number, DateTime, Guid,
//   TimeSpan, an enum (an EnumProperty) or their nullable forms; and a reference to a registered entity class (chosen by id).
// - A relation is a public read/write property of another class type (a RelatedItem, e.g. an EntityImage), a list of a plain type
//   (a PrimaryRelatedCollection, e.g. tags) or a list of a class type (a RelatedCollection).
// - A method is a public method of the class (static = global) whose parameters are plain values or entities and whose result is
//   void, an entity, a ContentPointer, a Uri or a Task. A method returning FileContent is an exporter instead.
// - Attributes: [Display(Name, Description, Prompt)] = label, description, example; [Required]; [MaxLength];
//   [RegularExpression(pattern, ErrorMessage)] = validation; [UIHint(name)] = context type; [ConditionalAvailability];
//   [Browsable(false)] keeps a property or method out of the model.
// - Module placement comes from the registration: module = the class is a module of the menu, settings = a settings class,
//   globalSearch = found by the global search. `User` is registered as the settings class `user`.
// - A pointer is class[/id][/member[/id]...] in lower case: `customer`, `customer/{id}`, `customer/{id}/tags`,
//   `customer/{id}/sendwelcome`; the empty id (00000000-0000-0000-0000-000000000000) is a new instance.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CALRIBEX.LANVARO.Mapping.Schema;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Security.Principal;


namespace CALRIBEX.LANVARO.Mapping
{
    public class Class : CALRIBEX.LANVARO.Mapping.NavigatableItem
    {
        public string Artwork { get; set; }

        public bool CanSearch { get; set; }

        public IEnumerable<MethodMapping> Exporters { get; set; } = new List<MethodMapping>();

        public string GetArtWork(object instance)
        {
            return instance is IIconProvider provider ? provider.GetIconName() ?? Artwork : Artwork;
        }

        public IEnumerable<Path> GetDefaultOutput()
        {
            return Properties.Select(p => new Path(p.Name)).ToList();
        }

        public IEnumerable<Path> GetQuickFilters()
        {
            return Properties.Where(p => p.IsEnum || p.ContentType == typeof(bool) || p is IRelatedMapping).Select(p => new Path(p.Name)).ToList();
        }

        public CALRIBEX.LANVARO.Mapping.Schema.Schema GetSchema()
        {
            var schema = new CALRIBEX.LANVARO.Mapping.Schema.Schema { Label = Label, Description = Description, Path = Path.ToString() };
            foreach (NavigatableItem item in Properties.Cast<NavigatableItem>().Concat(Relations))
            {
                var property = new SchemaProperty { ID = item.ID, Name = item.Name, Path = item.Name, Label = item.Label, Description = item.Description, Type = item.ContentType.Name.ToLowerInvariant(), IsRequired = item.IsRequired, IsCollection = item is RelatedCollectionBase };
                if (item is IRelatedMapping related)
                {
                    property.Relation = new SchemaItem { Label = related.Mapping.Label, Description = related.Mapping.Description, Path = related.Mapping.Path.ToString() };
                    property.Relation.AdditionalProperties.CanSearch = related.Mapping.CanSearch;
                }
                schema.Properties.Add(property);
            }
            return schema;
        }

        /// <summary>The value at the path, in plain text (invariant culture; a list joined by ", "; null stays null).</summary>
        public string GetStringValue(object instance, Path path)
        {
            object value = GetValue(instance, path.ToString());
            if (value is IEnumerable list && !(value is string))
            {
                return string.Join(", ", list.Cast<object>());
            }
            return value is DateTime date ? date.ToString("s", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The value of the member path (dotted names) of the instance; null where a step is null.</summary>
        public object GetValue(object instance, string path)
        {
            NavigatableItem scope = this;
            foreach (string name in new Path(path).Names)
            {
                ValueItem item = scope.NavigateTo(name) ?? throw new ObjectNotFoundException("Unknown member " + name + " of " + Path);
                instance = instance == null ? null : item.GetValue(instance);
                scope = item as NavigatableItem;
            }
            return instance;
        }

        public bool GlobalSearch { get; set; }

        public bool IsAbstract { get; set; }

        public IEnumerable<MethodMapping> Methods { get; set; } = new List<MethodMapping>();

        public ModuleItem ModuleItem { get; set; } = new ModuleItem();

        public IEnumerable<Property> Properties { get; set; } = new List<Property>();

        public IEnumerable<Relation> Relations { get; set; } = new List<Relation>();

        /// <summary>Sets the value (converted to the member's type) at the member path of the instance.</summary>
        public void SetDirtyValue(object instance, string path, object value)
        {
            Path full = new Path(path);
            object container = full.Names.Count > 1 ? GetValue(instance, string.Join(".", full.Names.Take(full.Names.Count - 1))) : instance;
            ValueItem item = (full.Names.Count > 1 ? NavigateTo(string.Join(".", full.Names.Take(full.Names.Count - 1))) as NavigatableItem : this).NavigateTo(full.Names.Last());
            item.PropertyInfo.SetValue(container, StoreData.Convert(item.PropertyInfo.PropertyType, value));
        }

        internal override IEnumerable<ValueItem> GetMembers()
        {
            return Properties.Cast<ValueItem>().Concat(Relations).Concat(Methods).Concat(Exporters);
        }
    }

    public class ContentPointer
    {
        private readonly List<KeyValuePair<ValueItem, Guid?>> steps = new List<KeyValuePair<ValueItem, Guid?>>();

        public string ContextType { get; set; }

        public ContentPointer GetParentPointer()
        {
            if (steps.Count == 0)
            {
                return For(Mapping, null);
            }
            var parent = For(Mapping, Identifier);
            parent.steps.AddRange(steps.Take(steps.Count - 1));
            return parent.Update();
        }

        public ContentPointer GetPointer(string name)
        {
            return GetPointer(new Path(name));
        }

        public ContentPointer GetPointer(Path path)
        {
            var pointer = For(Mapping, Identifier);
            pointer.steps.AddRange(steps);
            foreach (string name in path.Names)
            {
                pointer.Add(name);
            }
            return pointer.Update();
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
            return NavigationMapping as T;
        }

        public bool NavigationMappingIs<T>()
        {
            return NavigationMapping is T;
        }

        public Path NavigationPath { get; set; }

        /// <summary>Reads <c>class[/id][/member[/id]...]</c>; names match without regard to case. Unknown names: ObjectNotFoundException.</summary>
        public static ContentPointer Parse(string path)
        {
            string[] parts = (path ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries);
            Class mapping = parts.Length == 0 ? null : Application.Current.Mapping.Model.GetClass(parts[0]);
            if (mapping == null)
            {
                throw new ObjectNotFoundException("Unknown path " + path);
            }
            Guid id = Guid.Empty;
            int start = parts.Length > 1 && Guid.TryParse(parts[1], out id) ? 2 : 1;
            var pointer = For(mapping, start == 2 ? id : (Guid?)null);
            foreach (string part in parts.Skip(start))
            {
                if (pointer.steps.Count > 0 && Guid.TryParse(part, out Guid stepId))
                {
                    pointer.steps[pointer.steps.Count - 1] = new KeyValuePair<ValueItem, Guid?>(pointer.steps[pointer.steps.Count - 1].Key, stepId);
                }
                else
                {
                    pointer.Add(part);
                }
            }
            return pointer.Update();
        }

        public override string ToString()
        {
            var text = new StringBuilder(Mapping.Path.ToString());
            if (Identifier != null)
            {
                text.Append('/').Append(Identifier.Value.ToString("D"));
            }
            foreach (var step in steps)
            {
                text.Append('/').Append(step.Key.Name.ToLowerInvariant());
                if (step.Value != null)
                {
                    text.Append('/').Append(step.Value.Value.ToString("D"));
                }
            }
            return text.ToString();
        }

        internal static ContentPointer For(Class mapping, Guid? id)
        {
            return new ContentPointer { Mapping = mapping, Identifier = id }.Update();
        }

        private void Add(string name)
        {
            NavigatableItem scope = steps.Count == 0 ? Mapping : steps[steps.Count - 1].Key as NavigatableItem;
            ValueItem item = scope?.NavigateTo(name) ?? throw new ObjectNotFoundException("Unknown member " + name + " of " + this);
            steps.Add(new KeyValuePair<ValueItem, Guid?>(item, null));
        }

        private ContentPointer Update()
        {
            ValueItem last = steps.Count == 0 ? Mapping : steps[steps.Count - 1].Key;
            Class navigationClass = Mapping;
            foreach (var step in steps)
            {
                navigationClass = step.Key is IRelatedMapping related ? related.Mapping : step.Key is PrimaryRelatedCollection primary ? primary.ItemClass : navigationClass;
            }
            NavigationClass = navigationClass;
            NavigationMapping = last;
            NavigationPath = new Path(steps.Select(s => s.Key.Name).ToArray());
            MappingType = last.MappingType;
            ContextType = last.ContextType;
            HasNavigationPath = steps.Count > 0;
            HasIdentifier = Identifier != null;
            IsEmptyIdentifier = Identifier == Guid.Empty;
            IsStored = HasIdentifier && !IsEmptyIdentifier;
            IsCollectionPointer = steps.Count == 0 ? Identifier == null : last is RelatedCollectionBase && steps[steps.Count - 1].Value == null;
            return this;
        }
    }

    public class EnumParameterMapping : CALRIBEX.LANVARO.Mapping.PropertyParameterMapping
    {
        internal IEnumerable<KeyValuePair<int, string>> Values { get; set; }

        public IEnumerable<KeyValuePair<int, string>> GetValues()
        {
            return Values;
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
            return Application.Current.Mapping.Model.GetClass(type);
        }

        public static ContentPointer GetPointer(this IEntity entity)
        {
            return ContentPointer.For(EntityStore.GetStoreType(entity.GetType()).GetMapping(), entity.ID);
        }

        public static ContentPointer GetPointer(this IPoco poco)
        {
            return ContentPointer.For(poco.GetType().GetMapping(), poco.ID);
        }
    }

    public static class MappingStore
    {
        /// <summary>The model classes of the base types of the class, nearest first.</summary>
        public static IEnumerable<Class> GetBaseTypes(Class mapping, bool a, bool b)
        {
            var model = Application.Current.Mapping.Model.GetModel(true).ToList();
            for (Type type = mapping.ContentType.BaseType; type != null; type = type.BaseType)
            {
                foreach (Class c in model.Where(c => c.ContentType == type))
                {
                    yield return c;
                }
            }
        }

        /// <summary>The model classes (not abstract) derived from the class, the class itself left out.</summary>
        public static IEnumerable<Class> GetDerivedTypes(Class mapping, bool a, bool b)
        {
            return Application.Current.Mapping.Model.GetModel(true).Where(c => c != mapping && !c.IsAbstract && mapping.ContentType.IsAssignableFrom(c.ContentType)).ToList();
        }

        /// <summary><c>~/x</c> of an assembly is served as <c>~/assets/{assembly name in lower case}/x</c>.</summary>
        public static string GetEmbeddedResourceUrl(Assembly assembly, string resourceUrl)
        {
            return resourceUrl.StartsWith("~/") ? "~/assets/" + assembly.GetName().Name.ToLowerInvariant() + "/" + resourceUrl.Substring(2) : resourceUrl;
        }

        /// <summary>Required properties have a value, strings match their validation expression and maximum length.</summary>
        public static bool IsInstanceValid(object instance)
        {
            foreach (Property property in instance.GetType().GetMapping().Properties)
            {
                object value = property.GetValue(instance);
                string text = value as string;
                if (property.IsRequired && (value == null || text?.Length == 0)
                    || !string.IsNullOrEmpty(text) && property.ValidationExpression != null && !Regex.IsMatch(text, property.ValidationExpression)
                    || text != null && property.MaxLength > 0 && text.Length > property.MaxLength)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public enum MappingType
    {
        None,
        Primary,
        Relation,
        Method,
        BeginWith
    }

    public class MethodMapping : CALRIBEX.LANVARO.Mapping.NavigatableItem
    {
        public string Artwork { get; set; }

        public string ConfirmMessage { get; set; }

        public string GroupName { get; set; }

        internal MethodInfo Method { get; set; }

        /// <summary>Calls the method (on the instance, or static) with the values by parameter name, converted to the parameter types.</summary>
        public object Invoke(object instance, Dictionary<string, object> values)
        {
            var args = Method.GetParameters().Select(p =>
            {
                string key = values?.Keys.FirstOrDefault(k => string.Equals(k, p.Name, StringComparison.OrdinalIgnoreCase));
                return key == null && p.HasDefaultValue ? p.DefaultValue : StoreData.Convert(p.ParameterType, key == null ? null : values[key]);
            }).ToArray();
            try
            {
                return Method.Invoke(Method.IsStatic ? null : instance, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public string InvokedMessage { get; set; }

        public bool IsBinaryResponse { get; set; }

        public bool IsExtension { get; set; }

        public bool IsGlobalMethod { get; set; }

        public IEnumerable<PropertyParameterMapping> Properties { get; set; }

        public IEnumerable<RelatedItemParameterMapping> Relations { get; set; }

        internal override IEnumerable<ValueItem> GetMembers()
        {
            return Properties.Cast<ValueItem>().Concat(Relations);
        }
    }

    public class ModelMapping
    {
        private readonly List<Registration> registrations = new List<Registration>();

        private readonly List<Type> titles = new List<Type>();

        private readonly List<Type> descriptions = new List<Type>();

        private Dictionary<Type, Class> classes;

        private class Registration
        {
            public Type Type;
            public ModuleItem ModuleItem = new ModuleItem();
            public bool GlobalSearch;
            public string Icon;
        }

        public ModelMapping()
        {
            RegisterEntity<User>(settings: true, icon: "user");
        }

        /// <summary>Registers an entity class: module = its module name in the menu, settings = a settings class, globalSearch = found by the global search.</summary>
        public void RegisterEntity<T>(string module = null, bool settings = false, bool globalSearch = false, string icon = null)
        {
            Register(new Registration { Type = typeof(T), GlobalSearch = globalSearch, Icon = icon, ModuleItem = new ModuleItem { IsModule = module != null, IsSettings = settings, ModuleName = module, Label = module } });
        }

        public void RegisterPoco<T>()
        {
            Register(new Registration { Type = typeof(T) });
        }

        /// <summary>Labels: a static string property named {Class} or {Class}_{Member} of the type.</summary>
        public void RegisterTitleTranslation<T>()
        {
            lock (registrations)
            {
                titles.Add(typeof(T));
                classes = null;
            }
        }

        /// <summary>Descriptions: a static string property named {Class} or {Class}_{Member} of the type.</summary>
        public void RegisterDescriptionTranslation<T>()
        {
            lock (registrations)
            {
                descriptions.Add(typeof(T));
                classes = null;
            }
        }

        public IEnumerable<Class> GetModel(bool flag)
        {
            lock (registrations)
            {
                return Classes.Values.ToList();
            }
        }

        public bool HasSettingEnvironments()
        {
            return GetModel(true).Any(c => c.ModuleItem.IsSettings);
        }

        /// <summary>The class of a type (made by the rule where the type was not reached yet).</summary>
        public Class GetClass(Type type)
        {
            lock (registrations)
            {
                return Classes.TryGetValue(type, out Class c) ? c : Add(type);
            }
        }

        /// <summary>The class with the path (lower case type name), or null.</summary>
        public Class GetClass(string path)
        {
            return GetModel(true).FirstOrDefault(c => string.Equals(c.Path.ToString(), path, StringComparison.OrdinalIgnoreCase));
        }

        private void Register(Registration registration)
        {
            lock (registrations)
            {
                registrations.RemoveAll(r => r.Type == registration.Type);
                registrations.Add(registration);
                classes = null;
            }
        }

        private Dictionary<Type, Class> Classes
        {
            get
            {
                if (classes == null)
                {
                    classes = new Dictionary<Type, Class>();
                    foreach (Registration registration in registrations.ToList())
                    {
                        if (!classes.ContainsKey(registration.Type))
                        {
                            Add(registration.Type);
                        }
                    }
                }
                return classes;
            }
        }

        private static bool Browsable(MemberInfo member)
        {
            return member.GetCustomAttribute<System.ComponentModel.BrowsableAttribute>()?.Browsable ?? true;
        }

        private static bool IsPlain(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(TimeSpan);
        }

        internal static string Words(string name)
        {
            string words = Regex.Replace(name, "(?<=[a-z0-9])([A-Z])", " $1");
            return words.Substring(0, 1) + words.Substring(1).ToLowerInvariant();
        }

        private string Translate(List<Type> types, string key)
        {
            return types.Select(t => t.GetProperty(key, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)).Where(p => p != null && p.PropertyType == typeof(string)).Select(p => (string)p.GetValue(null)).FirstOrDefault(s => !string.IsNullOrEmpty(s));
        }

        private T Describe<T>(T item, string key, string name, ICustomAttributeProvider provider) where T : ValueItem
        {
            item.ID = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(key)));
            item.Name = name;
            item.Label = Translate(titles, key.Replace('.', '_')) ?? Words(name);
            item.Description = Translate(descriptions, key.Replace('.', '_'));
            foreach (object attribute in provider?.GetCustomAttributes(true) ?? new object[0])
            {
                switch (attribute)
                {
                    case DisplayAttribute display:
                        item.Label = display.Name ?? item.Label;
                        item.Description = display.Description ?? item.Description;
                        item.Example = display.Prompt;
                        break;
                    case RequiredAttribute:
                        item.IsRequired = true;
                        break;
                    case MaxLengthAttribute max:
                        item.MaxLength = max.Length;
                        break;
                    case RegularExpressionAttribute expression:
                        item.ValidationExpression = expression.Pattern;
                        item.ValidationMessage = expression.ErrorMessage;
                        break;
                    case UIHintAttribute hint:
                        item.ContextType = hint.UIHint;
                        break;
                    case ConditionalAvailabilityAttribute availability:
                        item.ConditionalAvailability = availability;
                        break;
                }
            }
            return item;
        }

        private static IEnumerable<KeyValuePair<int, string>> EnumValues(Type type)
        {
            return Enum.GetValues(type).Cast<object>().Select(v => new KeyValuePair<int, string>(Convert.ToInt32(v), Words(v.ToString()))).ToList();
        }

        internal static Class Plain(Type type)
        {
            return new Class { Name = type.Name, Label = type.Name, Type = type, ContentType = type, Path = new Path(type.Name.ToLowerInvariant()), CanRead = true };
        }

        private Class Add(Type type)
        {
            Registration registration = registrations.FirstOrDefault(r => r.Type == type) ?? new Registration();
            var c = Describe(Plain(type), type.Name, type.Name, type);
            c.IsEntityType = typeof(IEntity).IsAssignableFrom(type);
            c.IsPocoType = typeof(IPoco).IsAssignableFrom(type);
            c.IsPersistent = c.IsEntityType || c.IsPocoType;
            c.IsAbstract = type.IsAbstract;
            c.GlobalSearch = registration.GlobalSearch;
            c.Artwork = registration.Icon;
            c.ModuleItem = registration.ModuleItem;
            c.ModuleItem.ModuleName = c.ModuleItem.ModuleName ?? c.Label;
            c.ModuleItem.Label = c.ModuleItem.Label ?? (c.ModuleItem.IsSettings ? c.Label : null);
            classes[type] = c;

            var members = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.Name != "ID" && p.GetIndexParameters().Length == 0 && p.GetMethod != null && p.SetMethod != null && p.SetMethod.IsPublic && Browsable(p))
                .Select(p => Member(c, p.PropertyType, p.Name, p, false)).Where(m => m != null).ToList();
            c.Properties = members.OfType<Property>().ToList();
            c.Relations = members.OfType<Relation>().ToList();
            c.CanSearch = c.IsSearchable = c.IsPersistent && c.Properties.Any(p => p.ContentType == typeof(string));

            var implementations = type.GetInterfaces().SelectMany(i => type.GetInterfaceMap(i).TargetMethods).ToList();
            var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(m => !m.IsSpecialName && !m.IsGenericMethodDefinition && m.GetBaseDefinition().DeclaringType != typeof(object) && !implementations.Contains(m) && Browsable(m))
                .Where(m => new[] { typeof(void), typeof(FileContent), typeof(ContentPointer), typeof(Uri), typeof(Task), typeof(IEntity) }.Any(t => t.IsAssignableFrom(m.ReturnType) || m.ReturnType == typeof(void)))
                .Select(m => Method(c, m)).Where(m => m != null).ToList();
            c.Methods = methods.Where(m => !m.IsBinaryResponse).ToList();
            c.Exporters = methods.Where(m => m.IsBinaryResponse).ToList();
            return c;
        }

        private MethodMapping Method(Class c, MethodInfo info)
        {
            var method = Describe(new MethodMapping { Method = info, Parent = c, CanRead = true, Type = info.ReturnType, ContentType = info.ReturnType, MappingType = MappingType.Method }, c.Name + "." + info.Name, info.Name, info);
            method.IsGlobalMethod = info.IsStatic;
            method.IsBinaryResponse = info.ReturnType == typeof(FileContent);
            var parameters = info.GetParameters().Select(p => Member(method, p.ParameterType, p.Name, p, true)).ToList();
            if (parameters.Any(p => p == null))
            {
                return null;
            }
            method.Properties = parameters.OfType<PropertyParameterMapping>().ToList();
            method.Relations = parameters.OfType<RelatedItemParameterMapping>().ToList();
            return method;
        }

        private ValueItem Member(NavigatableItem parent, Type type, string name, ICustomAttributeProvider provider, bool parameter)
        {
            Type u = Nullable.GetUnderlyingType(type) ?? type;
            if (u == typeof(byte[]))
            {
                return null;
            }
            Type element = u != typeof(string) && typeof(IEnumerable).IsAssignableFrom(u) ? (u.IsArray ? u.GetElementType() : u.GetGenericArguments().FirstOrDefault()) : null;
            bool registered = registrations.Any(r => r.Type == u);
            ValueItem item;
            if (IsPlain(u))
            {
                item = parameter ? (u.IsEnum ? new EnumParameterMapping { Values = EnumValues(u) } : new PropertyParameterMapping()) : u.IsEnum ? new EnumProperty { Values = EnumValues(u) } : new Property();
            }
            else if (typeof(IEntity).IsAssignableFrom(u) && (registered || parameter))
            {
                item = parameter ? new RelatedParameterMapping { Mapping = GetClass(u) } : new RelatedProperty { Mapping = GetClass(u) };
            }
            else if (element != null && IsPlain(element) && !parameter)
            {
                item = new PrimaryRelatedCollection { ItemClass = Plain(element) };
            }
            else if (element != null && element.IsClass && element != typeof(object) && !parameter)
            {
                item = new RelatedCollection { Mapping = GetClass(element) };
            }
            else if (u.IsClass && u != typeof(object) && !u.Namespace.StartsWith("System") && element == null)
            {
                item = parameter ? new RelatedItemParameterMapping { Mapping = GetClass(u) } : new RelatedItem { Mapping = GetClass(u) };
            }
            else
            {
                return null;
            }
            Describe(item, parent.Name + "." + name, name, provider);
            item.PropertyInfo = provider as PropertyInfo;
            item.Type = type;
            item.ContentType = element ?? u;
            item.IsEnum = u.IsEnum;
            item.IsEntityType = typeof(IEntity).IsAssignableFrom(item.ContentType);
            item.IsPocoType = typeof(IPoco).IsAssignableFrom(item.ContentType);
            item.MappingType = item is IRelatedMapping || item is RelatedCollection ? MappingType.Relation : MappingType.Primary;
            if (item is NavigatableItem navigatable)
            {
                navigatable.Parent = parent;
                navigatable.CanRead = true;
                navigatable.IsPersistent = parent.IsPersistent && !parameter;
                navigatable.Path = new Path(name);
            }
            return item;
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

        internal NavigatableItem Parent { get; set; }

        public Path GetFullPath()
        {
            return Parent == null ? Path : new Path(Parent.GetFullPath().ToString(), Name);
        }

        public ContentPointer GetPointer()
        {
            return this is Class c ? ContentPointer.For(c, null) : ContentPointer.Parse(GetFullPath().ToString().Replace('.', '/'));
        }

        public bool IsPersistent { get; set; }

        public bool IsSearchable { get; set; }

        public T NavigateTo<T>(string name) where T : ValueItem
        {
            return NavigateTo(name) as T;
        }

        /// <summary>The member at the dotted name path (any case), through related classes; null where there is none.</summary>
        public ValueItem NavigateTo(string name)
        {
            ValueItem item = this;
            foreach (string part in new Path(name).Names)
            {
                item = (item as NavigatableItem)?.GetMembers().FirstOrDefault(m => string.Equals(m.Name, part, StringComparison.OrdinalIgnoreCase));
            }
            return item;
        }

        internal virtual IEnumerable<ValueItem> GetMembers()
        {
            return this is IRelatedMapping related && !(this is Class) ? related.Mapping.GetMembers() : Enumerable.Empty<ValueItem>();
        }

        public Path Path { get; set; }
    }

    public class PrimaryRelatedCollection : CALRIBEX.LANVARO.Mapping.RelatedCollectionBase
    {
        internal Class ItemClass { get; set; }
    }

    public class Property : CALRIBEX.LANVARO.Mapping.NavigatableItem
    {

    }

    /// <summary>A property holding a registered entity, chosen by id.</summary>
    public class RelatedProperty : CALRIBEX.LANVARO.Mapping.Property, IRelatedMapping
    {
        public Class Mapping { get; set; }
    }

    public class PropertyParameterMapping : CALRIBEX.LANVARO.Mapping.ValueItem
    {

    }

    /// <summary>A method parameter taking an entity, chosen by id.</summary>
    public class RelatedParameterMapping : CALRIBEX.LANVARO.Mapping.PropertyParameterMapping, IRelatedMapping
    {
        public Class Mapping { get; set; }
    }

    public class RelatedCollection : CALRIBEX.LANVARO.Mapping.RelatedCollectionBase, IRelatedMapping
    {
        public Class Mapping { get; set; }
    }

    public class RelatedCollectionBase : CALRIBEX.LANVARO.Mapping.Relation
    {
        public bool IsSortable { get; set; }

        public int MinLength { get; set; }
    }

    public class RelatedItem : CALRIBEX.LANVARO.Mapping.Relation, IRelatedMapping
    {
        public Class Mapping { get; set; }
    }

    public class RelatedItemParameterMapping : CALRIBEX.LANVARO.Mapping.NavigatableItem, IRelatedMapping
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
            return PropertyInfo?.GetValue(instance);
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
    public class Schema : CALRIBEX.LANVARO.Mapping.Schema.SchemaItem
    {
        public List<SchemaProperty> Properties { get; } = new List<SchemaProperty>();
    }

    public class SchemaAdditionalProperties
    {
        public bool CanSearch { get; set; }
    }

    public class SchemaItem
    {
        public SchemaAdditionalProperties AdditionalProperties { get; set; } = new SchemaAdditionalProperties();

        public string Description { get; set; }

        public string Label { get; set; }

        public string Path { get; set; }
    }

    public class SchemaProperty : CALRIBEX.LANVARO.Mapping.Schema.SchemaItem
    {
        public Guid ID { get; set; }

        public bool IsCollection { get; set; }

        public bool IsRequired { get; set; }

        public string Name { get; set; }

        public SchemaItem Relation { get; set; }

        public string Type { get; set; }
    }
}
