/*
 * Generic data access contract for entity classes with a parameterless constructor: lookup by id
 * or predicate, optionally filtered and ordered listing, and single or bulk writes that each
 * return an int.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

namespace CalleRo.Domain.Interfaces
{
    public interface IRepository<T> where T : class, new()
    {
        List<T> Get();
        T Get(int id);
        List<T> Get<TValue>( Expression<System.Func<T, bool>> predicate = null, Expression<System.Func<T, TValue>> orderBy = null );
        T Get(Expression<System.Func<T, bool>> predicate);
        int Insert(T entity);
        int Update(T entity);
        int Delete(T entity);
        int InsertAll(List<T> List);
    }
}
