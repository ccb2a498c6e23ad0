using System;
namespace CALRIBEX.LANVARO.UI.Module
{
    /// <summary>
    /// This class determines how a decorative element within the user interface should behave.
    /// </summary>
    public class WidgetSetting
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WidgetSetting"/> class.
        /// </summary>
        /// <param name="servedType">The served type.</param>
        /// <param name="name">The name.</param>
        /// <param name="url">The URL to display on submit.</param>
        public WidgetSetting(Type servedType, string name, string url)
        {
            // No argument is checked, so a null name, type or URL is stored as given; every setter
            // is private, so these values never change after construction.
            Name = name;
            ServedType = servedType;
            Url = url;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="WidgetSetting"/> class.
        /// </summary>
        /// <param name="servedType">The served type.</param>
        /// <param name="name">The name.</param>
        /// <param name="url">The URL.</param>
        /// <param name="propertyContext">The property context.</param>
        /// <param name="handlesSubGraph">if set to <c>true</c> [handles sub graph].</param>
        public WidgetSetting(Type servedType, string name, string url, string propertyContext, bool handlesSubGraph) : this(servedType, name, url)
        {
            // The three-argument constructor has already run, so name, type and URL are set before
            // these; when that constructor is used alone, PropertyContext stays null and
            // HandlesSubGraph stays false.
            PropertyContext = propertyContext;
            HandlesSubGraph = handlesSubGraph;
        }
        /// <summary>
        /// Gets a value indicating whether sub graphs are visualized.
        /// </summary>
        /// <value><c>true</c> if [handles sub graph]; otherwise, <c>false</c>.</value>
        public Boolean HandlesSubGraph { get; private set; }
        /// <summary>
        /// Gets the property context.
        /// </summary>
        /// <value>The property context.</value>
        public string PropertyContext { get; private set; }
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public String Name { get; private set; }
        /// <summary>
        /// Gets the type of the served.
        /// </summary>
        /// <value>The type of the served.</value>
        public Type ServedType { get; private set; }
        /// <summary>
        /// Gets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public String Url { get; private set; }

    }
}
