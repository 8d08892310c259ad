using System;
using System.Linq.Expressions;

namespace CalmeRel.Utils
{
    /// <summary>
    /// Builds a filter expression out of conditions joined with OR.
    /// </summary>
    public static class PredicateBuilder
    {
        public static Expression<Func<T, bool>> False<T>() => item => false;

        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            var invokedRight = Expression.Invoke(right, left.Parameters);
            return Expression.Lambda<Func<T, bool>>(Expression.OrElse(left.Body, invokedRight), left.Parameters);
        }
    }
}
