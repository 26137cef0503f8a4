// Stand-in for Firestore's value model: the field value types a document can hold, their copies
// and their ordering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Plugin.CloudFirestore;

namespace Firebase.Backend
{
    internal static class Values
    {
        /// <summary>
        /// The stored form of a value: integers become long, other numbers double, lists
        /// List&lt;object&gt; and maps Dictionary&lt;string, object&gt;, all copied. With storeTypes,
        /// dates become Timestamp and Timestamps and GeoPoints stay; without it (the callable
        /// protocol's JSON shapes) they are refused.
        /// </summary>
        internal static object Normalize(object value, bool storeTypes = true)
        {
            switch (value)
            {
                case null:
                case string _:
                case bool _:
                case long _:
                case double _:
                case Timestamp _ when storeTypes:
                case GeoPoint _ when storeTypes:
                    return value;
                case int i: return (long)i;
                case float f: return (double)f;
                case DateTime dt when storeTypes: return new Timestamp(dt);
                case DateTimeOffset dto when storeTypes: return new Timestamp(dto.UtcDateTime);
                case IDictionary<string, object> map:
                    return map.ToDictionary(kv => kv.Key, kv => Normalize(kv.Value, storeTypes));
                case IEnumerable list:
                    return list.Cast<object>().Select(item => Normalize(item, storeTypes)).ToList();
                default:
                    throw new ArgumentException($"Unsupported value type: {value.GetType().FullName}");
            }
        }

        internal static Dictionary<string, object> NormalizeMap(IDictionary<string, object> map)
        {
            if (map == null)
                throw new ArgumentNullException(nameof(map));
            return (Dictionary<string, object>)Normalize(map);
        }

        /// <summary>
        /// A deep copy of a stored value, so that readers never share lists or maps with the store.
        /// </summary>
        internal static object Copy(object value)
        {
            switch (value)
            {
                case Dictionary<string, object> map:
                    return map.ToDictionary(kv => kv.Key, kv => Copy(kv.Value));
                case List<object> list:
                    return list.Select(Copy).ToList();
                default:
                    return value;
            }
        }

        internal static Dictionary<string, object> CopyMap(Dictionary<string, object> map) =>
            map == null ? null : (Dictionary<string, object>)Copy(map);

        /// <summary>
        /// Reads a field by name.
        /// </summary>
        internal static bool TryGetField(IDictionary<string, object> data, string field, out object value)
        {
            value = null;
            if (data == null)
                return false;
            return data.TryGetValue(field, out value);
        }

        private static int TypeRank(object value)
        {
            switch (value)
            {
                case null: return 0;
                case bool _: return 1;
                case long _:
                case double _: return 2;
                case Timestamp _: return 3;
                case string _: return 4;
                default: return 7;
            }
        }

        /// <summary>
        /// Firestore's ordering: by type first (null, bool, number, timestamp, string), then by
        /// value.
        /// </summary>
        internal static int Compare(object left, object right)
        {
            var rankCompare = TypeRank(left).CompareTo(TypeRank(right));
            if (rankCompare != 0)
                return rankCompare;

            switch (left)
            {
                case null:
                    return 0;
                case bool b:
                    return b.CompareTo((bool)right);
                case long l when right is long r:
                    return l.CompareTo(r);
                case long _:
                case double _:
                    return Convert.ToDouble(left).CompareTo(Convert.ToDouble(right));
                case Timestamp t:
                    return t.CompareTo((Timestamp)right);
                case string s:
                    return string.CompareOrdinal(s, (string)right);
                default:
                    return 0;
            }
        }
    }
}
