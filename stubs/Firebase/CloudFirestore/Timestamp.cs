// Stand-in for Plugin.CloudFirestore's Timestamp: a point in time stored in a document.
using System;

namespace Plugin.CloudFirestore
{
    public struct Timestamp : IEquatable<Timestamp>, IComparable<Timestamp>
    {
        private readonly long _utcTicks;

        /// <summary>
        /// A Local or Unspecified date is taken as local time and converted to UTC.
        /// </summary>
        public Timestamp(DateTime dateTime)
        {
            _utcTicks = (dateTime.Kind == DateTimeKind.Utc ? dateTime : dateTime.ToUniversalTime()).Ticks;
        }

        public DateTime ToDateTime() => new DateTime(_utcTicks, DateTimeKind.Utc);

        public int CompareTo(Timestamp other) => _utcTicks.CompareTo(other._utcTicks);

        public bool Equals(Timestamp other) => _utcTicks == other._utcTicks;

        public override bool Equals(object obj) => obj is Timestamp other && Equals(other);

        public override int GetHashCode() => _utcTicks.GetHashCode();
    }
}
