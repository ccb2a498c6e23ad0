// Stand-in for the LANVARO host: a plain, in-memory replacement of the host types this module calls.
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Statistics;

namespace CALRIBEX.LANVARO.Mapping
{
    /// <summary>
    /// The reports and the statistics and analytics providers modules register. A provider registered for a type
    /// serves the pointers of that type and its derived types; one registered without a type is a default provider.
    /// </summary>
    public class StatisticsMapping
    {
        private readonly List<ReportMetaInformation> _reports = new List<ReportMetaInformation>();
        private readonly List<KeyValuePair<Type, Type>> _statisticsProviders = new List<KeyValuePair<Type, Type>>();
        private readonly List<KeyValuePair<Type, Type>> _analyticsProviders = new List<KeyValuePair<Type, Type>>();

        public StatisticsMapping RegisterReport<T>(string name, string label, string description, bool canFilterTimePeriod = true) where T : IReportGenerator, new()
        {
            _reports.Add(new ReportMetaInformation { Name = name, Label = label, Description = description, Generator = typeof(T), CanFilterTimePeriod = canFilterTimePeriod });
            return this;
        }

        public StatisticsMapping RegisterStatisticsProvider<T>(Type type = null) where T : IStatisticsProvider, new()
        {
            _statisticsProviders.Add(new KeyValuePair<Type, Type>(type, typeof(T)));
            return this;
        }

        public StatisticsMapping RegisterAnalyticsProvider<T>(Type type = null) where T : IStatisticsProvider, new()
        {
            _analyticsProviders.Add(new KeyValuePair<Type, Type>(type, typeof(T)));
            return this;
        }

        private static IEnumerable<IStatisticsProvider> Create(List<KeyValuePair<Type, Type>> providers, ContentPointer pointer)
        {
            Type type = pointer?.NavigationClass.ContentType;
            return providers.Where(i => type == null ? i.Key == null : i.Key != null && i.Key.IsAssignableFrom(type))
                .Select(i => (IStatisticsProvider)Activator.CreateInstance(i.Value)).ToList();
        }

        public bool CanAccessReport(string name)
        {
            return GetReport(name) != null && Application.Current.User.IsSignedIn;
        }

        public IEnumerable<IStatisticsProvider> GetAnalyticsProvider(ContentPointer pointer)
        {
            return Create(_analyticsProviders, pointer);
        }

        public IEnumerable<IStatisticsProvider> GetDefaultStatisticsProvider()
        {
            return Create(_statisticsProviders, null);
        }

        public ReportMetaInformation GetReport(string name)
        {
            return _reports.FirstOrDefault(i => i.Name == name);
        }

        public string GetReportDescription(Type generator)
        {
            return _reports.First(i => i.Generator == generator).Description;
        }

        public string GetReportLabel(Type generator)
        {
            return _reports.First(i => i.Generator == generator).Label;
        }

        public string GetReportName(Type generator)
        {
            return _reports.First(i => i.Generator == generator).Name;
        }

        public IEnumerable<ReportMetaInformation> GetReports()
        {
            return _reports;
        }

        public IEnumerable<IStatisticsProvider> GetStatisticsProvider(ContentPointer pointer)
        {
            return Create(_statisticsProviders, pointer);
        }

        public bool HasAnalyticsProvider(ContentPointer pointer)
        {
            return GetAnalyticsProvider(pointer).Any();
        }

        public bool HasDefaultAnalyticsProvider()
        {
            return GetAnalyticsProvider(null).Any();
        }

        public bool HasDefaultStatisticsProvider()
        {
            return GetDefaultStatisticsProvider().Any();
        }

        public bool HasReports()
        {
            return _reports.Count > 0;
        }

        public bool HasStatisticsProvider(ContentPointer pointer)
        {
            return GetStatisticsProvider(pointer).Any();
        }
    }
}

namespace CALRIBEX.LANVARO.Statistics
{
    public enum DimensionType
    {
        Date,
        Dimension
    }

    public interface IReportGenerator
    {
        void Generate(Report report, ReportGeneratorFilters filters);
    }

    public interface IStatisticsProvider
    {
        IEnumerable<StatisticsContent> GetContent();
    }

    public class ReportGeneratorFilters
    {
        public ContentPointer ContentPointer { get; set; }

        public DateTime End { get; set; }

        public DateTime Start { get; set; }
    }

    public class ReportMetaInformation
    {
        public string Name { get; set; }

        public string Label { get; set; }

        public string Description { get; set; }

        public bool CanFilterTimePeriod { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public Type Generator { get; set; }
    }

    /// <summary>
    /// One piece of statistics: the registered statistics widget to show it with, a label and the data.
    /// </summary>
    public class StatisticsContent
    {
        public StatisticsContent(string widget, string label, object data)
        {
            Widget = widget;
            Label = label;
            Data = data;
        }

        public string Widget { get; }

        public string Label { get; }

        public object Data { get; }
    }

    public class Report
    {
        public ReportCapabilities Capabilities { get; } = new ReportCapabilities();

        public string Description { get; set; }

        public List<ReportColumn> Dimensions { get; } = new List<ReportColumn>();

        public string Label { get; set; }

        public List<ReportColumn> Metrics { get; } = new List<ReportColumn>();

        public string Name { get; set; }

        public List<ReportRow> Rows { get; } = new List<ReportRow>();
    }

    public class ReportCapabilities
    {
        public bool CanFilterTimePeriod { get; set; }
    }

    public class ReportColumn
    {
        public ReportColumn(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class ReportRow
    {
        public ReportRow(IEnumerable<object> dimensions, params object[] metrics)
        {
            Dimensions = dimensions.Select(i => new ReportValue(i)).ToList();
            Metrics = metrics.Select(i => new ReportValue(i)).ToList();
        }

        public List<ReportValue> Dimensions { get; }

        public List<ReportValue> Metrics { get; }
    }

    public class ReportValue
    {
        public ReportValue(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}

namespace CALRIBEX.LANVARO.Model.Summary
{
    /// <summary>
    /// The content of a dashboard: items, each naming a registered dashboard widget and its data.
    /// </summary>
    public class DashboardData
    {
        public List<DashboardItem> Items { get; } = new List<DashboardItem>();

        public DashboardData Add(string widget, string label, object data)
        {
            Items.Add(new DashboardItem { Widget = widget, Label = label, Data = data });
            return this;
        }
    }

    public class DashboardItem
    {
        public string Widget { get; set; }

        public string Label { get; set; }

        public object Data { get; set; }
    }
}
