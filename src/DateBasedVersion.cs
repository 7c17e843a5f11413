/*
 * Represents a version as a tick count taken from a DateTime, so versions order and compare purely
 * by that number.
 */
using System;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class DateBasedVersion : IComparable<DateBasedVersion>
    {
        /// <summary>
        /// DateTime.MinValue has zero ticks, so this equals a parameterless instance and sorts
        /// before every positive version.
        /// </summary>
        public static readonly DateBasedVersion DefaultVersion = new DateBasedVersion(DateTime.MinValue.Ticks);
    
        [JsonProperty]
        public long Version { get; }

        [JsonIgnore]
        public DateTime VersionDate => new DateTime(Version, DateTimeKind.Utc);


        // Public empty constructor required for the Serialization extension methods to work
        public DateBasedVersion() {}

        public DateBasedVersion(DateTime dateTime)
        {
            Version = dateTime.Ticks;
        }
    
        [JsonConstructor]
        public DateBasedVersion(long version)
        {
            Version = version;
        }

        public int CompareTo(DateBasedVersion other)
        {
            if (ReferenceEquals(this, other))
            {
                return 0;
            }
            
            // Any instance compares greater than null, so nulls sort first.
            if (other is null)
            {
                return 1;
            }

            return Version.CompareTo(other.Version);
        }

        protected bool Equals(DateBasedVersion other)
        {
            return Version == other.Version;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact runtime type, so a subclass instance never equals a base instance
            // with the same ticks.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((DateBasedVersion)obj);
        }

        public override int GetHashCode()
        {
            return Version.GetHashCode();
        }

        public override string ToString()
        {
            return $"[{nameof(Version)}] {Version} [{nameof(VersionDate)}] {VersionDate:O}";
        }
    }
}
