/*
 * Abstract base for expression nodes with one operand, set once at construction.
 */
namespace Infragistics.Reveal.Core.Query
{
    public abstract class UnaryOperationNode : ExpressionNode
    {
        public ExpressionNode Operand { get; private set; }

        public UnaryOperationNode(ExpressionNode operand)
        {
            this.Operand = operand;
        }
    }
}
