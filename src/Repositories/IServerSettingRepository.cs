/*
 * Stores Setting entries looked up by name, with plain string values, in contrast to
 * ILocalSettingRepository's object and generic values. Sync takes a List<Setting>.
 */
using System.Collections.Generic;
using CalmeRel.Models;
using CalmeRel.Models.API;

namespace CalmeRel.Repositories
{
    public interface IServerSettingRepository : IBaseRepository<Setting>
    {
        void InsertOrUpdate(string name, string value);
        Setting FindByName(string name);
        string FindValueByName(string name);
        void Sync(List<Setting> settings);
    }


}
