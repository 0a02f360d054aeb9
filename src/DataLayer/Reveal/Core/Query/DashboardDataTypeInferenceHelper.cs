/*
 * Infers the dashboard data type an expression tree yields. It walks the tree in post-order so
 * each child's type is cached before its parent's InferType reads it. The cache is keyed by node
 * InstanceId. Field names are resolved by a supplied function or by lookup in a field list.
 */
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;
using Infragistics.ReportPlus.DataLayer;

namespace Infragistics.Reveal.Core.Query
{
    internal class DashboardDataTypeInferenceHelper
    {
        private readonly Func<string, DashboardDataType> fieldTypeResolver;
        /// <summary>
        /// Inferred types by ExpressionNode InstanceId; the cache lives as long as the helper, so
        /// later calls reuse types already found and an entry whose key exists is never recomputed.
        /// </summary>
        private readonly CPDictionary typeForNode = new CPDictionary();
        
        public DashboardDataTypeInferenceHelper(Func<string, DashboardDataType> fieldTypeResolver)
        {
            this.fieldTypeResolver = fieldTypeResolver;
        }

        /// <summary>
        /// An unknown field name throws instead of falling back to a default type.
        /// </summary>
        public DashboardDataTypeInferenceHelper(List<Field> allFields) : this((string name) =>
        {
            Field field = DashboardModelUtils.GetField(allFields, name);
            if (field == null)
            {
                throw new Exception("Field not found " + name);
            }
            return field.FieldType;
        })
        {
        }
        
        public DashboardDataType GetDashboardDataType(ExpressionNode exprNode)
        {
            // True selects post-order, and the callback always returns true so the walk runs to
            // the end; a node reached twice, such as a define through each of its references, is
            // typed only once.
            DFSVisitor.Visit(exprNode, (List<object> path, QueryNode tmpNode) =>
            {
                if (tmpNode is ExpressionNode node)
                {
                    if (NativeNullableUtility.IsNull(typeForNode.Get(node.InstanceId)) && !typeForNode.ContainsKey(node.InstanceId))
                    {
                        DashboardDataType? type = node.InferType(
                            childNode => (DashboardDataType)NativeNullableUtility.UnwrapNull(typeForNode.Get(childNode.InstanceId)),
                            fieldTypeResolver);
                        typeForNode[node.InstanceId] = NativeNullableUtility.WrapEnum(type);   
                    }
                }

                return true;
            }, true);

            object result = typeForNode.Get(exprNode.InstanceId);
            if (!NativeNullableUtility.IsNull(result))
            {
                return (DashboardDataType)NativeNullableUtility.UnwrapNull(result);
            }
            return DashboardDataType.String; // In case we don't have a valid datatype to return, we return string so the query doesn't crash
        }
    }
}
