namespace CALRIBEX.LANVARO.UI.Module
{
    /// <summary>
    /// This class is part of ‘AdminWidgetMeta’. It's merely the JSON representation of it.
    /// </summary>
    public class AdminWidget
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public string Url { get; set; }
    }
}
