// Stands in for the trading library's candles, written from this program's calls.
namespace StockSharp.Algo.Candles
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using StockSharp.BusinessEntities;

	public enum CandleStates
	{
		Active,
		Finished,
	}

	public class Candle
	{
		public Security Security { get; set; }
		public DateTime OpenTime { get; set; }
		public decimal OpenPrice { get; set; }
		public decimal HighPrice { get; set; }
		public decimal LowPrice { get; set; }
		public decimal ClosePrice { get; set; }
		public decimal TotalVolume { get; set; }
		public CandleStates State { get; set; }
	}

	public class TimeFrameCandle : Candle
	{
	}

	public class CandleSeries
	{
		/// <summary>
		/// The candle type and time frame are dropped in this stub, unlike StockSharp, whose series
		/// keeps them as its CandleType and Arg.
		/// </summary>
		public CandleSeries(Type candleType, Security security, TimeSpan timeFrame)
		{
			Security = security;
		}

		public Security Security { get; }

		/// <summary>Each candle of the series, once the series is started.</summary>
		public event Action<Candle> CandleReceived;

		internal void OnCandle(Candle candle)
		{
			CandleReceived?.Invoke(candle);
		}
	}

	public class CandleManager
	{
		private readonly List<CandleSeries> _series = new List<CandleSeries>();

		public CandleManager(ITrader trader)
		{
			trader.NewCandle += candle => _series.Where(series => series.Security == candle.Security).ToList().ForEach(series => series.OnCandle(candle));
		}

		internal void Start(CandleSeries series)
		{
			_series.Add(series);
		}
	}

	public static class CandleHelper
	{
		public static void Start(CandleManager manager, CandleSeries series)
		{
			manager.Start(series);
		}

		/// <summary>The frame that holds the time, frames counted from midnight.</summary>
		public static (DateTime Min, DateTime Max) GetCandleBounds(this TimeSpan timeFrame, DateTime time)
		{
			var min = time.Date + TimeSpan.FromTicks(time.TimeOfDay.Ticks / timeFrame.Ticks * timeFrame.Ticks);
			return (min, min + timeFrame);
		}
	}
}
