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

namespace CALRIBEX.LANVARO.Model
{
    public static class TimelineContainer
    {
        public static void AddCommentToTimeline(ITimelineContainer container, string comment)
        {
            throw new NotImplementedException();
        }

        public static bool HasTimelineContent(Guid id)
        {
            throw new NotImplementedException();
        }
    }

    public class TimelineEntry
    {
        public bool CanDelete()
        {
            throw new NotImplementedException();
        }

        public string Comment { get; set; }

        public DateTime Date { get; set; }

        public void DeleteEager()
        {
            throw new NotImplementedException();
        }

        public Guid EntityID { get; set; }

        public Guid ID { get; set; }

        public bool IsUserGeneratedContent { get; set; }

        public string Title { get; set; }

        public User User { get; set; }
    }
}

namespace CALRIBEX.LANVARO.Security.AuditLog
{
    public class AuditLogDetails
    {
        public DateTime LogDate { get; set; }
    }

    public class AuditLogEntry
    {
        public User Account { get; set; }

        public string Description { get; set; }

        public AuditLogDetails Details { get; set; }

        public static IEnumerable<AuditLogEntry> Get(IAuditable entity)
        {
            throw new NotImplementedException();
        }

        public Guid ID { get; set; }

        public string Title { get; set; }
    }

    public interface IAuditable
    {

    }
}
