// Stands in for the trading library's history emulator, written from this program's calls:
// it replays stored candles and fills each market order at the close of the candle
// during which it was registered; no order book, no latency, no commission.
namespace StockSharp.Algo.Testing
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;

	using StockSharp.Algo.Candles;
	using StockSharp.Algo.Storages;
	using StockSharp.BusinessEntities;

	public enum EmulationStates
	{
		Stopped,
		Started,
	}

	public interface IEmulationTrader : ITrader
	{
		void Start(DateTime from, DateTime to);
	}

	public class EmulationTrader : IEmulationTrader, IDisposable
	{
		private readonly Security[] _securities;
		private readonly List<Order> _orders = new List<Order>();
		private volatile bool _stopping;

		/// <summary>
		/// The portfolios are ignored in this stub, unlike StockSharp, whose emulator registers
		/// them for the orders it handles.
		/// </summary>
		public EmulationTrader(IEnumerable<Security> securities, IEnumerable<Portfolio> portfolios, StorageRegistry storageRegistry)
		{
			_securities = securities.ToArray();
			StorageRegistry = storageRegistry;
		}

		public StorageRegistry StorageRegistry { get; set; }
		public TimeSpan UseCandlesTimeFrame { get; set; }
		public DateTime MarketTime { get; private set; }
		public EmulationStates State { get; private set; }
		public bool IsFinished { get; private set; }

		public event Action<EmulationStates, EmulationStates> StateChanged;
		public event Action<Candle> NewCandle;
		public event Action<IEnumerable<MyTrade>> NewMyTrades;

		/// <summary>
		/// Connect does nothing in this stub, while StockSharp's emulator connects and raises its
		/// connection events; here Start alone begins the replay.
		/// </summary>
		public void Connect()
		{
		}

		public void StartExport()
		{
		}

		public void Start(DateTime from, DateTime to)
		{
			MarketTime = from;
			SetState(EmulationStates.Started);
			new Thread(() => Replay(from, to)) { IsBackground = true }.Start();
		}

		private void Replay(DateTime from, DateTime to)
		{
			var candles = _securities
				.SelectMany(security => StorageRegistry.GetCandleStorage(typeof(TimeFrameCandle), security, UseCandlesTimeFrame).Load(from, to))
				.OrderBy(candle => candle.OpenTime)
				.ToList();

			foreach (var candle in candles.TakeWhile(candle => !_stopping))
			{
				MarketTime = candle.OpenTime;
				NewCandle?.Invoke(candle);

				var trades = _orders.Select(order => new MyTrade
				{
					Order = order,
					Trade = new Trade { Time = MarketTime, Price = candle.ClosePrice, Volume = order.Volume }
				}).ToList();
				_orders.Clear();

				if (trades.Count > 0)
					NewMyTrades?.Invoke(trades);
			}

			IsFinished = !_stopping;
			SetState(EmulationStates.Stopped);
		}

		public void RegisterOrder(Order order)
		{
			_orders.Add(order);
		}

		/// <summary>Asks a running replay to end after the current candle; returns at once.</summary>
		public void Stop()
		{
			if (State == EmulationStates.Started)
				_stopping = true;
		}

		public void Dispose()
		{
			Stop();
		}

		private void SetState(EmulationStates state)
		{
			var oldState = State;
			State = state;
			StateChanged?.Invoke(oldState, state);
		}
	}
}

namespace StockSharp.Algo
{
	using System.Collections.Generic;

	using StockSharp.BusinessEntities;

	public class BasketTrader
	{
		public bool SupportTradesUnique { get; set; }
		public ICollection<ITrader> InnerTraders { get; } = new List<ITrader>();
	}
}
