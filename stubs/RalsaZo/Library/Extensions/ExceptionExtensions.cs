using System;
using System.Reflection;
using System.Text;

namespace RalsaZo.Library.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>The messages of the exception and all its inner exceptions; empty for null.</summary>
        public static string GetFullExceptionMessage(this Exception exception)
        {
            var sb = new StringBuilder();
            for (Exception ex = exception; ex != null; ex = ex.InnerException)
            {
                if (sb.Length > 0)
                    sb.Append(" -- ");
                sb.Append(ex.Message);
            }
            return sb.ToString();
        }

        public static string GetFullMethodName(this MethodBase method)
        {
            return method == null ? string.Empty : $"{method.DeclaringType?.FullName}.{method.Name}";
        }
    }
}
