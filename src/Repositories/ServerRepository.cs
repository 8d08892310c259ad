/*
 * Merges server lists into the Servers collection by Id: flagged deletions remove stored rows,
 * everything else is inserted or updated, and the local favorite flag is kept. The root-object
 * overload first flattens every list property into one array. Each merge raises
 * OnCollectionUpdated once at the end, not per server.
 */
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using CalmeRel.Models;
using CalmeRel.Models.API;

namespace CalmeRel.Repositories
{
    public class ServerRepository : BaseRepository<IServer>, IServerRepository
    {
        protected override string CollectionName { get; } = "Servers";

        public ServerRepository(ILiteDatabase db) : base(db)
        {
        }

        public void Sync(params IServer[] servers)
        {
            // An empty input returns early, so no collection event is raised.
            if (servers.Any() is false) return;

            var existingServers = All().ToList();

            foreach (var server in servers)
            {
                var existingServer = existingServers.FirstOrDefault(s => s.Id == server.Id);

                if (server.DeletedAt.HasValue && existingServer != null)
                {
                    Delete(existingServer.Id);
                    continue;
                }

                // IsFavorited is copied from the stored row before AddOrUpdate, which would
                // otherwise replace it with the incoming value.
                if (existingServer != null) server.IsFavorited = existingServer.IsFavorited;
                AddOrUpdate(server);
            }

            TriggerCollectionUpdated();
        }

        public void Sync(ServerListRootObject serversRoot)
        {
            var allServers = new List<IServer>();

            var properties = serversRoot.GetType().GetProperties();

            foreach (var property in properties)
            {
                // Every public property must hold a List<IServer> or null; a property of any other
                // type makes this cast throw.
                var servers = (List<IServer>?)property.GetValue(serversRoot);

                if (servers == null)
                {
                    continue;
                }

                allServers.AddRange(servers);
            }

            Sync(allServers.ToArray());
        }

        public void SyncSorts(Dictionary<long, int> serversSorts)
        {
            var existingServers = All().ToList();

            // Keys are server Ids and values are the new OrderIndex; unknown Ids are skipped and
            // no event is raised.
            foreach (var serverSort in serversSorts)
            {
                var server = existingServers.FirstOrDefault(s => s.Id == serverSort.Key);

                if (server is null) continue;

                server.OrderIndex = serverSort.Value;
                Update(server);
            }
        }
    }
}
