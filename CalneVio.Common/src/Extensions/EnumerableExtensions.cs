namespace CalneVio.Common.Extensions
{
	public static class EnumerableExtensions
	{
		// The out of the box ToDictionary overload throws an exception if duplicate keys are provided; this extension tolerates them.
		public static System.Collections.Generic.Dictionary<TKey, TSource> ToDictionaryDuplicateKeysAllowed<TSource, TKey>(this System.Collections.Generic.IEnumerable<TSource> enumerable, System.Func<TSource, TKey> func)
		{
			System.Collections.Generic.Dictionary<TKey, TSource> results = new System.Collections.Generic.Dictionary<TKey, TSource>();
			foreach (TSource item in enumerable)
			{
				TKey key = func(item);
				// Later items overwrite earlier ones with the same key, so the last duplicate
				// wins; for example keys a, b, a keep the second a.
				results[key] = item;
			}
			return results;
		}
	}
}
