/*
 * Turns LINQ expression trees into request URLs for the client and runs them. Execute first
 * removes SelectMany calls, then splits the tree into a part the server can answer and a list of
 * delegates for the remaining steps. It builds the URL from the server part, fetches the items
 * through the generic FetchItems and feeds them through each delegate in turn. Every fetch
 * overwrites the stored total, so GetTotalResults reports the most recent query run through this
 * provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using EVVEVAN.Common.LinqToMU.Helpers;
using EVVEVAN.Common.LinqToMU.Visitors;

namespace EVVEVAN.Common.LinqToMU
{
	public class MUQueryProvider : IQueryProvider
	{
		private readonly MURequestClient _client;
		/// <summary>
		/// Holds the total from the last fetch; it is 0 before any fetch or when the response has
		/// no total.
		/// </summary>
		private int _totalResults;
		private readonly string _path;

		public bool SkipTotalSize { get; set; }
		public bool EnableSearchMutation { get; set; }

		public IList<string> Sites { get; set; }

		public MUQueryProvider(MURequestClient client) : this(client, "")
		{
		}

		public MUQueryProvider(MURequestClient client, string path)
		{
			_client = client;
			_path = string.IsNullOrEmpty(path) ? "" : path.ToLower();
		}

		/// <summary>
		/// Reading this before any query has been enumerated returns 0.
		/// </summary>
		public int GetTotalResults()
		{
			if (SkipTotalSize) throw new Exception("Total Size not requested in query");
			return _totalResults;
		}

		public IQueryable<T> CreateQuery<T>(Expression expression)
		{
			// Derived queries always pass false, so for them only the provider's SkipTotalSize
			// controls whether a total can be read.
			return new MUQueryable<T>(this, expression,false);
		}

		public IQueryable CreateQuery(Expression expression)
		{
			var outerElementType = expression.Type.GetGenericArguments().First();
			var queryType = typeof(MUQueryable<>).MakeGenericType(outerElementType);

			// Takes the first generic argument of the expression's type as the element type and
			// builds the matching MUQueryable through reflection.
			return (IQueryable)Activator.CreateInstance(queryType, new object[] { this, expression, false });
		}

		public T Execute<T>(Expression expression)
		{
			return (T)Execute(expression);
		}

		public object Execute(Expression expression)
		{
			var selectManyRemover = new SelectManyRemover();
			expression = selectManyRemover.Process(expression);
			var splitter = new MUQuerySplitter();
			var splitResult = splitter.Split(expression);

			expression = splitResult.Expression;
			var elementType = TypeHelpers.GetElementType(expression.Type);
			var url = _getUrl(expression);

			// The element type is known only at run time, so the generic FetchItems is closed over
			// it through reflection.
			var fetchItemsMethod = typeof(MUQueryProvider).GetMethod("FetchItems", BindingFlags.NonPublic | BindingFlags.Instance)
									.MakeGenericMethod(elementType);

			try
			{
				var items = fetchItemsMethod.Invoke(this, new object[] { url });

				// Each delegate receives the previous result, and the last delegate's output
				// becomes the query result.
				return splitResult.Delegates.Aggregate(items, (current, method) => method.DynamicInvoke(current));
			}
			catch (TargetInvocationException ex)
			{
				// Rethrows the exception from FetchItems or the delegates instead of the
				// reflection wrapper.
				throw ex.InnerException;
			}
		}

		protected string _getUrl(Expression expression)
		{
			var resultType = TypeHelpers.GetElementType(expression.Type);

			var translator = new MUQueryTranslator();
			var query = translator.Translate(expression);
			// With no path and a ProgramCard element, translated query "x" gives "programcard?x".
			var url = (string.IsNullOrEmpty(_path) ? resultType.Name.ToLower() : _path) + "?" + query;

            if (translator.IsSearch && EnableSearchMutation)
			{
				url = "search/" + url;
			}

			if (Sites != null && Sites.Any())
			{
				// A site list like a and b becomes "Site=$in('a','b')", joined with "&" unless the
				// query was empty.
				url += (string.IsNullOrEmpty(query) ? "Site=$in(" : "&Site=$in(") + string.Join(",", Sites.Select(s => "'" + Uri.EscapeDataString(s) + "'")) + ")";
			}

			return url;
		}

		protected IEnumerable<T> FetchItems<T>(string url)
		{
			var result = _client.Get<T>(url, SkipTotalSize);

			DateHelpers.LocalizeDateTimesInObject(result.Data);

			_totalResults = result.TotalSize.GetValueOrDefault();

			return result.Data;
		}

		/// <summary>
		/// Runs the same preprocessing as Execute without fetching, so it shows the URL that
		/// enumeration would request.
		/// </summary>
		public string GetUrl(Expression expression)
		{
			expression = new SelectManyRemover().Process(expression);
			var splitter = new MUQuerySplitter();
			var splitResult = splitter.Split(expression);
			return _getUrl(splitResult.Expression);
		}
	}
}
