using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace TaltaZa.Extensions
{
    public static class ExpressionHelper
    {
        /// <summary>
        /// The member path an expression such as <c>s =&gt; s.Settings.Brightness</c> reads
        /// ("Settings.Brightness"), usable as a binding path; boxing conversions are looked through.
        /// </summary>
        public static string GetMemberName(this LambdaExpression expression)
        {
            var names = new List<string>();
            var body = expression.Body;
            while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
            {
                body = unary.Operand;
            }
            while (body is MemberExpression member)
            {
                names.Insert(0, member.Member.Name);
                body = member.Expression;
            }
            if (names.Count == 0)
            {
                throw new ArgumentException("The expression does not read a member: " + expression, nameof(expression));
            }
            return string.Join(".", names);
        }
    }
}
