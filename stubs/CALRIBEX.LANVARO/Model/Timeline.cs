// Stand-in for the LANVARO host: timeline comments and audit log entries, kept as pocos in the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Security.Principal;

namespace CALRIBEX.LANVARO.Model
{
    public static class TimelineContainer
    {
        public static void AddCommentToTimeline(ITimelineContainer container, string comment)
        {
            PocoStore.Save(new TimelineEntry()
            {
                ID = Guid.NewGuid(),
                EntityID = ((IEntity)container).ID,
                Title = Application.Current.User.Account.UserName,
                Comment = comment,
                Date = DateTime.Now,
                IsUserGeneratedContent = true,
                User = Application.Current.User.Account
            });
        }

        public static bool HasTimelineContent(Guid id)
        {
            return PocoStore.Query<TimelineEntry>().Any(i => i.EntityID == id);
        }
    }

    public class TimelineEntry : IPoco
    {
        public Guid ID { get; set; }

        public Guid EntityID { get; set; }

        public string Title { get; set; }

        public string Comment { get; set; }

        public DateTime Date { get; set; }

        public bool IsUserGeneratedContent { get; set; }

        public User User { get; set; }

        public bool CanDelete()
        {
            return User != null && Application.Current.User.IsSignedIn && User.ID == Application.Current.User.Account.ID;
        }

        public void DeleteEager()
        {
            PocoStore.Delete(this);
        }
    }
}

namespace CALRIBEX.LANVARO.Security.AuditLog
{
    public class AuditLogDetails
    {
        public DateTime LogDate { get; set; }
    }

    public class AuditLogEntry : IPoco
    {
        public Guid ID { get; set; }

        public Guid EntityID { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public User Account { get; set; }

        public AuditLogDetails Details { get; set; }

        /// <summary>
        /// Logs a change of the given entity, made by the current account.
        /// </summary>
        public static void Add(IAuditable entity, string title, string description)
        {
            var user = Application.Current.User;
            PocoStore.Save(new AuditLogEntry()
            {
                ID = Guid.NewGuid(),
                EntityID = entity.ID,
                Title = title,
                Description = description,
                Account = user.IsSignedIn ? user.Account : null,
                Details = new AuditLogDetails() { LogDate = DateTime.Now }
            });
        }

        public static IEnumerable<AuditLogEntry> Get(IAuditable entity)
        {
            return PocoStore.Query<AuditLogEntry>().Where(i => i.EntityID == entity.ID);
        }
    }

    public interface IAuditable : IEntity
    {
    }
}
