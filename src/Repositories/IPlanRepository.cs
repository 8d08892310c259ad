/*
 * Stores Plan entities, with a params Sync that takes zero or more plans.
 */
using CalmeRel.Libraries.Models.API;
using CalmeRel.Models;

namespace CalmeRel.Repositories
{
    public interface IPlanRepository : IBaseRepository<Plan>
    {
        void Sync(params Plan[] plans);
    }

}
