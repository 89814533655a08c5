/*
 * Splits a LINQ expression tree into a query left for the service and compiled delegates that
 * finish the work in memory. Split visits the tree and cuts out Queryable First, FirstOrDefault
 * and Select calls. MakeDelegate turns each cut call into an Enumerable call over a sequence
 * parameter and compiles it. Take and Skip are rebuilt over their changed source, and any other
 * call is returned as it stands with its arguments unvisited.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using ServiceStack.Common;
using EVVEVAN.Common.LinqToMU.Helpers;

namespace EVVEVAN.Common.LinqToMU {
    public class MUQuerySplitter : ExpressionVisitor {
        List<Delegate> _delegates;

        /// <summary>
        /// The visitor meets the outer call before its source, so each delegate is put before those
        /// of the calls around it, and the delegates run innermost first.
        /// </summary>
        public Result Split(Expression expr) {
            _delegates = new List<Delegate> ();

            return new Result {
                Expression = Visit(expr),
                Delegates = _delegates
            };
        }

        protected override Expression VisitMethodCall(MethodCallExpression node) {
            if (node.Method.DeclaringType == typeof (Queryable)) {
                if (node.Method.Name == "First") {
                    MakeDelegate(node);

                    // With a predicate, e.g. q.First(x => x.Id == 5), the query becomes q.Where(x
                    // => x.Id == 5) while the delegate still calls First with that predicate;
                    // without one only the visited source is kept.
                    return node.Arguments.Count > 1 ? MakeWhereNode(node) : Visit(node.Arguments[0]);
                }

                if (node.Method.Name == "FirstOrDefault") {
                    MakeDelegate(node);

                    return node.Arguments.Count > 1 ? MakeWhereNode(node) : Visit(node.Arguments[0]);
                }

                if (node.Method.Name == "Select") {
                    MakeDelegate(node);

                    // The source is returned unvisited, so calls below a Select stay in the query
                    // unchanged.
                    return node.Arguments[0];
                }

                // Take and Skip stay in the service query. Their source is still visited, and they
                // are rebuilt for the element type of what is left of it.
                if (node.Method.Name == "Take" || node.Method.Name == "Skip") {
                    var source = Visit(node.Arguments[0]);
                    // Removing a Select changes the source's element type, e.g. to IQueryable<A>
                    // from IQueryable<string>, so Take or Skip is re-closed over the first generic
                    // argument of the new source type.
                    return Expression.Call(node.Method.GetGenericMethodDefinition().MakeGenericMethod(TypeHelpers.GetElementType(source.Type)), source, node.Arguments[1]);
                }
            }

            return node;
        }

        Expression MakeWhereNode(MethodCallExpression expr) {
            var query = expr.Method.GetGenericMethodDefinition ();
            // Looks up Where with First's parameter shape (IQueryable<TSource>,
            // Expression<Func<TSource,bool>>); the Func<TSource,int,bool> overload fails on
            // argument count. The original arguments, quoted predicate included, are passed
            // unchanged.
            var method = typeof(Queryable).GetMethodExt("Where", query.GetParameters().Select(x => x.ParameterType).ToArray());
            method = method.MakeGenericMethod(expr.Method.GetGenericArguments());

            return Expression.Call(method, expr.Arguments);
        }

        void MakeDelegate(MethodCallExpression expr) {
            var method = ConvertToEnumerableMethod(expr.Method);
            var args = method.GetParameters();

            var param = Expression.Parameter(args[0].ParameterType, args[0].Name);
            // Quoted lambdas are unwrapped because the Enumerable method takes delegates, not
            // expression trees.
            var all = new List<Expression> {param}.Concat(expr.Arguments.Skip(1).Select(arg =>
                                                                                                arg.NodeType ==
                                                                                                ExpressionType.Quote
                                                                                                    ? ((UnaryExpression)
                                                                                                       arg).Operand
                                                                                                    : arg)).ToList();
            var lambdaResult = Expression.Lambda(Expression.Call(method, all), param);
            _delegates.Insert(0, lambdaResult.Compile());
        }

        // Converts return type of IQueryable
        public static MethodInfo ConvertToEnumerableMethod(MethodInfo method) {
            var name = method.Name;
            var gen = new Type[0];

            if (method.IsGenericMethod) {
                gen = method.GetGenericArguments();
                method = method.GetGenericMethodDefinition();
            }

            // Maps each Queryable parameter type to the shape GetMethodExt matches: Expression<X>
            // to X, IQueryable<T> to the open IEnumerable<>, other generic types to their
            // definition. For Select this gives IEnumerable<> and Func<TSource,TResult>, and the
            // Enumerable method found is then closed with the original generic arguments.
            var newTypes = method.GetParameters().Select(x => {
                                                             var t = x.ParameterType;
                                                             if (typeof (Expression).IsAssignableFrom(t)) {
                                                                 return t.GetGenericArguments().First();
                                                             }

                                                             if (typeof (IQueryable).IsAssignableFrom(t)) {
                                                                 return t.IsGenericType ? typeof (IEnumerable<>) : typeof (IEnumerable);
                                                             }

                                                             return t.IsGenericType ? t.GetGenericTypeDefinition() : t;
                                                         }).ToArray();
            method = typeof(Enumerable).GetMethodExt(name, newTypes);

            if (gen.Any()) {
                method = method.MakeGenericMethod(gen);
            }
            return method;
        }

        /// <summary>
        /// Expression is the rewritten query tree and Delegates are the in-memory steps applied to
        /// its result.
        /// </summary>
        public class Result {
            public Expression Expression;
            public List<Delegate> Delegates;
        }
    }
}
