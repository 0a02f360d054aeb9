/*
 * Base for visitors over query trees: Visit inspects a node's runtime type and hands it to the
 * matching abstract handler, which a subclass implements. Visit does not walk into children
 * itself, so each handler must call Visit on the parts it wants to traverse. The Stop flag lets a
 * handler cut the walk short, since every later Visit call on the same visitor then returns at
 * once.
 */
using System;

namespace Infragistics.Reveal.Core.Query
{
    public abstract class QueryNodesVisitor
    {
        /// <summary>
        /// Each of these 24 handlers must be implemented by a concrete visitor, one per node type
        /// recognized by Visit.
        /// </summary>
        protected abstract void VisitDefineReference(DefineReferenceNode node);
        protected abstract void VisitDefine(DefineNode node);
        protected abstract void VisitDefinesList(DefinesListNode node);
        protected abstract void VisitNot(NotNode node);
        protected abstract void VisitStringConcat(StringConcatNode node);
        protected abstract void VisitNumericUnaryOperation(NumericUnaryOperationNode node);
        protected abstract void VisitNumericBinaryOperation(NumericBinaryOperationNode node);
        protected abstract void VisitAndOperation(AndOperationNode node);
        protected abstract void VisitTable(TableNode node);
        protected abstract void VisitFunction(FunctionNode node);
        protected abstract void VisitConstant(ConstantNode node);
        protected abstract void VisitFieldReference(FieldReferenceNode node);
        protected abstract void VisitComparisonNode(ComparisonNode node);
        protected abstract void VisitProjection(ProjectionNode node);
        protected abstract void VisitFrom(FromNode node);
        protected abstract void VisitJoinStatement(JoinStatementNode node);
        protected abstract void VisitValueInList(ValueInListNode node);
        protected abstract void VisitIsNull(IsNullNode node);
        protected abstract void VisitIsNotNull(IsNotNullNode node);
        protected abstract void VisitSortSpecification(SortSpecificationNode node);
        protected abstract void VisitSortSpecificationList(SortSpecificationListNode node);
        protected abstract void VisitSummarization(SummarizationNode node);
        protected abstract void VisitTableSubQuery(TableSubQueryNode node);
        protected abstract void VisitScalarSubQuery(ScalarSubQueryNode node);

        /// <summary>
        /// Once set, Stop is never cleared here, so a visitor that should run again must reset it
        /// itself.
        /// </summary>
        protected bool Stop { get; set; }

        /// <summary>
        /// Protected so only subclasses can be created.
        /// </summary>
        protected QueryNodesVisitor()
        {
        }

        /// <summary>
        /// Lets a subclass reject node types it does not handle; it throws a plain Exception.
        /// </summary>
        protected static void ThrowNotImplementedException()
        {
            throw new Exception("Not implemented");
        }

        /// <summary>
        /// The tests run in this fixed order and the first match wins; because is also matches
        /// subclasses, a node type derived from one tested earlier is sent to the earlier handler,
        /// so a new derived type must be tested before its base.
        /// </summary>
        public void Visit(QueryNode node)
        {
            // Checked before dispatch, so a stopped visitor ignores the node entirely rather than
            // throwing for unknown types.
            if (this.Stop)
                return;

            // use "is" instead of GetType() to avoid calling is say VisitConstant for a subclass of ConstantNode 

            if (node is FieldReferenceNode)
                {
                    VisitFieldReference((FieldReferenceNode)node);
                    // Returning right after each handler means a node gets at most one handler per
                    // Visit call.
                    return;
                }
            if (node is ConstantNode)
                {
                    VisitConstant((ConstantNode)node);
                    return;
                }
            if (node is FunctionNode)
            {
                VisitFunction((FunctionNode)node);
                return;
            }
            if(node is ProjectionNode)
            {
                VisitProjection((ProjectionNode)node);
                return;
            }
            if (node is FromNode)
            {
                VisitFrom((FromNode)node);
                return;
            }
            if (node is JoinStatementNode)
            {
                VisitJoinStatement((JoinStatementNode)node);
                return;
            }
            if(node is SortSpecificationListNode)
            {
                VisitSortSpecificationList((SortSpecificationListNode)node);
                return;
            }
            if(node is ValueInListNode)
            {
                VisitValueInList((ValueInListNode)node);
                return;
            }
            // Of these two, whichever is tested first claims any node that is also an instance of
            // the other.
            if (node is IsNotNullNode)
            {
                VisitIsNotNull((IsNotNullNode)node);
                return;
            }
            if (node is IsNullNode)
            {
                VisitIsNull((IsNullNode)node);
                return;
            }
            if (node is SortSpecificationNode)
            {
                VisitSortSpecification((SortSpecificationNode)node);
                return;
            }
            if (node is TableNode)
            {
                VisitTable((TableNode)node);
                return;
            }
            if (node is AndOperationNode)
            {
                VisitAndOperation((AndOperationNode)node);
                return;
            }
            if (node is ComparisonNode)
            {
                VisitComparisonNode((ComparisonNode)node);
                return;
            }
            if (node is NumericBinaryOperationNode)
            {
                VisitNumericBinaryOperation((NumericBinaryOperationNode)node);
                return;
            }
            if (node is NumericUnaryOperationNode)
            {
                VisitNumericUnaryOperation((NumericUnaryOperationNode)node);
                return;
            }
            if (node is StringConcatNode)
            {
                VisitStringConcat((StringConcatNode)node);
                return;
            }
            if (node is NotNode)
            {
                VisitNot((NotNode)node);
                return;
            }
            if (node is DefinesListNode)
            {
                VisitDefinesList((DefinesListNode)node);
                return;
            }
            if (node is DefineNode)
            {
                VisitDefine((DefineNode)node);
                return;
            }
            if (node is DefineReferenceNode)
            {
                VisitDefineReference((DefineReferenceNode)node);
                return;
            }
            if (node is SummarizationNode)
            {
                VisitSummarization((SummarizationNode)node);
                return;
            }
            if (node is ScalarSubQueryNode)
            {
                VisitScalarSubQuery((ScalarSubQueryNode)node);
                return;
            }
            if (node is TableSubQueryNode)
            {
                VisitTableSubQuery((TableSubQueryNode)node);
                return;
            }

            // A null node fails every is test and lands here as well, with nothing appended to the
            // message; otherwise the node's ToString text is appended directly, with no separator.
            throw new Exception("Unknown node type" + node);
        }
    }
}
