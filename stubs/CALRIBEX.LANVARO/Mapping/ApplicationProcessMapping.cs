// Stand-in for the LANVARO host: a plain, in-memory replacement of the host types this module calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CALRIBEX.LANVARO.Mapping
{
    /// <summary>
    /// A package: a class a module registers; the application runs it on a task.
    /// </summary>
    public interface IPackage
    {
        void Run();
    }

    /// <summary>
    /// The packages and processes (packages run on an interval) of the application. While the application is the
    /// current one, a timer runs each process whose next run date has come.
    /// </summary>
    public class ApplicationProcessMapping
    {
        private readonly List<PackageMapping> _packages = new List<PackageMapping>();
        private readonly List<ProcessMapping> _processes = new List<ProcessMapping>();
        private Timer _timer;

        public IEnumerable<PackageMapping> Packages => _packages;

        public IEnumerable<ProcessMapping> Processes => _processes;

        public PackageMapping RegisterPackage<T>() where T : IPackage, new()
        {
            PackageMapping package = _packages.FirstOrDefault(i => i.Type == typeof(T));
            if (package == null)
            {
                package = new PackageMapping(typeof(T));
                _packages.Add(package);
            }
            return package;
        }

        public ProcessMapping RegisterProcess<T>(TimeSpan interval) where T : IPackage, new()
        {
            ProcessMapping process = new ProcessMapping(RegisterPackage<T>(), interval);
            lock (_processes)
            {
                _processes.Add(process);
            }
            _timer ??= new Timer(_ => RunDueProcesses(), null, 1000, 1000);
            return process;
        }

        private void RunDueProcesses()
        {
            Application application = Application.Current;
            if (application?.Mapping?.Application != this)
            {
                _timer.Dispose();
                return;
            }
            lock (_processes)
            {
                foreach (ProcessMapping process in _processes.Where(i => !i.IsRunning))
                {
                    if (process.GetNextRunDate(application.Variables.GetLastRunTime(process.PackageType)) <= DateTime.Now)
                    {
                        application.RunPackage(process.Package);
                    }
                }
            }
        }
    }

    public class PackageMapping
    {
        public PackageMapping(Type type)
        {
            Type = type;
        }

        public Guid ID { get; } = Guid.NewGuid();

        public Type Type { get; }

        internal Task Task { get; set; }

        internal bool IsRunning => Task != null && !Task.IsCompleted;
    }

    public class ProcessMapping
    {
        private readonly DateTime _registered = DateTime.Now;
        private readonly TimeSpan _interval;

        public ProcessMapping(PackageMapping package, TimeSpan interval)
        {
            Package = package;
            _interval = interval;
        }

        /// <summary>
        /// The last run (or, before the first, the registration) plus the interval.
        /// </summary>
        public DateTime GetNextRunDate(DateTime? lastRun)
        {
            return (lastRun ?? _registered) + _interval;
        }

        public Guid ID { get; } = Guid.NewGuid();

        public bool IsError => Package.Task != null && Package.Task.IsFaulted;

        public bool IsRunning => Package.IsRunning;

        internal PackageMapping Package { get; }

        public Type PackageType => Package.Type;
    }
}
