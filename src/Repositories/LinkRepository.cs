/*
 * Keeps the Links collection in line with the given data: the list overload replaces all rows,
 * while the single-link overload inserts or updates one row by Id. Neither overload raises
 * OnCollectionUpdated.
 */
using System.Collections.Generic;
using LiteDB;
using CalmeRel.Models.API;

namespace CalmeRel.Repositories
{
    public class LinkRepository : BaseRepository<Link>, ILinkRepository
    {
        protected override string CollectionName { get; } = "Links";

        public LinkRepository(ILiteDatabase db) : base(db)
        {
        }

        public void Sync(List<Link> links)
        {
            DeleteAll();

            AddRange(links);
        }

        public void Sync(Link link)
        {
            AddOrUpdate(link);
        }
    }
}
