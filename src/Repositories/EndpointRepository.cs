/*
 * Replaces every stored endpoint with the given set: the collection is cleared, then bulk-inserted
 * in one transaction, without raising OnCollectionUpdated.
 */
using LiteDB;
using CalmeRel.Models;

namespace CalmeRel.Repositories
{
    public class EndpointRepository : BaseRepository<ApiEndpoint>, IEndpointRepository
    {
        protected override string CollectionName { get; } = "Endpoints";

        public EndpointRepository(ILiteDatabase db) : base(db)
        {
        }

        public void Sync(params ApiEndpoint[] apiEndpoints)
        {
            Collection.DeleteAll();
            AddRange(apiEndpoints);
        }
    }
}
