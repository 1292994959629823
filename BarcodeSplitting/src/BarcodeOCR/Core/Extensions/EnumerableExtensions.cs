using System;
using System.Collections.Generic;

namespace BarcodeOCR.Core.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Splits a sequence into runs: an item joins the current run while adjacent(previous,
        /// item) is true. For example 2, 3, 4, 7 with (x, y) =&gt; x + 1 == y gives [2, 3, 4] and [7].
        /// </summary>
        public static IEnumerable<IEnumerable<T>> GroupAdjacentBy<T>(this IEnumerable<T> source, Func<T, T, bool> adjacent)
        {
            List<T> run = null;
            foreach (T item in source)
            {
                if (run != null && adjacent(run[run.Count - 1], item))
                {
                    run.Add(item);
                    continue;
                }
                if (run != null)
                    yield return run;
                run = new List<T> { item };
            }
            if (run != null)
                yield return run;
        }
    }
}
