/*
 * A LINQ query object that pairs an MUQueryProvider with an expression tree. A root instance uses
 * a constant that refers to itself as its expression, and the provider builds derived instances
 * around larger trees. Each enumeration hands the whole expression to the provider's Execute, so
 * every enumeration issues a new request. RequestUrl and TotalResultCount also go through the
 * provider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVVEVAN.Common.LinqToMU
{
	public class MUQueryable<T> : IOrderedQueryable<T>, IOrderedQueryable
	{
		private readonly MUQueryProvider _provider;
		private readonly Expression _expression;

		private readonly bool _skipTotalSize;

		public MUQueryable(MUQueryProvider provider, bool skipTotalSize)
		{
			if (provider == null)
			{
				throw new ArgumentNullException("provider");
			}

			_provider = provider;
			// The query's root is a constant holding this instance.
			_expression = Expression.Constant(this);
			_skipTotalSize = skipTotalSize;
		}

		public MUQueryable(MUQueryProvider provider, Expression expression, bool skipTotalSize)
		{
			if (provider == null)
			{
				throw new ArgumentNullException("provider");
			}

			if (expression == null)
			{
				throw new ArgumentNullException("expression");
			}

			// Rejects any expression whose result cannot be used as IQueryable<T>.
			if (!typeof(IQueryable<T>).IsAssignableFrom(expression.Type))
			{
				throw new ArgumentOutOfRangeException("expression");
			}

			_provider = provider;
			_expression = expression;
			_skipTotalSize = skipTotalSize;
		}

		public Type ElementType
		{
			get { return typeof(T); }
		}

		public Expression Expression
		{
			get { return _expression; }
		}

		public IQueryProvider Provider
		{
			get { return _provider; }
		}

		/// <summary>
		/// Each call executes the query again and sends a new request.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return ((IEnumerable)_provider.Execute(_expression)).GetEnumerator();
		}

    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
		  return ((IEnumerable<T>)_provider.Execute(_expression)).GetEnumerator();
    }

    public string RequestUrl
    {
		  get
		  {
			  return _provider.GetUrl(_expression);
		  }
    }

    /// <summary>
    /// The total comes from the provider's last fetch, so it matches this query only right after
    /// this query is enumerated. Skipping is checked twice, first through this instance's flag and
    /// then through the provider's.
    /// </summary>
    public int TotalResultCount
    {
      get
      {
		if (_skipTotalSize) throw new Exception("Total Size not requested in query");
		return _provider.GetTotalResults();
      }
    }
	}
}
