/*
 * Stores Setting entries looked up by name. Values are written as object and read back either as a
 * string or, through the generic overloads, as T. Sync takes a dictionary mapping names to values.
 */
using System.Collections.Generic;
using CalmeRel.Models;

namespace CalmeRel.Repositories
{
    public interface ILocalSettingRepository : IBaseRepository<Setting>
    {
        void InsertOrUpdate(string name, object value);
        bool Update<T>(Setting<T> setting);
        Setting<T> FindByName<T>(string name);
        string FindValueByName(string name);
        T FindValueByName<T>(string name);
        void Sync(Dictionary<string, object> settings);
    }
}
