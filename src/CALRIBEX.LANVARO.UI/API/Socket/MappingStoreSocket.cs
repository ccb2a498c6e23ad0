/*
 * Builds the data a web client needs to show and edit content reached through a content pointer
 * string: an environment context with permissions, navigation, view, methods, exporters, connected
 * apps, labels and report date presets; flat property lists; and a tree of form metadata.
 * GetContext sends an empty string to GetRootContext and any other string to GetContextByPath, and
 * both fill the navigation list through LoadNavigationStructure. The ObjectTreeMeta static
 * builders walk a pointer's class, its relations and one nested level of relations, and call
 * GetMetaItem for each pointer the user can read. GetMetaItem returns null when there is no widget
 * or no readable property. Every permission comes from Application.Current.User, and each report
 * preset reads Application.Current.LocalDateTime when it is fetched.
 */
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Module;
using CALRIBEX.LANVARO.UI.Module;
using CALRIBEX.LANVARO.UI.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CALRIBEX.LANVARO.UI.API.Socket
{
    /// <summary>
    /// Keeps no fields, so every public call recomputes its answer from Application.Current and the
    /// parsed pointer. Two calls with the same string can differ if the user, the model or the
    /// clock changes between them.
    /// </summary>
    public class MappingStoreSocket
    {
        /// <summary>
        /// Fills a new EnvironmentContext step by step from the parsed pointer: report presets,
        /// timeline flags, environment path, statistics, exporters and export/import rights. For
        /// method pointers it stops there and returns null. Otherwise it goes on to insert rights,
        /// derived classes, view, navigation, label, methods and, for pointers with an identifier,
        /// save/delete/archive flags, connected apps and data from the loaded instance.
        /// </summary>
        private EnvironmentContext GetContextByPath(string pointerString)
        {
            // Resolved once here and used later for the view lookup and the connected applications
            // of the content type.
            LANVAROWebApplication wa = Application.Current.ResolveModule<LANVAROWebApplication>();
            Mapping.ContentPointer pointer = Mapping.ContentPointer.Parse(pointerString);
            EnvironmentContext context = new EnvironmentContext();

            //Statistics
            var sp = Application.Current.Mapping.Statistics.GetStatisticsProvider(pointer);

            // Each preset is a static getter that builds a new range from the current local time.
            // The list therefore holds ranges for the moment of this call, in the order they are
            // added here.
            context.Reporting.DateSelection.Add(ReportPreDateSelection.Past7Days);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.Past30Days);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.Past90Days);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.Past365Days);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.LastMonth);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.Last12Months);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.LastYear);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.MonthToDate);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.YearToDate);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.Q1);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.Q2);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.Q3);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.Q4);

            // Timeline flags apply only to a pointer that names one existing instance. That means
            // an identifier is present and it is not the empty identifier used while inserting.
            // Collection pointers and insert pointers keep HasTimeline and CanCommentToTimeline
            // false.
            if (pointer.HasIdentifier && !pointer.IsEmptyIdentifier)
            {
                // Both parts must hold: the content type must implement ITimelineContainer, and
                // the current user must be allowed to view the timeline for this pointer.
                context.HasTimeline = ReflectionHelper.Inherits<ITimelineContainer>(pointer.NavigationClass.ContentType) && Application.Current.User.CanViewTimeline(pointer);
                context.CanCommentToTimeline = context.HasTimeline && Application.Current.User.CanCommentToTimeline(pointer);

                // A user who may view but not comment gets HasTimeline only when the timeline
                // already has content. For example, a read-only viewer of an instance with no
                // entries ends with HasTimeline false, while a user who may comment keeps it true
                // even on an empty timeline.
                if (context.HasTimeline && !context.CanCommentToTimeline)
                {
                    context.HasTimeline = TimelineContainer.HasTimelineContent(pointer.Identifier.Value);
                }
            }

            // For a mapping that is not itself a module, the loop assigns EnvironmentPath for
            // every module found among the base types without breaking. The module that comes last
            // in the enumeration wins, and with no module among the bases EnvironmentPath stays
            // null.
            if (!pointer.Mapping.ModuleItem.IsModule)
            {
                foreach (var i in Mapping.MappingStore.GetBaseTypes(pointer.Mapping, true, true))
                {
                    if (i.ModuleItem.IsModule)
                    {
                        context.EnvironmentPath = i.Path.ToString();
                    }
                }
            }
            else
            {
                context.EnvironmentPath = pointer.Mapping.Path.ToString();
            }

            // A hash of the pointer's canonical text. Two different pointers can produce the same
            // value, so it works as an identifier for display and not as a unique key.
            context.ID = pointer.ToString().GetHashCode();
            // Keeps the caller's raw string, which can differ in form from pointer.ToString() used
            // for the ID above.
            context.Path = pointerString;
            // The && stops before asking for a provider when StatisticsModule is not loaded, so
            // both flags are false without that module.
            context.HasStatistics = Application.Current.HasModule<StatisticsModule>() && Application.Current.Mapping.Statistics.HasStatisticsProvider(pointer);
            context.HasAnalyticsProvider = Application.Current.HasModule<StatisticsModule>() && Application.Current.Mapping.Statistics.HasAnalyticsProvider(pointer);

            // An exporter is offered in two cases: it is global and the pointer has no identifier,
            // or it is per instance and the pointer is not a collection. For example, a global
            // exporter shows on a class-level list but not on one instance, and an instance
            // exporter shows on an instance but not on the list.
            foreach (var exporter in pointer.NavigationClass.Exporters)
            {
                if ((exporter.IsGlobalMethod && !pointer.HasIdentifier) || (!exporter.IsGlobalMethod && !pointer.IsCollectionPointer))
                {
                    // The permission check runs against the exporter's own child pointer rather
                    // than the content pointer, so execution rights can be set per exporter.
                    Mapping.ContentPointer ep = pointer.GetPointer(exporter.Name);

                    if (Application.Current.User.CanExecute(ep))
                    {
                        context.Exporters.Add(new CustomExporter(ep.ToString(), exporter.Label));
                    }
                }
            }

            context.CanCustomExport = Application.Current.User.CanCustomExport(pointer);
            // Export is offered when custom export is allowed or at least one exporter passed both
            // filters above.
            context.CanExport = (context.CanCustomExport || context.Exporters.Count > 0);
            // Import is only possible on collection pointers, whatever the user's import right.
            context.CanImport = (pointer.IsCollectionPointer && Application.Current.User.CanImport(pointer));

            // Method pointers end here and the result is null, not a partly filled context.
            // Callers of GetContext must handle null, and none of the instance, view or navigation
            // data below is computed for methods.
            if (pointer.MappingType == Mapping.MappingType.Method)
            {
                return null;
            }

            context.CanInsert = Application.Current.User.CanInsertAny(pointer);

            // Derived types are copied into a list before the loop. Only those the user can insert
            // are added below, with their path lowercased.
            List<Mapping.Class> derivedTypes = new List<Mapping.Class>(Mapping.MappingStore.GetDerivedTypes(pointer.NavigationClass, true, true));

            foreach (Mapping.Class i in derivedTypes)
            {
                if (Application.Current.User.CanInsert(i.GetPointer()))
                {
                    DerivedClass dc = new DerivedClass
                    {
                        Path = i.Path.ToString().ToLower(),
                        Label = i.Label,
                        Description = i.Description,
                    };
                    context.DerivedClasses.Add(dc);
                }
            }

            context.IsInstanceContext = !pointer.IsCollectionPointer;

            // The view ID is always 0. The view's URL and name come from the web application's
            // view configuration for this pointer.
            context.View.ID = 0;

            ViewConfigurationItem view = wa.GetView(pointer);
            context.View.ResourceUrl = view.ResourceUrl;
            context.View.Name = view.Name;

            // An empty identifier marks a new instance being created. This flag drives the label
            // choice below and the CanSave/CanDelete branch further down.
            context.IsInserting = pointer.IsEmptyIdentifier;

            context.IsSettings = pointer.Mapping.ModuleItem.IsSettings;

            LoadNavigationStructure(context); //Cannot be combined with the isInserting uppon as this one relies on the submodulename

            // Label priority: the class label while inserting, otherwise the submodule name when
            // set, otherwise the module name. For an entity or poco instance the label is replaced
            // again further down with text from the loaded instance.
            if (context.IsInserting)
            {
                context.Label = pointer.NavigationClass.Label;
            }
            else
            {
                if (!String.IsNullOrEmpty(pointer.NavigationClass.ModuleItem.SubModuleName))
                {
                    context.Label = pointer.NavigationClass.ModuleItem.SubModuleName;
                }
                else
                {
                    context.Label = pointer.NavigationClass.ModuleItem.ModuleName;
                }
            }

            // Default icon from the class artwork. For an entity implementing IIconProvider, a
            // non-empty icon name from the instance replaces it later.
            context.Icon = pointer.NavigationClass.Artwork;

            context.EntityLabel = pointer.NavigationClass.Label;

            // Uses the same global/instance filter as the exporters. ID is the list count taken
            // before each Add, so accepted methods are numbered 0, 1, 2 in model order. For
            // example, with three methods where the second is denied, the first and third get IDs
            // 0 and 1.
            foreach (var method in pointer.NavigationClass.Methods)
            {
                Mapping.ContentPointer mp = pointer.GetPointer(method.Name);

                if ((method.IsGlobalMethod && !pointer.HasIdentifier) || (!method.IsGlobalMethod && !pointer.IsCollectionPointer))
                {
                    if (Application.Current.User.CanExecute(mp))
                    {
                        // Path holds only the method name, unlike CustomExporter.Path, which holds
                        // the full pointer string of the exporter.
                        context.Methods.Add(new Method
                        {
                            GroupName = method.GroupName,
                            IsBinary = method.IsBinaryResponse,
                            ConfirmMessage = method.ConfirmMessage,
                            InvokedMessage = method.InvokedMessage,
                            Icon = method.Artwork,
                            ID = context.Methods.Count,
                            Path = method.Name,
                            Label = method.Label,
                        });
                    }
                }
            }

            // Save and delete rights are only worked out for pointers with an identifier. For
            // collection or class pointers, CanSave, CanDelete, CanArchive and CanUnArchive stay
            // at their false defaults.
            if (pointer.HasIdentifier)
            {
                // While inserting there is nothing to delete yet, and saving means inserting, so
                // CanSave follows the insert right.
                if (pointer.IsEmptyIdentifier)
                {
                    context.CanDelete = false;
                    context.CanSave = Application.Current.User.CanInsert(pointer);
                }
                else
                {
                    // Connected applications registered for the content type are listed only for
                    // existing instances.
                    var apps = wa.GetApplications(pointer.NavigationClass.ContentType);

                    foreach (var app in apps)
                    {
                        // Only apps with instance embedding switched on are added. When the app
                        // has a path finder, its result becomes the app's path, and a null result
                        // drops the app. Without a path finder, the app is pointed at the current
                        // pointer.
                        if (app.InstanceEmbedEnabled)
                        {
                            if (app.InstancePathFinder != null)
                            {
                                var appPointer = app.InstancePathFinder(pointer);

                                if (appPointer != null)
                                {
                                    context.Apps.Add(new ConnectedApp
                                    {
                                        Label = app.Label,
                                        Icon = app.Icon,
                                        Path = appPointer.ToString(),
                                        ResourceUrl = app.ResourceUrl
                                    });
                                }
                            }
                            else
                            {
                                context.Apps.Add(new ConnectedApp
                                {
                                    Label = app.Label,
                                    Icon = app.Icon,
                                    Path = pointer.ToString(),
                                    ResourceUrl = app.ResourceUrl
                                });
                            }
                        }
                    }

                    // Entity instances are loaded from EntityStore. The label, icon, status,
                    // preview URL, archive flags, validity and delete right below all depend on
                    // that loaded object.
                    if (pointer.Mapping.IsEntityType)
                    {
                        var instance = EntityStore.Load(pointer.Identifier);

                        // The icon is replaced only when the provider returns a non-empty name, so
                        // an empty result keeps the class artwork.
                        if (instance is IIconProvider)
                        {
                            string icon = (instance as IIconProvider).GetIconName();

                            if (!string.IsNullOrEmpty(icon))
                            {
                                context.Icon = icon;
                            }
                        }

                        // With a navigation path, the label is formatted with the navigation
                        // mapping's label first and the instance's text second. Status and preview
                        // URL are read only when there is no navigation path.
                        if (pointer.HasNavigationPath)
                        {
                            context.Label = string.Format("{1} voor {0}", instance, pointer.NavigationMapping.Label);
                        }
                        else
                        {
                            context.Label = instance.ToString();

                            if (instance is IStatusContainer)
                            {
                                IStatusContainer cnt = instance as IStatusContainer;

                                context.Status = cnt.GetStatus();
                            }

                            if (instance is IUrlContainer)
                            {
                                IUrlContainer cnt = instance as IUrlContainer;

                                context.PreviewUrl = cnt.GetUrl();
                            }
                        }

                        // CanArchive needs an entity that is not archived plus the archive right.
                        // CanUnArchive needs an archived entity plus the unarchive right. For an
                        // entity implementing both interfaces, at most one of the two can be true
                        // at a time.
                        if (instance is IArchivableEntity)
                        {
                            IArchivableEntity cnt = instance as IArchivableEntity;

                            context.CanArchive = !cnt.IsArchived() && Application.Current.User.CanArchive(pointer);
                        }

                        if (instance is IUnArchivableEntity)
                        {
                            IUnArchivableEntity cnt = instance as IUnArchivableEntity;

                            context.CanUnArchive = cnt.IsArchived() && Application.Current.User.CanUnArchive(pointer);
                        }
                        // Any exception thrown while validating the instance is caught and
                        // reported as invalid, so validation failures never escape this method.
                        try
                        {
                            context.View.IsValid = Mapping.MappingStore.IsInstanceValid(instance);
                        }
                        catch
                        {
                            context.View.IsValid = false;
                        }

                        // Only entity instances get a delete right. Poco instances keep CanDelete
                        // false.
                        context.CanDelete = Application.Current.User.CanDelete(pointer);
                    }

                    // Poco instances are loaded through PocoStore with the mapping's content type.
                    // View.IsValid is set to true without running validation.
                    if (pointer.Mapping.IsPocoType)
                    {
                        var instance = PocoStore.Load(pointer.Identifier, pointer.Mapping.ContentType);

                        if (pointer.HasNavigationPath)
                        {
                            context.Label = string.Format("{1} voor {0}", instance, pointer.NavigationMapping.Label);
                        }
                        else
                        {
                            context.Label = instance.ToString();

                            if (instance is IStatusContainer)
                            {
                                IStatusContainer cnt = instance as IStatusContainer;

                                context.Status = cnt.GetStatus();
                            }
                        }

                        context.View.IsValid = true;
                    }

                    // For an existing instance, whether entity, poco or neither, the save right is
                    // the update right on the pointer.
                    context.CanSave = Application.Current.User.CanUpdate(pointer);
                }
            }

            return context;
        }

        /// <summary>
        /// Context for an empty pointer string. It fills the report presets, an ID of 0, the
        /// navigation list, the default statistics flag and the default view. Permission flags,
        /// Label and Path keep their defaults, and View.IsValid stays true from the ViewSettings
        /// constructor.
        /// </summary>
        private EnvironmentContext GetRootContext()
        {
            LANVAROWebApplication wa = Application.Current.ResolveModule<LANVAROWebApplication>();

            EnvironmentContext context = new EnvironmentContext();

            //Statistics
            context.Reporting.DateSelection.Add(ReportPreDateSelection.Past7Days);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.Past30Days);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.Past90Days);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.Past365Days);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.LastMonth);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.Last12Months);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.LastYear);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.MonthToDate);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.YearToDate);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.Q1);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.Q2);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.Q3);
            context.Reporting.DateSelection.Add(ReportPreDateSelection.Q4);
            var sp = Application.Current.Mapping.Statistics.GetDefaultStatisticsProvider();

            context.ID = 0;

            LoadNavigationStructure(context);

            // Unlike the path-based context, this flag does not check for StatisticsModule. It
            // asks only whether a default statistics provider exists.
            context.HasStatistics = Application.Current.Mapping.Statistics.HasDefaultStatisticsProvider();

            ViewConfigurationItem view = wa.GetDefaultView();

            context.View.ResourceUrl = view.ResourceUrl;
            context.View.Name = view.Name;

            return context;
        }

        /// <summary>
        /// Null or empty input gives the root context. Any other string goes through the full
        /// path-based build, which can return null for method pointers.
        /// </summary>
        public EnvironmentContext GetContext(string pointerString)
        {
            if (string.IsNullOrEmpty(pointerString))
            {
                return GetRootContext();
            }

            return GetContextByPath(pointerString);
        }

        /// <summary>
        /// Parses the string and builds the parameter form tree for a method pointer.
        /// </summary>
        public ObjectTreeMeta GetStructureForMethod(string pointerString)
        {
            return ObjectTreeMeta.GenerateForMethod(Mapping.ContentPointer.Parse(pointerString));
        }

        /// <summary>
        /// Parses the string and builds a single-object structure without relations. The result is
        /// null when no property of the class is readable.
        /// </summary>
        public ObjectTreeMetaItem GetStructureForComponent(string pointerString)
        {
            return ObjectTreeMeta.GenerateForComponent(Mapping.ContentPointer.Parse(pointerString));
        }

        /// <summary>
        /// Parses and hands off to the private overload taking a ContentPointer, which the compiler
        /// picks by parameter type.
        /// </summary>
        public IEnumerable<Property> GetProperties(string pointerString)
        {
            Mapping.ContentPointer pointer = Mapping.ContentPointer.Parse(pointerString);

            return GetProperties(pointer);
        }

        /// <summary>
        /// Can return null when the pointer is not readable, when a collection has no widget, or
        /// when a single object has no readable property.
        /// </summary>
        public ObjectTreeMetaItemBase GetStructureForPath(Mapping.ContentPointer pointer)
        {
            return ObjectTreeMeta.GenerateForPath(pointer);
        }

        public ObjectTreeMeta GetStructure(Mapping.ContentPointer pointer)
        {
            return ObjectTreeMeta.GenerateForObject(pointer);
        }

        /// <summary>
        /// Lists derived classes with their unmodified path and label, applying no insert or read
        /// permission filter. The flags passed to GetDerivedTypes are true, false here, where
        /// GetContextByPath passes true, true.
        /// </summary>
        public IEnumerable<ClassInformation> GetDerivedTypes(Mapping.ContentPointer pointer)
        {
            List<ClassInformation> classes = new List<ClassInformation>();

            foreach (Mapping.Class i in Mapping.MappingStore.GetDerivedTypes(pointer.NavigationClass, true, false))
            {
                classes.Add(new ClassInformation
                {
                    Path = i.Path.ToString(),
                    Label = i.Label
                });
            }

            // OrderBy is deferred: the sort by label runs when the caller enumerates the result,
            // over the list built above.
            return classes.OrderBy(c => c.Label);
        }

        /// <summary>
        /// Adds one Environment per class in the model whose module item is a module, in model
        /// order. Each ID is the list count before that add, so IDs run 0, 1, 2 within this
        /// context. The environments are appended to whatever the list already holds.
        /// </summary>
        private void LoadNavigationStructure(EnvironmentContext response)
        {
            foreach (Mapping.Class module in Application.Current.Mapping.Model.GetModel(true).Where(c => c.ModuleItem.IsModule))
            {
                Mapping.ContentPointer modulePointer = module.GetPointer();

                response.Environments.Add(new Environment
                {
                    ID = response.Environments.Count,
                    Icon = module.Artwork,
                    Filter = Application.Current.User.GetSubSelections(modulePointer).Select(s => s.Name).FirstOrDefault(),
                    Path = module.Path.ToString(),
                    Module = module.ModuleItem.ModuleName,
                    SubModule = module.ModuleItem.SubModuleName,
                    Tooltip = module.Description
                });
            }
        }

        /// <summary>
        /// Maps one relation or property into the flat Property shape. Relations become complex
        /// types that carry the related class path in lowercase. Enums get type "enum" and their
        /// key/label pairs, and anything else gets the camel-cased CLR type name. Format is set
        /// only when the web application has a matching input control for the context type.
        /// </summary>
        private Property GetItem(Mapping.ContentPointer pointer, Mapping.ValueItem item)
        {
            LANVAROWebApplication wa = Application.Current.ResolveModule<LANVAROWebApplication>();
            Property property = new Property();

            property.Name = item.Name.ToCamelCase();
            property.Description = item.Description;
            property.Label = item.Label;
            property.ObjectType = item.MappingType;

            if (item is Mapping.IRelatedMapping)
            {
                Mapping.IRelatedMapping relation = (item as Mapping.IRelatedMapping);

                property.IsComplex = true;
                // IsComplexStored reflects whether the related mapping is persistent.
                property.IsComplexStored = (relation.Mapping as Mapping.NavigatableItem).IsPersistent;
                property.Type = (relation.Mapping as Mapping.NavigatableItem).GetFullPath().ToString().ToLower();

                if (!string.IsNullOrEmpty(item.ContextType) && wa.HasComplexInputControl(item.ContextType))
                {
                    property.Format = item.ContextType.ToLower();
                }
            }
            else
            {
                if (item.IsEnum)
                {
                    Mapping.EnumProperty source = (item as Mapping.EnumProperty);

                    property.Type = "enum";
                    property.Values = new List<PropertyValue>();

                    foreach (var i in source.Values)
                    {
                        property.Values.Add(new PropertyValue(i.Key, i.Value));
                    }
                }
                else
                {
                    // Here the type name goes through ToCamelCase, while the tree metadata in
                    // GetMetaItemProperty uses ToLower. The two outputs can differ for the same
                    // property.
                    property.Type = item.ContentType.Name.ToCamelCase();
                }

                if (!string.IsNullOrEmpty(item.ContextType) && wa.HasPrimaryInputControl(item.ContentType, item.ContextType))
                {
                    property.Format = item.ContextType.ToLower();
                }
            }

            // IsQueryable mirrors the persistence of the item itself. IsCollection is true only
            // for collection relations.
            property.IsQueryable = (item as Mapping.NavigatableItem).IsPersistent;
            property.IsCollection = item is Mapping.RelatedCollectionBase;

            return property;
        }

        /// <summary>
        /// Returns all readable relations first and then all readable properties, each in model
        /// order. Properties whose child pointer is of mapping type BeginWith are left out.
        /// Relations are checked only for read access.
        /// </summary>
        private List<Property> GetProperties(Mapping.ContentPointer pointer)
        {
            List<Property> properties = new List<Property>();

            foreach (Mapping.Relation item in pointer.NavigationClass.Relations)
            {
                Mapping.ContentPointer itemPointer = pointer.GetPointer(item.Name);

                if (Application.Current.User.CanRead(itemPointer))
                {
                    properties.Add(GetItem(pointer, item));
                }
            }

            foreach (Mapping.Property item in pointer.NavigationClass.Properties)
            {
                Mapping.ContentPointer itemPointer = pointer.GetPointer(item.Name);

                if (Application.Current.User.CanRead(itemPointer) && itemPointer.MappingType != Mapping.MappingType.BeginWith)
                {
                    properties.Add(GetItem(pointer, item));
                }
            }

            return properties;
        }

        /// <summary>
        /// One availability condition: the camel-cased name of the property it depends on, a mode,
        /// and the value compared against.
        /// </summary>
        public class ObjectTreeMetaPropertyAvailability
        {
            public string Property { get; set; }
            public LANVARO.Model.Attribute.ConditionalAvailabilityMode Mode { get; set; }
            public object Value { get; set; }
        }

        /// <summary>
        /// MaxLength stays 0 unless the builder sets a positive limit, so 0 means no length limit
        /// was given.
        /// </summary>
        public class ObjectTreeMetaPropertyValidation
        {
            public ObjectTreeMetaPropertyValidation()
            {
                Rules = new List<ObjectTreeMetaPropertyValidationRule>();
            }

            public int MaxLength { get; set; }

            public List<ObjectTreeMetaPropertyValidationRule> Rules { get; set; }
        }

        /// <summary>
        /// Validation for a list component: whether it is required, its minimum and maximum item
        /// counts, and optional regex rules.
        /// </summary>
        public class ObjectTreeMetaListValidation
        {
            public ObjectTreeMetaListValidation()
            {
                Rules = new List<ObjectTreeMetaPropertyValidationRule>();
            }

            public bool IsRequired { get; set; }

            public int MinLength { get; set; }

            public int MaxLength { get; set; }

            public List<ObjectTreeMetaPropertyValidationRule> Rules { get; set; }
        }

        /// <summary>
        /// A regular expression paired with the message shown when input does not match it.
        /// </summary>
        public class ObjectTreeMetaPropertyValidationRule
        {
            public ObjectTreeMetaPropertyValidationRule()
            {

            }

            public ObjectTreeMetaPropertyValidationRule(string regularExpression, string message)
            {
                this.RegularExpression = regularExpression;
                this.Message = message;
            }

            public string Message { get; set; }

            public string RegularExpression { get; set; }
        }

        public class ObjectTreeMetaRelation
        {
            public string Name { get; set; }

            public string ResourceUrl { get; set; }
            public string Label { get; set; }

            public List<ObjectTreeMetaProperty> Properties { get; set; }
        }

        /// <summary>
        /// The constructor creates Validation and Availability, so builders can set their fields
        /// without null checks. A property without a condition still carries an Availability object
        /// whose Property is null.
        /// </summary>
        public class ObjectTreeMetaProperty
        {
            public ObjectTreeMetaProperty()
            {
                Validation = new ObjectTreeMetaPropertyValidation();
                Availability = new ObjectTreeMetaPropertyAvailability();
            }

            /// <summary>
            /// Set by the builders to the mapping item's ID.
            /// </summary>
            public Guid ID { get; set; }

            public string Name { get; set; }

            public string ResourceUrl { get; set; }

            public string Label { get; set; }

            public IEnumerable<object> Variables { get; set; }

            public string Example { get; set; }

            public string Description { get; set; }

            public string Type { get; set; }

            public string Format { get; set; }

            public object DefaultValue { get; set; }

            public bool IsWritable { get; set; }

            public bool IsRequired { get; set; }

            public ObjectTreeMetaPropertyAvailability Availability { get; set; }

            public ObjectTreeMetaPropertyValidation Validation { get; set; }
        }

        public class ObjectTreeMetaEnumValue
        {
            public int ID { get; set; }

            public string Label { get; set; }
        }

        /// <summary>
        /// A property whose value is chosen from instances of another mapped class. BindingPath is
        /// that class's path, and CanInsert and IsNavigatable are the user's insert and read rights
        /// on it.
        /// </summary>
        public class ObjectTreeMetaDynamicEnumProperty : ObjectTreeMetaProperty
        {
            public string BindingPath { get; set; }
            public bool CanInsert { get; set; }
            public bool IsSearchable { get; set; }
            public bool IsNavigatable { get; set; }
        }

        /// <summary>
        /// The constructor creates an empty Values list that the builders fill with key/label pairs
        /// from the enum mapping.
        /// </summary>
        public class ObjectTreeMetaEnumProperty : ObjectTreeMetaProperty
        {
            public ObjectTreeMetaEnumProperty()
            {
                Values = new List<ObjectTreeMetaEnumValue>();
            }

            public List<ObjectTreeMetaEnumValue> Values { get; set; }
        }

        /// <summary>
        /// Each new item gets a fresh Guid and empty Components and Availability lists. The
        /// builders replace ID with the mapping's ID, and callers overwrite Name, Label and the
        /// flags after creation.
        /// </summary>
        public abstract class ObjectTreeMetaItemBase
        {
            public ObjectTreeMetaItemBase()
            {
                ID = Guid.NewGuid();
                Components = new List<ObjectTreeMetaItemBase>();
                Availability = new List<ObjectTreeMetaPropertyAvailability>();
            }

            public bool IsCollection { get; set; }

            public bool IsEntity { get; set; }

            public IEnumerable<object> Variables { get; set; }

            public bool IsPoco { get; set; }

            public Guid ID { get; set; }

            public string Name { get; set; }

            public string Description { get; set; }

            public string Label { get; set; }

            public string Type { get; set; }

            /// <summary>
            /// The URL to use to display the instance
            /// </summary>
            public string PresentationUrl { get; set; }

            public bool HandlesSubGraph { get; set; }

            public bool IsOptionalItem { get; set; }

            public bool IsRequired { get; set; }

            public List<ObjectTreeMetaItemBase> Components { get; set; }

            public List<ObjectTreeMetaPropertyAvailability> Availability { get; set; }
        }

        /// <summary>
        /// Single-object node. Its Properties are the readable simple fields, and CanInsert comes
        /// from class persistence rather than a user right.
        /// </summary>
        public class ObjectTreeMetaItem : ObjectTreeMetaItemBase
        {
            public ObjectTreeMetaItem()
            {
                Properties = new List<ObjectTreeMetaProperty>();
            }

            public bool CanInsert { get; set; }

            public bool IsWritable { get; set; }

            public List<ObjectTreeMetaProperty> Properties { get; set; }
        }

        /// <summary>
        /// Collection node built by GetMetaItemCollection. BindingPath is the class path, and
        /// Validation holds the list-level rules taken from the collection mapping.
        /// </summary>
        public class ObjectTreeMetaCollectionItem : ObjectTreeMetaItemBase
        {
            public string BindingPath { get; set; }

            public bool IsNavigatable { get; set; }

            public bool IsWritable { get; set; }

            public bool CanInsert { get; set; }

            public bool CanSort { get; set; }

            public IEnumerable<object> Variables { get; set; }

            public ObjectTreeMetaCollectionItem()
            {
                Validation = new ObjectTreeMetaListValidation();
            }

            public ObjectTreeMetaListValidation Validation { get; set; }
        }

        /// <summary>
        /// Result of a tree build. Items holds the root item first, when present, followed by one
        /// entry per readable relation.
        /// </summary>
        public class ObjectTreeMeta
        {
            public ObjectTreeMeta()
            {
                Items = new List<ObjectTreeMetaItemBase>();
            }

            public static ObjectTreeMetaItemBase GenerateForPath(Mapping.ContentPointer pointer)
            {
                return GetMetaItem(pointer);
            }

            /// <summary>
            /// Builds a two-level tree: the pointer's own item with its label cleared, then one
            /// component per readable relation. A single related item is expanded one level further
            /// into its own readable relations. Collection relations are not expanded, and
            /// relations deeper than that second level are not visited.
            /// </summary>
            public static ObjectTreeMeta GenerateForObject(Mapping.ContentPointer pointer)
            {
                ObjectTreeMeta structure = new ObjectTreeMeta();

                ObjectTreeMetaItemBase instanceItem = GetMetaItem(pointer);

                if (instanceItem != null)
                {
                    // The root item's label is cleared, while components below keep their relation
                    // labels.
                    instanceItem.Label = null;
                    structure.Items.Add(instanceItem);
                }

                foreach (var item in pointer.NavigationClass.Relations)
                {
                    Mapping.ContentPointer relationPointer = pointer.GetPointer(item.Name);

                    // Relations the user cannot read are skipped here. GetMetaItem checks read
                    // access again on the same pointer.
                    if (Application.Current.User.CanRead(relationPointer))
                    {
                        ObjectTreeMetaItemBase component = GetMetaItem(relationPointer);

                        if (component != null)
                        {
                            // The generic values set inside GetMetaItem are overwritten with the
                            // relation's own name, ID, label and flags. IsOptionalItem comes from
                            // whether the relation has an insert path.
                            component.Name = item.Name.ToCamelCase();
                            component.IsEntity = item.IsEntityType;
                            component.Variables = item.ContextTypeVariables;
                            component.IsPoco = item.IsPocoType;
                            component.Description = item.Description;
                            component.IsOptionalItem = item.HasInsertPath;
                            component.IsRequired = item.IsRequired;
                            component.ID = item.ID;
                            component.Label = item.Label;

                            structure.Items.Add(component);

                            // Only single related items get nested components, built from the
                            // relations of the related mapping under the relation's pointer.
                            if (item is Mapping.RelatedItem)
                            {
                                Mapping.RelatedItem relationInstance = item as Mapping.RelatedItem;
                                foreach (var rel in relationInstance.Mapping.Relations)
                                {
                                    Mapping.ContentPointer itemPointer = relationPointer.GetPointer(rel.Name);

                                    if (Application.Current.User.CanRead(itemPointer))
                                    {
                                        ObjectTreeMetaItemBase relationComponent = GetMetaItem(itemPointer);

                                        if (relationComponent != null)
                                        {

                                            // Copies the nested relation's availability condition.
                                            // It then looks up the property that condition depends
                                            // on, and if that property is conditional as well,
                                            // adds its condition too. For example, when C depends
                                            // on B and B depends on A, C carries both conditions.
                                            // A third level is not followed.
                                            if (rel.ConditionalAvailability != null)
                                            {
                                                ObjectTreeMetaPropertyAvailability availability = new ObjectTreeMetaPropertyAvailability();
                                                availability.Property = rel.ConditionalAvailability.PropertyName.ToCamelCase();
                                                availability.Mode = rel.ConditionalAvailability.Mode;
                                                availability.Value = rel.ConditionalAvailability.Value;

                                                relationComponent.Availability.Add(availability);

                                                var r = (relationInstance as Mapping.NavigatableItem).NavigateTo<Mapping.ValueItem>(rel.ConditionalAvailability.PropertyName);

                                                if (r.ConditionalAvailability != null)
                                                {
                                                    ObjectTreeMetaPropertyAvailability availability2 = new ObjectTreeMetaPropertyAvailability();
                                                    availability2.Property = r.ConditionalAvailability.PropertyName.ToCamelCase();
                                                    availability2.Mode = r.ConditionalAvailability.Mode;
                                                    availability2.Value = r.ConditionalAvailability.Value;

                                                    relationComponent.Availability.Add(availability2);
                                                }
                                            }

                                            relationComponent.Variables = rel.ContextTypeVariables;
                                            relationComponent.IsEntity = rel.IsEntityType;
                                            relationComponent.IsPoco = rel.IsPocoType;
                                            relationComponent.Description = rel.Description;
                                            relationComponent.Name = rel.Name.ToCamelCase();
                                            relationComponent.IsRequired = rel.IsRequired;
                                            // Nested components take IsOptionalItem from the outer
                                            // relation's insert path, not from their own mapping.
                                            relationComponent.IsOptionalItem = item.HasInsertPath;
                                            relationComponent.ID = relationComponent.ID;
                                            relationComponent.Label = relationComponent.Label;

                                            // Nested components are attached under their parent
                                            // component rather than to structure.Items.
                                            component.Components.Add(relationComponent);

                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return structure;
            }

            /// <summary>
            /// Builds the form for invoking a method. The parameter object comes first, added only
            /// when it has at least one property, followed by one component per relation parameter.
            /// Each relation parameter can hold nested components with chained availability, the
            /// same as in GenerateForObject.
            /// </summary>
            public static ObjectTreeMeta GenerateForMethod(Mapping.ContentPointer pointer)
            {
                // The as cast gives null when the pointer's navigation mapping is not a method
                // mapping.
                Mapping.MethodMapping method = pointer.NavigationMapping as Mapping.MethodMapping;

                ObjectTreeMeta structure = new ObjectTreeMeta();

                ObjectTreeMetaItem instanceItem = GetParameterMetaItem(pointer);

                // A parameter object without simple parameters is left out of the result entirely.
                if (instanceItem != null && instanceItem.Properties.Count > 0)
                {
                    instanceItem.Label = null;
                    structure.Items.Add(instanceItem);
                }

                // Relation parameters are not filtered by read access here. GetMetaItem still
                // returns null for unreadable pointers, and those components are skipped.
                foreach (var item in method.Relations)
                {
                    Mapping.ContentPointer relationPointer = pointer.GetPointer(item.Name);

                    ObjectTreeMetaItemBase component = GetMetaItem(relationPointer);

                    if (component != null)
                    {
                        component.Name = item.Name.ToCamelCase();
                        component.IsEntity = item.IsEntityType;
                        component.Variables = item.ContextTypeVariables;
                        component.IsPoco = item.IsPocoType;
                        component.Description = item.Description;
                        component.IsRequired = item.IsRequired;
                        component.ID = item.ID;
                        component.Label = item.Label;

                        structure.Items.Add(component);

                        if (item != null)
                        {
                            Mapping.RelatedItemParameterMapping relationInstance = item;
                            foreach (var rel in relationInstance.Mapping.Relations)
                            {
                                Mapping.ContentPointer itemPointer = relationPointer.GetPointer(rel.Name);

                                if (Application.Current.User.CanRead(itemPointer))
                                {
                                    ObjectTreeMetaItemBase relationComponent = GetMetaItem(itemPointer);

                                    if (relationComponent != null)
                                    {
                                        if (rel.ConditionalAvailability != null)
                                        {
                                            ObjectTreeMetaPropertyAvailability availability = new ObjectTreeMetaPropertyAvailability();
                                            availability.Property = rel.ConditionalAvailability.PropertyName.ToCamelCase();
                                            availability.Mode = rel.ConditionalAvailability.Mode;
                                            availability.Value = rel.ConditionalAvailability.Value;

                                            relationComponent.Availability.Add(availability);

                                            var r = (relationInstance as Mapping.NavigatableItem).NavigateTo<Mapping.ValueItem>(rel.ConditionalAvailability.PropertyName);

                                            if (r.ConditionalAvailability != null)
                                            {
                                                ObjectTreeMetaPropertyAvailability availability2 = new ObjectTreeMetaPropertyAvailability();
                                                availability2.Property = r.ConditionalAvailability.PropertyName.ToCamelCase();
                                                availability2.Mode = r.ConditionalAvailability.Mode;
                                                availability2.Value = r.ConditionalAvailability.Value;

                                                relationComponent.Availability.Add(availability2);
                                            }
                                        }

                                        relationComponent.Variables = rel.ContextTypeVariables;
                                        relationComponent.IsEntity = rel.IsEntityType;
                                        relationComponent.IsPoco = rel.IsPocoType;
                                        relationComponent.Description = rel.Description;
                                        relationComponent.Name = rel.Name.ToCamelCase();
                                        relationComponent.IsRequired = rel.IsRequired;
                                        relationComponent.ID = relationComponent.ID;
                                        relationComponent.Label = relationComponent.Label;

                                        component.Components.Add(relationComponent);

                                    }
                                }
                            }
                        }
                    }
                }

                return structure;
            }

            /// <summary>
            /// Goes straight to the single-object builder with no read check at this level. The
            /// result is null when no property passes the per-property checks.
            /// </summary>
            public static ObjectTreeMetaItem GenerateForComponent(Mapping.ContentPointer pointer)
            {
                return GetMetaItemSingle(pointer);
            }

            /// <summary>
            /// Central dispatch. It returns null when the user cannot read the pointer, and
            /// otherwise picks the collection or the single-object builder by pointer kind. Either
            /// builder can still return null.
            /// </summary>
            private static ObjectTreeMetaItemBase GetMetaItem(Mapping.ContentPointer pointer)
            {
                if (Application.Current.User.CanRead(pointer))
                {
                    if (pointer.IsCollectionPointer)
                    {
                        return GetMetaItemCollection(pointer);
                    }
                    else
                    {
                        return GetMetaItemSingle(pointer);
                    }
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Has the same read check and dispatch as GetMetaItem.
            /// </summary>
            private static ObjectTreeMetaItemBase GetParameterRelationMetaItem(Mapping.ContentPointer pointer)
            {
                if (Application.Current.User.CanRead(pointer))
                {
                    if (pointer.IsCollectionPointer)
                    {
                        return GetMetaItemCollection(pointer);
                    }
                    else
                    {
                        return GetMetaItemSingle(pointer);
                    }
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Builds a collection node only when the web application has a widget for this
            /// pointer, and returns null otherwise. List validation comes from the collection
            /// mapping, and a validation expression is added as a rule only when it is non-empty.
            /// </summary>
            private static ObjectTreeMetaItemBase GetMetaItemCollection(Mapping.ContentPointer pointer)
            {
                LANVAROWebApplication wa = Application.Current.ResolveModule<LANVAROWebApplication>();
                var mapping = (pointer.NavigationMapping as Mapping.RelatedCollectionBase);
                var widgetSetting = wa.GetWidget(pointer);

                if (widgetSetting != null)
                {
                    ObjectTreeMetaCollectionItem structure = new ObjectTreeMetaCollectionItem();
                    structure.Validation.IsRequired = mapping.IsRequired;
                    structure.Validation.MinLength = mapping.MinLength;
                    structure.Validation.MaxLength = mapping.MaxLength;

                    if (!String.IsNullOrEmpty(mapping.ValidationExpression))
                    {
                        structure.Validation.Rules.Add(new ObjectTreeMetaPropertyValidationRule(mapping.ValidationExpression, mapping.ValidationMessage));
                    }

                    structure.BindingPath = pointer.NavigationClass.Path.ToString();
                    structure.IsWritable = Application.Current.User.CanWrite(pointer);
                    structure.IsCollection = true;
                    // IsNavigatable reflects the class's CanRead setting, not a permission check
                    // for the current user.
                    structure.IsNavigatable = (pointer.NavigationClass as Mapping.NavigatableItem).CanRead;

                    // For relations to entity types, CanInsert checks the insert right on the
                    // target class, since new entities exist on their own. For other targets it
                    // checks the insert right on this collection pointer. A mapping that is not an
                    // IRelatedMapping leaves CanInsert false.
                    if (mapping is Mapping.IRelatedMapping)
                    {
                        var map = (mapping as Mapping.IRelatedMapping);

                        if (map.Mapping.IsEntityType)
                        {
                            structure.CanInsert = Application.Current.User.CanInsert(map.Mapping.GetPointer());
                        }
                        else
                        {
                            structure.CanInsert = Application.Current.User.CanInsert(pointer);
                        }
                    }

                    structure.Variables = mapping.ContextTypeVariables;
                    structure.CanSort = mapping.IsSortable;
                    structure.IsPoco = (pointer.NavigationMapping as Mapping.NavigatableItem).IsPocoType;
                    structure.IsEntity = pointer.NavigationMapping.IsEntityType;
                    structure.HandlesSubGraph = widgetSetting.HandlesSubGraph;
                    structure.Type = widgetSetting.Name;
                    structure.PresentationUrl = widgetSetting.Url;
                    // Name is left empty here. GenerateForObject and GenerateForMethod set it to
                    // the camel-cased relation name.
                    structure.Name = string.Empty;
                    structure.ID = pointer.NavigationMapping.ID;
                    structure.Description = pointer.NavigationMapping.Description;
                    structure.Label = pointer.NavigationMapping.Label;
                    return structure;
                }

                return null;

            }

            /// <summary>
            /// Builds a single-object node with the widget chosen for the class's content type.
            /// Every property goes through GetMetaItemProperty, which drops unreadable and
            /// BeginWith ones. When none remain, the result is null, so a class that has only
            /// relations produces no node.
            /// </summary>
            private static ObjectTreeMetaItem GetMetaItemSingle(Mapping.ContentPointer pointer)
            {
                LANVAROWebApplication wa = Application.Current.ResolveModule<LANVAROWebApplication>();
                var widgetSetting = wa.GetSingleWidget(pointer.NavigationClass.ContentType);

                ObjectTreeMetaItem structure = new ObjectTreeMetaItem();

                structure.Variables = pointer.NavigationClass.ContextTypeVariables;
                // CanInsert here means the class is persistent, not that the user has an insert
                // right.
                structure.CanInsert = (pointer.NavigationClass as Mapping.NavigatableItem).IsPersistent;

                structure.IsPoco = pointer.NavigationMapping.IsPocoType;
                structure.IsEntity = pointer.NavigationMapping.IsEntityType;

                structure.IsWritable = Application.Current.User.CanWrite(pointer);
                structure.HandlesSubGraph = widgetSetting.HandlesSubGraph;
                structure.Type = widgetSetting.Name;
                structure.PresentationUrl = widgetSetting.Url;

                structure.Name = string.Empty;
                structure.ID = pointer.NavigationMapping.ID;
                structure.Description = pointer.NavigationMapping.Description;
                structure.Label = pointer.NavigationMapping.Label;

                foreach (var item in pointer.NavigationClass.Properties)
                {
                    ObjectTreeMetaProperty property = GetMetaItemProperty(pointer, item);

                    if (property != null)
                    {
                        structure.Properties.Add(property);
                    }
                }

                if (structure.Properties.Count > 0)
                {
                    return structure;
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Returns null when the user cannot read the property or its pointer is of mapping
            /// type BeginWith. Otherwise it builds one of three shapes: a relation becomes
            /// "dynamicenum" bound to the related class, an enum becomes "enum" with its values,
            /// and anything else gets its lowercased type name. All three then receive the common
            /// fields, validation, availability and a per-property write right.
            /// </summary>
            private static ObjectTreeMetaProperty GetMetaItemProperty(Mapping.ContentPointer pointer, Mapping.Property item)
            {
                LANVAROWebApplication wa = Application.Current.ResolveModule<LANVAROWebApplication>();
                Mapping.ContentPointer itemPointer = pointer.GetPointer(item.Name);

                if (Application.Current.User.CanRead(itemPointer) && itemPointer.MappingType != Mapping.MappingType.BeginWith)
                {
                    ObjectTreeMetaProperty property = null;

                    if (item is Mapping.IRelatedMapping)
                    {
                        Mapping.IRelatedMapping relation = (item as Mapping.IRelatedMapping);

                        // Insert and navigation rights are checked against the related class's
                        // pointer, not the property pointer.
                        property = new ObjectTreeMetaDynamicEnumProperty
                        {
                            ResourceUrl = wa.GetComplexTypeInputControl(item.ContextType),
                            BindingPath = relation.Mapping.Path.ToString(),
                            CanInsert = Application.Current.User.CanInsert((relation.Mapping as Mapping.NavigatableItem).GetPointer()),
                            IsSearchable = relation.Mapping.IsSearchable,
                            IsNavigatable = Application.Current.User.CanRead((relation.Mapping as Mapping.NavigatableItem).GetPointer())
                        };

                        property.Type = "dynamicenum";

                        if (!string.IsNullOrEmpty(item.ContextType) && wa.HasComplexInputControl(item.ContextType))
                        {
                            property.Format = item.ContextType.ToLower();
                        }
                    }
                    else if (item is Mapping.EnumProperty)
                    {
                        Mapping.EnumProperty source = (item as Mapping.EnumProperty);

                        ObjectTreeMetaEnumProperty enm = new ObjectTreeMetaEnumProperty();
                        // The input control is looked up for the general Enum type. Format is set
                        // when either the Enum control or the content-type control exists. Both
                        // checks write the same lowercased context type, so the second only
                        // matters when the first fails.
                        enm.ResourceUrl = wa.GetPrimaryTypeInputControl(typeof(Enum), item.ContextType);

                        if (!String.IsNullOrEmpty(item.ContextType) && wa.HasPrimaryInputControl(typeof(Enum), item.ContextType))
                        {
                            enm.Format = item.ContextType.ToLower();
                        }

                        foreach (var i in source.Values)
                        {
                            ObjectTreeMetaEnumValue v = new ObjectTreeMetaEnumValue();
                            v.ID = i.Key;
                            v.Label = i.Value;
                            enm.Values.Add(v);
                        }
                        if (!String.IsNullOrEmpty(item.ContextType) && wa.HasPrimaryInputControl(item.ContentType, item.ContextType))
                        {
                            enm.Format = item.ContextType.ToLower();
                        }
                        // The default is the integer 0 whatever keys the enum values have.
                        enm.DefaultValue = 0;

                        property = enm;
                        property.Type = "enum";
                    }
                    else
                    {
                        property = new ObjectTreeMetaProperty();
                        property.ResourceUrl = wa.GetPrimaryTypeInputControl(item.ContentType, item.ContextType);
                        property.Type = item.ContentType.Name.ToLower();

                        if (!string.IsNullOrEmpty(item.ContextType) && wa.HasPrimaryInputControl(item.ContentType, item.ContextType))
                        {
                            property.Format = item.ContextType.ToLower();
                        }

                        // For value types, Activator.CreateInstance gives the type's default: 0
                        // for numbers, false for bool, DateTime.MinValue for dates. Reference
                        // types keep a null default.
                        if (item.Type.IsValueType)
                        {
                            property.DefaultValue = Activator.CreateInstance(item.Type);
                        }
                    }

                    property.ID = item.ID;
                    property.Name = item.Name.ToCamelCase();
                    property.Label = item.Label;
                    property.Variables = item.ContextTypeVariables;
                    property.Example = item.Example;
                    property.Description = item.Description;
                    property.IsRequired = item.IsRequired;

                    // Only positive limits are copied, so the validation MaxLength stays 0 (no
                    // limit) otherwise.
                    if (item.MaxLength > 0)
                    {
                        property.Validation.MaxLength = item.MaxLength;
                    }

                    if (!String.IsNullOrEmpty(item.ValidationExpression))
                    {
                        property.Validation.Rules.Add(new ObjectTreeMetaPropertyValidationRule(item.ValidationExpression, item.ValidationMessage));
                    }

                    // A property carries at most one availability condition, set directly on its
                    // pre-created Availability object.
                    if (item.ConditionalAvailability != null)
                    {
                        property.Availability.Property = item.ConditionalAvailability.PropertyName.ToCamelCase();
                        property.Availability.Mode = item.ConditionalAvailability.Mode;
                        property.Availability.Value = item.ConditionalAvailability.Value;
                    }

                    // The write right is checked per property pointer, so one object can mix
                    // editable and read-only fields.
                    property.IsWritable = Application.Current.User.CanWrite(itemPointer);

                    return property;
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Builds the parameter object of a method, and only when a widget exists for the
            /// method pointer. Every simple parameter whose pointer is not BeginWith is added, with
            /// no read check. Each one is marked writable, and its Format is set whenever a context
            /// type is given, whatever input controls exist.
            /// </summary>
            private static ObjectTreeMetaItem GetParameterMetaItem(Mapping.ContentPointer pointer)
            {
                LANVAROWebApplication wa = Application.Current.ResolveModule<LANVAROWebApplication>();
                var mapping = (pointer.NavigationMapping as Mapping.MethodMapping);
                var widgetSetting = wa.GetWidget(pointer);

                if (widgetSetting != null)
                {
                    var structure = new ObjectTreeMetaItem();

                    structure.Type = widgetSetting.Name;
                    structure.HandlesSubGraph = widgetSetting.HandlesSubGraph;
                    structure.Description = mapping.Description;
                    structure.PresentationUrl = widgetSetting.Url;
                    structure.ID = mapping.ID;
                    structure.Name = string.Empty;
                    structure.Description = pointer.NavigationMapping.Description;
                    structure.Label = mapping.Label;

                    // The foreach casts every element to PropertyParameterMapping. An element of
                    // another type would throw InvalidCastException.
                    foreach (Mapping.PropertyParameterMapping item in mapping.Properties)
                    {
                        Mapping.ContentPointer itemPointer = pointer.GetPointer(item.Name);

                        if (itemPointer.MappingType != Mapping.MappingType.BeginWith)
                        {
                            ObjectTreeMetaProperty property = null;

                            // Relation parameters become "dynamicenum" entries with binding path
                            // and searchability, but unlike GetMetaItemProperty, no insert or
                            // navigation rights are set.
                            if (item is Mapping.IRelatedMapping)
                            {
                                var relation = item as Mapping.IRelatedMapping;

                                property = new ObjectTreeMetaDynamicEnumProperty();
                                property.ResourceUrl = wa.GetComplexTypeInputControl(item.ContextType);
                                (property as ObjectTreeMetaDynamicEnumProperty).BindingPath = relation.Mapping.Path.ToString();
                                (property as ObjectTreeMetaDynamicEnumProperty).IsSearchable = relation.Mapping.IsSearchable;
                                property.Type = "dynamicenum";
                            }
                            else if (item is Mapping.EnumParameterMapping)
                            {
                                var source = item as Mapping.EnumParameterMapping;

                                var enm = new ObjectTreeMetaEnumProperty();
                                enm.ResourceUrl = wa.GetPrimaryTypeInputControl(typeof(Enum), item.ContextType);

                                if (!String.IsNullOrEmpty(item.ContextType) && wa.HasPrimaryInputControl(typeof(Enum), item.ContextType))
                                {
                                    enm.Format = item.ContextType.ToLower();
                                }

                                // Enum parameter values come from GetValues() rather than a Values
                                // property, and no DefaultValue is set for them.
                                foreach (var i in source.GetValues())
                                {
                                    ObjectTreeMetaEnumValue val = new ObjectTreeMetaEnumValue();
                                    val.ID = i.Key;
                                    val.Label = i.Value;
                                    enm.Values.Add(val);
                                }

                                property = enm;
                                property.Type = "enum";
                            }
                            else
                            {
                                property = new ObjectTreeMetaProperty();
                                property.ResourceUrl = wa.GetPrimaryTypeInputControl(item.ContentType, item.ContextType);
                                property.Type = item.ContentType.Name.ToLower();
                            }

                            property.ID = item.ID;
                            property.Name = item.Name.ToCamelCase();
                            property.Variables = item.ContextTypeVariables;
                            property.Label = item.Label;
                            property.Example = item.Example;
                            property.Description = item.Description;

                            // Overwrites any Format chosen above, so for parameters a non-empty
                            // context type always ends up as the lowercased format.
                            if (!string.IsNullOrEmpty(item.ContextType))
                            {
                                property.Format = item.ContextType.ToLower();
                            }

                            property.IsRequired = item.IsRequired;

                            if (!String.IsNullOrEmpty(item.ValidationExpression))
                            {
                                property.Validation.Rules.Add(new ObjectTreeMetaPropertyValidationRule(item.ValidationExpression, item.ValidationMessage));
                            }

                            if (item.ConditionalAvailability != null)
                            {
                                property.Availability.Property = item.ConditionalAvailability.PropertyName.ToCamelCase();
                                property.Availability.Mode = item.ConditionalAvailability.Mode;
                                property.Availability.Value = item.ConditionalAvailability.Value;
                            }

                            // Parameters are always editable because they are input to the method
                            // call.
                            property.IsWritable = true;

                            structure.Properties.Add(property);
                        }
                    }

                    return structure;

                }
                else
                {
                    return null;
                }
            }

            public List<ObjectTreeMetaItemBase> Items { get; set; }
        }

        /// <summary>
        /// One enum choice in the flat Property shape: the key as ID and the display label.
        /// </summary>
        public class PropertyValue
        {
            public PropertyValue(int id, string label)
            {
                ID = id;
                Label = label;
            }
            public int ID { get; set; }
            public string Label { get; set; }
        }

        /// <summary>
        /// Flat description of one readable field, as returned by GetProperties. Values is filled
        /// only for enums. IsComplex and IsComplexStored are set only for relations.
        /// </summary>
        public class Property
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string Type { get; set; }
            public List<PropertyValue> Values { get; set; }
            public Mapping.MappingType ObjectType { get; set; }
            public string Format { get; set; }
            public bool IsQueryable { get; set; }
            public bool IsCollection { get; set; }
            public bool IsComplexStored { get; set; }
            public bool IsComplex { get; set; }
            public string Label { get; set; }
        }

        /// <summary>
        /// Every new instance gets a fresh Guid, so IDs differ between calls even for the same
        /// class.
        /// </summary>
        public class DerivedClass
        {
            public DerivedClass()
            {
                ID = Guid.NewGuid();
            }
            public Guid ID { get; set; }
            public string Path { get; set; }
            public string Label { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// IsValid starts true, so any context where no instance is validated reports a valid view.
        /// </summary>
        public class ViewSettings
        {
            public ViewSettings()
            {
                IsValid = true;
            }

            public string ResourceUrl { get; set; }
            public string Name { get; set; }
            public int ID { get; set; }
            public bool IsValid { get; set; }
            public bool CanAddNewItems { get; set; }
            public bool CanAddExistingItems { get; set; }
        }

        public class ViewItemSettings
        {
            public string Name { get; set; }
            public string Url { get; set; }
        }

        /// <summary>
        /// Shared base for Method and Environment. Both builders set ID to a position in their
        /// list.
        /// </summary>
        public class ModelItem
        {
            public int ID { get; set; }
            public string Label { get; set; }
            public string Path { get; set; }
            public bool Disabled { get; set; }
            public string Tooltip { get; set; }
            public string Icon { get; set; }
        }

        /// <summary>
        /// Path receives the exporter's full child pointer string, not just the exporter name. The
        /// Guid is new on each construction.
        /// </summary>
        public class CustomExporter
        {
            public CustomExporter(string name, string label)
            {
                ID = Guid.NewGuid();
                Path = name;
                Label = label;
            }

            public Guid ID { get; set; }

            public string Path { get; set; }
            public string Label { get; set; }
        }

        /// <summary>
        /// A start and end date with an optional channel.
        /// </summary>
        public class ReportRangeConfiguration
        {
            public DateTime Start { get; set; }

            public DateTime End { get; set; }

            public Guid? Channel { get; set; }
        }

        public class ReportChannelItem
        {
            public ReportChannelItem()
            {

            }

            public ReportChannelItem(string name, string label)
            {
                Name = name;
                Label = label;
            }

            public string Name { get; set; }

            public string Label { get; set; }
        }

        /// <summary>
        /// A labeled date range. The static presets compute inclusive ranges of whole days from
        /// Application.Current.LocalDateTime at the moment each property is read.
        /// </summary>
        public class ReportPreDateSelection
        {
            public ReportPreDateSelection()
            {

            }

            public ReportPreDateSelection(DateTime start, DateTime end, string label)
            {
                Start = start;
                End = end;
                Label = label;
            }

            public static ReportPreDateSelection Past7Days
            {
                get
                {
                    DateTime local = Application.Current.LocalDateTime;
                    // Going back six days makes seven days including today. For example, on 10
                    // March the range runs from 4 March to 10 March.
                    DateTime start = local.Date.AddDays(-6);
                    DateTime end = local.Date;

                    return new ReportPreDateSelection(start, end, UITranslations.Past7Days);
                }
            }

            public static ReportPreDateSelection Past30Days
            {
                get
                {
                    DateTime local = Application.Current.LocalDateTime;
                    // Twenty-nine days back plus today gives thirty days.
                    DateTime start = local.Date.AddDays(-29);
                    DateTime end = local.Date;

                    return new ReportPreDateSelection(start, end, UITranslations.Past30Days);
                }
            }

            public static ReportPreDateSelection Past90Days
            {
                get
                {
                    DateTime local = Application.Current.LocalDateTime;
                    // Eighty-nine days back plus today gives ninety days.
                    DateTime start = local.Date.AddDays(-89);
                    DateTime end = local.Date;

                    return new ReportPreDateSelection(start, end, UITranslations.Past90Days);
                }
            }

            public static ReportPreDateSelection Past365Days
            {
                get
                {
                    DateTime local = Application.Current.LocalDateTime;
                    // Three hundred sixty-four days back plus today gives 365 days.
                    DateTime start = local.Date.AddDays(-364);
                    DateTime end = local.Date;

                    return new ReportPreDateSelection(start, end, UITranslations.Past365Days);
                }
            }

            public static ReportPreDateSelection Q1
            {
                get
                {
                    DateTime local = Application.Current.LocalDateTime;

                    // The most recent Q1 that has ended. On 15 Feb 2024 the quarter end of 31 Mar
                    // 2024 is still ahead, so the range shifts to 1 Jan–31 Mar 2023. On 31 Mar the
                    // end equals today and the current year is kept. The label uses the year of
                    // the chosen start.
                    DateTime start = new DateTime(local.Year, 1, 1);
                    DateTime end = start.AddMonths(3).AddDays(-1);

                    if (end.Date > local.Date)
                    {
                        start = start.AddYears(-1);
                        end = end.AddYears(-1);
                    }

                    return new ReportPreDateSelection(start, end, string.Format(UITranslations.Q1, start.Year));
                }
            }

            public static ReportPreDateSelection Q2
            {
                get
                {
                    DateTime local = Application.Current.LocalDateTime;

                    // April 1 to June 30 of the current year, or of the previous year when 30 June
                    // has not yet been reached. For example, on 1 May 2024 the range is Q2 2023.
                    DateTime start = new DateTime(local.Year, 1, 1).AddMonths(3);
                    DateTime end = start.AddMonths(3).AddDays(-1);

                    if (end.Date > local.Date)
                    {
                        start = start.AddYears(-1);
                        end = end.AddYears(-1);
                    }

                    return new ReportPreDateSelection(start, end, string.Format(UITranslations.Q2, start.Year));
                }
            }

            public static ReportPreDateSelection Q3
            {
                get
                {
                    DateTime local = Application.Current.LocalDateTime;

                    // July 1 to September 30, shifted back one year until September 30 of the
                    // current year is reached.
                    DateTime start = new DateTime(local.Year, 1, 1).AddMonths(6);
                    DateTime end = start.AddMonths(3).AddDays(-1);

                    if (end.Date > local.Date)
                    {
                        start = start.AddYears(-1);
                        end = end.AddYears(-1);
                    }

                    return new ReportPreDateSelection(start, end, string.Format(UITranslations.Q3, start.Year));
                }
            }

            public static ReportPreDateSelection Q4
            {
                get
                {
                    DateTime local = Application.Current.LocalDateTime;

                    // October 1 to December 31. Because the end is the last day of the year, the
                    // previous year's Q4 is shown on every day except December 31.
                    DateTime start = new DateTime(local.Year, 1, 1).AddMonths(9);
                    DateTime end = start.AddMonths(3).AddDays(-1);

                    if (end.Date > local.Date)
                    {
                        start = start.AddYears(-1);
                        end = end.AddYears(-1);
                    }

                    return new ReportPreDateSelection(start, end, string.Format(UITranslations.Q4, start.Year));
                }
            }

            public static ReportPreDateSelection LastMonth
            {
                get
                {
                    DateTime local = Application.Current.LocalDateTime;
                    // First day of the current month moved back one month, which crosses into the
                    // previous year in January. For example, on 15 Jan 2024 the range is 1 Dec
                    // 2023 to 31 Dec 2023.
                    DateTime start = new DateTime(local.Year, local.Month, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(-1);
                    DateTime end = start.AddMonths(1).AddDays(-1);

                    return new ReportPreDateSelection(start, end, UITranslations.LastMonth);
                }
            }

            public static ReportPreDateSelection Last12Months
            {
                get
                {
                    DateTime local = Application.Current.LocalDateTime;
                    // The twelve full months before the current month. For example, on 15 Mar 2024
                    // the range is 1 Mar 2023 to 29 Feb 2024. AddDays(-1) lands on the real last
                    // day, including leap years.
                    DateTime start = new DateTime(local.Year, local.Month, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(-12);
                    DateTime end = start.AddMonths(12).AddDays(-1);

                    return new ReportPreDateSelection(start, end, UITranslations.Last12Months);
                }
            }

            public static ReportPreDateSelection YearToDate
            {
                get
                {
                    DateTime local = Application.Current.LocalDateTime;
                    // From January 1 of the current year through today.
                    DateTime start = new DateTime(local.Year, 1, 1);
                    DateTime end = local.Date;

                    return new ReportPreDateSelection(start, end, UITranslations.YearToDate);
                }
            }

            public static ReportPreDateSelection LastYear
            {
                get
                {
                    DateTime local = Application.Current.LocalDateTime;
                    // January 1 to December 31 of the previous calendar year.
                    DateTime start = new DateTime(local.Year - 1, 1, 1);
                    DateTime end = start.AddYears(1).AddDays(-1);

                    return new ReportPreDateSelection(start, end, UITranslations.LastYear);
                }
            }

            public static ReportPreDateSelection MonthToDate
            {
                get
                {
                    DateTime local = Application.Current.LocalDateTime;
                    // From the first day of the current month through today. On the first of a
                    // month, start and end are the same day.
                    DateTime start = new DateTime(local.Year, local.Month, 1, 0, 0, 0, DateTimeKind.Utc);
                    DateTime end = local.Date;

                    return new ReportPreDateSelection(start, end, UITranslations.MonthToDate);
                }
            }

            public string Label { get; set; }

            public DateTime Start { get; set; }

            public DateTime End { get; set; }
        }

        /// <summary>
        /// Both lists start empty. In this class only DateSelection is filled, by the context
        /// builders.
        /// </summary>
        public class ReportConfiguration
        {
            public ReportConfiguration()
            {
                Channels = new List<ReportChannelItem>();
                DateSelection = new List<ReportPreDateSelection>();
            }

            public List<ReportPreDateSelection> DateSelection { get; set; }

            public List<ReportChannelItem> Channels { get; set; }
        }

        /// <summary>
        /// The constructor creates every collection plus View and Reporting, so the builders can
        /// add without null checks. Boolean flags default to false, and a right is granted only
        /// where a builder sets it.
        /// </summary>
        public class EnvironmentContext
        {
            public EnvironmentContext()
            {
                Environments = new List<Environment>();
                View = new ViewSettings();
                Methods = new List<Method>();
                Apps = new List<ConnectedApp>();
                DerivedClasses = new List<DerivedClass>();
                Exporters = new List<CustomExporter>();
                Reporting = new ReportConfiguration();
            }

            public ReportConfiguration Reporting { get; set; }
            /// <summary>
            /// Path of the module the content belongs to. It stays null when neither the mapping
            /// nor any of its base types is a module.
            /// </summary>
            public string EnvironmentPath { get; set; }

            /// <summary>
            /// Indicates if the entity has a timeline entity or hat timeline components.
            /// </summary>
            public bool HasTimeline { get; set; }

            public bool CanCommentToTimeline { get; set; }

            public bool IsSettings { get; set; }

            /// <summary>
            /// 0 for the root context. For a path context it is the hash of the pointer text.
            /// </summary>
            public int ID { get; set; }

            public string Label { get; set; }

            public string EntityLabel { get; set; }

            public string Icon { get; set; }

            public string PreviewUrl { get; set; }

            /// <summary>
            /// Set only for entity or poco instances implementing IStatusContainer, and only when
            /// the pointer has no navigation path.
            /// </summary>
            public EntityStatus Status { get; set; }

            public List<CustomExporter> Exporters { get; set; }

            public List<DerivedClass> DerivedClasses { get; set; }

            public ViewSettings View { get; set; }
            public List<Environment> Environments { get; set; }
            public List<ConnectedApp> Apps { get; set; }
            public List<Method> Methods { get; set; }

            public bool HasStatistics { get; set; }

            public bool HasAnalyticsProvider { get; set; }

            public bool CanExport { get; set; }

            public bool CanCustomExport { get; set; }

            public bool CanImport { get; set; }

            public bool CanInsert { get; set; }

            public bool CanArchive { get; set; }

            public bool CanUnArchive { get; set; }

            public bool CanDelete { get; set; }

            public bool CanSave { get; set; }

            public bool IsInserting { get; set; }
            public bool IsInstanceContext { get; set; }
            public string Path { get; set; }
        }

        /// <summary>
        /// Path and label of a derived class, as returned by GetDerivedTypes, in which paths keep
        /// their original case.
        /// </summary>
        public class ClassInformation
        {
            public string Path { get; set; }

            public string Label { get; set; }
        }

        /// <summary>
        /// Path is either the pointer produced by the app's path finder or the current instance
        /// pointer.
        /// </summary>
        public class ConnectedApp
        {
            public string Label { get; set; }

            public string Icon { get; set; }

            public string Path { get; set; }

            public string ResourceUrl { get; set; }
        }

        public class Method : ModelItem
        {
            public bool IsBinary { get; set; }
            public string GroupName { get; set; }

            public string ConfirmMessage { get; set; }

            public string InvokedMessage { get; set; }
        }

        /// <summary>
        /// Filter holds the first sub-selection name the user has for the module, or null.
        /// </summary>
        public class Environment : ModelItem
        {
            public string Filter { get; set; }
            public string Module { get; set; }
            public string SubModule { get; set; }
        }
    }
}
