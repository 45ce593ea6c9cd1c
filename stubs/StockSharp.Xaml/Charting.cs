// Stands in for the trading library's charts, a renderer: it keeps what it is given and draws nothing.
namespace StockSharp.Xaml.Charting
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Windows.Controls;
	using System.Windows.Media;

	using StockSharp.Algo.Indicators;

	public interface IChartElement
	{
	}

	public class ChartCandleElement : IChartElement
	{
	}

	public class ChartTradeElement : IChartElement
	{
	}

	public enum ChartIndicatorDrawStyles
	{
		Line,
		Bar,
	}

	public class ChartIndicatorElement : IChartElement
	{
		public string Title { get; set; }
		public IIndicator Indicator { get; set; }
		public Color Color { get; set; }
		public int StrokeThickness { get; set; }
		public ChartIndicatorDrawStyles DrawStyle { get; set; }
	}

	public class ChartIndicatorValue
	{
		/// <summary>
		/// Both arguments are dropped in this stub, unlike StockSharp, which keeps the indicator
		/// and its value for drawing.
		/// </summary>
		public ChartIndicatorValue(IIndicator indicator, IIndicatorValue value)
		{
		}
	}

	public class ChartArea
	{
		public IList<IChartElement> Elements { get; } = new List<IChartElement>();
	}

	public class Chart : Control
	{
		public bool IsAutoScroll { get; set; }
		public IList<ChartArea> Areas { get; } = new List<ChartArea>();

		public void ProcessValues(DateTime time, IDictionary<IChartElement, object> values)
		{
		}

		/// <summary>Clears the elements, and so resets the indicator of each indicator element.</summary>
		public void Reset(IEnumerable<IChartElement> elements)
		{
			foreach (var element in elements.OfType<ChartIndicatorElement>())
				element.Indicator.Reset();
		}
	}

	public class EquityCurveChart : Control
	{
		private readonly List<ICollection<EquityData>> _curves = new List<ICollection<EquityData>>();

		/// <summary>
		/// The title and color are ignored in this stub; StockSharp's equity chart uses them as the
		/// curve's name and line color.
		/// </summary>
		public ICollection<EquityData> CreateCurve(string title, Color color)
		{
			var curve = new ObservableCollection<EquityData>();
			_curves.Add(curve);
			return curve;
		}

		public void RemoveCurve(ICollection<EquityData> curve)
		{
			_curves.Remove(curve);
		}
	}
}
