// Stands in for the trading library's strategy base, written from this program's calls.
namespace StockSharp.Algo.Strategies
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using StockSharp.Algo.Candles;
	using StockSharp.BusinessEntities;
	using StockSharp.Logging;

	public class Strategy : ILogSource, IDisposable
	{
		private readonly List<Order> _orders = new List<Order>();
		private decimal _cash;
		private decimal _lastClose;
		private bool _isStarted;
		private Action<IEnumerable<MyTrade>> _newMyTrades;

		public Strategy()
		{
			Name = GetType().Name;
		}

		public string Name { get; set; }
		/// <summary>
		/// Volume starts at zero in this stub, unlike StockSharp, whose strategies start with a
		/// volume of one.
		/// </summary>
		public decimal Volume { get; set; }
		public Security Security { get; set; }
		public Portfolio Portfolio { get; set; }
		public ITrader Trader { get; set; }
		public decimal Position { get; private set; }

		/// <summary>What the trades took in less what they paid out, with the position valued at the last close.</summary>
		public decimal PnL => _cash + Position * _lastClose;

		public event Action PnLChanged;
		public event Action<LogMessage> Log;

		public void Start()
		{
			if (_isStarted)
				return;
			_isStarted = true;
			Trader.NewCandle += OnNewCandle;
			Trader.NewMyTrades += OnNewMyTrades;
			AddLog("Started");
			OnStarted();
		}

		public void Stop()
		{
			if (!_isStarted)
				return;
			_isStarted = false;
			Trader.NewCandle -= OnNewCandle;
			Trader.NewMyTrades -= OnNewMyTrades;
			OnStopped();
			AddLog("Stopped");
		}

		public void Dispose()
		{
			Stop();
		}

		protected virtual void OnStarted()
		{
		}

		protected virtual void OnStopped()
		{
		}

		public DateTime GetMarketTime()
		{
			return Trader.MarketTime;
		}

		public void RegisterOrder(Order order)
		{
			AddLog($"Order {order.Direction} {order.Volume}");
			_orders.Add(order);
			Trader.RegisterOrder(order);
		}

		/// <summary>A rule whose action gets each batch of the strategy's own trades.</summary>
		public StrategyRule WhenNewMyTrades()
		{
			return new StrategyRule(action => _newMyTrades += action);
		}

		private void OnNewCandle(Candle candle)
		{
			if (candle.Security != Security)
				return;
			_lastClose = candle.ClosePrice;
			if (Position != 0)
				PnLChanged?.Invoke();
		}

		private void OnNewMyTrades(IEnumerable<MyTrade> trades)
		{
			var own = trades.Where(trade => _orders.Contains(trade.Order)).ToList();
			foreach (var trade in own)
			{
				var volume = trade.Order.Direction == OrderDirections.Buy ? trade.Trade.Volume : -trade.Trade.Volume;
				Position += volume;
				_cash -= volume * trade.Trade.Price;
				AddLog($"Trade {trade.Order.Direction} {trade.Trade.Volume} at {trade.Trade.Price}");
			}
			if (own.Count == 0)
				return;
			_newMyTrades?.Invoke(own);
			PnLChanged?.Invoke();
		}

		private void AddLog(string message)
		{
			Log?.Invoke(new LogMessage(this, Trader.MarketTime, message));
		}
	}

	public class StrategyRule
	{
		private readonly Action<Action<IEnumerable<MyTrade>>> _apply;
		private Action<IEnumerable<MyTrade>> _action;

		public StrategyRule(Action<Action<IEnumerable<MyTrade>>> apply)
		{
			_apply = apply;
		}

		public StrategyRule Do(Action<IEnumerable<MyTrade>> action)
		{
			_action = action;
			return this;
		}

		public void Apply()
		{
			_apply(_action);
		}
	}
}
