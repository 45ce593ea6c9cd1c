/*
 * Replays stored candle history for one security through StockSharp's emulation trader, draws the
 * candles with five indicators on a chart, and runs a strategy built from two SMAs whose PnL is
 * plotted as an equity curve. StartBtnClick copies the settings from the controls, resets the
 * chart and the curve, and runs Testing on a BackgroundWorker. Testing loads the candles and sends
 * them to Draw on the UI thread in batches of 100. It then builds the strategy and starts the
 * emulation over the chosen range. The _testingBattonStop flag is set by StopBtnClick and checked
 * by the worker loop, the PnL handler and the trader state handler.
 */
namespace Analyzer
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	using StockSharp.Algo;
	using StockSharp.Algo.Candles;
	using StockSharp.Algo.Indicators.Misc;
	using StockSharp.Algo.Indicators.Oscillator;
	using StockSharp.Algo.Indicators.Trend;
	using StockSharp.Algo.Indicators.Williams;
	using StockSharp.Algo.Storages;
	using StockSharp.Algo.Strategies;
	using StockSharp.Algo.Testing;
	using StockSharp.BusinessEntities;
	using StockSharp.Logging;
	using StockSharp.Xaml;
	using StockSharp.Xaml.Charting;

	using Ecng.Collections;
	using Ecng.Common;
	using Ecng.Xaml;
	using Microsoft.Win32;
	using Wintellect.PowerCollections;
	using StockSharp.Algo.Indicators;

	using HistoryTestingParallel;
	public partial class MainWindow : Window
	{
		#region AddElement

		/// <summary>
		/// Five chart areas, stacked in candlesChart in the order they are added. The first holds
		/// the candles, the SMA and the trade markers.
		/// </summary>
		private readonly ChartArea _chartAreaCandle_SMA;
		private readonly ChartArea _chartAreaAO;
		private readonly ChartArea _chartAreaRSI;
		private readonly ChartArea _chartAreaATR;
		private readonly ChartArea _chartAreaVolume;


		/// <summary>
		/// Receives the candle values; the constructor adds it to the first area, and Testing
		/// passes it to Draw as the chartElement argument.
		/// </summary>
		private readonly ChartCandleElement _chartCandleElement;

		private readonly ChartIndicatorElement _SMA;
		private readonly ChartIndicatorElement _AO;
		private readonly ChartIndicatorElement _RSI;
		private readonly ChartIndicatorElement _ATR;
		private readonly ChartIndicatorElement _Volume;

		/// <summary>
		/// Fed from the strategy's own trades. Each trade is placed at the open time of the candle
		/// that contains it.
		/// </summary>
		private readonly ChartTradeElement _tradeElement;

		/// <summary>
		/// Points of the current equity curve. Testing replaces it with a new curve from
		/// Curve.CreateCurve, and StartBtnClick removes the old one before a new run.
		/// </summary>
		ICollection<EquityData> _curveItems = new Collection<EquityData>();

		/// <summary>
		/// Wall-clock moment the emulators are started; the finish message shows the time elapsed
		/// since then.
		/// </summary>
		private DateTime _startEmulationTime;
		/// <summary>
		/// The emulation range from the date pickers. Candles are loaded up to one day past the
		/// stop date, and the PnL progress bar spans _stopTime minus _startTime in ticks.
		/// </summary>
		private DateTime _startTime;
		private DateTime _stopTime;

		/// <summary>
		/// Stop flag. StopBtnClick sets it, StartBtnClick clears it, and the drawing loop, PnL
		/// flush, state handler and start loop all check it.
		/// </summary>
		private bool _testingBattonStop;

		/// <summary>
		/// Copied from the controls in StartBtnClick, so the worker thread never has to read WPF
		/// controls, which belong to the UI thread.
		/// </summary>
		private string _Id;
		private TimeSpan _timeFrame;
		/// <summary>
		/// _NoDraw skips the candle drawing and the trade markers. _NoStrategy ends Testing after
		/// drawing, so no strategy or emulation is run.
		/// </summary>
		private bool _NoDraw;
		private bool _NoStrategy;


		#endregion

		#region LogAndMonitor

		/// <summary>
		/// Forwards log messages to the monitor window through GuiLogListener. Each strategy
		/// created in Testing is added as a log source.
		/// </summary>
		private readonly LogManager _logManager = new LogManager();
		private readonly MonitorWindow _monitorLogsWindow = new MonitorWindow();

		#endregion

		#region Background

		/// <summary>
		/// Runs Testing away from the UI thread. Its handlers are attached in StartBtnClick and
		/// detached in StopBtnClick.
		/// </summary>
		private BackgroundWorker backgroundWorker1;

		#endregion

		public MainWindow()
		{
			InitializeComponent();

			// MakeHideable is paired with DeleteHideable in OnClosing.
			_logManager.Listeners.Add(new GuiLogListener(_monitorLogsWindow));
			_monitorLogsWindow.MakeHideable();
			_monitorLogsWindow.MinWidth = 1050;
			_monitorLogsWindow.MinHeight = 300;
			_monitorLogsWindow.Height = 500;

			#region Background

			backgroundWorker1 = new BackgroundWorker();
			// Progress reporting is needed for the ReportProgress calls in Testing. Cancellation
			// support allows CancelAsync in StopBtnClick, although Testing itself checks
			// _testingBattonStop.
			backgroundWorker1.WorkerReportsProgress = true;
			backgroundWorker1.WorkerSupportsCancellation = true;
			#endregion


			candlesChart.IsAutoScroll = true;

			_chartAreaCandle_SMA = new ChartArea();
			candlesChart.Areas.Add(_chartAreaCandle_SMA);

			_chartAreaAO = new ChartArea();
			candlesChart.Areas.Add(_chartAreaAO);

			_chartAreaRSI = new ChartArea();
			candlesChart.Areas.Add(_chartAreaRSI);

			_chartAreaATR = new ChartArea();
			candlesChart.Areas.Add(_chartAreaATR);

			_chartAreaVolume = new ChartArea();
			candlesChart.Areas.Add(_chartAreaVolume);


			#region AllElement

			#region Graph&Indicators
		   
			_tradeElement = new ChartTradeElement();

			_chartCandleElement = new ChartCandleElement();

			#endregion

			#region SMA

			// A 34-period SMA of close prices, drawn over the candles.
			_SMA = new ChartIndicatorElement
			{
				Title = "SMA",
				Indicator = new SimpleMovingAverage
						
				{
					Length = 34
				},
				Color = Colors.DarkBlue,
				StrokeThickness = 1
			};

			#endregion

			#region IAO

			// The awesome oscillator is built from a 34-period and a 5-period SMA, passed long
			// first, and drawn as bars.
			SimpleMovingAverage longSma = new SimpleMovingAverage()
			{
				Length = 34
			};

			SimpleMovingAverage shortSma = new SimpleMovingAverage()
			{
				Length = 5
			};

			_AO = new ChartIndicatorElement
			{
				Title = "AO",
				Color = Colors.Indigo,
				Indicator = new AwesomeOscillator(longSma, shortSma)
				{
					Name = "AO"
				},
				DrawStyle = ChartIndicatorDrawStyles.Bar,
				StrokeThickness = 1
			};
		#endregion

			#region RSI

			_RSI = new ChartIndicatorElement
			{
				Title = "RSI",
				Indicator = new RelativeStrengthIndex()
				{
					Length = 14
				},
				Color = Colors.DarkGoldenrod,
				StrokeThickness = 2
			};
			#endregion

			#region ATR

			// The ATR smooths the true range with a 14-period SMA.
			TrueRange trueRange = new TrueRange()
			{
				Name = "TR"
			};
			SimpleMovingAverage atrSma = new SimpleMovingAverage()
			{
				Length = 14,
			};

			_ATR = new ChartIndicatorElement
			{
				Title = "ATR",
				Color = Colors.Blue,
				Indicator = new AverageTrueRange(atrSma, trueRange)
				{
					Name = "ATR"
				},
				StrokeThickness = 1
			};
			#endregion

			#region Volume

			_Volume = new ChartIndicatorElement
			{
				Title = "Volume",
				Indicator = new VolumeIndicator()
				{
					Name = "Volume"
				},
				Color = Colors.DodgerBlue,
				DrawStyle = ChartIndicatorDrawStyles.Bar,
			};
			#endregion

			#region Area

			// Only the candle area holds more than one element: the candles, the SMA line and the
			// trade markers.
			_chartAreaCandle_SMA.Elements.Add(_chartCandleElement);
			_chartAreaCandle_SMA.Elements.Add(_SMA);
			_chartAreaCandle_SMA.Elements.Add(_tradeElement);

			_chartAreaAO.Elements.Add(_AO);

			_chartAreaRSI.Elements.Add(_RSI);

			_chartAreaATR.Elements.Add(_ATR);

			_chartAreaVolume.Elements.Add(_Volume);

			#endregion

			#endregion


		}

		#region Background

		/// <summary>
		/// Runs on a pool thread. The cancel message is shown if the stop flag is set when Testing
		/// returns.
		/// </summary>
		private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			var worker = sender as BackgroundWorker;

			this.Testing(worker);

			if (_testingBattonStop)
				MessageBox.Show("Отменено пользователем");
		}

		/// <summary>
		/// Runs on the UI thread. UserState is the single StateProc that Testing keeps updating;
		/// for example, after 120 of 250 candles the bar shows 120 of 250.
		/// </summary>
		private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			ProcessDraw.Maximum = ((StateProc)e.UserState).CandlesCountAll;
			ProcessDraw.Value = ((StateProc)e.UserState).CandlesCount;
		}
		private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
		}

		#endregion

		#region Graphs

		/// <summary>
		/// Обрабатываем свечу индикаторами и выводим её на чарт
		/// </summary>
		/// <param name="candle">Свеча</param>
		/// <param name="chartElement">Определяемый элемент</param>
		public void Draw(Candle candle, IChartElement chartElement)
		{
			// Candles in any other state are skipped. The SMA gets the close price and is final
			// only for finished candles, so an active candle's value is not kept; the other four
			// indicators are always fed as final.
			if (candle.State == CandleStates.Finished || candle.State == CandleStates.Active)
			{

				var valueSMA = _SMA
					.Indicator
					.Process(new DecimalIndicatorValue(candle.ClosePrice) { IsFinal = candle.State == CandleStates.Finished });
				var chartValueSMA = new ChartIndicatorValue(_SMA.Indicator, valueSMA);

				var valueAO = _AO
					.Indicator
					.Process(new CandleIndicatorValue(candle) { IsFinal = true });
				var chartValueAO = new ChartIndicatorValue(_AO.Indicator, valueAO);

				var valueRSI = _RSI
					.Indicator
					.Process(new CandleIndicatorValue(candle) { IsFinal = true });
				var chartValueRSI = new ChartIndicatorValue(_RSI.Indicator, valueRSI);

				var valueATR = _ATR
					.Indicator
					.Process(new CandleIndicatorValue(candle) { IsFinal = true });
				var chartValueATR = new ChartIndicatorValue(_ATR.Indicator, valueATR);

				var valueVolume = _Volume
					.Indicator
					.Process(new CandleIndicatorValue(candle) { IsFinal = true });
				var chartValueVolume = new ChartIndicatorValue(_Volume.Indicator, valueVolume);


				// The chart update is posted to the UI thread. The candle and all five indicator
				// values are keyed by their element and plotted at the candle's open time.
				this.GuiAsync(() => candlesChart.ProcessValues(
					candle.OpenTime,
					new Dictionary<IChartElement, object>
						{
							{ chartElement, candle },
							{ _SMA, chartValueSMA },
							{ _AO, chartValueAO },
							{ _RSI, chartValueRSI },
							{ _ATR, chartValueATR },
							{ _Volume, chartValueVolume }
						}));
			}
		}
		#endregion

		#region Testing

		/// <summary>
		/// Builds one emulation trader and strategy per entry in periods, draws the history first
		/// unless _NoDraw is set, and starts every trader at the end. It returns early when there
		/// are no candles, on stop, or when _NoStrategy is set.
		/// </summary>
		public void Testing(BackgroundWorker worker)
		{
			StateProc stateProcess = new StateProc();
			stateProcess.CandlesCount = 0;
			stateProcess.CandlesCountAll = 0;

			// Each triple holds the long SMA length, the short SMA length and the curve colour.
			// One entry gives one trader and one strategy.
			var periods = new Triple<int, int, Color>[]
			{

				new Triple<int, int, Color>(34, 5, Colors.DarkBlue),


			};


			// The storage registry is shared by the emulation traders and the candle load below.
			var storageRegistry = new StorageRegistry();
			((LocalMarketDataDrive)storageRegistry.DefaultDrive).Path = @"D:\DataHistory";
			((LocalMarketDataDrive)storageRegistry.DefaultDrive).UseAlphabeticPath = true;


			// Collects the emulation traders, which are started only after every trader has been
			// set up.
			var basketTrader = new BasketTrader
			{
				SupportTradesUnique = false
			};


			foreach (var period in periods)
			{
				#region Trader
				var security = new Security
				{
					Id = _Id,
					Code = "RTS",
					Name = "RTS",
					MinStepSize = 10,
					MinStepPrice = 2,
					ExchangeBoard = ExchangeBoard.Forts
				};

				var portfolio = new Portfolio
				{
					Name = "test",
				};

				// The trader is connected and exporting before the candle manager is created on
				// it.
				var trader = new EmulationTrader(new[] { security }, new[] { portfolio }, storageRegistry);

				trader.StorageRegistry = storageRegistry;
				trader.UseCandlesTimeFrame = _timeFrame;

				trader.Connect();
				trader.StartExport();


				var candleManager = new CandleManager(trader);

				// A time-frame candle series of the chosen security. Its candle manager is started
				// on the UI thread through GuiSync.
				var series = new CandleSeries(typeof(TimeFrameCandle), security, _timeFrame);

				//Started CandleManager
				this.GuiSync(() =>
				CandleHelper.Start(candleManager, series)
				);

				
				// The stop date plus one day keeps candles of the stop date itself in range.
				var candles = storageRegistry.GetCandleStorage(typeof(TimeFrameCandle),security ,_timeFrame).Load(_startTime, _stopTime.AddDays(1));
	
				#endregion 

				#region Data
				// The range up to the stop date plus one day is checked for emptiness; with no
				// candles the run ends before any trader is started.
				if (candles.Count == 0)
				{
					// The message box must be shown on the UI thread, because Testing runs on the
					// worker.
					this.GuiSync(() => {
						MessageBox.Show(this, "Нет свечек");
					});
					trader.Dispose();
					return;

				}
				#endregion
				#region Draw
				if (!_NoDraw)
				{
					#region FirstTime
					Action action = null;
					Action action_final = null;


					// The progress total is the count of the candles that the loop below walks.
					stateProcess.CandlesCountAll = candles.Count;
					stateProcess.CandlesCount = 0;
					
					// Batch buffer. With 250 candles: candles 1 to 100 are buffered, candle 101
					// draws those 100 and starts the next batch, candle 201 draws 100 more, and
					// candle 250 triggers the final draw of 50.
					var candleCollection = new List<Candle>();

					foreach (var t in candles)
					{
						stateProcess.CandlesCount += 1;
						if (candleCollection.Count < 100)
						{
							candleCollection.Add(t);
						}
						else
						{
							// The lambda is created once and reused. It captures candleCollection,
							// so each call draws whatever the buffer holds at that moment, then
							// clears it.
							if (action == null)
								action = () =>
								{

									foreach (Candle candle in candleCollection)
									{
										Draw(candle, _chartCandleElement);
									}
									candleCollection.Clear();
									if (_testingBattonStop)
										return;
								};
							this.GuiSync(action);
							candleCollection.Add(t);
						}

						// The last partial batch (fewer than 100 candles) is drawn when the
						// counter reaches the total.
						if (stateProcess.CandlesCount == stateProcess.CandlesCountAll && !_testingBattonStop)
						{
							if (action_final == null)
								action_final = () =>
								{
									foreach (Candle candle in candleCollection)
									{

										Draw(candle, _chartCandleElement);
									}
									candleCollection.Clear();
								};
							this.GuiSync(action_final);
						}

						// Checked on every candle, so a stop disposes the trader and ends Testing
						// before the next progress report.
						if (_testingBattonStop)
						{
							trader.Dispose();
							return;
						}
						worker.ReportProgress(0, stateProcess);
					}
					#endregion
				}
				#endregion
				if (_NoStrategy)
				{
					trader.Dispose();
					return;
				}

				// period.First is the long SMA length and period.Second the short one; each trade
				// has a volume of 1.
				var strategy = new SmaStrategy(series, new SimpleMovingAverage { Length = period.First }, new SimpleMovingAverage { Length = period.Second })
				{
					Volume = 1,
					Security = security,
					Portfolio = portfolio,
					Trader = trader
				};
				//Log Monitor
				_logManager.Sources.Add(strategy);

				// Registers a rule for the strategy's new trades. A trade at 10:15:42 on a
				// 60-second frame is drawn at 10:15:00, the Min of its candle bounds.
				strategy
				.WhenNewMyTrades()
				.Do((mytrades) =>
				{
					this.GuiAsync(() => mytrades.ForEach(t =>
					{
						if (!_NoDraw)
						{
							//определяет время начала свечи
							var candleTime = _timeFrame.GetCandleBounds(t.Trade.Time).Min;
							candlesChart.ProcessValues(
							candleTime,
							new Dictionary<IChartElement, object>
						{
							{ _tradeElement, t },
						});
						}
					}));
				}).Apply();


				// A new curve named after the two lengths and coloured by period.Third. It is
				// assigned asynchronously on the UI thread.
				this.GuiAsync(() => _curveItems = Curve.CreateCurve(String.Format("Дл.{0} Кр.{1}", period.First, period.Second), period.Third));

				#region PnL

				// PnL points are batched by 100, like the candles. On each flush the progress bar
				// shows elapsed emulated ticks; for example, over a 10-day range a point at day 4
				// puts the bar at 40%.
				var listPnLs = new List<EquityData>();
				strategy.PnLChanged += () =>
				{
					//находит время истину в стратегии метод GetMarketTime
					var pf = new EquityData
					{
						Time = strategy.GetMarketTime(),
						Value = strategy.PnL
					};
					if (listPnLs.Count < 100)
					{
						listPnLs.Add(pf);
					}
					else
					{
						this.GuiSync(() =>
								{

									TestingProcess.Maximum = (_stopTime - _startTime).Ticks;
									foreach (EquityData t in listPnLs)
									{
										_curveItems.Add(t);
										TestingProcess.Value = (t.Time.Ticks - _startTime.Ticks).To<double>();
									}
									listPnLs.Clear();


									// A stop seen during a flush stops and disposes both the
									// strategy and the trader.
									if (_testingBattonStop)
									{
										strategy.Stop();
										strategy.Dispose();
										trader.Stop();
										trader.Dispose();

									}
								});
						listPnLs.Add(pf);
					}
				};

	
				// Started starts the strategy, so it only runs once emulation is running. Stopped
				// flushes the remaining PnL points only on a normal finish, picks a message from
				// IsFinished and the stop flag, then stops and disposes the strategy and the
				// trader.
				trader.StateChanged += (oldState, newState) =>
				{
					if (trader.State == EmulationStates.Stopped)
					{

						this.GuiSync(() =>
								{
									if (trader.IsFinished && !_testingBattonStop)
									{

										foreach (EquityData t in listPnLs)
										{
											_curveItems.Add(t);
										}
										listPnLs.Clear();
										TestingProcess.Value = TestingProcess.Maximum;
										MessageBox.Show("Закончено за " + (DateTime.Now - _startEmulationTime));
									}
									if (!trader.IsFinished && !_testingBattonStop)
										MessageBox.Show("Отменено стратегией");

									if (!trader.IsFinished && _testingBattonStop)
										MessageBox.Show("Отменено пользователем");

									strategy.Stop();
									strategy.Dispose();
									trader.Stop();
									trader.Dispose();

									// Drops the captured reference to the loaded candle list.
									candles = null;
								});

					}
					else if (trader.State == EmulationStates.Started)
					{

						strategy.Start();

					}


				};
				#endregion


				basketTrader.InnerTraders.Add(trader);

			}


			_startEmulationTime = DateTime.Now;

			// Each inner emulator is started over the chosen range, and the stop flag is checked
			// between starts.
			foreach (var emulationTrader in basketTrader.InnerTraders.OfType<IEmulationTrader>())
			{
				emulationTrader.Start(_startTime, _stopTime);
				if (_testingBattonStop) return;
			}
		}
		#endregion


		#region Button
		/// <summary>
		/// The worker handlers are attached on every click and detached by StopBtnClick. Both date
		/// pickers must have a date, because .Value is read directly. The timeframe Tag is read as
		/// seconds, so a Tag of 300 gives five minutes.
		/// </summary>
		public void StartBtnClick(object sender, RoutedEventArgs e)
		{

			backgroundWorker1.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
			backgroundWorker1.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker1_ProgressChanged);
			backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);

			_startTime = fromDate.SelectedDate.Value;
			_stopTime = toDate.SelectedDate.Value;

			_NoDraw = NoDraw.IsChecked.Value;
			_NoStrategy = NoStrategy.IsChecked.Value;
			_timeFrame = TimeSpan.FromSeconds(int.Parse(((ComboBoxItem)cbTimeframesec.SelectedItem).Tag.To<string>()));
			_Id = ((ComboBoxItem)cbSecurity.SelectedItem).Tag.To<string>();

			ProcessDraw.Value = 0;
			TestingProcess.Value = 0;


			// Chart elements are reset before the run, and with them the indicator of each
			// indicator element, so a new run does not continue from the previous one's values.
			candlesChart.Reset(_chartAreaCandle_SMA.Elements);
			candlesChart.Reset(_chartAreaAO.Elements);
			candlesChart.Reset(_chartAreaRSI.Elements);
			candlesChart.Reset(_chartAreaATR.Elements);
			candlesChart.Reset(_chartAreaVolume.Elements);

			
			// Removes the previous run's curve before Testing creates a new one.
			Curve.RemoveCurve(_curveItems);

			// Start stays disabled until StopBtnClick enables it again.
			StartBtn.IsEnabled = false;

			_testingBattonStop = false;


			backgroundWorker1.RunWorkerAsync();

		}

		/// <summary>
		/// Detaches the worker handlers, sets the stop flag that Testing's loops and handlers
		/// check, re-enables Start and asks the worker to cancel.
		/// </summary>
		public void StopBtnClick(object sender, RoutedEventArgs e)
		{
			backgroundWorker1.DoWork -= new DoWorkEventHandler(backgroundWorker1_DoWork);
			backgroundWorker1.ProgressChanged -= new ProgressChangedEventHandler(backgroundWorker1_ProgressChanged);
			backgroundWorker1.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);

			_testingBattonStop = true;
			StartBtn.IsEnabled = true;

			backgroundWorker1.CancelAsync();

			GC.Collect();
		}

		private void LoadParametrClick(object sender, RoutedEventArgs e)
		{

		}

		#endregion

		protected override void OnClosing(CancelEventArgs e)
		{
			// DeleteHideable undoes MakeHideable from the constructor, so the monitor window
			// really closes along with the main window.
			_monitorLogsWindow.DeleteHideable();
			_monitorLogsWindow.Close();

			base.OnClosing(e);
		}

		private void LogsClick(object sender, RoutedEventArgs e)
		{
			_monitorLogsWindow.Show();
		}
	}
}
