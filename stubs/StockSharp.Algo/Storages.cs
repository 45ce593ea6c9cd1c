// Stands in for the trading library's candle storage, written from this program's calls.
// It reads <Path>/[first letter of the id/]<security id>/candles_<seconds>.csv,
// a candle a line: open time;open;high;low;close;volume, in the invariant culture.
namespace StockSharp.Algo.Storages
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;

	using StockSharp.Algo.Candles;
	using StockSharp.BusinessEntities;

	public class LocalMarketDataDrive
	{
		public string Path { get; set; }
		public bool UseAlphabeticPath { get; set; }
	}

	public class StorageRegistry
	{
		public LocalMarketDataDrive DefaultDrive { get; } = new LocalMarketDataDrive();

		public CandleStorage GetCandleStorage(Type candleType, Security security, TimeSpan timeFrame)
		{
			var folder = DefaultDrive.UseAlphabeticPath ? Path.Combine(DefaultDrive.Path, security.Id.Substring(0, 1), security.Id) : Path.Combine(DefaultDrive.Path, security.Id);
			return new CandleStorage(Path.Combine(folder, "candles_" + (int)timeFrame.TotalSeconds + ".csv"), security);
		}
	}

	public class CandleStorage
	{
		private readonly string _fileName;
		private readonly Security _security;

		public CandleStorage(string fileName, Security security)
		{
			_fileName = fileName;
			_security = security;
		}

		/// <summary>The finished candles with from &lt;= open time &lt; to, in time order.</summary>
		public List<Candle> Load(DateTime from, DateTime to)
		{
			if (!File.Exists(_fileName))
				return new List<Candle>();

			return File.ReadLines(_fileName)
				.Select(line =>
				{
					var parts = line.Split(';');
					Func<int, decimal> price = i => decimal.Parse(parts[i], CultureInfo.InvariantCulture);
					return (Candle)new TimeFrameCandle
					{
						Security = _security,
						OpenTime = DateTime.Parse(parts[0], CultureInfo.InvariantCulture),
						OpenPrice = price(1),
						HighPrice = price(2),
						LowPrice = price(3),
						ClosePrice = price(4),
						TotalVolume = price(5),
						State = CandleStates.Finished
					};
				})
				.Where(candle => candle.OpenTime >= from && candle.OpenTime < to)
				.OrderBy(candle => candle.OpenTime)
				.ToList();
		}
	}
}
