// Stand-in for the LANVARO host: a plain, in-memory replacement of the host types this module calls.
using System;
using CALRIBEX.LANVARO.Model;

namespace CALRIBEX.LANVARO.Adapter
{
    public static class AdapterFactory
    {
        /// <summary>An adapter on the in-memory store of the current application (the flag is not used).</summary>
        public static IAdapter CreateAdapter(bool flag)
        {
            return new StoreAdapter();
        }

        /// <summary>Set by EntityStoreAdministrator.Implement (the lanvaro.configure job); per application, like its store.</summary>
        public static bool IsConfigured
        {
            get => StoreData.Current.IsConfigured;
            set => StoreData.Current.IsConfigured = value;
        }

        private class StoreAdapter : IAdapter
        {
            public object Load(Type type, Guid id)
            {
                return typeof(IPoco).IsAssignableFrom(type) ? PocoStore.Load(id, type) : EntityStore.Load(id);
            }

            public void Save(object instance)
            {
                if (instance is IPoco poco)
                {
                    PocoStore.Save(poco);
                }
                else
                {
                    EntityHelper.Save((IEntity)instance, true);
                }
            }
        }
    }

    public interface IAdapter
    {
        object Load(Type type, Guid id);

        void Save(object instance);
    }
}
