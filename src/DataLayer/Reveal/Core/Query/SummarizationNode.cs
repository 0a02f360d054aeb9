/*
 * A table expression that adds a post-summarization condition to the parts handed to
 * BaseTableNode: defines, projection, source, search condition, sort list, limit and offset. Each
 * rewrite builds a new node that shares the unchanged parts and carries Limit and Offset over.
 */
using System;
using System.Collections.Generic;

namespace Infragistics.Reveal.Core.Query
{
    public class SummarizationNode : BaseTableNode
    {
        /// <summary>
        /// Stored separately from SearchCondition and may be null; define remapping skips it when
        /// null.
        /// </summary>
        public ExpressionNode PostSummarizationCondition { get; private set; }

        public SummarizationNode(DefinesListNode definesList, ProjectionNode projection, FromNode from, ExpressionNode searchCondition, ExpressionNode postSummarizationCondition, SortSpecificationListNode sortSpecificationList, int? limit, int? offset)
            : base(definesList, projection, from, searchCondition, sortSpecificationList,limit,offset)
        {
            this.PostSummarizationCondition = postSummarizationCondition;
        }

        protected override QueryNode QueryNodeByReplacing(QueryNode oldNode, QueryNode newNode)
        {
            // Slots are tested in order DefinesList, Projection, From, SearchCondition,
            // PostSummarizationCondition, SortSpecificationList; the first slot that is == oldNode
            // is replaced and newNode must cast to that slot's type. If one instance fills two
            // slots, only the earlier changes.
            if (this.DefinesList == oldNode)
                return new SummarizationNode((DefinesListNode)newNode, this.Projection, this.From, this.SearchCondition, this.PostSummarizationCondition, this.SortSpecificationList,Limit,Offset);
            else if (this.Projection == oldNode)
                return new SummarizationNode(this.DefinesList, (ProjectionNode)newNode, this.From, this.SearchCondition, this.PostSummarizationCondition, this.SortSpecificationList, Limit, Offset);
            else if (this.From == oldNode)
                return new SummarizationNode(this.DefinesList, this.Projection, (FromNode)newNode, this.SearchCondition, this.PostSummarizationCondition, this.SortSpecificationList, Limit, Offset);
            else if (this.SearchCondition == oldNode)
                return new SummarizationNode(this.DefinesList, this.Projection, this.From, (ExpressionNode)newNode, this.PostSummarizationCondition, this.SortSpecificationList, Limit, Offset);
            else if (this.PostSummarizationCondition == oldNode)
                return new SummarizationNode(this.DefinesList, this.Projection, this.From, this.SearchCondition, (ExpressionNode)newNode, this.SortSpecificationList, Limit, Offset);
            else if (this.SortSpecificationList == oldNode)
                return new SummarizationNode(this.DefinesList, this.Projection, this.From, this.SearchCondition, this.PostSummarizationCondition, (SortSpecificationListNode)newNode, Limit, Offset);

            throw new Exception("Invalid replacement element");
        }

        protected internal override QueryNode QueryNodeByReplacingDefines(List<DefineNode> oldDefinesList, List<DefineNode> newDefinesList)
        {
            // Unlike expression nodes, this always returns a new node. Projection, From and
            // SortSpecificationList are remapped unguarded, so they must be non-null, while both
            // conditions may be null.
            var projection = (ProjectionNode)this.Projection.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
            var from = (FromNode)this.From.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
            var search = this.SearchCondition == null ? null : (ExpressionNode)this.SearchCondition.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
            var sort = (SortSpecificationListNode)this.SortSpecificationList.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
            var postSummarization = this.PostSummarizationCondition == null ? null : (ExpressionNode)this.PostSummarizationCondition.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);

            // The define list is not remapped through its own node, which would throw;
            // newDefinesList simply becomes the new DefinesListNode.
            return new SummarizationNode(new DefinesListNode(newDefinesList), projection, from, search, postSummarization, sort, Limit, Offset);
        }

        internal override BaseTableNode QueryNodeClearingDefineList()
        {
            // Same node with an empty define list; every other part is shared by reference, not
            // copied.
            return new SummarizationNode(new DefinesListNode(new List<DefineNode>()), this.Projection, this.From, this.SearchCondition, this.PostSummarizationCondition, this.SortSpecificationList, Limit, Offset);
        }
    }
}
