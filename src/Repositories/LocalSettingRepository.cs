/*
 * Reads and writes named local settings; lookups match on Name and take the first match, and
 * writes never raise OnCollectionUpdated. The generic methods convert between the stored Setting
 * and Setting<T>.
 */
using System.Collections.Generic;
using LiteDB;
using CalmeRel.Models;

namespace CalmeRel.Repositories;

public class LocalSettingRepository : BaseRepository<Setting>, ILocalSettingRepository
{
    #region Override Properties

    /// <inheritdoc />
    protected override string CollectionName { get; } = "LocalSettings";

    #endregion

    #region Construct

    /// <summary>
    /// Default constructor
    /// </summary>
    /// <param name="db">Database of Local data</param>
    public LocalSettingRepository(ILiteDatabase db) : base(db)
    {
    }

    #endregion

    #region Public Methods

    /// <inheritdoc />
    public bool Update<T>(Setting<T> setting)
    {
        return base.Update((Setting)setting);
    }

    /// <inheritdoc />
    public void InsertOrUpdate(string name, object value)
    {
        // Upsert by name: a missing name creates a new Setting, while an existing one has its
        // Value overwritten and is updated in place, keeping its Id.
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

    /// <inheritdoc />
    public Setting<T> FindByName<T>(string name)
    {
        return (Setting<T>)Collection.FindOne(s => s.Name == name);
    }

    /// <inheritdoc />
    public string? FindValueByName(string name)
    {
        return FindValueByName<string>(name);
    }

    /// <inheritdoc />
    public T? FindValueByName<T>(string name)
    {
        var entity = (Setting<T>)Collection.FindOne(s => s.Name == name);
        // A name that is not stored yields default(T), such as 0 for int or null for string.
        if (entity == null) return default;
        return entity.Value;
    }


    /// <inheritdoc />
    public void Sync(Dictionary<string, object?> settings)
    {
    }

    #endregion
}
