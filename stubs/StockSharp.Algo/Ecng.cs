// Stands in for the helper libraries that the trading library brings, written from this program's calls.
namespace Ecng.Common
{
	using System;
	using System.Globalization;

	public static class Converter
	{
		public static T To<T>(this object value)
		{
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}
	}
}

namespace Ecng.Collections
{
	using System;
	using System.Collections.Generic;

	public static class CollectionHelper
	{
		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (var item in source)
				action(item);
		}
	}
}

namespace Wintellect.PowerCollections
{
	public class Triple<TFirst, TSecond, TThird>
	{
		public Triple(TFirst first, TSecond second, TThird third)
		{
			First = first;
			Second = second;
			Third = third;
		}

		public TFirst First { get; }
		public TSecond Second { get; }
		public TThird Third { get; }
	}
}
