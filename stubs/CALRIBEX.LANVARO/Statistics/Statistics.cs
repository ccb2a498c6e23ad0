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
    public class StatisticsMapping
    {
        public bool CanAccessReport(string name)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IStatisticsProvider> GetAnalyticsProvider(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IStatisticsProvider> GetDefaultStatisticsProvider()
        {
            throw new NotImplementedException();
        }

        public ReportMetaInformation GetReport(string name)
        {
            throw new NotImplementedException();
        }

        public string GetReportDescription(Type generator)
        {
            throw new NotImplementedException();
        }

        public string GetReportLabel(Type generator)
        {
            throw new NotImplementedException();
        }

        public string GetReportName(Type generator)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<ReportMetaInformation> GetReports()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IStatisticsProvider> GetStatisticsProvider(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public bool HasAnalyticsProvider(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public bool HasDefaultAnalyticsProvider()
        {
            throw new NotImplementedException();
        }

        public bool HasDefaultStatisticsProvider()
        {
            throw new NotImplementedException();
        }

        public bool HasReports()
        {
            throw new NotImplementedException();
        }

        public bool HasStatisticsProvider(ContentPointer pointer)
        {
            throw new NotImplementedException();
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
        public bool CanFilterTimePeriod { get; set; }

        public Type Generator { get; set; }
    }

    public class StatisticsContent
    {

    }

    public class Report
    {
        public ReportCapabilities Capabilities { get; set; }

        public string Description { get; set; }

        public List<ReportColumn> Dimensions { get; set; }

        public string Label { get; set; }

        public List<ReportColumn> Metrics { get; set; }

        public string Name { get; set; }

        public List<ReportRow> Rows { get; set; }
    }

    public class ReportCapabilities
    {
        public bool CanFilterTimePeriod { get; set; }
    }

    public class ReportColumn
    {
        public string Name { get; set; }
    }

    public class ReportRow
    {
        public List<ReportValue> Dimensions { get; set; }

        public List<ReportValue> Metrics { get; set; }
    }

    public class ReportValue
    {
        public object Value { get; set; }
    }
}

namespace CALRIBEX.LANVARO.Model.Summary
{
    public class DashboardData
    {

    }
}
