using CalmeRel.Models.API;
using CalmeRel.Models;
using System.Collections.Generic;

namespace CalmeRel.Repositories
{
    /// <summary>
    /// Stores server tags.
    /// </summary>
    public interface ITagRepository : IBaseRepository<Tag>
    {
        /// <summary>
        /// Brings stored tags into line with the list.
        /// </summary>
        void Sync(List<Tag> tags);
    }
}
