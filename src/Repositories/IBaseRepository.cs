/*
 * Declares a generic store for IEntity types; Query hands back a LiteDB ILiteQueryable for further
 * filtering. Every write method (Add, AddOrUpdate, AddRange, Update, Delete, DeleteAll) takes a
 * notifyCollectionUpdated flag that defaults to false. TriggerCollectionUpdated is a separate call
 * for raising the collection event.
 */
using LiteDB;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using CalmeRel.Models;

namespace CalmeRel.Repositories
{
    public interface IBaseRepository<T> where T : IEntity
    {
        T Add(T entity, bool notifyCollectionUpdated=false);
        T AddOrUpdate(T entity, bool notifyCollectionUpdated = false);
        void AddRange(IEnumerable<T> entities, bool notifyCollectionUpdated = false);
       bool Update(T entity, bool notifyCollectionUpdated = false);
        bool Delete(long? id, bool notifyCollectionUpdated = false);

        int DeleteAll(bool notifyCollectionUpdated=false);
        void TriggerCollectionUpdated();
        event Action OnCollectionUpdated;
        /// <summary>
        /// Unlike OnCollectionUpdated, which carries no data, this event delivers a
        /// NotifyDataChanged&lt;T&gt; for a single entity.
        /// </summary>
        event Action<NotifyDataChanged<T>> OnEntityStateChanged;
        IEnumerable<T> All();
        ILiteQueryable<T> Query();
        T FirstOrDefault(Expression<Func<T, bool>> predicate);
        T FindById(long? id);


        /// <summary>
        /// BeginTrans and Commit each return a bool instead of throwing to signal their outcome.
        /// </summary>
        bool BeginTrans();
        bool Commit();
    }
}
