/*
 * Stores server-provided settings by name with string values; unlike the local repository, Sync
 * here writes straight to the collection, with no transaction and no events.
 */
using System.Collections.Generic;
using LiteDB;
using CalmeRel.Models;

namespace CalmeRel.Repositories
{
    public class ServerSettingRepository : BaseRepository<Setting>, IServerSettingRepository
    {
        protected override string CollectionName { get; } = "ServerSettings";

        public ServerSettingRepository(ILiteDatabase db) : base(db)
        {
        }

        public void InsertOrUpdate(string name, string value)
        {
            var entity = Collection.FindOne(x => x.Name == name);
            if (entity == null)
            {
                entity = new Setting(name, value);
                Add(entity);
            }
            else
            {
                entity.Value = value;
                Update(entity);
            }
        }

        public Setting FindByName(string name)
        {
            return Collection.FindOne(s => s.Name == name);
        }

        public string? FindValueByName(string name)
        {
            // Null is returned both for an unknown name and for a stored null Value; anything else
            // is turned into text with ToString.
            var entity = Collection.FindOne(x => x.Name == name);
            if (entity == null) return null;
            if (entity.Value == null) return null;
            return entity.Value.ToString();
        }

        public void Sync(List<Setting> settings)
        {
            // Clears, then bulk-inserts, so the stored settings become exactly the given list.
            Collection.DeleteAll();
            Collection.InsertBulk(settings);
        }
    }
}
