// Stand-in for the LANVARO host: a plain, in-memory replacement of the host types this module calls.
using System.Collections.Generic;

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
