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
