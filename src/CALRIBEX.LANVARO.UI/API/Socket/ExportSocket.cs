/*
 * Moves entity data between the store and CSV files, and runs export methods. CustomExport queries
 * the class at a path, copies the id plus the requested columns into expando rows and writes them
 * as UTF-8 CSV. Import reads such a file row by row, loading or creating an entity for each row,
 * converting each cell and saving. NamedExport invokes a method mapping and returns its file. Each
 * public method checks a specific permission on the pointer before touching data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Text;
using CALRIBEX.LANVARO.Model;
using CsvHelper;
using System.IO;
using CALRIBEX.LANVARO.Mapping;
using System.Globalization;

namespace CALRIBEX.LANVARO.UI.API.Socket
{
    public class ExportSocket
    {

        public FileContent CustomExport(string path, QuerySettings query, List<string> columns)
        {
            ContentPointer pointer = ContentPointer.Parse(path);
            Application.Current.User.EnsureCanCustomExport(pointer);

            var result = SecuredEntityStore.Query(pointer, query);
            List<object> items = new List<object>();
            // Each result is cast to IEntity, so the queried path must produce entities. Every row
            // starts with an "id" key, which is the key Import uses to find existing records.
            foreach (IEntity item in result)
            {
                IDictionary<string, object> newItem = new System.Dynamic.ExpandoObject();
                newItem["id"] = item.ID;

                foreach (string column in columns)
                {
                    // Each column name is resolved against the class at pointer, and its value
                    // goes through the serialization converter, so the CSV holds the serialized
                    // form.
                    newItem[column] = ValueConverter.ToSerializationValue(pointer.NavigationClass.GetValue(item, column));
                }
                items.Add(newItem);
            }
            // The CsvWriter writes the expando rows, and the false argument leaves the
            // StringWriter open. Flush must run before the StringWriter is read, or buffered rows
            // would be missing from the text.
            using (var stringWriter = new StringWriter())
            {
                using (var csvWriter = new CsvWriter(stringWriter, CultureInfo.InvariantCulture, false))
                {
                    csvWriter.WriteRecords(items);
                    csvWriter.Flush();
                    var text = stringWriter.ToString();

                    byte[] contents = Encoding.UTF8.GetBytes(text);
                    // The file name is built from the class label, the short date with slashes
                    // replaced by dashes, and the hour and minute without zero padding, then
                    // lowercased. For example, a label "Orders" at 14:05 gives a name starting
                    // "export_orders_" and ending "_14_5.csv".
                    return new FileContent(
                        String.Format("export_{0}_{1}_{2}_{3}.csv", pointer.NavigationClass.Label, DateTime.Now.ToShortDateString().Replace('/', '-'), DateTime.Now.Hour, DateTime.Now.Minute).ToLower(),
                         contents
                     );
                }
            }


        }

        public FileContent NamedExport(ContentPointer pointer, QuerySettings querySettings, Dictionary<string, object> values)
        {
            Application.Current.User.EnsureCanExecute(pointer);
            // A stored pointer loads its entity as the container; otherwise null is passed. The
            // result is cast to FileContent, so a method returning another type throws
            // InvalidCastException.
            var method = pointer.NavigationMapping as MethodMapping;
            object instanceOfContainer = null;
            if (pointer.IsStored)
            {
                instanceOfContainer = EntityStore.Load(
                    pointer.Identifier
                );
            }
            return (FileContent)method.Invoke(
                instanceOfContainer,
                values
            );
        }

        public void Import(string path, byte[] data)
        {
            ContentPointer pointer = ContentPointer.Parse(path);
            Application.Current.User.EnsureCanImport(pointer);
            using (var ms = new MemoryStream(data))
            {
                using (var readStream = new StreamReader(ms))
                {
                    using (var csv = new CsvReader(readStream, CultureInfo.InvariantCulture, false))
                    {
                        // The CSV header names become the dictionary keys of each dynamic row.
                        IEnumerable<dynamic> rows = csv.GetRecords<dynamic>();
                        foreach (var item in rows)
                        {
                            IDictionary<string, object> newRow = (IDictionary<string, object>)item;
                            IEntity entity = null;
                            // A non-empty id is parsed with Guid.Parse, so malformed text throws
                            // and ends the import after earlier rows were already saved. A
                            // well-formed id of an unknown entity leaves entity null, and that row
                            // is skipped. A missing or empty id creates a new instance of the
                            // class at pointer.
                            if (newRow.ContainsKey("id") && !string.IsNullOrEmpty(newRow["id"]?.ToString()))
                            {
                                Guid id = Guid.Parse(newRow["id"].ToString());
                                if (EntityStore.Exists(id))
                                {
                                    entity = EntityStore.Load(id);
                                }
                            }
                            else
                            {
                                entity = (IEntity)Activator.CreateInstance(pointer.NavigationClass.ContentType);
                            }

                            if (entity != null)
                            {
                                foreach (string key in newRow.Keys)
                                {
                                    // The comparison is case-sensitive, so only a header exactly
                                    // "id" is excluded from assignment. Every other header must
                                    // name a member reachable from the class.
                                    if (!key.Equals("id"))
                                    {
                                        object value = newRow[key];
                                        if (value != null)
                                        {

                                            string str = value.ToString();
                                            var property = pointer.NavigationClass.NavigateTo(key);
                                            // An entity reference accepts either a GUID or a
                                            // label. A GUID of an existing entity loads that
                                            // entity, other text takes the first quick-search
                                            // match of that type (or null if none), and empty text
                                            // clears the reference.
                                            if (property.ContentType.Inherits<IEntity>())
                                            {
                                                if (!string.IsNullOrEmpty(str))
                                                {
                                                    Guid instanceId;
                                                    if (Guid.TryParse(str, out instanceId))
                                                    {
                                                        if (EntityStore.Exists(instanceId))
                                                        {
                                                            value = EntityStore.Load(instanceId);
                                                        }
                                                    }
                                                    else///by label
                                                    {
                                                        var instances = EntityStore.Query(property.ContentType)
                                                            .QuickSearch(str).Take(1).ToArrayList();
                                                        if (instances.Count > 0)
                                                        {
                                                            value = instances[0];
                                                        }
                                                        else
                                                        {
                                                            value = null;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    value = null;
                                                }
                                            }
                                            else
                                            {
                                                // A cell that is not a reference is converted from
                                                // text to the member's content type.
                                                value = ValueConverter.FromStringValue(property.ContentType, str);
                                            }
                                        }

                                        // Null cells are still written, so they clear the member.
                                        // Values are set as dirty, and the entity is saved once
                                        // after all columns of the row.
                                        pointer.NavigationClass.SetDirtyValue(entity, key, value);
                                    }
                                }
                                EntityHelper.Save(entity, false);
                            }
                        }
                    }
                }
            }
        }

    }


}
