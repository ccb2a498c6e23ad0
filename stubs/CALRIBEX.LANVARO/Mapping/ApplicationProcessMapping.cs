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

namespace CALRIBEX.LANVARO.Mapping
{
    public class ApplicationProcessMapping
    {
        public IEnumerable<PackageMapping> Packages { get; set; }

        public IEnumerable<ProcessMapping> Processes { get; set; }
    }

    public class PackageMapping
    {
        public Guid ID { get; set; }

        public Type Type { get; set; }
    }

    public class ProcessMapping
    {
        public DateTime GetNextRunDate(DateTime? lastRun)
        {
            throw new NotImplementedException();
        }

        public Guid ID { get; set; }

        public bool IsError { get; set; }

        public bool IsRunning { get; set; }

        public Type PackageType { get; set; }
    }
}
