/*
 * Exposes generic load, save, delete, archive and method-invocation calls over pointer path
 * strings. Each call parses the path into a ContentPointer and delegates to SecuredEntityStore, or
 * loads the container and invokes a method mapping. Load flattens the object at the pointer
 * through GetItemForObject into an ExpandoObject keyed by member name. In that object, related
 * entities appear as IDs, embedded objects appear as nested expandos, and members the current user
 * cannot read are left out. Invoke wraps non-task method results in an InvocationResponse that
 * tells the client whether it got a file, a redirect or a URL.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Mapping;
using System.Linq;
using System.Threading.Tasks;
using System.Dynamic;

namespace CALRIBEX.LANVARO.UI.API.Socket
{
    public class EntityStoreSocket
    {
        public int Count(string path)
        {
            return SecuredEntityStore.Count(ContentPointer.Parse(path), null);
        }

        public object Load(string path)
        {
            ContentPointer pointer = ContentPointer.Parse(path);
            object instance;
            // Entity and poco classes are loaded from the store. Any other class gets a fresh
            // instance of its content type, which needs a public parameterless constructor, so the
            // caller receives an empty object with the class's shape instead of stored data.
            if (pointer.NavigationClass.IsEntityType || pointer.NavigationClass.IsPocoType)
            {
                instance = SecuredEntityStore.Load(pointer);
            }
            else
            {
                instance = Activator.CreateInstance(pointer.NavigationClass.ContentType);
            }
            return GetItemForObject(pointer, instance);

        }

        /// <summary>
        /// The expando values are handed to the store together with the parsed pointer, and the
        /// Guid the store reports is returned.
        /// </summary>
        public Guid Save(string path, System.Dynamic.ExpandoObject newValues)
        {
            return SecuredEntityStore.Save(ContentPointer.Parse(path), newValues);
        }

        public void Delete(string path)
        {
            SecuredEntityStore.Delete(ContentPointer.Parse(path));
        }


        public void Archive(string path)
        {
            SecuredEntityStore.Archive(ContentPointer.Parse(path));
        }

        public void UnArchive(string path)
        {
            SecuredEntityStore.UnArchive(ContentPointer.Parse(path));
        }

        public object Invoke(string path, Dictionary<string, object> values)
        {
            ContentPointer pointer = ContentPointer.Parse(path);
            // The path must point to a method mapping; otherwise the 'as' cast yields null and the
            // next property access throws.
            Application.Current.User.EnsureCanExecute(pointer);

            var method = pointer.NavigationMapping as MethodMapping;
            object instanceOfContainer = null;
            // Container selection: a global extension method receives the query result of the
            // parent pointer, a stored pointer receives the entity loaded by its identifier, and
            // anything else receives null.
            if (method.IsGlobalMethod && method.IsExtension)
            {
                //search this reference
                instanceOfContainer = SecuredEntityStore.Query(
                    pointer.GetParentPointer()
                );
            }
            else if (pointer.IsStored)
            {
                instanceOfContainer = EntityStore.Load(pointer.Identifier);
            }
            var result = new InvocationResponse();
            var invocationResult = method.Invoke(
                instanceOfContainer,
                values
            );
            // Tasks are returned unwrapped and are checked before the other types, so async
            // results never go into an InvocationResponse.
            if (invocationResult is Task)
            {
                return invocationResult;
            }
            // The remaining results are mapped by type in this order. FileContent becomes Binary
            // with the object itself, a ContentPointer becomes Redirect with its string form, an
            // IEntity becomes Redirect with its ID, and a Uri becomes Url with its string.
            // Anything else, including null, leaves Type at Default and Result null.
            if (invocationResult is FileContent)
            {
                result.Type = InvocationResponseType.Binary;
                result.Result = invocationResult;
            }
            else if (invocationResult is ContentPointer)
            {
                result.Type = InvocationResponseType.Redirect;
                result.Result = (invocationResult as ContentPointer).ToString();
            }
            else if (invocationResult is IEntity)
            {
                IEntity instance = invocationResult as IEntity;
                result.Type = InvocationResponseType.Redirect;
                result.Result = instance.ID;
            }
            else if (invocationResult is Uri)
            {
                result.Type = InvocationResponseType.Url;
                result.Result = invocationResult.ToString();
            }

            return result;
        }

        /// <summary>
        /// Wrapper returned by Invoke: Type tells the client how to read Result, which holds a file
        /// object, a pointer string, an entity ID or a URL string.
        /// </summary>
        public class InvocationResponse
        {
            public InvocationResponseType Type { get; set; }

            public object Result { get; set; }
        }

        public enum InvocationResponseType
        {
            Default,
            Binary,
            Redirect,
            Url,
            Task
        }

        /// <summary>
        /// Builds an ExpandoObject keyed by member name for the class at pointer, first from
        /// Properties and then from Relations. Only members the current user may read are added, so
        /// unreadable members are absent rather than null. A null instance still yields keys, with
        /// null values for properties and single relations.
        /// </summary>
        private object GetItemForObject(ContentPointer pointer, object instance)
        {
            IDictionary<string, object> result = new ExpandoObject();
            var props = pointer.NavigationClass.Properties;

            foreach (Property property in props)
            {
                var subPtr = pointer.GetPointer(property.Name);
                if (Application.Current.User.CanRead(subPtr))
                {
                    // A related mapping is reduced to the related entity's ID; a value that is not
                    // an IEntity is stored as null.
                    if (property is IRelatedMapping)
                    {
                        IEntity related = null;
                        if (instance != null)
                        {
                            related = property.GetValue(instance) as IEntity;
                        }
                        if (related != null)
                        {
                            result.Add(property.Name, related.ID);
                        }
                        else
                        {
                            result.Add(property.Name, null);
                        }
                    }
                    else
                    {
                        object value = null;
                        if (instance != null)
                        {
                            value = property.GetValue(instance);
                        }
                        result.Add(property.Name, value);
                    }
                }

            }

            var relations = pointer.NavigationClass.Relations;

            foreach (Relation property in relations)
            {
                var subPtr = pointer.GetPointer(property.Name);
                if (Application.Current.User.CanRead(subPtr))
                {
                    // Parent references get no key. An entity-typed single relation becomes its
                    // ID, and any other related object is serialized recursively with the
                    // sub-pointer into a nested expando.
                    if (property is RelatedItem && !property.IsParentReference)
                    {
                        var ptr = pointer.GetPointer(property.Name);
                        object related = null;
                        if (instance != null)
                        {
                            related = property.GetValue(instance);
                        }
                        if (related != null)
                        {
                            if (property.IsEntityType)
                            {
                                IEntity model = (IEntity)related;
                                result.Add(property.Name, model.ID);
                            }
                            else
                            {
                                object nestedResult = GetItemForObject(ptr, related);
                                result.Add(property.Name, nestedResult);
                            }

                        }
                        else
                        {
                            result.Add(property.Name, null);
                        }
                    }
                    else if (property is PrimaryRelatedCollection)
                    {
                        object value = null;
                        if (instance != null)
                        {
                            value = property.GetValue(instance);
                        }
                        result.Add(property.Name, value);
                    }
                    else if (property is RelatedCollection)
                    {
                        var relatedCollection = (property as RelatedCollection);
                        // Only persistent collections are emitted; non-persistent ones get no key.
                        // The items are read by querying the sub-pointer rather than from the
                        // instance. Entity and poco items become ID lists with null entries
                        // dropped, and any other item type is serialized recursively.
                        if (relatedCollection.IsPersistent)
                        {
                            var ptr = pointer.GetPointer(property.Name);
                            if (ptr.NavigationClass.IsEntityType)
                            {
                                List<Guid> model = new List<Guid>();
                                foreach (IEntity entity in SecuredEntityStore.Query(ptr))
                                {
                                    if (entity != null)
                                    {
                                        model.Add(entity.ID);
                                    }
                                }
                                result.Add(property.Name, model);
                            }
                            else if (ptr.NavigationClass.IsPocoType)
                            {
                                List<Guid> model = new List<Guid>();
                                foreach (IPoco entity in SecuredEntityStore.Query(ptr))
                                {
                                    if (entity != null)
                                    {
                                        model.Add(entity.ID);
                                    }
                                }
                                result.Add(property.Name, model);
                            }
                            else
                            {
                                var items = SecuredEntityStore.Query(ptr);
                                List<object> model = new List<object>();
                                foreach (var instanceItem in items)
                                {
                                    if (instanceItem != null)
                                    {
                                        model.Add(
                                            GetItemForObject(ptr, instanceItem)
                                        );
                                    }
                                }
                                result.Add(property.Name, model);
                            }
                        }
                    }
                }

            }
            return result;
        }




    }
}
