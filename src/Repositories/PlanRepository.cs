/*
 * Replaces all stored plans with the given ones on each Sync; no collection event is raised.
 */
using LiteDB;
using CalmeRel.Libraries.Models.API;

namespace CalmeRel.Repositories
{
    public class PlanRepository : BaseRepository<Plan>, IPlanRepository
    {
        protected override string CollectionName => "Plans";

        public PlanRepository(ILiteDatabase db) : base(db)
        {
        }

        public void Sync(params Plan[] plans)
        {
            Collection.DeleteAll();
            AddRange(plans);
        }
    }
}
