/*
 * Wraps a query's ordered defines and rebuilds the list when one define is swapped; direct
 * replacement and remapping both throw.
 */
using System.Collections.Generic;

namespace Infragistics.Reveal.Core.Query
{
    /// <summary>
    /// Implements a node that wraps the list of defines used in a query node.
    /// </summary>
    public class DefinesListNode : QueryNode
    {
        public List<DefineNode> List { get; private set; }

        public DefinesListNode(List<DefineNode> list)
        {
            this.List = list;
        }

        protected override QueryNode QueryNodeByReplacing(QueryNode oldNode, QueryNode newNode)
        {
            throw new System.Exception("Unsupported");
        }

        internal List<DefineNode> DefineNodeListByReplacingDefineNode(int oldDefineNodeIndex, DefineNode newDefineNode)
        {
            List<DefineNode> newDefines = new List<DefineNode>();
            // Keeps entries before the index, puts newDefineNode at it, and remaps each later
            // entry against newDefines as built so far: for [d0, d1, d2] at index 1, d2's
            // reference to d1 maps to d1'. A later entry may only reference lower positions, as
            // higher ones are not yet in newDefines; an index at or past Count just copies the
            // list.
            for(int i = 0; i < this.List.Count; i++)
            {
                if (i < oldDefineNodeIndex)
                {
                    newDefines.Add(this.List[i]);
                }
                else if (i == oldDefineNodeIndex)
                {
                    newDefines.Add(newDefineNode);
                }
                else
                {
                    var newDefineNodeItem = (DefineNode)this.List[i].QueryNodeByReplacingDefines(List, newDefines);
                    newDefines.Add(newDefineNodeItem);
                }
            }

            return newDefines;
        }

        protected internal override QueryNode QueryNodeByReplacingDefines(List<DefineNode> oldDefinesList, List<DefineNode> newDefinesList)
        {
            throw new System.Exception("Unexpected invocation to create node using defines in DefineListNode");
        }
    }
}
