/*
 * Trades the crossing of a short and a long SMA on one candle series. It hears the series only
 * between OnStarted and OnStopped. Each finished candle feeds both averages, and once both are
 * formed, a change in which average is lower registers a market order that reverses the position.
 */
namespace HistoryTestingParallel
{
	using System;

	using StockSharp.Algo.Candles;
	using StockSharp.Algo.Indicators;
	using StockSharp.Algo.Indicators.Trend;
	using StockSharp.Algo.Strategies;
	using StockSharp.BusinessEntities;

	/// <summary>
	/// Пересечение короткой и длинной SMA: разворот позиции в сторону пересечения
	/// </summary>
	public class SmaStrategy : Strategy
	{
		private readonly CandleSeries _series;
		private readonly SimpleMovingAverage _longSma;
		private readonly SimpleMovingAverage _shortSma;

		// null, пока обе SMA не сформированы
		private bool? _isShortLessThanLong;

		public SmaStrategy(CandleSeries series, SimpleMovingAverage longSma, SimpleMovingAverage shortSma)
		{
			_series = series;
			_longSma = longSma;
			_shortSma = shortSma;
		}

		protected override void OnStarted()
		{
			_series.CandleReceived += ProcessCandle;
			base.OnStarted();
		}

		protected override void OnStopped()
		{
			_series.CandleReceived -= ProcessCandle;
			base.OnStopped();
		}

		private void ProcessCandle(Candle candle)
		{
			if (candle.State != CandleStates.Finished)
				return;

			// Each candle is marked final, so each SMA keeps its close in the window.
			var longValue = ((DecimalIndicatorValue)_longSma.Process(new CandleIndicatorValue(candle) { IsFinal = true })).Value;
			var shortValue = ((DecimalIndicatorValue)_shortSma.Process(new CandleIndicatorValue(candle) { IsFinal = true })).Value;

			// Both averages are fed before this check, so unformed candles still fill the windows;
			// with lengths 3 and 1 the first two candles stop here.
			if (!_longSma.IsFormed || !_shortSma.IsFormed)
				return;

			var isShortLessThanLong = shortValue < longValue;

			// Equal averages count as not less.
			if (_isShortLessThanLong != null && _isShortLessThanLong != isShortLessThanLong)
			{
				// короткая ниже длинной: продаём, выше: покупаем; объём закрывает позицию и открывает новую
				RegisterOrder(new Order
				{
					Direction = isShortLessThanLong ? OrderDirections.Sell : OrderDirections.Buy,
					Volume = Volume + Math.Abs(Position),
					Security = Security,
					Portfolio = Portfolio
				});
			}

			_isShortLessThanLong = isShortLessThanLong;
		}
	}
}
