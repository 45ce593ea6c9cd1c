/*
 * Replays one day of candles through SmaStrategy, wired as the program wires it, and checks the
 * fills, position and profit that result. Run writes a candle file to a fresh temp folder and
 * builds storage, emulator, candle manager and strategy. It starts the strategy when the emulator
 * reports Started and waits for Stopped before deleting the folder. The fields count fills, own
 * trade batches and PnL changes; xUnit makes a new instance for each test, so they start empty.
 */
namespace Analyzer.Tests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading;

	using HistoryTestingParallel;
	using StockSharp.Algo.Candles;
	using StockSharp.Algo.Indicators.Trend;
	using StockSharp.Algo.Storages;
	using StockSharp.Algo.Testing;
	using StockSharp.BusinessEntities;
	using Xunit;

	public class SmaStrategyTests
	{
		private static readonly DateTime Day = new DateTime(2024, 1, 15);

		// Closes of one-minute candles from 10:00; the last one opens on the next day, out of range.
		private static readonly decimal[] Closes = { 10, 8, 9, 6, 12, 3, 6 };

		private readonly List<MyTrade> _trades = new List<MyTrade>();
		private int _ownTradeBatches;
		private int _pnlChanges;

		/// <summary>Joins storage, emulator, candle manager and strategy as MainWindow.Testing does, and replays the day.</summary>
		private (EmulationTrader, SmaStrategy) Run(Action<SmaStrategy> onTrades)
		{
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			// R is the id's first letter, the folder Load uses because UseAlphabeticPath is set;
			// the 60 in the file name is one minute in seconds.
			Directory.CreateDirectory(Path.Combine(path, "R", "RTS@FORTS"));
			// Open equals close, with high and low one point either side; for example, index 2
			// gives 10:02 with 9;10;8;9.
			var lines = Closes.Select((close, i) => $"{Day.AddHours(10).AddMinutes(i):yyyy-MM-dd HH:mm:ss};{close};{close + 1};{close - 1};{close};100")
				.Append($"{Day.AddDays(1):yyyy-MM-dd HH:mm:ss};20;21;19;20;100");
			File.WriteAllLines(Path.Combine(path, "R", "RTS@FORTS", "candles_60.csv"), lines);

			var storageRegistry = new StorageRegistry();
			storageRegistry.DefaultDrive.Path = path;
			storageRegistry.DefaultDrive.UseAlphabeticPath = true;

			var security = new Security { Id = "RTS@FORTS" };
			var portfolio = new Portfolio { Name = "test" };
			var trader = new EmulationTrader(new[] { security }, new[] { portfolio }, storageRegistry) { UseCandlesTimeFrame = TimeSpan.FromMinutes(1) };
			var candleManager = new CandleManager(trader);
			var series = new CandleSeries(typeof(TimeFrameCandle), security, TimeSpan.FromMinutes(1));
			CandleHelper.Start(candleManager, series);

			var strategy = new SmaStrategy(series, new SimpleMovingAverage { Length = 3 }, new SimpleMovingAverage { Length = 1 })
			{
				Volume = 1,
				Security = security,
				Portfolio = portfolio,
				Trader = trader
			};
			trader.NewMyTrades += trades => _trades.AddRange(trades);
			strategy.WhenNewMyTrades().Do(trades =>
			{
				_ownTradeBatches++;
				onTrades(strategy);
			}).Apply();
			strategy.PnLChanged += () => _pnlChanges++;

			var stopped = new ManualResetEventSlim();
			// Started is raised inside trader.Start before the replay thread runs, so the strategy
			// subscribes before the first candle; Stopped comes from that thread after the last
			// candle.
			trader.StateChanged += (oldState, newState) =>
			{
				if (newState == EmulationStates.Started)
					strategy.Start();
				else
					stopped.Set();
			};
			trader.Start(Day, Day.AddDays(1));
			Assert.True(stopped.Wait(TimeSpan.FromSeconds(10)));
			Directory.Delete(path, true);
			return (trader, strategy);
		}

		[Fact]
		public void ReversesAtEachCrossOfTheFormedSmas()
		{
			// At 10:02 the long SMA and the close are both 9, which counts as not less; the long
			// SMA is then 7.67, 9 and 7 against closes 6, 12 and 3, and each order fills at that
			// candle's close.
			var (trader, strategy) = Run(s => { });

			// Short above long at 10:02 when both form (the 10:01 dip comes before); crosses at 10:03, 10:04, 10:05.
			Assert.Equal(
				new[] { "10:03 Sell 1 6", "10:04 Buy 2 12", "10:05 Sell 2 3" },
				_trades.Select(t => $"{t.Trade.Time:HH:mm} {t.Order.Direction} {t.Trade.Volume} {t.Trade.Price}"));
			Assert.Equal(-1, strategy.Position);
			// Sold at 6, bought at 12, long from 12 to 3, short from 3 to the last close 6: -6 - 9 - 3.
			Assert.Equal(-18, strategy.PnL);
			Assert.True(trader.IsFinished);
			Assert.Equal(3, _ownTradeBatches);
			Assert.True(_pnlChanges > 0);
		}

		[Fact]
		public void TakesNoCandlesAfterStop()
		{
			// Stopping inside the first batch, the 10:03 sell, unhooks the strategy from both
			// series and trader, while the emulator still replays to the end.
			var (trader, strategy) = Run(s => s.Stop());

			Assert.Single(_trades);
			Assert.Equal(-1, strategy.Position);
			Assert.True(trader.IsFinished);
		}
	}
}
