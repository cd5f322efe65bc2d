using System.Collections;
using Newtonsoft.Json;

namespace StarStack.Utils
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// JSON text of the object, honouring the JsonProperty and JsonConverter attributes of its
        /// type.
        /// </summary>
        public static string ToJsonNew(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// The items joined by the separator; a null sequence gives null.
        /// </summary>
        public static string IEnumerableToString(this IEnumerable items, string separator)
        {
            return items == null ? null : string.Join(separator, items.Cast<object>());
        }
    }
}
