/*
 * Reads an object with Service, State and Server members into a ServerWithState. The service's
 * Name selects the concrete server type, and an unknown name yields null; writing is not
 * supported.
 */
using System;
using CalmeRel.Models;
using CalmeRel.Models.API;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalmeRel.Converters
{
    internal class JsonServerWithStateConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken obj = JToken.Load(reader);
            ServiceInfo serviceInfo = obj["Service"].ToObject<ServiceInfo>();
            EntityState state = obj["State"].ToObject<EntityState>();
            Type type = Type.GetType("CalmeRel.Models." + serviceInfo.Name + "+Server");
            if (type == null)
                return null;

            // ToObject is called without the caller's serializer, so the server is read with
            // default settings and none of the caller's converters.
            var server = (IServer)obj["Server"].ToObject(type);
            return new ServerWithState() { State = state, Server = server };
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
