/*
 * Implements ISerializer on top of Newtonsoft's JsonConvert with default settings and checks
 * inputs with AppUtils.AssertNotNull.
 */
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Utils;
using Newtonsoft.Json;

namespace IxdaLia.Atom.Utils.Serialize
{
    public class DefaultJsonSerializer:DisposableBase,ISerializer
    {
        public T Deserialize<T>(string str)
        {
            AppUtils.AssertNotNull(str,nameof(str));
            return JsonConvert.DeserializeObject<T>(str);
        }

        public string Serialize<T>(T obj)
        {
            AppUtils.AssertNotNull(obj,nameof(obj));
            // Indented output, unlike the compact default of the SerializeObject extension.
            return JsonConvert.SerializeObject(obj,Formatting.Indented);
        }
    }
}
