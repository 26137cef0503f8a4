using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using alvaza.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

[assembly: Dependency(typeof(alvaza.Droid.FirebaseFunctions))]
namespace alvaza.Droid
{
    /// <summary>
    /// Calls the cloud functions through the Firebase callable client. The request goes over as
    /// the JSON form its JsonProperty names give, and the reply comes back as plain values:
    /// objects as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;, integers as long and
    /// other numbers as double.
    /// </summary>
    public class FirebaseFunctions : IFirebaseFunctions
    {
        public async Task<Dictionary<string, object>> CallFunction<T>(string functionName, T data)
        {
            var callable = Firebase.Functions.FirebaseFunctions.Instance.GetHttpsCallable(functionName);
            var result = await callable.CallAsync(ToCallableData(data));

            // A reply that is not an object has no success key, so the services report the
            // default error.
            return result.Data as Dictionary<string, object> ?? new Dictionary<string, object>();
        }

        static object ToCallableData<T>(T data)
        {
            var json = JsonConvert.SerializeObject(data);

            // Dates stay strings, so a message that looks like a date is sent as typed.
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return ToPlainValue(JToken.ReadFrom(reader));
            }
        }

        static object ToPlainValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToPlainValue(p.Value));
                case JTokenType.Array:
                    return token.Children().Select(ToPlainValue).ToList();
                case JTokenType.Integer:
                    // Integers beyond long's range come back as BigInteger and go over as double.
                    return ((JValue)token).Value is long integer ? integer : (object)(double)token;
                case JTokenType.Float:
                    return (double)token;
                case JTokenType.Boolean:
                    return (bool)token;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return token.ToString();
            }
        }
    }
}
