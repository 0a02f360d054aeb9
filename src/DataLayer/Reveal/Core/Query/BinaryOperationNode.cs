/*
 * Abstract base for expression nodes with exactly two operands, set once at construction;
 * subclasses add replacement, define remapping and type inference.
 */
namespace Infragistics.Reveal.Core.Query
{
    public abstract class BinaryOperationNode : ExpressionNode
    {
        public ExpressionNode LeftOperand { get; private set; }

        public ExpressionNode RightOperand { get; private set; }

        public BinaryOperationNode(ExpressionNode leftOperand, ExpressionNode rightOperand)
        {
            this.LeftOperand = leftOperand;
            this.RightOperand = rightOperand;
        }
    }
}
