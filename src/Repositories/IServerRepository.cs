/*
 * Stores IServer entries, which Sync takes either as individual servers or as a
 * ServerListRootObject. SyncSorts takes a dictionary of long keys to int sort values.
 */
using System.Collections.Generic;
using CalmeRel.Models;
using CalmeRel.Models.API;

namespace CalmeRel.Repositories
{
    public interface IServerRepository : IBaseRepository<IServer>
    {
        void Sync(params IServer[] servers);
        void Sync(ServerListRootObject serversRoot);
        void SyncSorts(Dictionary<long, int> serversSorts);
    }
}
