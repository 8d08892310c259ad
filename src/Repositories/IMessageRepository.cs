/*
 * Stores Message entities; Sync takes them in as a params array, which may hold zero or more
 * messages.
 */
using CalmeRel.Models;
using CalmeRel.Models.API;

namespace CalmeRel.Repositories
{
    public interface IMessageRepository : IBaseRepository<Message>
    {
        void Sync(params Message[] messages);

    }

}
