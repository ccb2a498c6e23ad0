/*
 * Checks reports, statistics, analytics, the dashboard and report date ranges against the sample
 * host's providers. The constructor signs in and saves five customers across three cities, one
 * without a since date. Each test reads them back through sockets with Ok, which fails on any
 * status other than 200. The date-selection test reads static values of MappingStoreSocket
 * directly, without HTTP.
 */
using System;
using System.Linq;
using CALRIBEX.LANVARO.Security.Principal;
using CALRIBEX.LANVARO.UI.API.Socket;
using CALRIBEX.LANVARO.UI.Module;
using LANVARO.Example.Host.Sample;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALRIBEX.LANVARO.UI.Tests
{
    /// <summary>Reports, statistics, analytics and the dashboard on the sample's providers, signed in over HTTP.</summary>
    public class StatisticsTests : IDisposable
    {
        private readonly TestHost host = new TestHost();

        private readonly string token;

        private readonly string anna;

        public StatisticsTests()
        {
            token = host.SignIn();
            // Keeps the first customer's id for the per-entity analytics test.
            anna = Save("Anna", "Bern", "2026-02-01");
            Save("Bob", "Bern", "2026-03-01");
            Save("Carl", "Zurich", "2026-02-15");
            Save("Dora", "Basel", "2026-03-02");
            Save("Emil", "Basel", null);
        }

        /// <summary>
        /// Saving at the all-zero id creates a customer, and the answered body is its new id.
        /// </summary>
        private string Save(string name, string city, string since) => (string)Ok("entity", "save", new { path = "customer/00000000-0000-0000-0000-000000000000", newValues = new { name, city, since } });

        private JToken Ok(string socket, string method, object args)
        {
            var (status, body) = host.Call(socket, method, args, token);
            Assert.True(status == 200, socket + "." + method + ": " + body);
            return body;
        }

        public void Dispose() => host.Dispose();

        [Fact]
        public void Reports()
        {
            Assert.Equal("customers-per-city", (string)Ok("reporting", "getReports", null).Single()["name"]);
            var args = new { pointer = "customer", name = "customers-per-city", start = "2026-02-01", end = "2026-03-01", channel = "" };
            var report = Ok("reporting", "getReport", args);
            Assert.Equal("Customers per city", (string)report["label"]);
            Assert.StartsWith("The customers per city", (string)report["description"]);
            Assert.Equal("city", (string)report["dimensions"][0]["name"]);
            Assert.Equal("customers", (string)report["metrics"][0]["name"]);
            Assert.True((bool)report["capabilities"]["canFilterTimePeriod"]);
            // Both ends of the range count: three customers fall inside, two in Bern (one exactly
            // on the end date) and one in Zurich, while the Basel customer after the end and the
            // one with no date drop out.
            Assert.Equal(new[] { "Bern 2", "Zurich 1" }, report["rows"].Select(r => r["dimensions"][0]["value"] + " " + r["metrics"][0]["value"]));
            // Export answers CSV with CRLF line ends; Call wraps a non-JSON body in a string
            // value.
            Assert.Equal("city,customers\r\nBern,2\r\nZurich,1\r\n", (string)Ok("reporting", "export", args));
            // Last holds the export response, whose download filename must contain no slash.
            Assert.DoesNotContain("/", host.Last.Content.Headers.ContentDisposition.FileName);

            var (status, body) = host.Call("reporting", "getReport", new { pointer = "customer", name = "unknown", start = "2026-01-01", end = "2026-12-31" }, token);
            // An unknown report name answers 403 with a no-access message rather than 404.
            Assert.Equal(403, status);
            Assert.Equal("You have no access to this report.", (string)body["error"]);
        }

        [Fact]
        public void StatisticsAndAnalytics()
        {
            // Both a null pointer and the customer pointer count all five customers, including the
            // one with no date.
            Assert.Equal(5, (int)Ok("lanvaro", "getStatistics", new { pointer = (string)null }).Single()["data"]);
            Assert.Equal(5, (int)Ok("lanvaro", "getStatistics", new { pointer = "customer" }).Single()["data"]);
            Assert.Equal("Analytics for Customers", (string)Ok("lanvaro", "getAnalytics", new { pointer = "customer" })["label"]);
            var analytics = Ok("lanvaro", "getAnalytics", new { pointer = "customer/" + anna });
            Assert.Equal("Analytics for Anna", (string)analytics["label"]);
            Assert.Equal("doughnut", (string)analytics["items"][0]["widget"]);
            // country has no analytics; ?. and ?? cover an empty body, which Call turns into null.
            Assert.Equal(JTokenType.Null, Ok("lanvaro", "getAnalytics", new { pointer = "country" })?.Type ?? JTokenType.Null);
        }

        [Fact]
        public void DashboardAndMenu()
        {
            var dashboard = Ok("lanvaro", "getDashboard", null);
            Assert.Equal(5, (int)dashboard["items"].Single(i => (string)i["widget"] == "kpi")["data"]);
            // Without a token the dashboard is refused with 403 and a message.
            var (status, body) = host.Call("lanvaro", "getDashboard", null);
            Assert.Equal(403, status);
            Assert.Equal("No dashboard available for current user", (string)body["error"]);

            var apps = Ok("lanvaro", "getCurrentUser", null)["apps"].Select(a => (string)a["name"]).ToList();
            Assert.Contains("analytics", apps);
            Assert.Contains("reports", apps);
            var context = Ok("mapping", "getContext", new { pointerString = "customer" });
            Assert.True((bool)context["hasStatistics"]);
            Assert.True((bool)context["hasAnalyticsProvider"]);
            Assert.False((bool)Ok("mapping", "getContext", new { pointerString = "country" })["hasStatistics"]);

            // profiles with no provider of their own share the one registered for no profile, once
            host.Application.ResolveModule<LANVAROWebApplication>(true).RegisterDashboardContentProvider<CustomerDashboard>();
            // Two profiles with no provider of their own; the assertion below fails if the shared
            // provider's kpi item appears twice.
            User.GetByUsername("admin").Profiles = "user,guest";
            Assert.Single(Ok("lanvaro", "getDashboard", null)["items"], i => (string)i["widget"] == "kpi");
        }

        [Fact]
        public void DateSelections()
        {
            DateTime today = DateTime.Today;
            var quarters = new[] { MappingStoreSocket.ReportPreDateSelection.Q1, MappingStoreSocket.ReportPreDateSelection.Q2, MappingStoreSocket.ReportPreDateSelection.Q3, MappingStoreSocket.ReportPreDateSelection.Q4 };
            for (int q = 0; q < 4; q++)
            {
                // the last ended quarter of that number: this year's, or last year's where it has not ended
                var s = quarters[q];
                // Quarter q starts on the first of month 3q+1 and ends the day before three months
                // later; for q = 1 that is the first of month 4 through the last day of month 6.
                Assert.Equal(new DateTime(s.Start.Year, 3 * q + 1, 1), s.Start);
                Assert.Equal(s.Start.AddMonths(3).AddDays(-1), s.End);
                // The end lies within the past year, up to and including today, which makes it the
                // last ended quarter with that number.
                Assert.InRange(s.End, today.AddYears(-1).AddDays(1), today);
                Assert.Equal("Q" + (q + 1) + " " + s.Start.Year, s.Label);
            }
            var lastMonth = MappingStoreSocket.ReportPreDateSelection.LastMonth;
            // Last month runs from the first of the previous month to the day before this month's
            // first.
            Assert.Equal(new DateTime(today.Year, today.Month, 1).AddMonths(-1), lastMonth.Start);
            Assert.Equal(new DateTime(today.Year, today.Month, 1).AddDays(-1), lastMonth.End);
            var monthToDate = MappingStoreSocket.ReportPreDateSelection.MonthToDate;
            Assert.Equal(new DateTime(today.Year, today.Month, 1), monthToDate.Start);
            // Month to date runs from this month's first through today.
            Assert.Equal(today, monthToDate.End);
        }
    }
}
