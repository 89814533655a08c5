/*
 * Turns a LINQ expression tree into an MU query string made of '&'-separated parts, one for each
 * condition or query option. Translate resets the shared state and walks the tree. Comparisons are
 * appended to the shared _list of MUExpression parts, and method-based options are prepended to
 * it. A Not flag is flipped around each negated subtree, so parts built inside it use the negated
 * operator. PropertyVisitor names the property of each part, and each value is found by compiling
 * and invoking the side that is not the property. After the walk, matching >= and <= parts are
 * merged, and each part renders itself as text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using EVVEVAN.Common.LinqToMU.Helpers;
using EVVEVAN.Common.LinqToMU.QueryHelpers;
using EVVEVAN.Common.LinqToMU.Visitors;
using ServiceStack.ServiceClient.Web;

namespace EVVEVAN.Common.LinqToMU
{
    /// <summary>
    /// The visitor is used for what it records in _list, not for the tree it returns.
    /// </summary>
    public class MUQueryTranslator : ExpressionVisitor
    {
        /// <summary>
        /// Query parts in output order, rebuilt by each Translate call. Comparisons and equality
        /// tests are appended. Contains, OrderBy, Take, Skip, IsNullOrEmpty, Like and Exists parts
        /// are inserted at index 0.
        /// </summary>
        private List<MUExpression> _list;
        /// <summary>
        /// True while visiting inside an odd number of Not operators; parts built meanwhile use
        /// their negated form where the code defines one.
        /// </summary>
        private bool _invert_because_of_not_operator;
        public List<Expression> _enumerableNodes { get; set; }
        /// <summary>
        /// Set to true when a Like call is translated; nothing else in the class sets it back after
        /// construction.
        /// </summary>
        public bool IsSearch{ get; private set; }
        
        public MUQueryTranslator()
        {
            IsSearch = false;
        }

        #region Public methods
        
        /// <summary>
        /// The entry point for the conversion of an expression to an MU query string
        /// </summary>
        /// <param name="expression"> The expression to be converted to a query string</param>
        /// <returns>MU query string built from the expression passed</returns>
        public string Translate(Expression expression)
        {
            // State is fresh for each call, so one translator can handle several expressions in
            // turn.
            _list = new List<MUExpression>();
            _invert_because_of_not_operator = false;
            Visit(expression);
            // Runs after the whole walk, when every >= and <= part is present, whichever Where or
            // && branch produced it.
            ReduceBetweens();
            // OrderBy on a bool key is stable and puts false first, so parts keep their order
            // except limit and offset, which move to the end. Example: Where(x => x.A ==
            // 1).OrderBy(x => x.B).Take(10) gives "B=$orderby('asc')&A=1&limit=10".
            return string.Join("&", _list.OrderBy(x => x.Operator == MUOperator.Limit || x.Operator == MUOperator.Offset).Select(x => x.ToString()));
        }

        #endregion

        #region Expression processing methods

        /// <summary>
        /// Handler to extract information from and translate method call expressions.
        /// Will translate calls to LINQ extension methods into API equivalent, as well as
        /// Contains, string.IsNullOrEmpty and the query helper extensions.
        /// </summary>
        /// <param name="node"> The expression to translate</param>
        /// <returns> The translated expression</returns>
        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            if (node.Method.DeclaringType == typeof(Queryable))
            {
                // Visiting the source first handles the earlier calls of the chain before this
                // one, innermost first.
                Visit(node.Arguments[0]);

                if (node.Method.Name == "Where")
                {
                    // The predicate body is unwrapped from its Quote node and lambda, and its
                    // conditions are then walked.
                    var predicate = ((LambdaExpression)((UnaryExpression)node.Arguments[1]).Operand).Body;
                    Visit(predicate);
                }
                else if (node.Method.Name == "OrderBy")
                {
                    // The key selector names the property and the direction is a string value, as
                    // in "B=$orderby('asc')". AddMethod prepends, so a later OrderBy in the chain
                    // is rendered before an earlier one.
                    AddMethod(MUOperator.OrderBy, node.Arguments[1], Expression.Constant("asc"));
                }
                else if (node.Method.Name == "OrderByDescending")
                {
                    AddMethod(MUOperator.OrderBy, node.Arguments[1], Expression.Constant("desc"));
                }
                else if (node.Method.Name == "Take")
                {
                    // Take and Skip have no property; the empty constant yields an empty name.
                    AddMethod(MUOperator.Limit, Expression.Constant(""), node.Arguments[1]);
                }
                else if (node.Method.Name == "Skip")
                {
                    AddMethod(MUOperator.Offset, Expression.Constant(""), node.Arguments[1]);
                }
                else if (node.Method.Name == "Select")
                {
                    if (node.Arguments[1].NodeType == ExpressionType.Quote)
                    {
                        var selectlambda = (LambdaExpression)((UnaryExpression)node.Arguments[1]).Operand;
                        if (selectlambda.Parameters.Count==1 && selectlambda.Parameters[0] == selectlambda.Body)
                        {
                            // pc => pc - only converts the queryable to an enumerable,
                            // so there is nothing to translate.
                            return node;
                        }    
                    }

                    // Any other projection is rejected, as no MUOperator represents one.
                    throw new NotSupportedException("Only empty Selects, as in .Select(pc => pc) are supported by Linq to MU. Not <" +node.Arguments[1].ToString() +">");
                }
                else
                {
                    throw new NotSupportedException(string.Format("The method '{0}' is not supported by Linq to MU", node.Method.Name));
                }
            }
            // ATTENTION: Strings are IEnumerable as well!
            else if ((node.Method.DeclaringType != typeof(string) && 
                    typeof(System.Collections.IEnumerable).IsAssignableFrom(node.Method.DeclaringType))
                || node.Method.DeclaringType == typeof(Enumerable))
            {
                if (node.Method.Name == "Contains")
                {
                    // A third argument, or a second one on an instance call, is an
                    // IEqualityComparer, which the query string cannot express.
                    if (node.Arguments.Count > 2 || (node.Object != null && node.Arguments.Count > 1))
                    {
                        throw new NotSupportedException("LinqToMU does not support IEqualityComparer in Contains method");
                    }

                    object[] values;
                    PropertyVisistorResult prop;

                    // An instance call such as list.Contains(x.A) has the collection in Object and
                    // the property in Arguments[0]. Enumerable.Contains(list, x.A) has them in
                    // Arguments[0] and [1].
                    if (node.Object != null)
                    {
                        prop = new PropertyVisitor().GetPropertyName(node.Arguments[0]);
                        // The collection is evaluated now, so the part holds its current elements.
                        // OfType<object> boxes each element and drops nulls. For example, new[]
                        // {1, 2} gives "A=$in(1,2)", since the array becomes the part's argument
                        // list.
                        values = ((System.Collections.IEnumerable)Expression.Lambda(node.Object).Compile().DynamicInvoke()).OfType<object>().ToArray();
                    }
                    else
                    {
                        prop = new PropertyVisitor().GetPropertyName(node.Arguments[1]);
                        values = ((System.Collections.IEnumerable)Expression.Lambda(node.Arguments[0]).Compile().DynamicInvoke()).OfType<object>().ToArray();
                    }

                    if (values.Length > 0 || !_invert_because_of_not_operator)
                    {
                        // This is inserted at the front, not appended, so the In/NotIn part comes
                        // before the comparison parts in the query string. An empty collection
                        // gives "$in()", which matches no rows; under Not it adds nothing.
                        _list.Insert(0, new MUExpression((_invert_because_of_not_operator) ? MUOperator.NotIn : MUOperator.In, prop.Name, values));
                    }

                }
                else
                {
                    throw new NotSupportedException(string.Format("The method '{0}' is not supported by Linq to MU", node.Method.Name));
                }
            }
            else if (node.Method.DeclaringType == typeof(string))
            {
                switch (node.Method.Name)
                {
                    case "IsNullOrEmpty":
                    // IsNullOrEmpty(x.A) becomes "A=$lt('%20')", meaning A is less than a single
                    // space; under Not it becomes A >= a single space. It goes through AddMethod,
                    // so it is not merged with other comparisons on A. Its >= form can still be
                    // paired into a Between by ReduceBetweens.
                    AddMethod((_invert_because_of_not_operator) ? MUOperator.GreaterThanOrEqual : MUOperator.LessThan, node.Arguments[0], Expression.Constant(" "));
                    break;
                    default:
                    throw new NotSupportedException(string.Format("The method '{0}' is not supported by Linq to MU", node.Method.Name));
                }
            }
            else if (node.Method.DeclaringType == typeof(MUBaseModelQueryExtensions))
            {
                switch (node.Method.Name)
                {
                    case "Like":
                        // Renders as "A=$like('value')"; the Not flag is not consulted for Like.
                        AddMethod(MUOperator.Like, node.Arguments[0], node.Arguments[1]);
                        IsSearch = true;
                    break;
                    case "Exists":
                        // The flag supplies the value, so Exists(x.A) gives "A=$exists(true)" and
                        // !Exists(x.A) gives "A=$exists(false)".
                        AddMethod(MUOperator.Exists, node.Arguments[0], Expression.Constant(!_invert_because_of_not_operator));
                    break;
                    default:
                        throw new NotSupportedException(string.Format("The method '{0}' is not supported by Linq to MU", node.Method.Name));

                }

            }
            else
            {
                throw new NotSupportedException(string.Format("The method '{0}' is not supported by Linq to MU", node.Method.Name));
            }

            return node;
        }

        protected override Expression VisitUnary(UnaryExpression node)
        {
            // The flag is flipped only while the operand is visited and is restored afterwards, so
            // nested Nots cancel: !!(x.A > 5) is emitted as "A=$gt(5)".
            if (node.NodeType == ExpressionType.Not)
            {
                _invert_because_of_not_operator = !_invert_because_of_not_operator;
                var result = base.VisitUnary(node);
                _invert_because_of_not_operator = !_invert_because_of_not_operator;
                return result;
            }
            // Other unary nodes, such as Convert or Quote, are walked through to their operand.
            return base.VisitUnary(node);
        }

        /// <summary>
        /// Reached for members the walk meets outside a comparison, such as one side of &amp;&amp;
        /// or the operand of Not. Members inside comparisons are read by PropertyVisitor instead.
        /// </summary>
        protected override Expression VisitMember(MemberExpression node)
        {
            // A bare bool member such as x.Flag becomes "Flag == true". Under Not it is built as
            // "Flag != false", which VisitBinary negates to "Flag == false".
            return VisitBinary(Expression.MakeBinary(_invert_because_of_not_operator ? ExpressionType.NotEqual : ExpressionType.Equal, node, Expression.Constant(!_invert_because_of_not_operator)));
        }

        protected override Expression VisitBinary(BinaryExpression node)
        {
            // AndAlso only recurses into both sides. Its parts become separate '&'-joined
            // conditions. OrElse is not handled here and falls through to the unsupported operator
            // error; so is AndAlso under Not, which is a disjunction.
            if (node.NodeType == ExpressionType.AndAlso && !_invert_because_of_not_operator)
            {
                return base.VisitBinary(node);
            }
            // By default the left side names the property and the right side holds the value.
            var val = node.Right;
            var type = node.NodeType;
            PropertyVisistorResult prop;

            var pv = new PropertyVisitor();

            try
            {
                // PropertyVisitor throws on unsupported method calls. That failure, like an empty
                // name from a constant, sends the search for the property to the right side.
                prop = pv.GetPropertyName(node.Left);
                
            }
            catch
            {
                prop = null;
            }

            if (prop == null || string.IsNullOrEmpty(prop.Name))
            {
                try
                {
                    prop = pv.GetPropertyName(node.Right);
                    if (prop == null || string.IsNullOrEmpty(prop.Name))
                    {
                        
                        throw new NotSupportedException("Cannot find propertyname from " + node);
                    }
                    //The values are reversed...
                    val = node.Left;
                    // Swapped operands need the mirrored operator: 5 < x.A is read as x.A > 5 and
                    // gives "A=$gt(5)".
                    type = ReverseExpressionType(node.NodeType);
                }
                catch (Exception ex)
                {
                    throw new NotSupportedException("Cannot find propertyname from " + node, ex);
                }
            }

            object valAsValue;
            try
            {
                // The value side is compiled and run now. When its static type differs from the
                // property type, it is converted first. Example: if the property side is an enum
                // member wrapped in a Convert to int and the value is an int constant, the value
                // becomes that enum, which TranslateArgument renders as text.
                if (prop.Type != null && prop.Type != val.Type)
                {
                    valAsValue = Expression.Lambda(Expression.Convert(val,prop.Type)).Compile().DynamicInvoke();                    
                }
                else
                {
                    valAsValue = Expression.Lambda(val).Compile().DynamicInvoke();
                }
            }
            catch (Exception ex)
            {
                
                // Reached when the value cannot be evaluated or converted, such as x.A > x.B,
                // whose right side reads the lambda parameter.
                throw new NotSupportedException("Unsupported expression for " + prop.Name + ": " + val, ex);
            }
            
            // Under Not the comparison is negated, so "!(A > 5)" gives "A <= 5" and "!(A == 5)"
            // gives "A != 5". The switch uses this possibly mirrored and negated type.
            if (_invert_because_of_not_operator)
            {
                type = NegateExpressionType(type);
            }
            switch (type)
            {
                case ExpressionType.GreaterThan:
                case ExpressionType.GreaterThanOrEqual:
                case ExpressionType.LessThan:
                case ExpressionType.LessThanOrEqual:
                // Ordering comparisons go through AddComparerNode, so a repeated bound is merged.
                // Equality parts are always appended, so x.A == 1 && x.A == 2 gives "A=1&A=2".
                AddComparerNode(type, prop.Name, valAsValue);
                break;
                case ExpressionType.Equal:
                AddNode(MUOperator.Equal, prop.Name, valAsValue);
                break;
                case ExpressionType.NotEqual:
                AddNode(MUOperator.NotEqual, prop.Name, valAsValue);
                break;
                default:
                // The message names the node's own operator, not the mirrored or negated one that
                // the switch tested.
                throw new NotSupportedException("Unsupported operator type '" + Enum.GetName(typeof(ExpressionType),node.NodeType));
            }
            return node;
        }

        #endregion

        #region query construction helpers

        /// <summary>
        /// Adds a new node to the query tree
        /// </summary>
        /// <param name="op">Requested operator to be applied to the node</param>
        /// <param name="name">Desired name of the node</param>
        /// <param name="arguments">Arguments to be passed to the operator</param>
        protected void AddNode(MUOperator op, string name, params object[] arguments)
        {
            _list.Add(new MUExpression(op, name, arguments));
        }

        /// <summary>
        /// This will either add a new node encapsulating the comparison desired or, if a node with
        /// the same operator and property already exists, keep the stricter of the two values in it.
        /// </summary>
        /// <param name="nodeType">Type of the expression node being processed</param>
        /// <param name="name">Desired name for the node</param>
        /// <param name="val">Comparison object's value</param>
        protected void AddComparerNode(ExpressionType nodeType, string name, object val)
        {
            // This cast works because the four comparison members of MUOperator carry the same
            // numbers as their ExpressionType values.
            var op = (MUOperator)nodeType;
            // Keeps one part per operator and property: x.A > 5 && x.A > 10 leaves the single part
            // "A=$gt(10)", and x.A < 7 && x.A < 3 leaves "A=$lt(3)".
            var existing = _list.FirstOrDefault(x => x.Operator == op && x.Property == name);
            if (existing != null)
            {
                // The new value is tested against the stored one with the same operator; if the
                // test holds, the new bound is tighter. MakeBinary throws if the operator is not
                // defined for those value types.
                var comparison = Expression.Lambda(Expression.MakeBinary(nodeType, Expression.Constant(val), Expression.Constant(existing.Arguments[0])));
                if ((bool)comparison.Compile().DynamicInvoke())
                {
                    existing.Arguments[0] = val;
                }
            }
            else
            {
                AddNode(op, name, val);
            }
        }

        protected void AddMethod(MUOperator oper, Expression nameExpr, Expression valueExpr)
        {
            // The name comes from PropertyVisitor and the value is compiled and evaluated at once.
            // The part always has one argument and goes to index 0.
            var prop = new PropertyVisitor().GetPropertyName(nameExpr);
            var val = Expression.Lambda(valueExpr).Compile().DynamicInvoke();

            _list.Insert(0, new MUExpression(oper, prop.Name, new object[] { val }));
        }
        
        /// <summary>
        /// If the user performs a <= and => call on the same variable,
        /// we wan's to reduce them to one between
        /// </summary>
        protected void ReduceBetweens()
        {
            // Pairs each >= part with each <= part on the same property, so x.A >= 1 && x.A <= 9
            // becomes "A=$between(1,9)", lower bound first. Strict > and < parts are never
            // combined.
            var betweens = _list
                .Where (x => x.Operator == MUOperator.GreaterThanOrEqual)
                .Join(_list.Where(x => x.Operator == MUOperator.LessThanOrEqual),
                    gte => gte.Property,
                    lte => lte.Property,
                    (gte, lte) => new { gte, lte })
                .ToList();

            foreach (var between in betweens)
            {
                var prop = between.gte.Property;
                // Indices are read before removal. Inserting at the smaller one puts the Between
                // where the earlier of the two parts was: [gte, X, lte] becomes [Between, X].
                var gti = _list.IndexOf(between.gte);
                var lti = _list.IndexOf(between.lte);

                var minIndex = gti < lti ? gti : lti;
                
                _list.Remove(between.gte);
                _list.Remove(between.lte);

                var item = new MUExpression(MUOperator.Between, prop, between.gte.Arguments[0], between.lte.Arguments[0]);

                _list.Insert(minIndex, item);
            }
        }
        #endregion
        
        /// <summary>
        /// Response all <, <=, >, >= expression types to be the reverse of themselves.
        /// this is used to reverse num < key_a so that it will be key_a > num
        /// </summary>
        /// <param name="t">The expression to be reversed</param>
        /// <returns>Expression type being reversed</returns>
        public static ExpressionType ReverseExpressionType(ExpressionType t)
        {
            switch (t)
            {
                case ExpressionType.GreaterThan:
                    return ExpressionType.LessThan;
                case ExpressionType.GreaterThanOrEqual:
                    return ExpressionType.LessThanOrEqual;
                case ExpressionType.LessThanOrEqual:
                    return ExpressionType.GreaterThanOrEqual;
                case ExpressionType.LessThan:
                    return ExpressionType.GreaterThan;
                default:
                    // Equal and NotEqual are symmetric, and any other type passes through
                    // unchanged.
                    return t;
            }
        }

        /// <summary>
        /// Returns the comparison that holds exactly when t does not, such as LessThanOrEqual for
        /// GreaterThan.
        /// </summary>
        private static ExpressionType NegateExpressionType(ExpressionType t)
        {
            switch (t)
            {
                case ExpressionType.GreaterThan:
                    return ExpressionType.LessThanOrEqual;
                case ExpressionType.GreaterThanOrEqual:
                    return ExpressionType.LessThan;
                case ExpressionType.LessThanOrEqual:
                    return ExpressionType.GreaterThan;
                case ExpressionType.LessThan:
                    return ExpressionType.GreaterThanOrEqual;
                case ExpressionType.Equal:
                    return ExpressionType.NotEqual;
                case ExpressionType.NotEqual:
                    return ExpressionType.Equal;
                default:
                    // Types without a complement, such as AndAlso or OrElse, come back unchanged
                    // and are then rejected by VisitBinary's switch.
                    return t;
            }
        }
        #region Helper enums & classes

        /// <summary>
        /// Operators of the query string, each with the text its StringValue attribute gives it for
        /// ToString. The six comparison members equal their ExpressionType counterparts so a cast
        /// converts between them. The others start at 1000, clear of those values.
        /// </summary>
        protected enum MUOperator
        {
            [StringValue("$eq")]
            Equal = (int)ExpressionType.Equal,
            [StringValue("$ne")]
            NotEqual = (int)ExpressionType.NotEqual,
            [StringValue("$lt")]
            LessThan = (int)ExpressionType.LessThan,
            [StringValue("$lte")]
            LessThanOrEqual = (int)ExpressionType.LessThanOrEqual,
            [StringValue("$gt")]
            GreaterThan = (int)ExpressionType.GreaterThan,
            [StringValue("$gte")]
            GreaterThanOrEqual = (int)ExpressionType.GreaterThanOrEqual,

            [StringValue("$in")]
            In = 1000,
            [StringValue("$nin")]
            NotIn = 1001,
            [StringValue("$between")]
            Between = 1002,
            [StringValue("$like")]
            Like = 1003,
            [StringValue("$exists")]
            Exists = 1004,
            [StringValue("$orderby")]
            OrderBy = 1005,
            [StringValue("limit")]
            Limit = 1006,
            [StringValue("offset")]
            Offset = 1007,
            /// <summary>
            /// Has no StringValue; ToString emits its first argument as it is.
            /// </summary>
            Literal = 1008,
        }

        /// <summary>
        /// One query part: a property, an operator and its argument values, turned into text by
        /// ToString.
        /// </summary>
        protected class MUExpression 
        {
            public readonly string Property;
            public readonly MUOperator Operator;
            /// <summary>
            /// Only the reference is readonly. AddComparerNode replaces element 0 of this array in
            /// place.
            /// </summary>
            public readonly object[] Arguments;

            public MUExpression(MUOperator @operator, string property, params object[] arguments)
            {
                Property = property;
                Operator = @operator;
                Arguments = arguments;
            }

            public override string ToString()
            {
                // Parts are rendered inside Translate, so one null argument fails the whole
                // translation. For example, x.A == null cannot be translated.
                if (Arguments.Any(x => x == null))
                {
                    throw new InvalidOperationException("Property <" + Property + "> value cannot be translated to operator: Null values are not supported.");
                }

                // Rendered lazily, so Literal parts never pass through TranslateArgument.
                var values = Arguments.Select(TranslateArgument);

                switch (Operator)
                {
                    case MUOperator.Literal:
                    return Arguments.First().ToString();
                    case MUOperator.Equal:
                    // Equality has no operator text: x.A == 1 renders as "A=1".
                    return Property + "=" + values.First();
                    case MUOperator.Limit:
                    case MUOperator.Offset:
                    // The empty property name is left out: Take(10) renders as "limit=10".
                    return Operator.GetStringValue() + "=" + values.First();
                    default:
                        // Every other part has the form Property=$op(v1,v2,...), such as
                        // "A=$ne('x')".
                        return Property + "="+Operator.GetStringValue() + "(" + string.Join(",", values) + ")";
                }
            }


            protected static string TranslateArgument(object o)
            {
                // Works from the runtime type. A boxed nullable arrives as its underlying type, so
                // int? and bool? values take the int and bool branches.
                var t = o.GetType();

                if (typeof(string).IsAssignableFrom(t))
                {
                    // Strings are single-quoted and percent-escaped, so "a b" becomes 'a%20b'.
                    return "'" + Uri.EscapeDataString((string)o) + "'";
                }
                else if (t.IsEnum)
                {
                    return "'" + ((Enum)o).GetStringValue() + "'";
                }
                else if (typeof(int).IsAssignableFrom(t) || typeof(long).IsAssignableFrom(t))
                {
                    // Covers int and long only; double, decimal and other numeric types reach the
                    // final exception.
                    return o.ToString();
                }
                else if (typeof(bool).IsAssignableFrom(t))
                {
                    // bool.ToString gives "True" or "False", so it is lowercased to true or false.
                    return o.ToString().ToLower();
                }
                else if (typeof(DateTime).IsAssignableFrom(t))
                {
                    DateTime dt = (DateTime) o;
                    // A value with zero hours, minutes and seconds is sent as a plain yyyy-MM-dd
                    // date with no time-zone conversion; milliseconds are not checked. Any other
                    // value is converted to UTC first and sent with its time, so its date part can
                    // change.
                    if (dt.Hour == 0 && dt.Minute == 0 && dt.Second == 0)
                        return "date(" + dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ")";
                    else
                        return "date(" + dt.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + ")";
                }
                else
                {
                    throw new NotSupportedException("Unsupported parameter type: " + o.GetType().Name);
                }
            }
        }

        #endregion
    }
}
