/*
 * Small helpers for null checks, which pass plain objects and boxed enums through unchanged.
 */
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics
{
    public static class NativeNullableUtility
    {
        public static bool IsNull(object value)
        {
            return value == null;
        }

        public static object UnwrapNull(object value)
        {
            return value;
        }

        public static object WrapEnum(DashboardDataType? value)
        {
            return value;
        }

        public static bool IsNullInt(int? value)
        {
            return !value.HasValue;
        }

        /// <summary>
        /// Reading Value on an empty int? throws InvalidOperationException, so check IsNullInt
        /// before calling this.
        /// </summary>
        public static int UnwrapInt(int? value)
        {
            return value.Value;
        }
    }
}
