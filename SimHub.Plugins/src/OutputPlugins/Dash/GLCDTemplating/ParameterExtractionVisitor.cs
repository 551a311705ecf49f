/*
 * Walks a parsed NCalc expression tree and clears IsDeterminist once it meets an identifier or a
 * function call, so an expression made only of literal values and operators keeps it true. Unary,
 * binary and ternary nodes recurse into all their operands, while value and plain logical nodes
 * add nothing.
 */
using NCalc.Domain;

namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    internal class ParameterExtractionVisitor : LogicalExpressionVisitor
    {
        public ParameterExtractionVisitor()
        {
            // Starts true; visits can only lower it to false, never set it back, so the order of
            // visiting operands does not matter.
            IsDeterminist = true;
        }

        public bool IsDeterminist
        {
            get; set;
        }

        public override void Visit(Identifier function)
        {
            IsDeterminist = false;
        }

        public override void Visit(UnaryExpression expression)
        {
            expression.Expression.Accept(this);
        }

        public override void Visit(BinaryExpression expression)
        {
            expression.LeftExpression.Accept(this);
            expression.RightExpression.Accept(this);
        }

        public override void Visit(TernaryExpression expression)
        {
            expression.LeftExpression.Accept(this);
            expression.RightExpression.Accept(this);
            expression.MiddleExpression.Accept(this);
        }

        public override void Visit(Function function)
        {
            IsDeterminist = false;
        }

        public override void Visit(LogicalExpression expression)
        {
        }

        public override void Visit(ValueExpression expression)
        {
        }
    }
}
