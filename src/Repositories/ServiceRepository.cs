/*
 * Upserts each given service by Id, leaving unlisted ones stored, then raises OnCollectionUpdated
 * once, even when the input is empty.
 */
using LiteDB;
using CalmeRel.Models.API;

namespace CalmeRel.Repositories;

public class ServiceRepository : BaseRepository<ServiceInfo>, IServiceRepository
{
    protected override string CollectionName { get; } = "Services";

    public ServiceRepository(ILiteDatabase db) : base(db)
    {
    }

    public void Sync(params ServiceInfo[] services)
    {
        foreach (var service in services) AddOrUpdate(service);

        TriggerCollectionUpdated();
    }
}
