/*
 * Joins the distinct messages of an AggregateException's inner exceptions into one comma-separated
 * string, so a repeated message appears only once.
 */
using System;
using System.Linq;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    static class AggregateExceptionExtensions
    {
        public static string GetAggregateMessage(this AggregateException e)
        {
            return string.Join(", ", e.InnerExceptions.Select(inner => inner.Message).Distinct());
        }
    }
}
