// Stand-in for the platform's strategy base and a simulated account (the platform is a host program,
// not rebuilt here). Orders are worked by the host against the bars (or, in realtime, the trades) that
// follow them: limits fill at their price (or the open beyond it), market orders at the next open,
// stops and targets per signal name as one-cancels-other.
using System;
using System.Collections.Generic;
using System.Linq;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript;

namespace NinjaTrader.Cbi
{
	public enum OrderState { Working, Filled, Cancelled, Rejected }
	public enum MarketPosition { Flat, Long, Short }
	public enum OrderAction { Buy, Sell, SellShort, BuyToCover }
	public enum OrderType { Limit, Market, StopMarket }
	public enum ErrorCode { NoError }

	public class Order
	{
		public string Name { get; internal set; }
		public OrderState OrderState { get; internal set; }
		public OrderAction OrderAction { get; internal set; }
		public OrderType OrderType { get; internal set; }
		public double LimitPrice { get; internal set; }
		public double StopPrice { get; internal set; }
		public int Quantity { get; internal set; }
		public double AverageFillPrice { get; internal set; }
		public string FromEntrySignal { get; internal set; }
		internal int Bip;
		internal bool IsEntry { get { return OrderAction == OrderAction.Buy || OrderAction == OrderAction.SellShort; } }
		internal int Side { get { return OrderAction == OrderAction.Buy || OrderAction == OrderAction.BuyToCover ? 1 : -1; } }

		public override string ToString()
		{
			string price = OrderType == OrderType.Limit ? " limit " + LimitPrice : OrderType == OrderType.StopMarket ? " stop " + StopPrice : " market";
			return string.Format("{0} {1} {2}{3} '{4}'", OrderAction, Quantity, OrderType, price, Name);
		}
	}

	public class Position
	{
		public MarketPosition MarketPosition { get; internal set; }
		public int Quantity { get; internal set; }
		public double AveragePrice { get; internal set; }
		internal string EntrySignal;
	}
}

namespace NinjaTrader.NinjaScript
{
	public enum CalculationMode { Ticks }
	public enum EntryHandling { AllEntries, UniqueEntries }
	public enum StopTargetHandling { PerEntryExecution, ByStrategyPosition }
	public enum RealtimeErrorHandling { IgnoreAllErrors, StopCancelClose, StopCancelCloseIgnoreRejects }

	/// <summary>A round trip: entry and exit of one position.</summary>
	public class Trade
	{
		public MarketPosition MarketPosition;
		public int Quantity;
		public double EntryPrice, ExitPrice, ProfitCurrency;
		public DateTime EntryTime, ExitTime;
		public string EntryName, ExitName;
	}

	public class CurrencyPerformance { public double CumProfit { get; internal set; } }
	public class TradesPerformance { public CurrencyPerformance Currency { get; private set; } = new CurrencyPerformance(); }

	public class TradeCollection : List<Trade>
	{
		public TradesPerformance TradesPerformance { get; private set; } = new TradesPerformance();
	}

	public class SystemPerformance { public TradeCollection AllTrades { get; private set; } = new TradeCollection(); }
}

namespace NinjaTrader.NinjaScript.Strategies
{
	public partial class Strategy : NinjaScriptBase
	{
		public int BarsRequiredToTrade { get; set; }
		public int EntriesPerDirection { get; set; }
		public EntryHandling EntryHandling { get; set; }
		/// <summary>
		/// Nothing in this stub flattens the position at the session close, whatever this is set
		/// to, unlike the platform.
		/// </summary>
		public bool IsExitOnSessionCloseStrategy { get; set; }
		public int ExitOnSessionCloseSeconds { get; set; }
		public StopTargetHandling StopTargetHandling { get; set; }
		/// <summary>
		/// The fills in Work never apply this value, unlike the platform's backtest, which moves
		/// market and stop fills by the set number of ticks.
		/// </summary>
		public int Slippage { get; set; }
		public bool TraceOrders { get; set; }
		public RealtimeErrorHandling RealtimeErrorHandling { get; set; }
		public bool IsInstantiatedOnEachOptimizationIteration { get; set; }
		public bool IsInStrategyAnalyzer { get; internal set; }

		public Position Position { get; private set; } = new Position();
		public SystemPerformance SystemPerformance { get; private set; } = new SystemPerformance();
		/// <summary>Every order sent, in order.</summary>
		internal readonly List<Order> Orders = new List<Order>();
		internal double lastPrice;

		private readonly Dictionary<string, int> stopTicks = new Dictionary<string, int>();
		private readonly Dictionary<string, int> targetTicks = new Dictionary<string, int>();

		protected virtual void OnOrderUpdate(Order order, double limitPrice, double stopPrice, int quantity, int filled,
			double averageFillPrice, OrderState orderState, DateTime time, ErrorCode error, string comment) { }

		/// <summary>
		/// The value is truncated to whole ticks and isSimulatedStop is ignored, so every stop goes
		/// straight to Work as an ordinary stop-market order.
		/// </summary>
		protected void SetStopLoss(string fromEntrySignal, CalculationMode mode, double value, bool isSimulatedStop) { stopTicks[fromEntrySignal] = (int)value; }
		protected void SetProfitTarget(string fromEntrySignal, CalculationMode mode, double value) { targetTicks[fromEntrySignal] = (int)value; }

		/// <summary>
		/// Limit entries here stay working until they fill or are cancelled, unlike the platform's
		/// managed orders, which are cancelled at the end of a bar unless they are resubmitted.
		/// </summary>
		protected Order EnterLongLimit(int quantity, double limitPrice, string signalName) { return Entry(OrderAction.Buy, quantity, limitPrice, signalName); }
		protected Order EnterShortLimit(int quantity, double limitPrice, string signalName) { return Entry(OrderAction.SellShort, quantity, limitPrice, signalName); }

		protected Order ExitLong(int quantity, string signalName, string fromEntrySignal) { return Exit(MarketPosition.Long, quantity, signalName, fromEntrySignal); }
		protected Order ExitShort(int quantity, string signalName, string fromEntrySignal) { return Exit(MarketPosition.Short, quantity, signalName, fromEntrySignal); }

		/// <summary>
		/// Bid and ask both return the last price in this stub, so there is no spread, unlike the
		/// platform, which reports the live best bid and ask in realtime.
		/// </summary>
		protected double GetCurrentBid() { return lastPrice; }
		protected double GetCurrentAsk() { return lastPrice; }

		protected void ChangeOrder(Order order, int quantity, double limitPrice, double stopPrice)
		{
			if (order.OrderState != OrderState.Working) return;
			order.Quantity = quantity;
			if (order.OrderType == OrderType.Limit) order.LimitPrice = limitPrice;
			if (order.OrderType == OrderType.StopMarket) order.StopPrice = stopPrice;
			Emit("change " + order);
			Update(order, OrderState.Working);
		}

		protected void CancelOrder(Order order)
		{
			if (order.OrderState == OrderState.Working) Update(order, OrderState.Cancelled);
		}

		private int Direction { get { return Position.MarketPosition == MarketPosition.Long ? 1 : Position.MarketPosition == MarketPosition.Short ? -1 : 0; } }

		// An entry beyond EntriesPerDirection (a position or a working entry on that side) is ignored, as the platform does.
		private Order Entry(OrderAction action, int quantity, double limitPrice, string signal)
		{
			int side = action == OrderAction.Buy ? 1 : -1;
			int open = (Direction == side ? 1 : 0) + Orders.Count(o => o.OrderState == OrderState.Working && o.IsEntry && o.Side == side);
			if (open >= Math.Max(1, EntriesPerDirection)) { Emit("ignored " + action + " '" + signal + "': entries per direction reached"); return null; }
			return Submit(new Order { Name = signal, OrderAction = action, OrderType = OrderType.Limit, LimitPrice = limitPrice, Quantity = quantity });
		}

		private Order Exit(MarketPosition from, int quantity, string signal, string fromEntry)
		{
			if (Position.MarketPosition != from) return null;
			return Submit(new Order { Name = signal, OrderAction = from == MarketPosition.Long ? OrderAction.Sell : OrderAction.BuyToCover,
				OrderType = OrderType.Market, Quantity = Math.Min(quantity, Position.Quantity), FromEntrySignal = fromEntry });
		}

		private Order Submit(Order order)
		{
			order.Bip = BarsInProgress;
			Orders.Add(order);
			Emit("order " + order);
			Update(order, OrderState.Working);
			return order;
		}

		private void Update(Order order, OrderState state)
		{
			order.OrderState = state;
			if (state != OrderState.Working) Emit(state.ToString().ToLower() + " " + order + (state == OrderState.Filled ? " at " + order.AverageFillPrice : ""));
			OnOrderUpdate(order, order.LimitPrice, order.StopPrice, order.Quantity, state == OrderState.Filled ? order.Quantity : 0,
				order.AverageFillPrice, state, Now, ErrorCode.NoError, "");
		}

		private DateTime Now { get { return Bars.Count > 0 ? Time[0] : DateTime.MinValue; } }

		/// <summary>Works the orders sent on series bip against a bar (or, in realtime, one trade as open = high = low).</summary>
		internal void Work(int bip, double open, double high, double low, DateTime time)
		{
			foreach (Order o in Orders.Where(o => o.OrderState == OrderState.Working && (bip < 0 || o.Bip == bip)).ToList())
			{
				if (o.OrderState != OrderState.Working) continue;   // cancelled as the other side of a filled pair
				double fill = double.NaN;
				if (o.OrderType == OrderType.Market) fill = open;
				else if (o.OrderType == OrderType.Limit)
				{
					if (o.Side * (o.LimitPrice - open) >= 0) fill = open;
					else if (o.Side > 0 ? low <= o.LimitPrice : high >= o.LimitPrice) fill = o.LimitPrice;
				}
				else
				{
					if (o.Side * (open - o.StopPrice) >= 0) fill = open;
					else if (o.Side > 0 ? high >= o.StopPrice : low <= o.StopPrice) fill = o.StopPrice;
				}
				if (!double.IsNaN(fill)) Fill(o, fill, time);
			}
		}

		private void Fill(Order order, double price, DateTime time)
		{
			order.AverageFillPrice = price;
			if (order.IsEntry)
			{
				if (Direction == -order.Side) ClosePosition(price, time, "Close position");
				Position.MarketPosition = order.Side > 0 ? MarketPosition.Long : MarketPosition.Short;
				Position.Quantity = order.Quantity;
				Position.AveragePrice = price;
				Position.EntrySignal = order.Name;
				entryTime = time;
				Update(order, OrderState.Filled);
				int ticks;
				int exitSide = -order.Side;
				OrderAction exit = order.Side > 0 ? OrderAction.Sell : OrderAction.BuyToCover;
				if (stopTicks.TryGetValue(order.Name, out ticks))
					Submit(new Order { Name = "Stop loss", OrderAction = exit, OrderType = OrderType.StopMarket, Quantity = order.Quantity,
						StopPrice = price + exitSide * ticks * TickSize, FromEntrySignal = order.Name, Bip = order.Bip });
				if (targetTicks.TryGetValue(order.Name, out ticks))
					Submit(new Order { Name = "Profit target", OrderAction = exit, OrderType = OrderType.Limit, Quantity = order.Quantity,
						LimitPrice = price - exitSide * ticks * TickSize, FromEntrySignal = order.Name, Bip = order.Bip });
			}
			else
			{
				Update(order, OrderState.Filled);
				ClosePosition(price, time, order.Name);
			}
		}

		private DateTime entryTime;

		/// <summary>Closes the position at a price, books the trade, and cancels the exits still working.</summary>
		internal void ClosePosition(double price, DateTime time, string exitName)
		{
			if (Direction == 0) return;
			var trade = new Trade { MarketPosition = Position.MarketPosition, Quantity = Position.Quantity, EntryPrice = Position.AveragePrice,
				ExitPrice = price, EntryTime = entryTime, ExitTime = time, EntryName = Position.EntrySignal, ExitName = exitName };
			trade.ProfitCurrency = Direction * (price - trade.EntryPrice) * trade.Quantity * Instrument.MasterInstrument.PointValue;
			Position.MarketPosition = MarketPosition.Flat;
			Position.Quantity = 0;
			SystemPerformance.AllTrades.Add(trade);
			SystemPerformance.AllTrades.TradesPerformance.Currency.CumProfit += trade.ProfitCurrency;
			Emit(string.Format("trade {0} {1} {2} -> {3} '{4}': {5:0.00}", trade.MarketPosition, trade.Quantity, trade.EntryPrice, price, exitName, trade.ProfitCurrency));
			foreach (Order o in Orders.Where(o => o.OrderState == OrderState.Working && !o.IsEntry).ToList()) Update(o, OrderState.Cancelled);
		}

		protected override void OnBarUpdate() { }
	}
}
