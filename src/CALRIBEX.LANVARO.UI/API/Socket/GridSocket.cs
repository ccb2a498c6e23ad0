/*
 * Serves grid and table views: it turns query results into TabularItem rows, describes a grid's
 * columns and capabilities, and runs a search across classes. Load, LoadMultiple, Query and
 * QueryAll all pass items to GetItem with the class's default output columns. Options builds
 * column metadata from the same column list with the same read filter, so AdditionalColumns names
 * match the keys of each row's Properties. GlobalQuery reuses Query for each searchable class.
 */
using System;
using System.Linq;
using Dynamic = System.Dynamic;
using System.Collections.Generic;
using System.Collections;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Mapping;
using System.Security;
using System.Dynamic;

namespace CALRIBEX.LANVARO.UI.API.Socket
{
    public class GridSocket
    {
        /// <summary>
        /// Identity fields depend on the interfaces the instance implements. Entities get an ID, a
        /// path and an icon from the mapping of their store type, while pocos get an ID and a path
        /// but no icon. Status, preview URL and a thumbnail from GetImage(80, 80) are added only
        /// for the matching container interfaces. Properties is always a fresh expando, which stays
        /// empty when columns is null.
        /// </summary>
        private TabularItem GetItem(ContentPointer pointer, object instance, IEnumerable<Path> columns)
        {
            TabularItem result = new TabularItem();
            IDictionary<string, object> newColumns;
            if (instance is IEntity)
            {
                var model = instance as IEntity;
                var mapping = EntityStore.GetStoreType(model.GetType()).GetMapping();
                result.ID = model.ID;
                result.Icon = mapping.GetArtWork(instance);
                result.Path = model.GetPointer().ToString();
            }
            if (instance is IPoco)
            {
                var model = instance as IPoco;
                result.ID = model.ID;
                result.Path = model.GetPointer().ToString();
            }
            if (instance != null)
            {
                result.Label = instance.ToString();
            }
            if (instance is IStatusContainer)
            {
                var statusContainer = instance as IStatusContainer;
                result.Status = statusContainer.GetStatus();
            }
            if (instance is IUrlContainer)
            {
                var urlContainer = instance as IUrlContainer;
                result.PreviewUrl = urlContainer.GetUrl();
            }
            if (instance is IImageContainer)
            {
                var imageContainer = instance as IImageContainer;
                result.Thumbnail = imageContainer.GetImage(80, 80);
            }
            newColumns = new System.Dynamic.ExpandoObject();
            result.Properties = newColumns;
            if(columns != null)
            {
                foreach (Path column in columns)
                {
                    // Each column is checked against its sub-pointer for the current user, and
                    // unreadable columns are left out. Values are stored as strings under the
                    // camel-cased column path.
                    if (Application.Current.User.CanRead(pointer.GetPointer(column)))
                    {
                        string value =  pointer.NavigationClass.GetStringValue(instance, column);
                        newColumns.Add(column.ToString().ToCamelCase(), value);
                    }
                }
            }
            return result;
        }

        public class QuickFilter
        {
            public string Name { get; set; }
            public string Label { get; set; }
            public string Type { get; set; }
        }


        public class TabularMetaColumn
        {
            public string Name { get; set; }
            public string Label { get; set; }
            public string Type { get; set; }
        }

        public class SubSelection
        {
            public SubSelection(string name, string label)
            {
                this.Name = name;
                this.Label = label;
            }

            public string Label { get; set; }
            public string Name { get; set; }
        }

        public class TabularMeta
        {
            public TabularMeta()
            {
                this.AdditionalColumns = new List<TabularMetaColumn>();
            }

            public List<SubSelection> SubSelections { get; set; }

            public bool IsNavigatable { get; set; }

            public bool IsSortable { get; set; }

            public bool IsSearchable { get; set; }

            public bool HasImage { get; set; }

            public bool HasStatus { get; set; }

            public bool HasPreviewUrl { get; set; }

            public string Label { get; set; }

            public List<TabularMetaColumn> AdditionalColumns { get; set; }
        }

        public class TabularItem
        {
            public dynamic Properties { get; set; }

            public EntityStatus Status { get; set; }

            public string PreviewUrl { get; set; }

            /// <summary>
            /// Nullable because rows for objects that are neither entities nor pocos carry no ID.
            /// </summary>
            public Guid? ID { get; set; }


            public int Index { get; set; }

            public string Label { get; set; }

            public string Icon { get; set; }

            public byte[] Thumbnail { get; set; }

            public string Path { get; set; }
        }

        public class GlobalSearchResult
        {
            public GlobalSearchResult()
            {
                this.Results = new List<GlobalResultItem>();
            }

            public bool HasResults { get; set; }
            public List<GlobalResultItem> Results { get; set; }
        }

        /// <summary>
        /// Each class marked for global search and not abstract is queried with the search string
        /// as a quick search and Take set to 4, and only classes with hits are added. A null or
        /// empty search returns an empty result with HasResults false and runs no query.
        /// </summary>
        public GlobalSearchResult GlobalQuery(string searchString)
        {
            QuerySettings settings = new QuerySettings();
            settings.QuickSearchString = searchString;
            settings.Take = 4;
            GlobalSearchResult globalSearchResult = new GlobalSearchResult();
            if (!string.IsNullOrEmpty(searchString))
            {
                var globalSearchContainers = Application.Current.Mapping.Model.GetModel(true).Where(i => i.GlobalSearch && !i.IsAbstract);
                foreach (Class mapping in globalSearchContainers)
                {
                    var result = Query(mapping.Path.ToString(), settings);
                    if (result.Count() > 0)
                    {
                        globalSearchResult.HasResults = true;
                        GlobalResultItem globalResultItem = new GlobalResultItem();
                        globalResultItem.Path = mapping.Path.ToString();
                        globalResultItem.Label = mapping.ModuleItem.Label;
                        // The module item's label is used when it is set; otherwise the class
                        // label is the fallback.
                        if(string.IsNullOrEmpty(globalResultItem.Label))
                        {
                            globalResultItem.Label = mapping.Label;
                        }
                        globalResultItem.Items = result;
                        globalSearchResult.Results.Add(globalResultItem);
                    }
                }
            }
            return globalSearchResult;
        }


        public class GlobalResultItem
        {
            public string Label { get; set; }

            public string Path { get; set; }
            public IEnumerable<TabularItem> Items { get; set; }
        }

        /// <summary>
        /// Columns come from the class at path, while each read check uses the loaded entity's own
        /// pointer. Output order follows ids.
        /// </summary>
        public IEnumerable<TabularItem> LoadMultiple(string path, List<Guid> ids)
        {
            ContentPointer pointer = ContentPointer.Parse(path);
            List<TabularItem> result = new List<TabularItem>();
            var columns = pointer.NavigationClass.GetDefaultOutput();
            foreach (Guid id in ids)
            {
                var item = EntityStore.Load(id);
                Application.Current.User.EnsureCanRead(item.GetPointer());
                TabularItem tableItem = GetItem(pointer, item, columns);
                result.Add(tableItem);
            }
            return result;
        }

        public IEnumerable<TabularItem> QueryAll(string path, QuerySettings query)
        {
            ContentPointer pointer = ContentPointer.Parse(path);
            var result = SecuredEntityStore.QueryAll(pointer, query);

            List<TabularItem> resultItems = new List<TabularItem>();

            var columns = pointer.NavigationClass.GetDefaultOutput();
            // Each result is cast to IEntity, so QueryAll needs entity results. Query below
            // iterates over object and also accepts pocos.
            foreach (IEntity item in result)
            {
                TabularItem tableItem = GetItem(pointer, item, columns);
                resultItems.Add(tableItem);

            }
            return resultItems;
        }

        public IEnumerable<TabularItem> Query(string path, QuerySettings settings)
        {
            ContentPointer pointer = ContentPointer.Parse(path);

            var result = SecuredEntityStore.Query(pointer, settings);

            List<TabularItem> resultItems = new List<TabularItem>();

            var columns = pointer.NavigationClass.GetDefaultOutput();
            foreach (object item in result)
            {
                TabularItem tableItem = GetItem(pointer, item, columns);
                resultItems.Add(tableItem);

            }
            return resultItems;

        }

        public TabularItem Load(string path)
        {
            ContentPointer pointer = ContentPointer.Parse(path);
            Application.Current.User.EnsureCanRead(pointer);
            var columns = pointer.NavigationClass.GetDefaultOutput();
            // Poco classes are loaded from PocoStore with their content type, and everything else
            // is loaded as an entity by identifier.
            if (pointer.NavigationClass.IsPocoType)
            {
                var poco = PocoStore.Load(pointer.Identifier, pointer.NavigationClass.ContentType);
                return GetItem(pointer, poco, columns);
            }
            else
            {
                var instance = EntityStore.Load(pointer.Identifier);
                return GetItem(pointer, instance, columns);
            }
        }

        public int CountAll(string path, QuerySettings settings)
        {
            return SecuredEntityStore.CountAll(ContentPointer.Parse(path), settings);
        }

        public int Count(string path, QuerySettings settings)
        {
            return SecuredEntityStore.Count(ContentPointer.Parse(path), settings);
        }

        public TabularMeta Options(string path)
        {
            ContentPointer pointer = ContentPointer.Parse(path);
            Application.Current.User.EnsureCanRead(pointer);
            TabularMeta result = new TabularMeta();
            // Sorting is only reported for related-collection pointers; other grids leave
            // IsSortable false.
            if (pointer.NavigationMappingIs<RelatedCollection>())
            {
                var mapping = pointer.NavigationMappingAs<RelatedCollection>();
                result.IsSortable = mapping.IsSortable;
            }

            // SubSelections is always a list, which stays empty when the user has no selections.
            result.SubSelections = new List<SubSelection>();
            var selections = Application.Current.User.GetSubSelections(pointer);
            if (selections != null)
            {
                foreach (var selection in selections)
                {
                    result.SubSelections.Add(new SubSelection(selection.Name, selection.Label));
                }
            }

            result.Label = pointer.NavigationClass.Label;
            result.HasStatus = pointer.NavigationClass.Type.Inherits<IStatusContainer>();
            result.HasPreviewUrl = pointer.NavigationClass.Type.Inherits<IUrlContainer>();
            // An image is advertised when the type supplies images or when the class has artwork
            // set.
            result.HasImage =
                pointer.NavigationClass.Type.Inherits<IImageContainer>() ||
                !string.IsNullOrEmpty(pointer.NavigationClass.Artwork)
            ;
            result.IsNavigatable = pointer.NavigationClass.IsPersistent;
            foreach (Path columnPath in pointer.NavigationClass.GetDefaultOutput())
            {
                ContentPointer subPointer = pointer.GetPointer(columnPath);
                if (Application.Current.User.CanRead(subPointer))
                {
                    TabularMetaColumn column = new TabularMetaColumn();
                    // The name uses the same camel-casing as GetItem, so it matches the Properties
                    // keys. Type is the lowercased CLR type name, for example "string" for String
                    // or "int32" for Int32.
                    column.Name = columnPath.ToString().ToCamelCase();
                    column.Label = subPointer.NavigationMapping.Label;
                    column.Type = subPointer.NavigationMapping.ContentType.Name.ToLower();
                    result.AdditionalColumns.Add(column);
                }
            }
            result.IsSearchable = pointer.NavigationClass.IsSearchable;
            return result;
        }


    }
}
