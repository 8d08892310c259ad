// Stand-in for Shadowsocks for Windows' server model (ShadowSocks.Model.Server): the remote server, its
// cipher and password, and an optional SIP003 plugin with its options.
namespace ShadowSocks.Model
{
    public class Server
    {
        public string server { get; set; }

        public int server_port { get; set; }

        public string password { get; set; }

        public string method { get; set; }

        public string plugin { get; set; }

        public string plugin_opts { get; set; }
    }
}
