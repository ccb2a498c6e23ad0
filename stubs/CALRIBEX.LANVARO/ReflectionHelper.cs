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

namespace System.Reflection
{
    public static class ReflectionHelper
    {
        public static int AmountOfBaseClasses(Type type, Type baseType)
        {
            throw new NotImplementedException();
        }

        public static DateTime GetBuildDate(this Assembly assembly)
        {
            throw new NotImplementedException();
        }

        public static string GetFullName(this Assembly assembly)
        {
            throw new NotImplementedException();
        }

        public static string GetVersionString(Assembly assembly)
        {
            throw new NotImplementedException();
        }

        public static bool Inherits<T>(Type type)
        {
            throw new NotImplementedException();
        }

        public static bool Inherits(Type type, Type baseType)
        {
            throw new NotImplementedException();
        }

        public static bool IsCollection(Type type)
        {
            throw new NotImplementedException();
        }

        public static bool IsPrimary(Type type)
        {
            throw new NotImplementedException();
        }
    }
}
