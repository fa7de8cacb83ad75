/*
 * Generic wrappers over Json.NET that turn a T into JSON text and back, using default settings.
 */
using Newtonsoft.Json;

namespace AndroidGesture
{
    public static class Serializer<T>
    {
        public static T Desrialize(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string Serialize(T value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
