namespace CalmeRel.Models;

public class WireGuard
{
    /// <summary>
    /// Profile is null when the server sends no configuration.
    /// </summary>
    public class Server : ServerBase
    {
        /// <summary>
        /// Configuration File of the server
        /// </summary>
        public string? Profile { get; set; }
    }
}
