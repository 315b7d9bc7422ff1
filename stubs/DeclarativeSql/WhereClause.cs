// Stand-in for DeclarativeSql's predicate translation: turns a lambda such as
// x => x.MachineId == id into "(MachineId = @p0)", with every value passed as a parameter.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace DeclarativeSql
{
    internal static class WhereClause
    {
        private static readonly Dictionary<ExpressionType, string> Operators = new Dictionary<ExpressionType, string>
        {
            { ExpressionType.Equal, "=" },
            { ExpressionType.NotEqual, "<>" },
            { ExpressionType.LessThan, "<" },
            { ExpressionType.LessThanOrEqual, "<=" },
            { ExpressionType.GreaterThan, ">" },
            { ExpressionType.GreaterThanOrEqual, ">=" },
            { ExpressionType.AndAlso, "and" },
            { ExpressionType.OrElse, "or" },
        };

        public static string Build<T>(Expression<Func<T, bool>> predicate, IDictionary<string, object> parameters)
        {
            return Visit(predicate.Body, predicate.Parameters[0], parameters);
        }

        private static string Visit(Expression e, ParameterExpression x, IDictionary<string, object> parameters)
        {
            if (e is BinaryExpression b && Operators.TryGetValue(b.NodeType, out var op))
            {
                var left = Visit(b.Left, x, parameters);
                var right = Visit(b.Right, x, parameters);
                if (right == "null" && (b.NodeType == ExpressionType.Equal || b.NodeType == ExpressionType.NotEqual))
                {
                    return "(" + left + (b.NodeType == ExpressionType.Equal ? " is null)" : " is not null)");
                }
                return "(" + left + " " + op + " " + right + ")";
            }

            var operand = e;
            while (operand.NodeType == ExpressionType.Convert)
            {
                operand = ((UnaryExpression)operand).Operand;
            }
            if (operand is MemberExpression m && m.Expression == x)
            {
                return m.Member.Name;
            }

            // Calls on x such as Contains or StartsWith end here and throw; the package turns them
            // into in and like.
            var value = Expression.Lambda(e).Compile().DynamicInvoke();
            if (value == null)
            {
                return "null";
            }
            var name = "p" + parameters.Count;
            parameters.Add(name, value);
            return "@" + name;
        }
    }
}
