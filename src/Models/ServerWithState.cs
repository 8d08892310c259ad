/*
 * Pairs a server with an EntityState value.
 */
namespace CalmeRel.Models
{
    public class ServerWithState
    {
        public IServer Server { get; set; }
        public EntityState State { get; set; }
    }
}
