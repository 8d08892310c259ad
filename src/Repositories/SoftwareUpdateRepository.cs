/*
 * Holds at most one software update: Sync clears the collection and stores the given update, or
 * leaves it empty on null, and GetSoftwareUpdate returns the first row or default.
 */
using LiteDB;
using CalmeRel.Libraries.Models.API;

namespace CalmeRel.Repositories
{
    public class SoftwareUpdateRepository : BaseRepository<SoftwareUpdate>, ISoftwareUpdateRepository
    {
        protected override string CollectionName { get; } = "SoftwareUpdates";

        public SoftwareUpdateRepository(ILiteDatabase db) : base(db)
        {
        }

        public SoftwareUpdate GetSoftwareUpdate()
        {
            return Query().FirstOrDefault();
        }

        public void Sync(SoftwareUpdate? softwareUpdate)
        {
            DeleteAll();
            if (softwareUpdate != null) Add(softwareUpdate);
        }
    }
}
