/*
 * Lists the available reports and runs one by name. GetReport checks access and looks up the
 * registered report. It then creates that report's generator type by reflection and lets the
 * generator fill a new Report for the pointer and date range. Export calls GetReport and flattens
 * each row into a dynamic record keyed by dimension and metric names. It then writes those records
 * as CSV and returns them as UTF-8 bytes.
 */
using CALRIBEX.LANVARO.Mapping.Schema;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Module;
using CALRIBEX.LANVARO.Statistics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace CALRIBEX.LANVARO.UI.API.Socket
{
    public class ReportingSocket
    {
        public IEnumerable<ReportMetaInformation> GetReports()
        {
            return Application.Current.Mapping.Statistics.GetReports();
        }

        public FileContent Export(ContentPointer pointer, string name, DateTime start, DateTime end, string channel)
        {
            if(!Application.Current.Mapping.Statistics.CanAccessReport(name))
            {
                throw new Security.Principal.NotAuthorizedException("You have no access to this report.");
            }

            var report = GetReport(pointer, name, start, end, channel);
            var records = new List<dynamic>();

            foreach (var row in report.Rows)
            {
                // An ExpandoObject is used through IDictionary so that column names can be set at
                // run time. A metric named like a dimension would make Add throw for a duplicate
                // key.
                IDictionary<string, object> expandoObject = new System.Dynamic.ExpandoObject();

                // Row values are read by position, so row.Dimensions and row.Metrics must line up
                // with report.Dimensions and report.Metrics.
                for (int i = 0; i < report.Dimensions.Count; i++)
                {
                    var dim = report.Dimensions[i];
                    expandoObject.Add(dim.Name, row.Dimensions[i].Value);
                }

                for (int i = 0; i < report.Metrics.Count; i++)
                {
                    var met = report.Metrics[i];
                    expandoObject.Add(met.Name, row.Metrics[i].Value);
                }

                records.Add(expandoObject);
            }
            
            using (var stringWriter = new StringWriter())
            using (var csv = new CsvHelper.CsvWriter(stringWriter, CultureInfo.InvariantCulture, false))
            {
                csv.WriteRecords(records);

                var csvString = stringWriter.ToString();
                var data = Encoding.UTF8.GetBytes(csvString);

                // The name is lowercased and has the form
                // report_<name>_<date>_<hour>_<minute>.csv. The date comes from the current
                // culture's short format with slashes turned into dashes, and the minute is not
                // zero-padded, so 14:07 ends in _14_7.
                return new FileContent($"report_{name}_{DateTime.Now.ToShortDateString().Replace('/', '-')}_{DateTime.Now.Hour}_{DateTime.Now.Minute}.csv".ToLower(), data);
            }
        }

        public Report GetReport(ContentPointer pointer, string name, DateTime start, DateTime end, string channel)
        {
            if (!Application.Current.Mapping.Statistics.CanAccessReport(name))
            {
                throw new Security.Principal.NotAuthorizedException("You have no access to this report.");
            }

            var report = Application.Current.Mapping.Statistics.GetReport(name);

            if (report != null)
            {
                // The generator type must implement IReportGenerator and have a parameterless
                // constructor, or this line throws.
                IReportGenerator generator = (IReportGenerator)Activator.CreateInstance(report.Generator);
                var definition = new Report();

                definition.Name = Application.Current.Mapping.Statistics.GetReportName(report.Generator);
                definition.Label = Application.Current.Mapping.Statistics.GetReportLabel(report.Generator);
                definition.Description = Application.Current.Mapping.Statistics.GetReportDescription(report.Generator);

                var filters = new ReportGeneratorFilters()
                {
                    ContentPointer = pointer,
                    Start = start,
                    End = end
                };

                // Capabilities are set before Generate runs, so the generator receives a
                // definition that already has them.
                definition.Capabilities.CanFilterTimePeriod = report.CanFilterTimePeriod;

                generator.Generate(definition, filters);

                return definition;
            }

            // A report name that is not registered returns null.
            return null;
        }
    }
}
