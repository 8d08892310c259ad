/*
 * Holds a Shadowsocks server's port, password, encryption name, and optional plugin program with
 * its options.
 */
namespace CalmeRel.Models
{
    public class ShadowSocks
    {
        public class Server : ServerBase
        {
            public int ServerPort { get; set; }

            public string Password { get; set; }

            public string Encryption { get; set; }

            public string PluginProgram { get; set; }

            public string PluginOptions { get; set; }
        }
    }


}
