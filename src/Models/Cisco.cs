/*
 * Cisco.Server extends the shared ServerBase with a numeric Port.
 */
namespace CalmeRel.Models;

public class Cisco
{
    public class Server : ServerBase
    {
        public long Port { get; set; }
    }
}
