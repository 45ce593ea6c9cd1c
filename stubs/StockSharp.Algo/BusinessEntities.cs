// Stands in for the trading library's business entities, written from this program's calls.
namespace StockSharp.BusinessEntities
{
	using System;
	using System.Collections.Generic;

	using StockSharp.Algo.Candles;

	public class ExchangeBoard
	{
		public static readonly ExchangeBoard Forts = new ExchangeBoard();
	}

	public class Security
	{
		public string Id { get; set; }
		public string Code { get; set; }
		public string Name { get; set; }
		public decimal MinStepSize { get; set; }
		public decimal MinStepPrice { get; set; }
		public ExchangeBoard ExchangeBoard { get; set; }
	}

	public class Portfolio
	{
		public string Name { get; set; }
	}

	public enum OrderDirections
	{
		Buy,
		Sell,
	}

	public class Order
	{
		public OrderDirections Direction { get; set; }
		public decimal Volume { get; set; }
		public Security Security { get; set; }
		public Portfolio Portfolio { get; set; }
	}

	public class Trade
	{
		public DateTime Time { get; set; }
		public decimal Price { get; set; }
		public decimal Volume { get; set; }
	}

	public class MyTrade
	{
		public Order Order { get; set; }
		public Trade Trade { get; set; }
	}

	public interface ITrader
	{
		DateTime MarketTime { get; }

		/// <summary>Each candle that the trader replays.</summary>
		event Action<Candle> NewCandle;

		/// <summary>Each batch of trades that fill the trader's orders.</summary>
		event Action<IEnumerable<MyTrade>> NewMyTrades;

		void RegisterOrder(Order order);
	}
}
