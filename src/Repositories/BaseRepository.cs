/*
 * A generic LiteDB repository that subclasses bind to one collection by naming it; the
 * repositories shown here inherit its CRUD methods and add a Sync method on top. Add, AddRange and
 * Update wrap their write in BeginTrans/Commit, while Delete and DeleteAll write directly. Each
 * writing method takes a notifyCollectionUpdated flag and raises OnCollectionUpdated only when it
 * is set, so callers doing many writes can stay silent and call TriggerCollectionUpdated once at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LiteDB;
using CalmeRel.Models;

namespace CalmeRel.Repositories
{
    public abstract class BaseRepository<T> : IBaseRepository<T>
        where T : IEntity
    {
        protected abstract string CollectionName { get; }
        private ILiteDatabase DB { get; }
        protected ILiteCollection<T> Collection { get; }

        public event Action? OnCollectionUpdated;

        public event Action<NotifyDataChanged<T>>? OnEntityStateChanged;

        protected BaseRepository(ILiteDatabase db)
        {
            DB = db;
            // CollectionName is read from the base constructor; a subclass value given by a
            // property initializer or an expression body is already available at this point.
            Collection = DB.GetCollection<T>(CollectionName);
        }

        public bool BeginTrans()
        {
            return DB.BeginTrans();
        }

        public bool Commit()
        {
            return DB.Commit();
        }

        public virtual T Add(T entity, bool notifyCollectionUpdated = false)
        {
            BeginTrans();
            var id = Collection.Insert(entity);
            // Returns the row read back by the id that Insert produced, not the passed object.
            var item = Collection.FindById(id);

            // Here the event fires before Commit, so handlers run while the transaction is still
            // open.
            if (notifyCollectionUpdated)
                OnCollectionUpdated?.Invoke();

            Commit();

            return item;
        }

        public virtual void AddRange(IEnumerable<T> entities, bool notifyCollectionUpdated = false)
        {
            BeginTrans();
            var insertedCount = Collection.InsertBulk(entities);
            Commit();

            // The event is raised once when at least one row was inserted.
            if (notifyCollectionUpdated && insertedCount > 0)
                OnCollectionUpdated?.Invoke();
        }

        public void TriggerCollectionUpdated()
        {
            OnCollectionUpdated?.Invoke();
        }

        public virtual T AddOrUpdate(T entity, bool notifyCollectionUpdated = false)
        {
            // Id decides the branch: no stored row with that Id means insert, otherwise update;
            // neither inner call raises an event.
            var currentEntity = FindById(entity.Id);
            if (currentEntity is null)
            {
                Add(entity);
            }
            else
            {
                Update(entity);
            }

            if (notifyCollectionUpdated)
                OnCollectionUpdated?.Invoke();

            // Returns the passed entity, not a copy read from the collection.
            return entity;
        }

        public virtual IEnumerable<T> All()
        {
            return Collection.FindAll();
        }

        public virtual ILiteQueryable<T> Query()
        {
            return Collection.Query();
        }

        public virtual T FirstOrDefault(Expression<Func<T, bool>> predicate)
        {
            return Collection.Query().Where(predicate).FirstOrDefault();
        }

        public virtual T? FindById(long? id)
        {
            return Collection.Query().Where(x => x.Id == id).FirstOrDefault();
        }

        public virtual bool Update(T entity, bool notifyCollectionUpdated = false)
        {
            BeginTrans();
            var result = Collection.Update(entity);
            Commit();

            if (notifyCollectionUpdated && result)
                OnCollectionUpdated?.Invoke();

            return result;
        }

        public virtual bool Delete(long? id, bool notifyCollectionUpdated = false)
        {
            // A null id finds nothing, so false comes back.
            var item = FindById(id);
            if (item is null) return false;

            var result = Collection.Delete(item.Id.HasValue ? (BsonValue)item.Id.Value : null);

            if (notifyCollectionUpdated && result)
                OnCollectionUpdated?.Invoke();

            return result;
        }

        public virtual int DeleteAll(bool notifyCollectionUpdated = false)
        {
            var deletedCount = Collection.DeleteAll();

            if (notifyCollectionUpdated && deletedCount > 0)
                OnCollectionUpdated?.Invoke();

            return deletedCount;
        }
    }
}
