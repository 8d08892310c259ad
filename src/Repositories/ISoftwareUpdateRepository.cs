/*
 * Stores SoftwareUpdate entities, taking one in through Sync and returning one through
 * GetSoftwareUpdate.
 */
using CalmeRel.Libraries.Models.API;

namespace CalmeRel.Repositories
{
    public interface ISoftwareUpdateRepository : IBaseRepository<SoftwareUpdate>
    {
        void Sync(SoftwareUpdate softwareUpdate);
        SoftwareUpdate GetSoftwareUpdate();
    }
}
