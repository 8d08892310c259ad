using CalmeRel.Models;
using CalmeRel.Models.API;

namespace CalmeRel.Repositories
{
    /// <summary>
    /// Stores the API endpoints the client can choose from.
    /// </summary>
    public interface IEndpointRepository : IBaseRepository<ApiEndpoint>
    {
        /// <summary>
        /// Replaces the stored endpoints with the given ones.
        /// </summary>
        void Sync(params ApiEndpoint[] apiEndpoints);
    }
}
