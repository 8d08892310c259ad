/*
 * Holds a Trojan server's port with username and password credentials.
 */
namespace CalmeRel.Models
{

    public class Trojan
    {
        public class Server : ServerBase
        {
            public int Port { get; set; }

            public string Username { get; set; }

            public string Password { get; set; }
        }

    }


}
