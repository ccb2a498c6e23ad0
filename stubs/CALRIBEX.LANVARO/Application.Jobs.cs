// Stand-in for the LANVARO host: a plain, in-memory replacement of the host types this module calls.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Model;

namespace CALRIBEX.LANVARO
{
    public partial class Application
    {
        public bool IsPackageRunning(Guid id)
        {
            return GetPackage(id).IsRunning;
        }

        public Task RunPackage(Guid id)
        {
            return RunPackage(GetPackage(id));
        }

        public Task RunProcess(Guid id)
        {
            ProcessMapping process = Mapping.Application.Processes.FirstOrDefault(i => i.ID == id) ?? throw new ObjectNotFoundException("No process with this id.");
            return RunPackage(process.Package);
        }

        private PackageMapping GetPackage(Guid id)
        {
            return Mapping.Application.Packages.FirstOrDefault(i => i.ID == id) ?? throw new ObjectNotFoundException("No package with this id.");
        }

        /// <summary>
        /// Runs the package on a task (or hands back the run in progress) and keeps its run time.
        /// </summary>
        internal Task RunPackage(PackageMapping package)
        {
            lock (package)
            {
                if (!package.IsRunning)
                {
                    Variables.SetLastRunTime(package.Type, DateTime.Now);
                    IPackage instance = (IPackage)Activator.CreateInstance(package.Type);
                    package.Task = Task.Run(instance.Run);
                }
                return package.Task;
            }
        }
    }

    /// <summary>
    /// Variables of the application: the last run time of each package type.
    /// </summary>
    public class ApplicationVariables
    {
        private readonly ConcurrentDictionary<Type, DateTime> _lastRunTimes = new ConcurrentDictionary<Type, DateTime>();

        public DateTime? GetLastRunTime(Type packageType)
        {
            return _lastRunTimes.TryGetValue(packageType, out DateTime time) ? time : null;
        }

        public void SetLastRunTime(Type packageType, DateTime time)
        {
            _lastRunTimes[packageType] = time;
        }
    }
}

namespace CALRIBEX.LANVARO.Extension
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The distance of the date to now in words: "just now", "in 5 minutes", "3 days ago".
        /// </summary>
        public static string Prettyfy(this DateTime value)
        {
            TimeSpan span = value - DateTime.Now;
            TimeSpan distance = span.Duration();
            string text;
            if (distance.TotalMinutes < 1)
            {
                return "just now";
            }
            else if (distance.TotalHours < 1)
            {
                text = Count((int)distance.TotalMinutes, "minute");
            }
            else if (distance.TotalDays < 1)
            {
                text = Count((int)distance.TotalHours, "hour");
            }
            else if (distance.TotalDays < 30)
            {
                text = Count((int)distance.TotalDays, "day");
            }
            else if (distance.TotalDays < 365)
            {
                text = Count((int)(distance.TotalDays / 30), "month");
            }
            else
            {
                text = Count((int)(distance.TotalDays / 365), "year");
            }
            return span.Ticks < 0 ? text + " ago" : "in " + text;
        }

        private static string Count(int amount, string unit)
        {
            return amount == 1 ? "1 " + unit : amount + " " + unit + "s";
        }
    }
}
