using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Security.AuditLog;

namespace LANVARO.Example.Host.Sample
{
    /// <summary>
    /// Business is the value that makes VatNumber available, through the ConditionalAvailability on
    /// that property.
    /// </summary>
    public enum CustomerKind
    {
        Private,
        Business,
        Government
    }

    /// <summary>
    /// A customer: the sample entity with every kind of member (see the mapping rule at the top of ModelMapping.cs).
    /// </summary>
    public class Customer : IEntity, IStatusContainer, IUrlContainer, IImageContainer, ITimelineContainer, IAuditable, IArchivableEntity, IUnArchivableEntity
    {
        /// <summary>
        /// Only Archive and UnArchive change this flag, and GetStatus and IsArchived both read it.
        /// </summary>
        private bool archived;

        public Guid ID { get; set; }

        [Required]
        [MaxLength(100)]
        public string Name { get; set; }

        [RegularExpression(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", ErrorMessage = "Enter a valid e-mail address")]
        [Display(Name = "E-mail", Prompt = "name@example.org")]
        public string Email { get; set; }

        public string City { get; set; }

        public CustomerKind Kind { get; set; }

        [Display(Name = "VAT number")]
        [ConditionalAvailability(PropertyName = "Kind", Value = CustomerKind.Business)]
        public string VatNumber { get; set; }

        public DateTime? Since { get; set; }

        public List<string> Tags { get; set; } = new List<string>();

        public Country Country { get; set; }

        /// <summary>
        /// MaxSize 1048576 is 1024 × 1024.
        /// </summary>
        [EntityImageRestrictions(MinWidth = 64, MinHeight = 64, MaxSize = 1048576)]
        public EntityImage Logo { get; set; }

        /// <summary>An instance method: sets the kind and country, tags the customer with the subject and shows it again.</summary>
        [Display(Name = "Send welcome")]
        public Customer SendWelcome(string subject, CustomerKind kind, Country country)
        {
            Kind = kind;
            Country = country;
            // Tags is a List, so calling this twice with the same subject adds the subject twice.
            Tags.Add(subject);
            EntityHelper.Save(this, true);
            // Returning an entity makes EntityStoreSocket.Invoke answer with a redirect to its ID.
            return this;
        }

        /// <summary>An instance method answering with a URL.</summary>
        public Uri ShowOnMap()
        {
            // A null City becomes an empty query. EscapeDataString keeps the city as one query
            // value, so "New York" becomes "New%20York".
            return new Uri("https://www.openstreetmap.org/search?query=" + Uri.EscapeDataString(City ?? string.Empty));
        }

        /// <summary>A global exporter: every customer as CSV.</summary>
        [Display(Name = "Export all")]
        public static FileContent ExportAll()
        {
            // The header fixes the column order, and every row ends with "\n" only.
            var text = new StringBuilder("Name;Email;City\n");
            foreach (Customer customer in EntityStore.Query<Customer>().OrderBy(c => c.Name))
            {
                text.AppendFormat("{0};{1};{2}\n", Field(customer.Name), Field(customer.Email), Field(customer.City));
            }
            return new FileContent("customers.csv", Encoding.UTF8.GetBytes(text.ToString()));
        }

        // a CSV field: quoted, with its quotes doubled, where it holds the separator, a quote or a line break
        private static string Field(string value)
        {
            // "a;b" becomes "\"a;b\"" and 'say "hi"' becomes '"say ""hi"""'. Null is returned as
            // null, so AppendFormat writes an empty field.
            return value == null || value.IndexOfAny(new[] { ';', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        public EntityStatus GetStatus()
        {
            return archived ? new EntityStatus("Archived", "grey") : new EntityStatus("Active", "green");
        }

        public string GetUrl()
        {
            return string.IsNullOrEmpty(Email) ? null : "mailto:" + Email;
        }

        public byte[] GetImage(int width, int height)
        {
            // With no Logo the container reports no image.
            return Logo?.GetImage(width, height, default(ScaleMode));
        }

        public bool IsArchived()
        {
            return archived;
        }

        public void Archive()
        {
            archived = true;
        }

        public void UnArchive()
        {
            archived = false;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>A derived type of customer.</summary>
    public class VipCustomer : Customer
    {
        public decimal Discount { get; set; }
    }
}
