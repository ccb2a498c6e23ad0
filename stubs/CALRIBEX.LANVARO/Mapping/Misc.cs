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

namespace CALRIBEX.LANVARO.EntityServices.MQL
{
    public class MQLOperator
    {
        public string Name { get; set; }

        public List<string> Names { get; set; }

        public List<string> Types { get; } = new List<string>();
    }
}

namespace CALRIBEX.LANVARO.MQL
{
    public class EqualsOperator
    {

    }
}

namespace CALRIBEX.LANVARO.Resources
{
    public class DescriptionTranslation
    {

    }

    public class ModelTranslation
    {

    }
}
