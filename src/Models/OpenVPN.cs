/*
 * Holds an OpenVPN server with separate UDP and TCP profile texts.
 */
namespace CalmeRel.Models
{
    public class OpenVPN
    {
        public class Server : ServerBase
        {
            public string UdpProfile { get; set; }
            public string TcpProfile { get; set; }
        }
    }
}
