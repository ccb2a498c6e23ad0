/*
 * Serves an entity's timeline. Stored TimelineEntry records for the pointer's identifier are
 * merged with audit log entries when the audit trail module is registered and the entity is
 * auditable, and the result is ordered newest first. Post adds a comment only when the current
 * user may comment. Remove deletes an entry after the entry's own CanDelete check.
 */
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Security.AuditLog;
using CALRIBEX.LANVARO.Security.Principal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALRIBEX.LANVARO.UI.API.Socket
{
    public class TimelineSocket
    {
        public IEnumerable<TimelineResponse> GetTimeline(ContentPointer pointer)
        {
            // The projection runs in memory after ToList, so it can call GetShortName and read the
            // current user. CanDelete is true only for entries written by the current account.
            var timeline = PocoStore.Query<TimelineEntry>()
                .Where(i => i.EntityID == pointer.Identifier)
                .ToList()
                .Select(i => new TimelineResponse()
                {
                    Title = i.Title,
                    Comment = i.Comment,
                    Date = i.Date,
                    IsUserEntry = i.IsUserGeneratedContent,
                    ID = i.ID,
                    UserName = i.User != null ? i.User.UserName : string.Empty,
                    UserShortName = i.User != null ? User.GetShortName(i.User.UserName) : string.Empty,
                    CanDelete = (i.User != null && i.User.ID == Application.Current.User.Account.ID)
                }).ToList();

            // Add audit trail log
            if (Application.Current.Mapping.Modules.IsRegistered<Module.AuditTrailModule>())
            {
                // Audit entries are added only when the entity exists as IAuditable.
                if (EntityStore.Exists<IAuditable>(pointer.Identifier.Value))
                {
                    var entity = EntityStore.Load(pointer.Identifier);
                    // Audit entries always get the log icon and CanDelete false, and Entity is set
                    // to the log entry's own ID.
                    var auditLog = AuditLogEntry.Get((IAuditable)entity).ToList().Select(i => new TimelineResponse()
                    {
                        Title = i.Title,
                        Comment = i.Description,
                        Date = i.Details.LogDate,
                        IsUserEntry = false,
                        Icon = "lanvaro:log",
                        Entity = i.ID,
                        ID = i.ID,
                        UserName = i.Account != null ? i.Account.UserName : string.Empty,
                        UserShortName = i.Account != null ? User.GetShortName(i.Account.UserName) : string.Empty,
                        CanDelete = false
                    });

                    timeline.AddRange(auditLog);
                }
            }

            // Dates from both sources sort together, and audit entries use their LogDate.
            return timeline.OrderByDescending(i => i.Date);
        }

        public void Post(ContentPointer pointer, string comment)
        {
            // A user without permission gets no error; the comment is just not added.
            if (Application.Current.User.CanCommentToTimeline(pointer))
            {
                TimelineContainer.AddCommentToTimeline((ITimelineContainer)EntityStore.Load(pointer.Identifier), comment);
            }
        }

        public void Remove(Guid id)
        {
            var timelineItem = PocoStore.Load<TimelineEntry>(id);

            // Unlike Post, a refused delete throws a ModelException.
            if(!timelineItem.CanDelete())
            {
                throw new ModelException("You are not allowed to delete this message");
            }

            timelineItem.DeleteEager();
        }

        /// <summary>
        /// Timeline item sent to the client. Icon and Entity are filled only for audit log entries.
        /// </summary>
        public class TimelineResponse
        {
            public Guid ID { get; set; }

            public string Icon { get; set; }

            public Guid? Entity { get; set; }

            public string Title { get; set; }

            public string Comment { get; set; }

            public DateTime Date { get; set; }

            public bool IsUserEntry { get; set; }

            public bool CanDelete { get; set; }

            public string UserShortName { get; set; }

            public string UserName { get; set; }
        }
    }
}
