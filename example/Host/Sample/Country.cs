/*
 * A country entity holding an ID, a required name and a code of at most two characters, shown by
 * its name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using CALRIBEX.LANVARO.Model;

namespace LANVARO.Example.Host.Sample
{
    /// <summary>A country: a settings class.</summary>
    public class Country : IEntity
    {
        public Guid ID { get; set; }

        [Required]
        public string Name { get; set; }

        [MaxLength(2)]
        public string Code { get; set; }

        public override string ToString()
        {
            // Returns Name as it is, so an unset name gives null.
            return Name;
        }
    }
}
