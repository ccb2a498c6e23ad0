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

namespace CALRIBEX.LANVARO.Config
{
    public class ApiConfiguration
    {
        public bool EnableCompression { get; set; }
    }

    public class ApplicationConfiguration
    {
        public ApiConfiguration API { get; set; }

        public EnvironmentConfiguration Environment { get; set; }

        public SecurityConfiguration Security { get; set; }
    }

    public class EnvironmentConfiguration
    {
        public CultureInfo ApplicationCulture { get; set; }

        public CultureInfo GetApplicationCulture() => ApplicationCulture;
    }

    public class PasswordRequirement
    {
        public string Description { get; set; }

        public string RegEx { get; set; }
    }

    public class SecurityConfiguration
    {
        public bool Enable2Factor { get; set; }

        public IEnumerable<PasswordRequirement> PasswordRequirements { get; set; }
    }
}
