/*
 * Reads a JSON array of servers into a list of the concrete server type for the service named in
 * the reader's path, then returns it as List<IServer>; writing is not supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CalmeRel.Models;
using CalmeRel.Models.API;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalmeRel.Converters
{
    internal class JsonServerListConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Takes the second dot-separated segment of the JSON path as the service name, so a
            // path "a.X.b" gives "X". A path with no dot makes the index throw.
            string serviceName = reader.Path.Split('.')[1];

            Type type = Type.GetType("CalmeRel.Models." + serviceName + "+Server");
            if (type == null)
            {
                // For an unknown service, the array is skipped so the reader moves past it, and an
                // empty list is returned.
                reader.Skip();
                return new List<CalmeRel.Models.IServer>();
            }

            // Builds a List<T> of the concrete type so ToObject reads each element as that type.
            IList resultList = (IList)typeof(List<>).MakeGenericType(type).GetConstructor(Type.EmptyTypes).Invoke(null);

            var listType = resultList.GetType();

            JArray jsonServers = JArray.Load(reader);

            IList servers = (IList)jsonServers.ToObject(listType, serializer);
            // Each element must implement IServer, or the cast throws.
            return servers.Cast<CalmeRel.Models.IServer>().ToList();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
