/*
 * Defines the chart and list widgets available to statistics views, and registers the reporting
 * socket plus the analytics and reports applications. StatisticsWidget extends ResourceItem with
 * fluent setters that describe what a widget needs: a dimension type, named metrics, or
 * selectability. StatisticsModule collects widgets in registration order. Apply registers the
 * built-in set against templates embedded in this assembly, then adds two apps to the
 * LANVAROWebApplication module whose menu entries depend on the statistics mapping.
 */
using System.Collections.Generic;
using System.Reflection;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.MQL;
using CALRIBEX.LANVARO.Statistics;
using CALRIBEX.LANVARO.UI.API.Socket;

namespace CALRIBEX.LANVARO.UI.Module
{
    public class StatisticsWidget : ResourceItem
    {
        public bool IsSelectable { get; set; }
        /// <summary>
        /// Stays null unless SetRequiredDimensionType is called, which converts the enum name with
        /// ToCamelCase.
        /// </summary>
        public string RequiredDimensionType { get; private set; }
        /// <summary>
        /// Null until SetRequiredMetrics is called, which stores the array it receives as given.
        /// </summary>
        public IEnumerable<string> RequiredMetrics { get; private set; }

        public StatisticsWidget SetRequiredDimensionType(DimensionType type)
        {
            this.RequiredDimensionType = type.ToString().ToCamelCase();
            return this;
        }

        public StatisticsWidget SetRequiredMetrics(params string[] metrics)
        {
            this.RequiredMetrics = metrics;
            return this;
        }

        public StatisticsWidget SetSelectable()
        {
            this.IsSelectable = true;
            return this;
        }
    }

    public class StatisticsModule : CALRIBEX.LANVARO.Module.Module
    {
        /// <summary>
        /// Names are not checked, so registering the same name twice keeps both entries.
        /// </summary>
        private List<StatisticsWidget> _statisticItems = new List<StatisticsWidget>();

        public StatisticsWidget RegisterStatisticWidget(string name, string url)
        {
            var item = new StatisticsWidget();
            item.Name = name;
            item.ResourceUrl = url;
            this._statisticItems.Add(item);
            return item;
        }

        public StatisticsWidget RegisterEmbeddedStatisticWidget(string name, string resourceUrl)
        {
            // Captures the assembly of the direct caller, so embedded template paths resolve
            // against whichever assembly called this overload. The internal overload takes the
            // assembly explicitly instead.
            var asm = Assembly.GetCallingAssembly();
            return this.RegisterEmbeddedStatisticWidget(name, asm, resourceUrl);
        }

        internal StatisticsWidget RegisterEmbeddedStatisticWidget(string name, Assembly assembly, string resourceUrl)
        {
            return this.RegisterStatisticWidget(name, MappingStore.GetEmbeddedResourceUrl(assembly, resourceUrl));
        }

        /// <summary>
        /// AsReadOnly wraps the live list, so widgets registered later also appear in views already
        /// handed out.
        /// </summary>
        public IEnumerable<StatisticsWidget> GetStatisticWidgets() => this._statisticItems.AsReadOnly();

        private bool HasDefaultAnalyticsProvider()
        {
            return Application.Current.Mapping.Statistics.HasDefaultAnalyticsProvider();
        }

        private bool HasReports()
        {
            return Application.Current.Mapping.Statistics.HasReports();
        }

        public override void Apply(ApplicationMappingConfiguration mapping)
        {
            mapping.API.RegisterSocket<ReportingSocket>("reporting");

            // Eight chart widgets are made selectable. Scatter requires metrics "x" and "y",
            // bubble adds "r", line-chart needs a date dimension, and doughnut a plain one. The
            // kpi and list widgets below are left unselectable.
            this.RegisterEmbeddedStatisticWidget("bar-chart", "~/template/statistics/bar-chart.vue").SetSelectable();
            this.RegisterEmbeddedStatisticWidget("horizontal-bar-chart", "~/template/statistics/horizontal-bar-chart.vue").SetSelectable();
            this.RegisterEmbeddedStatisticWidget("scatter-chart", "~/template/statistics/scatter-chart.vue").SetRequiredMetrics("x", "y").SetSelectable();
            this.RegisterEmbeddedStatisticWidget("bubble", "~/template/statistics/bubble.vue").SetRequiredMetrics("x", "y", "r").SetSelectable();
            this.RegisterEmbeddedStatisticWidget("line-chart", "~/template/statistics/line-chart.vue").SetRequiredDimensionType(DimensionType.Date).SetSelectable();
            this.RegisterEmbeddedStatisticWidget("doughnut", "~/template/statistics/doughnut.vue").SetRequiredDimensionType(DimensionType.Dimension).SetSelectable();
            this.RegisterEmbeddedStatisticWidget("radar", "~/template/statistics/radar.vue").SetSelectable();
            this.RegisterEmbeddedStatisticWidget("polar-area", "~/template/statistics/polar-area.vue").SetSelectable();

            this.RegisterEmbeddedStatisticWidget("kpi", "~/template/statistics/kpi.vue");
            this.RegisterEmbeddedStatisticWidget("list-by-metric", "~/template/statistics/list-by-metric.vue");
            this.RegisterEmbeddedStatisticWidget("list-by-dimension", "~/template/statistics/list-by-dimension.vue");

            var webApplication = mapping.Modules.RegisterModule<LANVAROWebApplication>();

            // The condition methods are passed as delegates, not as their current results.
            webApplication.RegisterEmbeddedApp("analytics", "Analytics", "~/template/app/analytics.vue")
                .SetIcon("lanvaro:analytics").AddConditionallyToMenu(HasDefaultAnalyticsProvider);

            webApplication.RegisterEmbeddedApp("reports", "Reports", "~/template/app/reports.vue")
                .SetIcon("lanvaro:reports").SetGroup("analytics").AddConditionallyToMenu(HasReports);
        }
    }
}
