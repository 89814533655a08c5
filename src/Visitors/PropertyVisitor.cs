/*
 * Extracts a dotted property path and its leaf type from an expression, to name
 * MUQueryTranslator's query parts. Member accesses are met outermost first and each name is
 * inserted at the front, so x.A.B yields "A.B" with the type of B. Constants give an empty name.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVVEVAN.Common.LinqToMU.QueryHelpers;

namespace EVVEVAN.Common.LinqToMU.Visitors
{
    public class PropertyVisitor : ExpressionVisitor
    {
        private List<string> _names;
        private Type _type;

        public PropertyVisistorResult GetPropertyName(Expression expr)
        {
            _names = new List<string>();
            _type = null;
            Visit(expr);
            return new PropertyVisistorResult()
                {
                    Name = String.Join(".", _names),
                    Type = _type
                };
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            _names.Insert(0, node.Member.Name);
            if (_type == null)
            {
                _type = node.Type;
            }            
            return base.VisitMember(node);
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            if ( node.Method.DeclaringType != null
                && node.Method.DeclaringType.Namespace == typeof(MUBaseModelQueryExtensions).Namespace)
            {
                // Query-helper calls add a name and stop the walk, since their arguments are not
                // visited. _Field takes its segment from its second argument; other helpers use
                // their own name without leading underscores.
                if (node.Method.Name == "_Field")
                {
                    var segment = (String)Expression.Lambda(node.Arguments[1]).Compile().DynamicInvoke();
                    _names.Insert(0, segment);
                }
                else
                {
                    _names.Insert(0, node.Method.Name.TrimStart(new [] {'_'}));    
                }
                
                return node;
            }
            //support select
            if ((node.Method.DeclaringType == typeof(System.Linq.Queryable) | node.Method.DeclaringType == typeof(System.Linq.Enumerable)) && node.Method.Name == "Select")
            {                
                // The selector is visited before the source because names are prepended:
                // x.Items.Select(i => i.Name) gives "Items.Name".
                Visit(node.Arguments[1]);
                Visit(node.Arguments[0]);                
                return node;
            }
            throw new NotSupportedException("Unsupported method call: " + node);
        }
    }
}
