/*
 * Stores Link entities and takes them in through two Sync overloads: one for a whole list and one
 * for a single Link.
 */
using CalmeRel.Models;
using CalmeRel.Models.API;
using System.Collections.Generic;

namespace CalmeRel.Repositories
{
    public interface ILinkRepository : IBaseRepository<Link> 
    {
        void Sync(List<Link> links);
        void Sync(Link link);
    }
}
