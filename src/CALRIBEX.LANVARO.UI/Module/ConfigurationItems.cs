using System;
using System.Collections.Generic;
using System.Linq;
using CALRIBEX.LANVARO.Mapping;

namespace CALRIBEX.LANVARO.UI.Module
{
    /// <summary>
    /// A named resource url (pages, widgets, statistic widgets).
    /// </summary>
    public class ResourceItem
    {
        public string Name { get; set; }

        public string ResourceUrl { get; set; }
    }

    /// <summary>
    /// A registered page (signin, configure, store,...).
    /// </summary>
    public class PageConfigurationItem
    {
        public string Name { get; set; }

        public string ResourceUrl { get; set; }
    }

    /// <summary>
    /// The kind of a registered view.
    /// </summary>
    public enum ViewType
    {
        Instance,
        Collection,
        Dashboard
    }

    /// <summary>
    /// A registered view for an instance, a collection or the dashboard.
    /// </summary>
    public class ViewConfigurationItem
    {
        public string Name { get; set; }

        public Type ServeType { get; set; }

        public ViewType Type { get; set; }

        public string ResourceUrl { get; set; }
    }

    /// <summary>
    /// A registered app frame, optionally shown in the menu.
    /// </summary>
    public class AppConfigurationItem
    {
        public AppConfigurationItem(string name, string label, string resourceUrl)
        {
            Name = name;
            Label = label;
            ResourceUrl = resourceUrl;
        }

        public string Name { get; private set; }

        public string Label { get; private set; }

        public string ResourceUrl { get; private set; }

        public string Icon { get; private set; }

        public string Group { get; private set; }

        public bool InMenu { get; private set; }

        public Func<bool> MenuConditionalCheck { get; private set; }

        public Type EntityType { get; private set; }

        public bool InstanceEmbedEnabled { get; private set; }

        public Func<ContentPointer, ContentPointer> InstancePathFinder { get; private set; }

        /// <summary>
        /// Shows the app in the menu while the given check holds.
        /// </summary>
        public AppConfigurationItem AddConditionallyToMenu(Func<bool> check)
        {
            InMenu = true;
            MenuConditionalCheck = check;
            return this;
        }

        public AppConfigurationItem SetIcon(string icon)
        {
            Icon = icon;
            return this;
        }

        public AppConfigurationItem SetGroup(string group)
        {
            Group = group;
            return this;
        }
    }

    /// <summary>
    /// An input control for a primary type, optionally for a format.
    /// </summary>
    public class PrimaryTypeInputControlSetting
    {
        public PrimaryTypeInputControlSetting(Type type, string format, string resourceUrl)
        {
            Type = type;
            Format = format;
            ResourceUrl = resourceUrl;
        }

        public Type Type { get; private set; }

        public string Format { get; private set; }

        public string ResourceUrl { get; private set; }
    }

    /// <summary>
    /// An input control for object references, optionally for a format.
    /// </summary>
    public class ComplexTypeInputControlSetting
    {
        public ComplexTypeInputControlSetting(string format, string resourceUrl)
        {
            Format = format;
            ResourceUrl = resourceUrl;
        }

        public string Format { get; private set; }

        public string ResourceUrl { get; private set; }
    }

    /// <summary>
    /// The manifest.json of an input control plugin folder.
    /// </summary>
    public class PluginManifest
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string Location { get; set; }
    }

    /// <summary>
    /// A dashboard content provider and the profiles it serves (none: every profile).
    /// </summary>
    public class DashboardContentProviderConfiguration
    {
        public DashboardContentProviderConfiguration(IDashboardContentProvider provider, string[] profiles)
        {
            Provider = provider;
            Profiles = (profiles ?? new string[0]).ToList();
        }

        public IDashboardContentProvider Provider { get; private set; }

        public List<string> Profiles { get; private set; }
    }
}
