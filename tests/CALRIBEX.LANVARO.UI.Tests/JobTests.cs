/*
 * Drives the job socket through a signed-in TestHost and checks schedule arithmetic directly.
 * ProcessesAndPackages saves customers and runs the WelcomePackage process and package by id. It
 * then counts "welcomed" in each loaded customer to see who was handled; the local functions Ok
 * and Welcomed share the host and token. NextRunDateAndPrettyfy checks
 * ProcessMapping.GetNextRunDate and the Prettyfy relative-time text against the clock.
 */
using System;
using System.Linq;
using System.Threading;
using CALRIBEX.LANVARO.Extension;
using CALRIBEX.LANVARO.Mapping;
using LANVARO.Example.Host.Sample;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALRIBEX.LANVARO.UI.Tests
{
    /// <summary>The job socket (processes and packages) on the sample's welcome package, signed in over HTTP.</summary>
    public class JobTests
    {
        [Fact]
        public void ProcessesAndPackages()
        {
            using var host = new TestHost();
            string token = host.SignIn();
            JToken Ok(string method, object args)
            {
                var (status, body) = host.Call("job", method, args, token);
                Assert.True(status == 200, method + ": " + body);
                return body;
            }
            // Counts how often the text welcomed appears in the loaded customer JSON, using the
            // split count minus one.
            int Welcomed(string id) => host.Call("entity", "load", new { path = "customer/" + id }, token).Body.ToString().Split("welcomed").Length - 1;
            // Each save to this path creates a customer and returns its id.
            string anna = (string)host.Call("entity", "save", new { path = "customer/00000000-0000-0000-0000-000000000000", newValues = new { name = "Anna" } }, token).Body;
            string bob = (string)host.Call("entity", "save", new { path = "customer/00000000-0000-0000-0000-000000000000", newValues = new { name = "Bob" } }, token).Body;

            var process = Ok("getProcesses", null).Single();
            Assert.Equal("WelcomePackage", (string)process["name"]);
            // Prettyfy drops partial minutes, as the 10.5-minute case below shows, so this reads
            // 59.
            Assert.Equal("in 59 minutes", (string)process["nextRunTime"]);
            Assert.False((bool)process["isRunning"]);
            var package = Ok("getPackages", null).Single();
            Assert.Equal("WelcomePackage", (string)package["name"]);
            Assert.False((bool)package["isRunning"]);

            // Running the process welcomes existing customers and moves the next run date later.
            Ok("runProcess", new { id = (string)process["id"] });
            Assert.Equal(1, Welcomed(anna));
            var next = Ok("getProcesses", null).Single();
            Assert.True((DateTime)next["nextRunDate"] > (DateTime)process["nextRunDate"]);

            string carl = (string)host.Call("entity", "save", new { path = "customer/00000000-0000-0000-0000-000000000000", newValues = new { name = "Carl" } }, token).Body;
            // The package run welcomes carl, added after the process run, and leaves bob at one,
            // so nobody is welcomed twice.
            Ok("runPackage", new { id = (string)package["id"] });
            Assert.Equal(1, Welcomed(carl));
            Assert.Equal(1, Welcomed(bob));

            // a process that is due runs by itself
            host.Application.Mapping.Application.RegisterProcess<WelcomePackage>(TimeSpan.Zero);
            string dora = (string)host.Call("entity", "save", new { path = "customer/00000000-0000-0000-0000-000000000000", newValues = new { name = "Dora" } }, token).Body;
            // TimeSpan.Zero makes the newly registered process due at once, and SpinUntil polls
            // for up to 5000 ms until the background run reaches dora.
            Assert.True(SpinWait.SpinUntil(() => Welcomed(dora) == 1, 5000));

            Assert.Equal(404, host.Call("job", "runProcess", new { id = Guid.NewGuid() }, token).Status);
            Assert.Equal(404, host.Call("job", "runPackage", new { id = Guid.NewGuid() }, token).Status);
            // Without a token the job socket answers 401.
            Assert.Equal(401, host.Call("job", "getProcesses", null).Status);
        }

        [Fact]
        public void NextRunDateAndPrettyfy()
        {
            var process = new ProcessMapping(new PackageMapping(typeof(WelcomePackage)), TimeSpan.FromHours(2));
            var last = new DateTime(2026, 3, 1, 10, 0, 0);
            // The next run is the last run plus the interval: 10:00 plus 2 hours is 12:00.
            Assert.Equal(new DateTime(2026, 3, 1, 12, 0, 0), process.GetNextRunDate(last));
            // Without a last run it counts from now, so the result lies within the minute before
            // now plus 2 hours.
            Assert.InRange(process.GetNextRunDate(null), DateTime.Now.AddHours(2).AddMinutes(-1), DateTime.Now.AddHours(2));

            // Spans round down: 10.5 minutes reads 10, 61 minutes reads 1 hour, 3.2 days reads 3,
            // 61 days reads 2 months and 400 days reads 1 year.
            Assert.Equal("just now", DateTime.Now.Prettyfy());
            Assert.Equal("in 10 minutes", DateTime.Now.AddMinutes(10.5).Prettyfy());
            Assert.Equal("1 hour ago", DateTime.Now.AddMinutes(-61).Prettyfy());
            Assert.Equal("3 days ago", DateTime.Now.AddDays(-3.2).Prettyfy());
            Assert.Equal("in 2 months", DateTime.Now.AddDays(61).Prettyfy());
            Assert.Equal("1 year ago", DateTime.Now.AddDays(-400).Prettyfy());
        }
    }
}
