using System;
using CalmeRel.Models.API;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalmeRel.Converters
{
    internal class JsonServerConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The payload is expected to be a single-property object whose property name is the
            // service name and whose value is that service's server data.
            JObject obj = JObject.Load(reader);
            JProperty property = (JProperty)obj.Root.First;
            string serviceName = property.Name;
            JToken serverData = property.Value;

            // The service name picks a nested type named Server inside a class under
            // CalmeRel.Models; an unknown name yields null instead of throwing.
            Type type = Type.GetType("CalmeRel.Models." + serviceName + "+Server");
            if (type == null)
                return null;

            // Taking this converter out while ToObject runs keeps it from calling back into this
            // converter, which reports CanConvert true for every type, and so avoids endless
            // recursion; it is put back for the caller's later values.
            int index = serializer.Converters.IndexOf(this);
            serializer.Converters.Remove(this);
            var server = (Models.IServer)serverData.ToObject(type, serializer);
            if (index >= 0)
                serializer.Converters.Insert(index, this);

            return server;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {

        }
    }
}
