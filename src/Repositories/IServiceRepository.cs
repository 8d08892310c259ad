/*
 * Stores ServiceInfo entities, with a params Sync that takes zero or more of them.
 */
using CalmeRel.Models;
using CalmeRel.Models.API;

namespace CalmeRel.Repositories
{
    public interface IServiceRepository : IBaseRepository<ServiceInfo>
    {
        void Sync(params ServiceInfo[] services);
    }
}
