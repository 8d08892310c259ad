/*
 * Exposes a connection server whose type is a class implementing IServer.
 */
using CalmeRel.Models;

namespace CalmeRel
{
    public interface ITypedServer<T> where T : class, IServer
    {
        T ConnectionServer { get; }
    }
}
