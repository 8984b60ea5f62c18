using System.Collections.Generic;
using System.Linq;

namespace Torrora.Common.Utilities
{
    public static class EnumerableExtensions
    {
        /// <summary>The items that are not null (the media sync engine's import history).</summary>
        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> items) where T : class
        {
            return items.Where(item => item != null);
        }
    }
}
