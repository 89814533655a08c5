/*
 * Rewrites a LINQ expression tree so that each SelectMany call is dropped and the query runs over
 * the outer element type instead of the pair type the result selector built. A SelectMany records
 * its pair type against the collection property name and the outer type, then yields only its
 * visited source. Later generic calls are rebuilt with mapped types swapped in. Each lambda's new
 * parameters are pushed on a stack so member reads on a pair can be redirected. Process must be
 * called per tree, since it resets all shared state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using EVVEVAN.Common.LinqToMU.QueryHelpers;

namespace EVVEVAN.Common.LinqToMU.Visitors
{
    public class SelectManyRemover : ExpressionVisitor
    {
        /// <summary>
        /// Maps each pair type made by a SelectMany result selector to the collection property it
        /// came from and the outer element type it replaces.
        /// </summary>
        private Dictionary<Type, TypeMapItem> _typeMap;
        /// <summary>
        /// Parameters of the lambdas being visited, innermost on top; VisitMember searches the top
        /// entry for a parameter of the mapped type.
        /// </summary>
        private Stack<List<ParameterExpression>> _parameterStack;
        private Dictionary<ParameterExpression, ParameterExpression> _parameters;

        private static readonly MethodInfo GenericFieldMethod =
            typeof (MUBaseModelQueryExtensions).GetMethod("_Field").GetGenericMethodDefinition();

        public Expression Process(Expression expression)
        {
            _typeMap = new Dictionary<Type, TypeMapItem>();
            _parameterStack = new Stack<List<ParameterExpression>>();
            _parameters = new Dictionary<ParameterExpression, ParameterExpression>();
            return Visit(expression);
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            if (node.Method.Name == "SelectMany")
            {
                var expression = Visit(node.Arguments[0]);
                // Arguments[1] is the quoted collection selector, for example x => x.Items, and
                // only its member name is kept.
                var propertyName = ((MemberExpression) ((LambdaExpression) ((UnaryExpression) node.Arguments[1]).Operand).Body).Member.Name;
                var type = ((LambdaExpression) ((UnaryExpression) node.Arguments[2]).Operand).ReturnType;
                // The first generic argument of the result type gives the outer element type, for
                // example X from a pair built as new { x, i }.
                var itemType = type.GetGenericArguments().First();

                // A pair built over an earlier pair is followed back to the outermost real type,
                // so nested SelectMany calls all map to one type.
                if (_typeMap.ContainsKey(itemType))
                    itemType = _typeMap[itemType].Type;
                
                // Add throws if the same pair type is mapped twice within one Process call.
                _typeMap.Add(type, new TypeMapItem() {Property = propertyName, Type = itemType});
                return expression;
            }

            var arguments = node.Arguments.Select(Visit).ToList();
            var method = node.Method;

            if (method.IsGenericMethod && method.ReturnType.IsGenericType)
            {
                var genericTypes = node.Method.GetGenericArguments();
                var baseMethod = node.Method.GetGenericMethodDefinition();
                // For example, Where over the pair type becomes Where over X once the pair type
                // maps to X.
                genericTypes = genericTypes.Select(t => _typeMap.ContainsKey(t) ? _typeMap[t].Type : t).ToArray();
                method = baseMethod.MakeGenericMethod(genericTypes);
            }

            return node.Object == null
                       ? Expression.Call(method, arguments)
                       : Expression.Call(Visit(node.Object), method, arguments);
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            if (node.Expression != null && _typeMap.ContainsKey(node.Expression.Type))
            {
                // Reading the pair's first property, for example t.x, becomes the outer parameter
                // itself; reading any other property, for example t.i, becomes _Field over that
                // parameter with the collection name, here Items.
                if (node.Expression.Type.GetProperties().First().Name == node.Member.Name)
                    return _parameterStack.Peek().First(x => x.Type == _typeMap[node.Expression.Type].Type);

                var method = GenericFieldMethod.MakeGenericMethod(node.Type);
                return Expression.Call(method, _parameterStack.First().First(x => x.Type == _typeMap[node.Expression.Type].Type), Expression.Constant(_typeMap[node.Expression.Type].Property));
            }

            return base.VisitMember(node);
        }
        
        protected override Expression VisitParameter(ParameterExpression node)
        {
            // Each mapped parameter gets one new parameter, so a lambda body that uses it directly
            // refers to the one its lambda declares; the name comes only from the type's hash code.
            if (!_typeMap.ContainsKey(node.Type))
                return node;
            if (!_parameters.ContainsKey(node))
                _parameters[node] = Expression.Parameter(_typeMap[node.Type].Type, "_" + node.Type.GetHashCode());
            return _parameters[node];
        }

        protected override Expression VisitLambda<T>(Expression<T> node)
        {
            // Visiting parameters first swaps pair-typed ones for their mapped ones, so the body
            // and the new lambda share the same parameter objects.
            var parameterNodes = node.Parameters.Select(p => Visit(p) as ParameterExpression).ToList();
            _parameterStack.Push(parameterNodes);
            // The untyped Lambda call infers a delegate type from the new parameter types, because
            // the old T may name the pair type.
            var finished = Expression.Lambda(Visit(node.Body), parameterNodes);
            _parameterStack.Pop();
            return finished;
        }

        /// <summary>
        /// One entry of the type map: the replacement element type and the source collection
        /// property name.
        /// </summary>
        protected class TypeMapItem
        {
            public Type Type;
            public string Property;
        }
    }
}
