/*
 * Builds schema data for a content pointer: the quick filters the current user may use, and the
 * navigation class's full schema. Each quick-filter path is turned into a pointer, and its read
 * access is checked. Relation filters are also checked for read access on the related mapping's
 * own pointer before they are included.
 */
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Mapping.Schema;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Attribute;
using System.Collections.Generic;
using System.Linq;

namespace CALRIBEX.LANVARO.UI.API.Socket
{
    public class ModelStore
    {
        public IEnumerable<SchemaItem> GetQuickFilters(ContentPointer pointer)
        {
            var quickFilters = new List<SchemaItem>();

            foreach (var path in pointer.NavigationClass.GetQuickFilters())
            {
                var filterPointer = pointer.GetPointer(path);

                if (Application.Current.User.CanRead(filterPointer))
                {
                    var itemProperty = new SchemaProperty()
                    {
                        ID = filterPointer.NavigationMapping.ID,
                        Name = path.ToString().ToCamelCase(),
                        Path = path.ToString().ToCamelCase(),
                        Label = filterPointer.NavigationMapping.Label,
                        Description = filterPointer.NavigationMapping.Description
                    };

                    // A relation filter is kept only if the related mapping is readable too. A
                    // plain filter needs only the check above.
                    if (filterPointer.NavigationMapping is IRelatedMapping)
                    {
                        var relation = filterPointer.NavigationMapping as IRelatedMapping;

                        itemProperty.Relation = new SchemaItem()
                        {
                            Label = relation.Mapping.Label,
                            Description = relation.Mapping.Description,
                            Path = relation.Mapping.Path.ToString().ToCamelCase()
                        };

                        // The related mapping's CanSearch flag is copied into the relation's
                        // additional properties.
                        itemProperty.Relation.AdditionalProperties.CanSearch = relation.Mapping.CanSearch;

                        if (Application.Current.User.CanRead(relation.Mapping.GetPointer()))
                        {
                            quickFilters.Add(itemProperty);
                        }
                    }
                    else
                    {
                        quickFilters.Add(itemProperty);
                    }
                }
            }

            // OrderBy is lazy, so the list is sorted by label each time the result is enumerated.
            return quickFilters.OrderBy(i => i.Label);
        }

        public Schema GetSchema(ContentPointer pointer)
        {
            return pointer.NavigationClass.GetSchema();
        }
    }
}
