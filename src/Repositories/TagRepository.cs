/*
 * Merges tags by Id against a snapshot taken before the loop; it never deletes and never raises
 * collection events.
 */
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using CalmeRel.Models.API;

namespace CalmeRel.Repositories
{
    public class TagRepository : BaseRepository<Tag>, ITagRepository
    {
        protected override string CollectionName { get; } = "Tags";

        public TagRepository(ILiteDatabase db) : base(db)
        {
        }

        public void Sync(List<Tag> tags)
        {
            var existingTags = All().ToList();

            foreach (var tag in tags)
            {
                var existingTag = existingTags.FirstOrDefault(s => s.Id == tag.Id);
                if (existingTag == null)
                {
                    Add(tag);
                    continue;
                }

                // A known tag is rewritten only when it carries UpdatedAt; one without it keeps
                // the stored version.
                if (!tag.UpdatedAt.HasValue) continue;

                Update(tag);
            }
        }
    }
}
