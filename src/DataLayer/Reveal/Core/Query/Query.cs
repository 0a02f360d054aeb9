/*
 * Defines a query tree whose node properties are set only in constructors, plus a depth-first
 * walker over it. DFSVisitor descends through child nodes, reports each node with its ancestor
 * path in pre- or post-order, and halts once the callback returns false. Edits never touch a node
 * in place: QueryByReplacing rebuilds every ancestor of the replaced node from the deepest one up.
 * When a define lies on that path, it instead rebuilds the root table through
 * QueryNodeByReplacingDefines with a new defines list. Expression nodes also infer the data type
 * they produce.
 */
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.Reveal.Core.Query
{
    /// <summary>
    /// Calls Callback with the ancestor path and each node; a false return sets Stop, after which
    /// every pending Found call returns at once.
    /// </summary>
    public class DFSVisitor : QueryNodesVisitor
    {
        public FoundNode Callback { get; private set; }

        /// <summary>
        /// False fires the callback before a node's children, true after them.
        /// </summary>
        private readonly bool postOrderTraversal;
        /// <summary>
        /// Ancestors of the node being visited, root first; Found pushes a node before descending
        /// into it and pops it afterwards.
        /// </summary>
        private readonly List<object> path = new List<object>();
        /// <summary>
        /// Reused buffer handed to the callback; it is cleared and refilled on every call, so a
        /// callback that keeps the path beyond its own call must copy it.
        /// </summary>
        private readonly List<object> pathForCallback = new List<object>();
        
        public DFSVisitor() : this(null, false)
        {
        }

        public DFSVisitor(FoundNode callback, bool postOrderTraversal)
        {
            Callback = callback;
            this.postOrderTraversal = postOrderTraversal;
        }

        public static void Visit(QueryNode node, FoundNode callback)
        {
            Visit(node, callback, false);
        }
        
        /// <summary>
        /// Each call uses a fresh visitor, so no path or stop state carries over between
        /// traversals.
        /// </summary>
        public static void Visit(QueryNode node, FoundNode callback, bool postOrder)
        {
            DFSVisitor visitor = new DFSVisitor(callback, postOrder);
            visitor.Found(node);
        }
        
        /// <summary>
        /// The loops below check Stop after each child so the remaining siblings are skipped once
        /// the callback has asked to stop.
        /// </summary>
        protected override void VisitAndOperation(AndOperationNode node)
        {
            foreach (ExpressionNode operand in node.Operands)
            {
                Found(operand);
                if (Stop)
                {
                    return;
                }
            }
        }
        
        /// <summary>
        /// Constants and field references are leaves with nothing to descend into.
        /// </summary>
        protected override void VisitConstant(ConstantNode node)
        {
        }
        
        protected override void VisitDefine(DefineNode node)
        {
            Found(node.Expression);
        }
        
        /// <summary>
        /// Follows the reference into the define it names, so a define's expression is walked again
        /// at each reference as well as under the defines list; the path then runs through the
        /// reference node.
        /// </summary>
        protected override void VisitDefineReference(DefineReferenceNode node)
        {
            Found(node.ReferencedDefine);
        }
        
        protected override void VisitDefinesList(DefinesListNode node)
        {
            foreach (var define in node.List)
            {
                Found(define);
                if (Stop)
                {
                    return;
                }
            }
        }
        
        protected override void VisitFieldReference(FieldReferenceNode node)
        {
        }
        
        protected override void VisitFunction(FunctionNode node)
        {
            foreach (ExpressionNode parameter in node.Parameters)
            {
                Found(parameter);
                if (Stop)
                {
                    return;
                }
            }
        }
        
        protected override void VisitIsNull(IsNullNode node)
        {
            InternalVisitUnaryOperationNode(node);
        }

        protected override void VisitIsNotNull(IsNotNullNode node)
        {
            InternalVisitUnaryOperationNode(node);
        }
        
        protected override void VisitNot(NotNode node)
        {
            InternalVisitUnaryOperationNode(node);
        }
        
        protected override void VisitNumericBinaryOperation(NumericBinaryOperationNode node)
        {
            InternalVisitBinaryOperationNode(node);
        }
        
        protected override void VisitNumericUnaryOperation(NumericUnaryOperationNode node)
        {
            InternalVisitUnaryOperationNode(node);
        }
        
        protected override void VisitProjection(ProjectionNode node)
        {
            foreach (ExpressionNode field in node.FieldList)
            {
                Found(field);
                if (Stop)
                {
                    return;
                }
            }
        }
        
        /// <summary>
        /// Join statements are stored as objects and cast to QueryNode; list order is visiting
        /// order.
        /// </summary>
        protected override void VisitFrom(FromNode node)
        {
            List<object> joinStatements = node.JoinStatements;
            for (int i = 0, length = joinStatements.Count; i < length; i++)
            {
                Found((QueryNode)joinStatements[i]);
                if (Stop)
                {
                    return;
                }
            }
        }
        
        protected override void VisitJoinStatement(JoinStatementNode node)
        {
            Found(node.Condition);
        }
        
        protected override void VisitComparisonNode(ComparisonNode node)
        {
            InternalVisitBinaryOperationNode(node);
        }
        
        /// <summary>
        /// The walk enters the whole inner table query, so callbacks also see nodes of the
        /// subquery.
        /// </summary>
        protected override void VisitScalarSubQuery(ScalarSubQueryNode node)
        {
            Found(node.QueryTableExpression);
        }
        
        protected override void VisitSortSpecification(SortSpecificationNode node)
        {
            Found(node.SortKey);
        }
        
        protected override void VisitStringConcat(StringConcatNode node)
        {
            InternalVisitBinaryOperationNode(node);
        }

        /// <summary>
        /// Walks the same table parts as a TableNode, then the condition applied after summarizing.
        /// </summary>
        protected override void VisitSummarization(SummarizationNode node)
        {
            InternalVisitBaseTableExpression(node);
            if (node.PostSummarizationCondition != null)
            {
                Found(node.PostSummarizationCondition);
            }
        }

        protected override void VisitTable(TableNode node)
        {
            InternalVisitBaseTableExpression(node);
        }

        /// <summary>
        /// Parts are visited in the fixed order defines, projection, from, search condition, sort
        /// list; Projection and From are entered without a null check, and Limit and Offset are
        /// plain numbers that aren't visited.
        /// </summary>
        private void InternalVisitBaseTableExpression(BaseTableNode node)
        {
            if (node.DefinesList != null)
            {
                Found(node.DefinesList);
            }

            Found(node.Projection);
            Found(node.From);

            if (node.SearchCondition != null)
            {
                Found(node.SearchCondition);
            }

            if (node.SortSpecificationList != null)
            {
                Found(node.SortSpecificationList);
            }
        }

        /// <summary>
        /// Stop is checked before each entry here rather than after; because Found also returns on
        /// Stop, the effect is the same.
        /// </summary>
        protected override void VisitSortSpecificationList(SortSpecificationListNode node)
        {
            foreach (SortSpecificationNode sortSpecification in node.SortSpecificationList)
            {
                if (Stop)
                {
                    return;
                }
                Found(sortSpecification);
            }
        }
        
        protected override void VisitTableSubQuery(TableSubQueryNode node)
        {
            Found(node.QueryTableExpression);
        }
        
        /// <summary>
        /// Operand first, then either the QueryNode entries of Values, skipping plain values, or
        /// the subquery when Values is null.
        /// </summary>
        protected override void VisitValueInList(ValueInListNode node)
        {
            Found(node.Operand);
            if (node.Values != null)
            {
                for (int i = 0; i < node.Values.Count; i++)
                {
                    object tmp = node.Values[i];
                    if (tmp is QueryNode queryNode)
                    {
                        Found(queryNode);
                    }

                    if (Stop)
                    {
                        return;
                    }
                }
            }
            else
            {
                Found(node.TableSubQuery);
            }
        }

        private void InternalVisitUnaryOperationNode(UnaryOperationNode node)
        {
            Found(node.Operand);
        }

        /// <summary>
        /// If the left operand's walk sets Stop, Found for the right operand returns without
        /// calling back.
        /// </summary>
        private void InternalVisitBinaryOperationNode(BinaryOperationNode node)
        {
            Found(node.LeftOperand);
            Found(node.RightOperand);
        }
        
        /// <summary>
        /// In pre-order the callback fires before the node joins the path, in post-order after it
        /// has left, so either way the path passed holds only ancestors and is empty for the root.
        /// Pre-order example with root T and child P: callback(T, []), push T, callback(P, [T]),
        /// push P, pop P, pop T.
        /// </summary>
        private void Found(QueryNode node)
        {
            if (Stop)
            {
                return;
            }

            // If this node's own pre-order callback sets Stop, the Visit below still runs, but
            // every child's Found call returns immediately.
            if (!postOrderTraversal)
            {
                Stop = InvokeCallback(node);
            }
            this.path.Add(node);
            this.Visit(node);
            this.path.RemoveAt(this.path.Count - 1);
            // Once stopped, post-order reports no further nodes, including the ancestors still
            // unwinding.
            if (postOrderTraversal && !Stop)
            {
                Stop = InvokeCallback(node);
            }
        }

        /// <summary>
        /// Copies the live path into the shared buffer and inverts the callback's result, since the
        /// callback returns true to continue while Stop means halt.
        /// </summary>
        private bool InvokeCallback(QueryNode node)
        {
            this.pathForCallback.Clear();
            for (var i = 0; i < this.path.Count; i++)
            {
                this.pathForCallback.Add(this.path[i]);
            }

            return !Callback(this.pathForCallback, node);
        }
    }


    /// <summary>
    /// Base of every node in the query tree; changes are made by building replacement copies
    /// through the two methods below.
    /// </summary>
    public abstract class QueryNode
    {
        protected QueryNode()
        {
        }
        
        /// <summary>
        /// Returns a copy of this node with its direct child oldNode, matched by reference, swapped
        /// for newNode; each implementation throws when oldNode is none of its child slots.
        /// </summary>
        protected abstract QueryNode QueryNodeByReplacing(
            QueryNode oldNode,
            QueryNode newNode);

        /// <summary>
        /// Rebuilds the subtree for a defines list going from oldDefinesList to newDefinesList; the
        /// nodes shown here return the same instance when no child changed, so a parent detects
        /// change by reference comparison.
        /// </summary>
        protected internal abstract QueryNode QueryNodeByReplacingDefines(
            List<DefineNode> oldDefinesList,
            List<DefineNode> newDefinesList);

        /// <summary>
        /// Replaces this node, whose ancestors are given root first in parentsPath as DFSVisitor
        /// reports them, and returns the rebuilt root, so parentsPath[0] must be a BaseTableNode.
        /// With a define on the path, only the chain up to the deepest define is rebuilt; that new
        /// define replaces the old one at its index in the root's defines list, and the root is
        /// rebuilt from the old and new lists.
        /// </summary>
        public BaseTableNode QueryByReplacing(QueryNode newNode, List<object> parentsPath)
        {
            int defNodeIdx = FindDefineNode(parentsPath);
            if (defNodeIdx >= 0)
            {
                BaseTableNode resultQuery = (BaseTableNode)parentsPath[0];
                DefineNode defNode = (DefineNode) parentsPath[defNodeIdx];
                // Using defNodeIdx as stopIndex rebuilds the define itself but none of its
                // ancestors, which is why the result can be cast to DefineNode.
                DefineNode newDefineNode = (DefineNode) QueryNodeByReplacing(newNode, parentsPath, defNodeIdx);
                List<DefineNode> newDefinesList = resultQuery.DefinesList.DefineNodeListByReplacingDefineNode(resultQuery.DefinesList.List.IndexOf(defNode), newDefineNode);
                return (BaseTableNode)resultQuery.QueryNodeByReplacingDefines(resultQuery.DefinesList.List, newDefinesList);
            }
            
            return (BaseTableNode)QueryNodeByReplacing(newNode, parentsPath, 0);
        }

        /// <summary>
        /// Walks parentsPath from the end down to stopIndex: each parent swaps its old child for
        /// the node built one level below, and the rebuilt parent is written back into parentsPath,
        /// so the caller's list ends up holding the new ancestors. Example: path [T, P], this is
        /// field f, new node g: P' is P with f swapped for g, then T' is T with P swapped for P';
        /// the path becomes [T', P'] and T' is returned.
        /// </summary>
        public QueryNode QueryNodeByReplacing(QueryNode newNode, List<object> parentsPath, int stopIndex)
        {
            QueryNode currentChild = this;
            for (int i = parentsPath.Count - 1; i >= stopIndex; i--)
            {
                QueryNode parent = (QueryNode)parentsPath[i];
                newNode = parent.QueryNodeByReplacing(currentChild, newNode);
                currentChild = parent;
                parentsPath[i] = newNode;
            }
            
            return newNode;
        }

        /// <summary>
        /// Index of the last and thus deepest DefineNode on the path, or -1 when there is none.
        /// </summary>
        private static int FindDefineNode(List<object> nodeList)
        {
            int size = nodeList.Count;
            for (int i = size - 1; i >= 0; i--)
            {
                if (nodeList[i] is DefineNode)
                {
                    return i;
                }
            }

            return -1;
        }
    }

    /// <summary>
    /// Base of nodes that yield a value; each instance draws a fresh id at construction, so a
    /// rebuilt copy never shares an id, or an id-keyed cache entry, with the node it replaces.
    /// </summary>
    public abstract class ExpressionNode : QueryNode
    {
        public string InstanceId { get; private set; }

        public ExpressionNode()
        {
            InstanceId = NativeStringUtility.GenerateUID();
        }

        public static List<ExpressionNode> NodeList(ExpressionNode n1)
        {
            return new List<ExpressionNode> {n1};
        }
        
        public static List<ExpressionNode> NodeList(ExpressionNode n1, ExpressionNode n2)
        {
            return new List<ExpressionNode> {n1, n2};
        }

        public static List<ExpressionNode> NodeList(ExpressionNode n1, ExpressionNode n2, ExpressionNode n3)
        {
            return new List<ExpressionNode> {n1, n2, n3};
        }

        /// <summary>
        /// Pre-order walk that stops at the first aggregate function, this node included; because
        /// the walker also enters subqueries and referenced defines, an aggregate found in them
        /// counts too.
        /// </summary>
        public bool HasAggregateFunction()
        {
            bool found = false;
            DFSVisitor.Visit(this, (List<object> parentPath, QueryNode node) =>
            {
                if (node is FunctionNode function && function.IsAggregateFunction)
                {
                    found = true;
                    return false;
                }
                return true;
            });
            return found;
        }
        
        /// <summary>
        /// Returns this node's type or null; resolveChildExpressionType gives the types of child
        /// expressions already inferred, and columnTypeResolver maps field names to types.
        /// </summary>
        internal abstract DashboardDataType? InferType(
            Func<ExpressionNode, DashboardDataType> resolveChildExpressionType,
            Func<string, DashboardDataType> columnTypeResolver);
    }

    public class ProjectionNode : QueryNode
    {
        public List<ExpressionNode> FieldList { get; private set; }

        public ProjectionNode(List<ExpressionNode> fieldList)
        {
            FieldList = fieldList;
        }

        /// <summary>
        /// Only the first entry matching oldNode by reference is swapped, inside a copied list, so
        /// the original list is left unchanged; newNode must be an ExpressionNode or the cast
        /// throws.
        /// </summary>
        protected override QueryNode QueryNodeByReplacing(
            QueryNode oldNode,
            QueryNode newNode)
        {
            for (int i = 0; i < FieldList.Count; i++)
            {
                if (FieldList[i] == oldNode)
                {
                    List<ExpressionNode> tmp = new List<ExpressionNode>();
                    tmp.AddRange(FieldList);
                    tmp.RemoveAt(i);
                    tmp.Insert(i, (ExpressionNode)newNode);
                    return new ProjectionNode(tmp);
                }
            }

            throw new System.Exception("Invalid replacement element");
        }
        
        /// <summary>
        /// A new node is built only when some field came back as a different instance; otherwise
        /// this is returned so parents also see no change.
        /// </summary>
        protected internal override QueryNode QueryNodeByReplacingDefines(
            List<DefineNode> oldDefinesList,
            List<DefineNode> newDefinesList)
        {
            bool changesDone = false;
            List<ExpressionNode> newFieldList = new List<ExpressionNode>();
            for (int i = 0; i < FieldList.Count; i++)
            {
                ExpressionNode child = FieldList[i];
                ExpressionNode newChild = (ExpressionNode) child.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
                newFieldList.Add(newChild);
                if (newChild != child)
                {
                    changesDone = true;
                }
            }

            if (!changesDone)
            {
                return this;
            }
            
            return new ProjectionNode(newFieldList);
        }
    }

    public class FromNode : QueryNode
    {
        /// <summary>
        /// Holds JoinStatementNode entries typed as object; both replacement methods cast each
        /// entry and throw on any other type.
        /// </summary>
        public List<object> JoinStatements { get; private set; }
        public static readonly string MAIN_TABLE_ALIAS = "MainTable";

        /// <summary>
        /// A FROM clause with no join statements.
        /// </summary>
        public FromNode() : this(new List<object>())
        {
        }
        
        public FromNode(List<object> joinStatements)
        {
            JoinStatements = joinStatements;
        }

        protected override QueryNode QueryNodeByReplacing(
            QueryNode oldNode,
            QueryNode newNode)
        {
            for (int i = 0; i < JoinStatements.Count; i++)
            {
                if ((JoinStatementNode)JoinStatements[i] == oldNode)
                {
                    List<object> tmp = new List<object>();
                    tmp.AddRange(JoinStatements);
                    tmp.RemoveAt(i);
                    tmp.Insert(i, (JoinStatementNode)newNode);
                    return new FromNode(tmp);
                }
            }
            
            throw new System.Exception("Invalid replacement element");
        }
        
        protected internal override QueryNode QueryNodeByReplacingDefines(
            List<DefineNode> oldDefinesList,
            List<DefineNode> newDefinesList)
        {
            bool changesDone = false;
            List<object> newJoinStatementList = new List<object>();
            for (int i = 0; i < JoinStatements.Count; i++)
            {
                JoinStatementNode child = (JoinStatementNode)JoinStatements[i];
                JoinStatementNode newChild = (JoinStatementNode) child.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
                newJoinStatementList.Add(newChild);
                if (newChild != child)
                {
                    changesDone = true;
                }
            }

            if (!changesDone)
            {
                return this;
            }
            
            return new FromNode(newJoinStatementList);
        }
    }
    
    /// <summary>
    /// A join target by table id with its condition, which is the only replaceable child.
    /// </summary>
    public class JoinStatementNode : QueryNode
    {
        public string TableId { get; private set; }
        public ExpressionNode Condition { get; private set; }

        public JoinStatementNode(string tableId, ExpressionNode condition)
        {
            TableId = tableId;
            Condition = condition;
        }

        protected override QueryNode QueryNodeByReplacing(
            QueryNode oldNode,
            QueryNode newNode)
        {
            if (Condition != oldNode)
            {
                throw new System.Exception("Invalid replacement element");
            }
            return new JoinStatementNode(TableId, (ExpressionNode)newNode);
        }
        
        protected internal override QueryNode QueryNodeByReplacingDefines(
            List<DefineNode> oldDefinesList,
            List<DefineNode> newDefinesList)
        {
            // The condition is rebuilt without a null check, so a join needs a non-null condition
            // here.
            ExpressionNode newCondition = (ExpressionNode) Condition.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
           
            if (newCondition != Condition)
            {
                return new JoinStatementNode(TableId, newCondition);
            }
            return this;
        }
    }
    
    /// <summary>
    /// Tests Operand against either Values, whose entries may be query nodes or plain values, or a
    /// table subquery; each public constructor sets one of the two and leaves the other null.
    /// </summary>
    public class ValueInListNode : ExpressionNode
    {
        public ExpressionNode Operand { get; private set; }
        public List<object> Values { get; private set; }
        public TableSubQueryNode TableSubQuery { get; private set; }

        public ValueInListNode(ExpressionNode operand, List<object> values) : this(operand, null, values)
        {
        }
        
        public ValueInListNode(ExpressionNode operand, TableSubQueryNode subQuery) : this(operand, subQuery, null)
        {
        }

        private ValueInListNode(ExpressionNode operand, TableSubQueryNode subQuery, List<object> values)
        {
            Operand = operand;
            TableSubQuery = subQuery;
            Values = values;
        }

        /// <summary>
        /// Only Operand and TableSubQuery can be swapped; a node inside Values matches neither and
        /// ends in the exception. An operand swap shares the same Values list object with the new
        /// node.
        /// </summary>
        protected override QueryNode QueryNodeByReplacing(
            QueryNode oldNode,
            QueryNode newNode)
        {
            if (Operand == oldNode)
            {
                return new ValueInListNode((ExpressionNode)newNode, TableSubQuery, Values);
            }
            if (TableSubQuery == oldNode)
            {
                return new ValueInListNode(Operand, (TableSubQueryNode)newNode);
            }
            throw new System.Exception("Invalid replacement element");
        }
        
        protected internal override QueryNode QueryNodeByReplacingDefines(
            List<DefineNode> oldDefinesList,
            List<DefineNode> newDefinesList)
        {
            bool changesDone = false;
            
            ExpressionNode newOperand = (ExpressionNode) Operand.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
            changesDone = changesDone || newOperand != Operand;

            TableSubQueryNode newSubQuery = null;
            if (TableSubQuery != null)
            {
                newSubQuery = (TableSubQueryNode) TableSubQuery.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
                changesDone = changesDone || newSubQuery != TableSubQuery;
            }

            List<object> newValues = null;
            if (Values != null)
            {
                newValues = new List<object>();
                foreach (object value in Values)
                {
                    // Plain values are kept as the same object, so they never count as a change.
                    object newValue = value is QueryNode queryNode ? queryNode.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList) : value;
                    newValues.Add(newValue);
                    changesDone = changesDone || newValue != value;
                }
            }

            if (!changesDone)
            {
                return this;
            }
            
            return new ValueInListNode(newOperand, newSubQuery, newValues);
        }

        /// <summary>
        /// Always Boolean, whatever the operand's type.
        /// </summary>
        internal override DashboardDataType? InferType(
            Func<ExpressionNode, DashboardDataType> resolveChildExpressionType,
            Func<string, DashboardDataType> columnTypeResolver)
        {
            return DashboardDataType.Boolean;
        }
    }
    
    public class IsNullNode : UnaryOperationNode
    {
        public IsNullNode(ExpressionNode operand) : base(operand)
        {
        }

        protected override QueryNode QueryNodeByReplacing(QueryNode oldNode, QueryNode newNode)
        {
            if (Operand != oldNode)
            {
                throw new System.Exception("Invalid replacement element");
            }
            return new IsNullNode((ExpressionNode)newNode);
        }
        
        protected internal override QueryNode QueryNodeByReplacingDefines(
            List<DefineNode> oldDefinesList,
            List<DefineNode> newDefinesList)
        {
            ExpressionNode newExpression = (ExpressionNode) Operand.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
            if (newExpression != Operand)
            {
                return new IsNullNode(newExpression);
            }
            return this;
        }
        
        /// <summary>
        /// A null test yields Boolean regardless of its operand.
        /// </summary>
        internal override DashboardDataType? InferType(
            Func<ExpressionNode, DashboardDataType> resolveChildExpressionType,
            Func<string, DashboardDataType> columnTypeResolver)
        {
            return DashboardDataType.Boolean;
        }
    }

    public class IsNotNullNode : UnaryOperationNode
    {
        public IsNotNullNode(ExpressionNode operand) : base(operand)
        {
        }

        protected override QueryNode QueryNodeByReplacing(QueryNode oldNode, QueryNode newNode)
        {
            if (Operand != oldNode)
            {
                throw new System.Exception("Invalid replacement element");
            }
            return new IsNotNullNode((ExpressionNode)newNode);
        }
        
        protected internal override QueryNode QueryNodeByReplacingDefines(
            List<DefineNode> oldDefinesList,
            List<DefineNode> newDefinesList)
        {
            ExpressionNode newExpression = (ExpressionNode) Operand.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
            if (newExpression != Operand)
            {
                return new IsNotNullNode(newExpression);
            }
            return this;
        }
        
        internal override DashboardDataType? InferType(
            Func<ExpressionNode, DashboardDataType> resolveChildExpressionType,
            Func<string, DashboardDataType> columnTypeResolver)
        {
            return DashboardDataType.Boolean;
        }
    }

    public class SortSpecificationListNode : QueryNode
    {
        public List<SortSpecificationNode> SortSpecificationList { get; private set; }

        public SortSpecificationListNode(List<SortSpecificationNode> sortSpecificationList)
        {
            SortSpecificationList = sortSpecificationList;
        }

        /// <summary>
        /// Same copy-and-swap as ProjectionNode: first reference match only, original list
        /// untouched, and a non-SortSpecificationNode replacement fails the cast.
        /// </summary>
        protected override QueryNode QueryNodeByReplacing(
            QueryNode oldNode,
            QueryNode newNode)
        {
            for (int i = 0; i < SortSpecificationList.Count; i++)
            {
                if (SortSpecificationList[i] == oldNode)
                {
                    List<SortSpecificationNode> tmp = new List<SortSpecificationNode>();
                    tmp.AddRange(SortSpecificationList);
                    tmp.RemoveAt(i);
                    tmp.Insert(i, (SortSpecificationNode)newNode);
                    return new SortSpecificationListNode(tmp);
                }
            }

            throw new System.Exception("Invalid replacement element");
        }

        protected internal override QueryNode QueryNodeByReplacingDefines(
            List<DefineNode> oldDefinesList,
            List<DefineNode> newDefinesList)
        {
            bool changesDone = false;
            List<SortSpecificationNode> newSortSpecificationList = new List<SortSpecificationNode>();
            for (int i = 0; i < SortSpecificationList.Count; i++)
            {
                SortSpecificationNode child = SortSpecificationList[i];
                SortSpecificationNode newChild =
                    (SortSpecificationNode) child.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
                newSortSpecificationList.Add(newChild);
                if (newChild != child)
                {
                    changesDone = true;
                }
            }

            if (!changesDone)
            {
                return this;
            }

            return new SortSpecificationListNode(newSortSpecificationList);
        }
    }
    
    public class SortSpecificationNode : QueryNode
    {
        public ExpressionNode SortKey { get; private set; }
        public bool IsDescending { get; private set; }
        public CollationType Collation { get; private set; }

        public SortSpecificationNode(ExpressionNode sortKey, bool isDescending, CollationType collation)
        {
            SortKey = sortKey;
            IsDescending = isDescending;
            Collation = collation;
        }

        /// <summary>
        /// Direction and collation carry over; only the sort key can be swapped.
        /// </summary>
        protected override QueryNode QueryNodeByReplacing(QueryNode oldNode, QueryNode newNode)
        {
            if (SortKey != oldNode)
            {
                throw new System.Exception("Invalid replacement element");
            }
            return new SortSpecificationNode((ExpressionNode)newNode, IsDescending, Collation);
        }
        
        protected internal override QueryNode QueryNodeByReplacingDefines(
            List<DefineNode> oldDefinesList,
            List<DefineNode> newDefinesList)
        {
            ExpressionNode newSortKey = (ExpressionNode) SortKey.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
            if (newSortKey != SortKey)
            {
                return new SortSpecificationNode(newSortKey, IsDescending, Collation);
            }
            return this;
        }
    }
    
    /// <summary>
    /// Common shape of a table query: defines, projection, from, an optional search condition and
    /// sort list, and optional limit and offset, all set once in the constructor.
    /// </summary>
    public abstract class BaseTableNode : QueryNode
    {
        public DefinesListNode DefinesList { get; private set; }
        public ProjectionNode Projection { get; private set; }
        public FromNode From { get; private set; }
        public ExpressionNode SearchCondition { get; private set; }
        public SortSpecificationListNode SortSpecificationList { get; private set; }

        public int? Limit { get; private set; }
        public int? Offset { get; private set; }

        protected BaseTableNode(DefinesListNode definesList, ProjectionNode projection, FromNode from, ExpressionNode searchCondition, SortSpecificationListNode sortSpecificationList, int? limit, int? offset)
        {
            DefinesList = definesList;
            Projection = projection;
            From = from;
            SearchCondition = searchCondition;
            SortSpecificationList = sortSpecificationList;
            Limit = limit;
            Offset = offset;
        }

        /// <summary>
        /// Returns a copy with an empty defines list and every other part kept.
        /// </summary>
        internal abstract BaseTableNode QueryNodeClearingDefineList();
    }
    
    public class TableNode : BaseTableNode
    {
        public TableNode(DefinesListNode definesList, ProjectionNode projection, FromNode from, ExpressionNode searchCondition, SortSpecificationListNode sortSpecificationList, int? limit, int? offset)
            : base(definesList, projection, from, searchCondition, sortSpecificationList, limit, offset)
        {
        }

        /// <summary>
        /// Slots are compared in the order defines, projection, from, search condition, sort list,
        /// and the first reference match is replaced; Limit and Offset always carry over.
        /// </summary>
        protected override QueryNode QueryNodeByReplacing(QueryNode oldNode, QueryNode newNode)
        {
            if (DefinesList == oldNode)
            {
                return new TableNode((DefinesListNode)newNode, Projection, From, SearchCondition, SortSpecificationList, Limit, Offset);
            }
            if (Projection == oldNode)
            {
                return new TableNode(DefinesList, (ProjectionNode)newNode, From, SearchCondition, SortSpecificationList, Limit, Offset);
            }
            if (From == oldNode)
            {
                return new TableNode(DefinesList, Projection, (FromNode)newNode, SearchCondition, SortSpecificationList, Limit, Offset);
            }
            if (SearchCondition == oldNode)
            {
                return new TableNode(DefinesList, Projection, From, (ExpressionNode)newNode, SortSpecificationList, Limit, Offset);
            }
            if (SortSpecificationList == oldNode)
            {
                return new TableNode(DefinesList, Projection, From, SearchCondition, (SortSpecificationListNode)newNode, Limit, Offset);
            }
            throw new System.Exception("Invalid replacement element");
        }
        
        /// <summary>
        /// This never returns itself: the defines list is always replaced by a new DefinesListNode
        /// over newDefinesList, whose entries are not rebuilt here. Projection and From are rebuilt
        /// unconditionally, the optional parts only when present.
        /// </summary>
        protected internal override QueryNode QueryNodeByReplacingDefines(
            List<DefineNode> oldDefinesList,
            List<DefineNode> newDefinesList)
        {
            ProjectionNode newProjection = (ProjectionNode) Projection.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
            FromNode newFrom = (FromNode) From.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
            ExpressionNode newSearchCondition = SearchCondition != null ? 
                (ExpressionNode) SearchCondition.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList) : null;
            SortSpecificationListNode newSortSpecificationList = SortSpecificationList != null ? 
                (SortSpecificationListNode) SortSpecificationList.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList) : null;

            return new TableNode(new DefinesListNode(newDefinesList), newProjection, newFrom, newSearchCondition,
                newSortSpecificationList, Limit, Offset);
        }
        
        internal override BaseTableNode QueryNodeClearingDefineList()
        {
            return new TableNode(new DefinesListNode(new List<DefineNode>()), Projection, From, SearchCondition, SortSpecificationList, Limit, Offset);
        }
    }

    /// <summary>
    /// Base of expressions that wrap a whole table query.
    /// </summary>
    public abstract class SubQueryNode : ExpressionNode
    {
        public BaseTableNode QueryTableExpression { get; private set; }

        public SubQueryNode(BaseTableNode node)
        {
            QueryTableExpression = node;
        }
    }
    
    public class ScalarSubQueryNode : SubQueryNode
    {
        public ScalarSubQueryNode(BaseTableNode node) : base(node)
        {
        }

        protected override QueryNode QueryNodeByReplacing(QueryNode oldNode, QueryNode newNode)
        {
            if (oldNode != QueryTableExpression)
            {
                throw new System.Exception("Invalid replacement element");
            }
            return new ScalarSubQueryNode((BaseTableNode)newNode);
        }
        
        protected internal override QueryNode QueryNodeByReplacingDefines(
            List<DefineNode> oldDefinesList,
            List<DefineNode> newDefinesList)
        {
            // TableNode's version always builds a new node, so for a TableNode query this branch
            // is taken every time, and the inner query's defines list, which by then holds
            // newDefinesList, is emptied.
            BaseTableNode newQueryTableExpression = (BaseTableNode) QueryTableExpression.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
            if (newQueryTableExpression != QueryTableExpression)
            {
                return new ScalarSubQueryNode(newQueryTableExpression.QueryNodeClearingDefineList());
            }
            return this;
        }
        
        /// <summary>
        /// Uses the type of the first projected column of the inner query, calling its InferType
        /// directly with the same resolvers; an empty projection throws. In
        /// DashboardDataTypeInferenceHelper's post-order walk that column's children are already
        /// cached by now, since the inner query is walked before this node's callback.
        /// </summary>
        internal override DashboardDataType? InferType(
            Func<ExpressionNode, DashboardDataType> resolveChildExpressionType,
            Func<string, DashboardDataType> columnTypeResolver)
        {
            return QueryTableExpression.Projection.FieldList[0].InferType(resolveChildExpressionType,
                columnTypeResolver);
        }
    }
}
