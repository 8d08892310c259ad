using System;
using CalmeRel.Models;
using CalmeRel.Models.API;
using Newtonsoft.Json;
using Xunit;

namespace CalmeRel.Tests
{
    public class ServerJsonTests
    {
        // The converters are internal to the program; Mono can't read its friend assemblies, whose
        // attributes name WPF, so they are made by reflection.
        private static JsonConverter Converter(string name) =>
            (JsonConverter)Activator.CreateInstance(typeof(IServer).Assembly.GetType("CalmeRel.Converters." + name), true);

        [Fact]
        public void ServerListsTakeTheirTypeFromTheProtocolName()
        {
            var json = @"{ ""Servers"": {
                ""OpenVPN"": [ { ""Id"": 1, ""ServiceId"": 1, ""UdpProfile"": ""client"" } ],
                ""Cisco"": [ { ""Id"": 2, ""Port"": 443, ""Address"": ""host,sni"" } ],
                ""trojan"": [ { ""Id"": 3, ""Port"": 443 } ] } }";

            var root = JsonConvert.DeserializeObject<ApiRootObject>(json);

            Assert.Equal("client", Assert.IsType<OpenVPN.Server>(Assert.Single(root.Servers.OpenVPN)).UdpProfile);
            Assert.Equal(443, Assert.IsType<Cisco.Server>(Assert.Single(root.Servers.Cisco)).Port);
            // No protocol is named "trojan", so that list is skipped.
            Assert.Empty(root.Servers.Trojan);
            Assert.Null(root.Servers.VPN);
        }

        [Fact]
        public void SingleServerTakesItsTypeFromItsOnlyProperty()
        {
            var server = JsonConvert.DeserializeObject<IServer>(@"{ ""ShadowSocks"": { ""Id"": 4, ""ServerPort"": 8388, ""Encryption"": ""aes-256-gcm"" } }", Converter("JsonServerConverter"));
            var unknown = JsonConvert.DeserializeObject<IServer>(@"{ ""Unknown"": { ""Id"": 5 } }", Converter("JsonServerConverter"));

            Assert.Equal(8388, Assert.IsType<Models.ShadowSocks.Server>(server).ServerPort);
            Assert.Null(unknown);

            // A serializer that holds the converter reads one server after another.
            var serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { Converter("JsonServerConverter") } });
            foreach (var json in new[] { @"{ ""Trojan"": { ""Id"": 6, ""Port"": 443 } }", @"{ ""Cisco"": { ""Id"": 7, ""Port"": 8443 } }" })
                Assert.NotNull(serializer.Deserialize<IServer>(new JsonTextReader(new System.IO.StringReader(json))));
        }
    }
}
