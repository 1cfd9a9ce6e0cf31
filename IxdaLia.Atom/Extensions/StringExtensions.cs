/*
 * Wraps Newtonsoft's JsonConvert as extension methods: a non-null value serializes to a JSON
 * string, compact unless asked otherwise, and a non-null string deserializes to T with default
 * settings.
 */
using IxdaLia.Pure.Utils;
using Newtonsoft.Json;


namespace IxdaLia.Atom.Extensions
{
    public static class StringExtensions
    {
        public static string SerializeObject<T>(this T instance, Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.None)
        {
            AppUtils.AssertNotNull(instance, nameof(instance));
            return JsonConvert.SerializeObject(instance, formatting);
        }

        public static T DeserializeObject<T>(this string json)
        {
            AppUtils.AssertNotNull(json, nameof(json));
            return JsonConvert.DeserializeObject<T>(json);
        }

    }
}
