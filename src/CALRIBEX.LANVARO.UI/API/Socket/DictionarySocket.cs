/*
 * Turns stored entities into lightweight KeyValueItem records (ID, path, label, icon and optional
 * status) for lookup lists. Load and LoadMultiple fetch by ID and check read access per entity.
 * Query, QueryAll, Count and CountAll take a pointer path string, parse it and delegate to
 * SecuredEntityStore. Every returned item goes through GetItem, so all entry points yield the same
 * shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Mapping;

namespace CALRIBEX.LANVARO.UI.API.Socket
{
    public class DictionarySocket
    {
        /// <summary>
        /// The read check runs after loading and uses the entity's own pointer, so access is judged
        /// per entity.
        /// </summary>
        public KeyValueItem Load(Guid id)
        {
            var entity = EntityStore.Load(id);
            Application.Current.User.EnsureCanRead(entity.GetPointer());
            return GetItem(entity);
        }

        private KeyValueItem GetItem(IEntity entity)
        {
            // The icon comes from the mapping of the entity's runtime type, so a subclass can show
            // its own artwork. Status keeps its default value unless the entity implements
            // IStatusContainer.
            var mapping = entity.GetType().GetMapping();
            var result = new KeyValueItem();
            result.Icon = mapping.GetArtWork(entity);
            result.ID = entity.ID;
            result.Path = entity.GetPointer().ToString();
            result.Label = entity.ToString();
            if (entity is IStatusContainer)
            {
                var statusContainer = entity as IStatusContainer;
                result.Status = statusContainer.GetStatus();
            }
            return result;
        }

        /// <summary>
        /// Calls Load for each ID, so output order matches input order, a duplicate ID yields a
        /// duplicate item, and each entity passes its own read check.
        /// </summary>
        public List<KeyValueItem> LoadMultiple(IEnumerable<Guid> ids)
        {
            var result = new List<KeyValueItem>();
            foreach (var id in ids)
            {
                result.Add(Load(id));
            }
            return result;
        }

        public int Count(string path, QuerySettings settings)
        {
            var pointer = ContentPointer.Parse(path);
            SecuredEntityStore.Query(pointer, settings);
            return SecuredEntityStore.Count(pointer, settings);
        }

        public IEnumerable<KeyValueItem> Query(string path, string searchString)
        {
            // The search string is applied as a quick search on top of the secured query for the
            // parsed path.
            var items = SecuredEntityStore.Query(ContentPointer.Parse(path)).QuickSearch(searchString);
            var result = new List<KeyValueItem>();
            foreach (IEntity entity in items)
            {
                result.Add(GetItem(entity));
            }
            return result;
        }

        public IEnumerable<KeyValueItem> QueryAll(string path, QuerySettings query)
        {
            var items = SecuredEntityStore.QueryAll(ContentPointer.Parse(path), query);
            var result = new List<KeyValueItem>();
            foreach (IEntity entity in items)
            {
                result.Add(GetItem(entity));
            }
            return result;
        }

        public int CountAll(string path, QuerySettings settings)
        {
            return SecuredEntityStore.CountAll(ContentPointer.Parse(path), settings);
        }

        public class KeyValueItem
        {
            public Guid ID { get; set; }

            public string Path { get; set; }

            public string Icon { get; set; }

            public string Label { get; set; }

            public EntityStatus Status { get; set; }
        }
    }
}
