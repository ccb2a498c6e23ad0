using System;

namespace CALRIBEX.LANVARO.UI.Module
{
    /// <summary>
    /// This class represents a user interface element on the core administration site.
    /// </summary>
    public class AdminWidgetMeta
    {
        /// <summary>
        /// Initializes a new instance of the AdminWidgetMeta class.
        /// </summary>
        public AdminWidgetMeta(string name, string url, Func<Boolean> availabilityCheck)
        {
            Url = url;
            Name = name;
            // The delegate is stored, not run, so availability is decided each time a caller
            // invokes it rather than once here; a null delegate is accepted and would only fail
            // when invoked.
            AvailabilityCheck = availabilityCheck;
        }
        /// <summary>
        /// Gets the name of the decorative element.
        /// </summary>
        /// <value>The name.</value>
        public String Name { get; private set; }
        /// <summary>
        /// Gets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public String Url { get; private set; }
        /// <summary>
        /// Gets the availability check func.
        /// </summary>
        /// <value>The availability check.</value>
        public Func<Boolean> AvailabilityCheck { get; private set; }

    }
}
