/*
 * Offers SQL keyword constants and helpers that resolve model members to table and column names
 * through cached sqlite-net TableMapping objects. They also render values as literals and lambda
 * predicates as condition text. Convert nodes are stripped, so boxed lambdas such as x =>
 * (object)x.Id still resolve. A predicate is walked recursively: Condition handles boolean
 * positions, Term handles columns, comparisons and logical operators, and any subtree without the
 * lambda parameter is evaluated at once and inlined as a literal.
 */
using SQLite;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq.Expressions;

namespace TraceApp.DAL
{
    /// <summary>
    /// Pieces of SQL text that the services put together with a StringBuilder. Keywords carry
    /// their own spaces; names come from sqlite-net's mapping of the model ([Table], [Column] or
    /// the C# names); CompileExpr turns a predicate into a WHERE condition on qualified columns.
    /// </summary>
    public static class SQL
    {
        public const string Select = "SELECT ";
        public const string SelectAll = "SELECT *";
        public const string From = " FROM ";
        public const string Where = " WHERE ";
        public const string And = " AND ";
        public const string Or = " OR ";
        public const string In = " IN ";
        public const string On = " ON ";
        public const string As = " AS ";
        public const string LeftJoin = " LEFT JOIN ";
        public const string InnerJoin = " INNER JOIN ";
        public const string GroupBy = " GROUP BY ";
        public const string Having = " HAVING ";
        public const string Count = "COUNT";
        public const string Order = " ORDER BY ";
        public const string Desc = " DESC";
        public const string Limit = " LIMIT ";
        public const string Offset = " OFFSET ";
        public const string Union = " UNION ";
        public const string IsNULL = " IS NULL";
        public const string IsNotNULL = " IS NOT NULL";
        public const string Exclude = "Exclude";
        public const string Update = "UPDATE ";
        public const string Set = "SET ";
        public const string Delete = "DELETE FROM ";

        /// <summary>
        /// Building a TableMapping reflects over the type, so one mapping per type is cached and
        /// shared between threads.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, TableMapping> _mappings = new ConcurrentDictionary<Type, TableMapping>();

        private static TableMapping Mapping(Type type) => _mappings.GetOrAdd(type, t => new TableMapping(t));

        /// <summary>"Table.Column" of the member the lambda reads.</summary>
        public static string GetSQLColumnName<T>(Expression<Func<T, object>> field) => Qualified(typeof(T), field.Body);

        public static string GetSQLColumnName<T, TField>(Expression<Func<T, TField>> field) => Qualified(typeof(T), field.Body);

        /// <summary>The bare column name, for SET and for columns of a derived table.</summary>
        public static string GetSQLColumnLightName<T, TField>(Expression<Func<T, TField>> field) => Column(typeof(T), field.Body);

        /// <summary>"From.Column AS ToColumn": reads a column under the name of a member of another class.</summary>
        public static string TransformAs<TFrom, TTo>(Expression<Func<TFrom, object>> from, Expression<Func<TTo, object>> to)
        {
            return Qualified(typeof(TFrom), from.Body) + As + Column(typeof(TTo), to.Body);
        }

        /// <summary>A SQL literal of the value, stored the way sqlite-net stores it (dates as ticks).</summary>
        public static string GetSQLValue(object value)
        {
            switch (value)
            {
                case null:
                    return "NULL";
                case bool b:
                    return b ? "1" : "0";
                case Enum e:
                    // Enums are written as their underlying integer.
                    return Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture);
                case DateTime d:
                    // Raw ticks whatever the Kind, so UTC and local dates with the same clock time
                    // give the same literal.
                    return d.Ticks.ToString(CultureInfo.InvariantCulture);
                case DateTimeOffset o:
                    return o.UtcTicks.ToString(CultureInfo.InvariantCulture);
                case TimeSpan t:
                    return t.Ticks.ToString(CultureInfo.InvariantCulture);
                // Numbers use the invariant culture, so the decimal separator is '.'; Guid is left
                // out here because it is IFormattable but has to be quoted.
                case IFormattable f when !(value is Guid):
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    // Strings, Guids and any other values are quoted, with inner quotes doubled;
                    // e.g. it's gives 'it''s'.
                    return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }

        /// <summary>The predicate as a SQL condition, e.g. x => !x.Synced gives "(Scan.Synced = 0)".</summary>
        public static string CompileExpr<T>(Expression<Func<T, bool>> predicate) => Condition(predicate.Body);

        private static MemberExpression Member(Expression body)
        {
            // Strips the Convert nodes added when a value-type member is boxed to object or
            // widened.
            while (body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert)
                body = unary.Operand;
            return body as MemberExpression;
        }

        private static string Column(Type type, Expression body)
        {
            var member = Member(body);
            if (member == null)
                return null;
            // When the mapping has no column for the member, the member name is used as it is.
            return Mapping(type).FindColumnWithPropertyName(member.Member.Name)?.Name ?? member.Member.Name;
        }

        private static string Qualified(Type type, Expression body)
        {
            var column = Column(type, body);
            // A body that is not a member access gives null here rather than an exception.
            return column == null ? null : Mapping(type).TableName + "." + column;
        }

        /// <summary>
        /// Only a member read directly off the lambda parameter counts as a column; in x.Child.Name
        /// or in a captured local, the inner expression is not the parameter.
        /// </summary>
        private static bool IsColumn(Expression e) => Member(e)?.Expression is ParameterExpression;

        private static string Condition(Expression e)
        {
            // SQLite stores bools as 0 or 1, so a bare boolean column becomes a comparison; e.g. x
            // => x.Synced gives (Scan.Synced = 1).
            if (IsColumn(e))
                return "(" + Term(e) + " = 1)";
            if (e.NodeType == ExpressionType.Not)
            {
                var operand = ((UnaryExpression)e).Operand;
                return IsColumn(operand) ? "(" + Term(operand) + " = 0)" : "NOT " + Condition(operand);
            }
            return Term(e);
        }

        private static string Term(Expression e)
        {
            if (IsColumn(e))
            {
                var member = Member(e);
                return Qualified(member.Expression.Type, member);
            }
            if (e is BinaryExpression b)
            {
                switch (b.NodeType)
                {
                    case ExpressionType.AndAlso:
                        // Both operands go through Condition, so a bare boolean column on either
                        // side still gets its "= 1".
                        return "(" + Condition(b.Left) + " AND " + Condition(b.Right) + ")";
                    case ExpressionType.OrElse:
                        return "(" + Condition(b.Left) + " OR " + Condition(b.Right) + ")";
                }
                // A side without the parameter is evaluated here, so a captured null becomes the
                // text NULL.
                string left = Term(b.Left), right = Term(b.Right);
                if (b.NodeType == ExpressionType.Equal || b.NodeType == ExpressionType.NotEqual)
                {
                    var not = b.NodeType == ExpressionType.Equal ? "" : " NOT";
                    // In SQL, "= NULL" is never true, so equality with null becomes IS NULL and
                    // inequality IS NOT NULL, on whichever side the null stands; e.g. x.Name ==
                    // null gives (Scan.Name IS NULL).
                    if (right == "NULL")
                        return "(" + left + " IS" + not + " NULL)";
                    if (left == "NULL")
                        return "(" + right + " IS" + not + " NULL)";
                }
                // Any other operator goes through Operator, which throws NotSupportedException for
                // anything beyond the comparisons, + and -; e.g. x.Count > 3 gives (Table.Count >
                // 3).
                return "(" + left + " " + Operator(b.NodeType) + " " + right + ")";
            }
            if (e.NodeType == ExpressionType.Not)
                return Condition(e);
            // Drops a cast around a column, as when an enum column is compared with an enum value,
            // so the comparison runs on the stored integer.
            if (e is UnaryExpression u && u.NodeType == ExpressionType.Convert && HasParameter(u.Operand))
                return Term(u.Operand);
            // Any other shape that uses the parameter, such as a method call on a column, cannot
            // be translated.
            if (HasParameter(e))
                throw new NotSupportedException("SQL cannot compile " + e);
            // A subtree without the parameter, such as a captured local or a call on locals, is
            // compiled and run now, and only its value reaches the SQL.
            return GetSQLValue(Expression.Lambda(e).Compile().DynamicInvoke());
        }

        private static bool HasParameter(Expression e)
        {
            var finder = new ParameterFinder();
            finder.Visit(e);
            return finder.Found;
        }

        private class ParameterFinder : ExpressionVisitor
        {
            public bool Found { get; private set; }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found = true;
                return node;
            }
        }

        private static string Operator(ExpressionType type)
        {
            switch (type)
            {
                case ExpressionType.Equal: return "=";
                case ExpressionType.NotEqual: return "<>";
                case ExpressionType.LessThan: return "<";
                case ExpressionType.LessThanOrEqual: return "<=";
                case ExpressionType.GreaterThan: return ">";
                case ExpressionType.GreaterThanOrEqual: return ">=";
                case ExpressionType.Add: return "+";
                case ExpressionType.Subtract: return "-";
                default: throw new NotSupportedException("SQL has no operator for " + type);
            }
        }
    }
}
