/*
 * Gives a socket-facing API snapshot records of the application's scheduled processes and
 * packages, and passes run requests through to Application.Current. GetProcesses works out each
 * process's next run date from the last run time recorded for its package type, then sorts by that
 * date. GetPackages sorts by type name. The class keeps no fields, so each call reads the current
 * application state afresh.
 */
using CALRIBEX.LANVARO.Extension;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CALRIBEX.LANVARO.UI.API.Socket
{
    public class JobSocket
    {
        public class ProcessMeta
        {
            public Boolean IsRunning { get; set; }
            public Boolean IsError { get; set; }
            public DateTime NextRunDate { get; set; }
            public string NextRunTime { get; set; }
            public String Name { get; set; }
            public Guid ID { get; set; }
        }
        public class PackageMeta
        {
            public Boolean IsRunning { get; set; }
            public String Name { get; set; }
            public Guid ID { get; set; }
        }
        public Task RunProcess(Guid id)
        {
            return Application.Current.RunProcess(id);
        }
        public Task RunPackage(Guid id)
        {
            return Application.Current.RunPackage(id);
        }
        public IEnumerable<ProcessMeta> GetProcesses()
        {
            List<ProcessMeta> metas = new List<ProcessMeta>();
            foreach (var process in Application.Current.Mapping.Application.Processes)
            {
                // Null when no earlier run is recorded for this package type; it is handed to
                // GetNextRunDate unchanged.
                DateTime? last = Application.Current.Variables.GetLastRunTime(process.PackageType);
                DateTime next = process.GetNextRunDate(last);
                metas.Add(new ProcessMeta()
                {
                    ID = process.ID,
                    NextRunDate = next,
                    Name = process.PackageType.Name,
                    IsRunning = process.IsRunning,
                    IsError = process.IsError,
                    NextRunTime = next.Prettyfy()
                });
            }
            // OrderBy is deferred, so sorting happens when the caller enumerates the result, over
            // the list already filled.
            return metas.OrderBy(i => i.NextRunDate);
        }

        public IEnumerable<PackageMeta> GetPackages()
        {
            List<PackageMeta> metas = new List<PackageMeta>();
            foreach (var package in Application.Current.Mapping.Application.Packages)
            {
                metas.Add(new PackageMeta()
                {
                    ID = package.ID,
                    Name = package.Type.Name,
                    IsRunning = Application.Current.IsPackageRunning(package.ID),
                });
            }
            return metas.OrderBy(i => i.Name);
        }
    }
}
