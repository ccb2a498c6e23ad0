using System;
using System.Collections.Generic;
using System.Linq;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Summary;
using CALRIBEX.LANVARO.Statistics;
using CALRIBEX.LANVARO.UI.Module;

namespace LANVARO.Example.Host.Sample
{
    /// <summary>
    /// Sample report: the customers per city whose "since" date lies within the period (both days included).
    /// </summary>
    public class CustomersPerCityReport : IReportGenerator
    {
        public void Generate(Report report, ReportGeneratorFilters filters)
        {
            report.Dimensions.Add(new ReportColumn("city"));
            report.Metrics.Add(new ReportColumn("customers"));
            var customers = EntityStore.Query<Customer>().Where(i => i.Since >= filters.Start.Date && i.Since < filters.End.Date.AddDays(1));
            foreach (var city in customers.GroupBy(i => i.City).OrderBy(i => i.Key))
            {
                report.Rows.Add(new ReportRow(new object[] { city.Key }, city.Count()));
            }
        }
    }

    /// <summary>
    /// Sample statistics: the number of customers in the store.
    /// </summary>
    public class CustomerStatistics : IStatisticsProvider
    {
        public IEnumerable<StatisticsContent> GetContent()
        {
            yield return new StatisticsContent("kpi", "Customers", EntityStore.Query<Customer>().Count());
        }
    }

    /// <summary>
    /// Sample analytics: the customers per kind.
    /// </summary>
    public class CustomerAnalytics : IStatisticsProvider
    {
        public IEnumerable<StatisticsContent> GetContent()
        {
            var kinds = EntityStore.Query<Customer>().GroupBy(i => i.Kind).ToDictionary(i => i.Key.ToString(), i => i.Count());
            yield return new StatisticsContent("doughnut", "Customers per kind", kinds);
        }
    }

    /// <summary>
    /// Sample dashboard (profile "administrator"): the customer table and the number of customers.
    /// </summary>
    public class CustomerDashboard : IDashboardContentProvider
    {
        public void SetDetails(DashboardData details)
        {
            details.Add("entity-table", "Customers", "customer");
            details.Add("kpi", "Customers", EntityStore.Query<Customer>().Count());
        }
    }

    public static class SampleStatistics
    {
        /// <summary>
        /// Registers the sample report, statistics (default and for customers), analytics and dashboard.
        /// </summary>
        public static void Register(ApplicationMappingConfiguration mapping)
        {
            mapping.Statistics.RegisterReport<CustomersPerCityReport>("customers-per-city", "Customers per city", "The customers per city whose since date lies within the period.")
                .RegisterStatisticsProvider<CustomerStatistics>()
                .RegisterStatisticsProvider<CustomerStatistics>(typeof(Customer))
                .RegisterAnalyticsProvider<CustomerAnalytics>()
                .RegisterAnalyticsProvider<CustomerAnalytics>(typeof(Customer));
            mapping.Modules.GetModule<LANVAROWebApplication>().RegisterDashboardContentProvider<CustomerDashboard>("administrator");
        }
    }
}
