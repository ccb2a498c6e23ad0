// Stand-in for the LANVARO host: a plain, in-memory replacement of the host types this module calls.
using System.Collections.Generic;
using System.Globalization;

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
