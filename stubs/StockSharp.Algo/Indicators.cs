// Stands in for the trading library's indicators, written from this program's calls.
namespace StockSharp.Algo.Indicators
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using StockSharp.Algo.Candles;

	public interface IIndicatorValue
	{
		bool IsFinal { get; set; }
	}

	public class DecimalIndicatorValue : IIndicatorValue
	{
		public DecimalIndicatorValue(decimal value)
		{
			Value = value;
		}

		public decimal Value { get; }
		public bool IsFinal { get; set; }
	}

	public class CandleIndicatorValue : IIndicatorValue
	{
		public CandleIndicatorValue(Candle candle)
		{
			Candle = candle;
		}

		public Candle Candle { get; }
		public bool IsFinal { get; set; }
	}

	public interface IIndicator
	{
		string Name { get; set; }
		bool IsFormed { get; }
		IIndicatorValue Process(IIndicatorValue input);
		void Reset();
	}

	public abstract class BaseIndicator : IIndicator
	{
		/// <summary>The last inputs that the indicator keeps.</summary>
		protected List<decimal> Buffer = new List<decimal>();

		public string Name { get; set; }
		public virtual bool IsFormed => true;

		public IIndicatorValue Process(IIndicatorValue input)
		{
			return new DecimalIndicatorValue(OnProcess(input)) { IsFinal = input.IsFinal };
		}

		protected abstract decimal OnProcess(IIndicatorValue input);

		public virtual void Reset()
		{
			Buffer.Clear();
		}

		/// <summary>The last length inputs with this one; kept only when the input is final.</summary>
		protected List<decimal> Push(IIndicatorValue input, decimal value, int length)
		{
			var window = Buffer.Concat(new[] { value }).Skip(Math.Max(0, Buffer.Count + 1 - length)).ToList();
			if (input.IsFinal)
				Buffer = window;
			return window;
		}

		protected static Candle CandleOf(IIndicatorValue input) => ((CandleIndicatorValue)input).Candle;

		protected static decimal CloseOf(IIndicatorValue input) => input is CandleIndicatorValue candle ? candle.Candle.ClosePrice : ((DecimalIndicatorValue)input).Value;
	}
}

namespace StockSharp.Algo.Indicators.Trend
{
	using System;
	using System.Linq;

	public class SimpleMovingAverage : BaseIndicator
	{
		public int Length { get; set; }
		public override bool IsFormed => Buffer.Count >= Length;

		protected override decimal OnProcess(IIndicatorValue input)
		{
			return Push(input, CloseOf(input), Length).Average();
		}
	}

	public class TrueRange : BaseIndicator
	{
		protected override decimal OnProcess(IIndicatorValue input)
		{
			var candle = CandleOf(input);
			var range = candle.HighPrice - candle.LowPrice;
			var previousClose = Buffer.Count > 0 ? Buffer[0] : (decimal?)null;
			Push(input, candle.ClosePrice, 1);
			return previousClose == null ? range : Math.Max(range, Math.Max(Math.Abs(candle.HighPrice - previousClose.Value), Math.Abs(candle.LowPrice - previousClose.Value)));
		}
	}

	public class AverageTrueRange : BaseIndicator
	{
		private readonly IIndicator _movingAverage;
		private readonly IIndicator _trueRange;

		public AverageTrueRange(IIndicator movingAverage, IIndicator trueRange)
		{
			_movingAverage = movingAverage;
			_trueRange = trueRange;
		}

		public override bool IsFormed => _movingAverage.IsFormed;

		protected override decimal OnProcess(IIndicatorValue input)
		{
			return ((DecimalIndicatorValue)_movingAverage.Process(_trueRange.Process(input))).Value;
		}

		public override void Reset()
		{
			_movingAverage.Reset();
			_trueRange.Reset();
		}
	}
}

namespace StockSharp.Algo.Indicators.Oscillator
{
	using System.Linq;

	public class RelativeStrengthIndex : BaseIndicator
	{
		public int Length { get; set; }
		public override bool IsFormed => Buffer.Count > Length;

		protected override decimal OnProcess(IIndicatorValue input)
		{
			// This stub sums the raw gains and losses over the last Length changes, unlike
			// StockSharp, whose RSI smooths gains and losses with moving averages.
			var closes = Push(input, CloseOf(input), Length + 1);
			var changes = closes.Skip(1).Select((close, i) => close - closes[i]).ToList();
			var gain = changes.Where(change => change > 0).Sum();
			var loss = -changes.Where(change => change < 0).Sum();
			return loss == 0 ? 100 : 100 - 100 / (1 + gain / loss);
		}
	}
}

namespace StockSharp.Algo.Indicators.Williams
{
	using StockSharp.Algo.Indicators.Trend;

	public class AwesomeOscillator : BaseIndicator
	{
		private readonly SimpleMovingAverage _longSma;
		private readonly SimpleMovingAverage _shortSma;

		public AwesomeOscillator(SimpleMovingAverage longSma, SimpleMovingAverage shortSma)
		{
			_longSma = longSma;
			_shortSma = shortSma;
		}

		public override bool IsFormed => _longSma.IsFormed && _shortSma.IsFormed;

		protected override decimal OnProcess(IIndicatorValue input)
		{
			var candle = CandleOf(input);
			var median = new DecimalIndicatorValue((candle.HighPrice + candle.LowPrice) / 2) { IsFinal = input.IsFinal };
			return ((DecimalIndicatorValue)_shortSma.Process(median)).Value - ((DecimalIndicatorValue)_longSma.Process(median)).Value;
		}

		public override void Reset()
		{
			_longSma.Reset();
			_shortSma.Reset();
		}
	}
}

namespace StockSharp.Algo.Indicators.Misc
{
	public class VolumeIndicator : BaseIndicator
	{
		protected override decimal OnProcess(IIndicatorValue input)
		{
			return CandleOf(input).TotalVolume;
		}
	}
}
