/*
 * Shared xUnit tests, generic over a strategy type, run once for each subclass below that records
 * its order updates. Each test builds a StrategyRun over a synthetic trade wave with settings
 * given by property name. It then checks the host's parsed order log, the strategy's draw objects
 * and the trades from SystemPerformance against the bar closes. Distances are counted in 0.25
 * ticks, the step that Wave rounds its prices to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript.Strategies;
using Xunit;

namespace Drametro.Tests
{
	/// <summary>A strategy that notes each OnOrderUpdate it is handed, then handles it as written.</summary>
	public interface IRecordsOrderUpdates
	{
		/// <summary>
		/// Holds the name, limit price and state of each update in arrival order, so a test can
		/// confirm that an order was accepted as Working at a price.
		/// </summary>
		List<(string name, double limitPrice, OrderState state)> Seen { get; }
	}

	/// <summary>The jobs both strategies offer, each run behind the licence through the host engine.</summary>
	public abstract class StrategyTests<T> where T : Strategy, IRecordsOrderUpdates
	{
		private const double Tick = 0.25;
		/// <summary>
		/// Uses no realtime start and the default wave of 12000 trades, seed 1 and period 15.
		/// </summary>
		private static StrategyRun Run(params (string, object)[] settings) { return new StrategyRun(typeof(T), null, settings); }

		[Fact]
		public void EntryAtTheCloseFillsAndLeavesByItsStopOrTarget()
		{
			// A ratio of 0.5 on a 20-tick stop puts the target at 10 ticks. For example, a BUY
			// filled at 4500.00 gets a stop at 4495.00 and a target at 4502.50.
			var run = Run(("StopLoss", 20), ("StopLoss_To_Profit_Target_Ratio", 0.5));
			Assert.Contains(run.Entries, e => e.Name == "BUY" && e.Action == "Buy");
			Assert.Contains(run.Entries, e => e.Name == "SELL*" && e.Action == "SellShort");
			Assert.All(run.Entries, e => Assert.Equal(run.Close(e.Bar), e.Price));

			var events = run.Events;
			foreach (var fill in events.Where(e => e.Kind == "filled" && (e.Name == "BUY" || e.Name == "SELL*")))
			{
				// side flips the offsets for SELL*, so a short's stop sits above its fill and its
				// target sits below it.
				int side = fill.Name == "BUY" ? 1 : -1;
				Assert.Contains(events, e => e.Kind == "order" && e.Name == "Stop loss" && e.Bar == fill.Bar && e.Price == fill.FillPrice - side * 20 * Tick);
				Assert.Contains(events, e => e.Kind == "order" && e.Name == "Profit target" && e.Bar == fill.Bar && e.Price == fill.FillPrice + side * 10 * Tick);
			}
			Assert.Contains(run.Host.Metrics, m => m is NinjaTrader.NinjaScript.PerformanceMetrics.PerformanceMetric);
			Assert.Contains(run.Trades, t => t.ExitName == "Profit target");
			Assert.Contains(run.Trades, t => t.ExitName == "Stop loss");
			foreach (var trade in run.Trades)
			{
				int side = trade.MarketPosition == MarketPosition.Long ? 1 : -1;
				// Profit is measured in ticks in the trade's own direction. For example, a short
				// entered at 4500 and exited at 4505 gives -1 × 5 / 0.25 = -20, a stop exit. Exits
				// may land beyond their level, so the bounds are inclusive inequalities.
				double ticks = side * (trade.ExitPrice - trade.EntryPrice) / Tick;
				if (trade.ExitName == "Profit target") Assert.True(ticks >= 10);
				else Assert.True(ticks <= -20);
			}

			// The Strategy Analyzer runs it with no chart, and it trades the same.
			var analyzed = new StrategyRun(typeof(T), host => host.StrategyAnalyzer = true, run.Ticks, ("StopLoss", 20), ("StopLoss_To_Profit_Target_Ratio", 0.5));
			// Only entry times are compared, in order, between the charted run and the Strategy
			// Analyzer run over the same ticks.
			Assert.Equal(run.Trades.Select(t => t.EntryTime), analyzed.Trades.Select(t => t.EntryTime));
		}

		[Fact]
		public void WithLimitPullbackEntryTheLimitRestsAtTheLabelledPullbackPrice()
		{
			var run = Run(("StopLoss", 20), ("UseLimitPullbackEntry", true), ("PullbackTicks", 2));
			Assert.NotEmpty(run.Entries);
			foreach (var entry in run.Entries)
			{
				int side = entry.Name == "BUY" ? 1 : -1;
				// The label stands three ticks beyond the pullback price.
				double labelled = run.Strategy.DrawObjects[(side > 0 ? "BullLimit_" : "BearLimit_") + entry.Bar].Anchors[0].Price - side * 3 * Tick;
				// A half-tick tolerance absorbs rounding in the label's anchor price.
				Assert.InRange(entry.Price, labelled - Tick / 2, labelled + Tick / 2);
				// A BUY limit rests at least two ticks below the close, and a SELL limit at least
				// two ticks above it.
				Assert.True(side * (run.Close(entry.Bar) - entry.Price) >= 2 * Tick);
			}
		}

		[Fact]
		public void DotFlipEntryIsOrderedAtTheCloseInsideTheTradingWindow()
		{
			// Seed 3 gives a different wave. With the dot-cross strategy and the TS filter off,
			// the dot flip is tested on its own, and End closes the window at 09:00.
			var run = new StrategyRun(typeof(T), host => { }, Trades.Wave(12000, 3, 15), ("EnableDotCrossStrategy", false), ("UseTSFilter", false),
				("StopLoss", 20), ("End", DateTime.Parse("2000-01-01 09:00")));
			var flips = run.Host.Log.Where(l => l.Contains("Surf the Momentum")).ToList();
			Assert.NotEmpty(flips);
			foreach (string flip in flips)
			{
				// Single requires exactly one entry on the bar named in each flip log line.
				var entry = run.Entries.Single(e => e.Bar == Trades.BarOf(flip));
				Assert.Equal(flip.EndsWith("Green") ? "BUY" : "SELL*", entry.Name);
				Assert.Equal(run.Close(entry.Bar), entry.Price);
				// The lower bound is the wave's 06:30 session open.
				Assert.InRange(entry.Time.TimeOfDay, TimeSpan.FromHours(6.5), TimeSpan.FromHours(9));
			}
		}

		[Fact]
		public void NoEntryOutsideTheStartEndWindow()
		{
			var run = Run(("Start", DateTime.Parse("2000-01-01 09:00")), ("End", DateTime.Parse("2000-01-01 10:00")));
			Assert.NotEmpty(run.Entries);
			Assert.All(run.Entries, e => Assert.InRange(e.Time.TimeOfDay, TimeSpan.FromHours(9), TimeSpan.FromHours(10)));
		}

		[Fact]
		public void DailyLossLimitStopsEntriesForTheRestOfTheDay()
		{
			var settings = new (string, object)[] { ("StopLoss", 20), ("StopLoss_To_Profit_Target_Ratio", 0.5), ("Daily_Max_Loss", -100.0) };
			// An entry on a day after that day's closed trades have lost more than 100.
			Func<StrategyRun, bool> entryAfterALossThatDay = r => r.Trades.Any(t =>
				r.Trades.Where(d => d.ExitTime.Date == t.ExitTime.Date && d.ExitTime <= t.ExitTime).Sum(d => d.ProfitCurrency) < -100 &&
				r.Entries.Any(e => e.Time.Date == t.ExitTime.Date && e.Time > t.ExitTime));

			// Without the limit the strategy would enter again after a loss on the same day.
			Assert.True(entryAfterALossThatDay(Run(settings.Take(2).Append(("Daily_Max_Loss", -99999.0)).ToArray())));

			var limited = Run(settings);
			Assert.False(entryAfterALossThatDay(limited));
			// Entries on more than one date show that the limit blocks only the rest of the losing
			// day.
			Assert.True(limited.Entries.Select(e => e.Time.Date).Distinct().Count() > 1, "trading resumes the next day");
		}

		[Fact]
		public void WorkingEntryIsPromotedToAMarketableLimitAfterPendingOrderMaxBars()
		{
			var run = Run(("StopLoss", 20), ("PendingOrderMaxBars", 3), ("MaxPromotionSlippageTicks", 3));
			var events = run.Events;
			var promotions = events.Where(e => e.Kind == "order" && e.Name.EndsWith("_MKT")).ToList();
			Assert.NotEmpty(promotions);
			foreach (var promoted in promotions)
			{
				// The latest cancellation on the promotion bar is taken as the timed-out entry,
				// and the latest order with its name before that bar as the one that was sent.
				var timedOut = events.Last(e => e.Kind == "cancelled" && e.Bar == promoted.Bar);
				var sent = events.Last(e => e.Kind == "order" && e.Name == timedOut.Name && e.Bar < promoted.Bar);
				// PendingOrderMaxBars 3 means promotion comes exactly three bars after the order
				// was sent.
				Assert.Equal(3, promoted.Bar - sent.Bar);
				int side = timedOut.Name == "BUY" ? 1 : -1;
				Assert.Equal(timedOut.Name == "BUY" ? "BUY_MKT" : "SELL_MKT", promoted.Name);
				// The promoted limit sits three ticks through the close. For example, with a close
				// of 4510.00 a BUY_MKT is priced at 4510.75 and a SELL_MKT at 4509.25.
				Assert.Equal(run.Close(promoted.Bar) + side * 3 * Tick, promoted.Price);
			}
		}

		[Fact]
		public void InRealtimeAWorkingBuyIsChasedBelowItsPriceThenPromotedFromTheLastTrade()
		{
			// Realtime begins at 10:00 on the wave's first day, so the chase and the last-trade
			// promotion happen only from then on.
			var run = new StrategyRun(typeof(T), new DateTime(2024, 3, 4, 10, 0, 0),
				("StopLoss", 20), ("ChaseTicks", 12), ("PendingOrderMaxBars", 2), ("MaxPromotionSlippageTicks", 2));
			Assert.Contains(run.Host.Log, l => l.EndsWith("state Realtime"));
			var events = run.Events;

			var moves = events.Where(e => e.Kind == "change" && e.Name == "BUY").ToList();
			Assert.NotEmpty(moves);
			foreach (var move in moves)
			{
				double requested = events.Last(e => e.Kind == "order" && e.Name == "BUY" && e.Time <= move.Time).Price;
				// A chased BUY moves to the lower of its requested price and 12 ticks under the
				// last trade. For example, a request at 4500.00 with the last trade at 4502.00
				// moves to 4499.00.
				Assert.Equal(Math.Min(requested, run.LastPrice(move.Time) - 12 * Tick), move.Price);
				Assert.Contains(("BUY", move.Price, OrderState.Working), ((T)run.Strategy).Seen);
			}

			var promotions = events.Where(e => e.Kind == "order" && e.Name == "BUY_MKT").ToList();
			Assert.NotEmpty(promotions);
			// In realtime the promotion is priced from the last trade, not from the bar close.
			Assert.All(promotions, p => Assert.Equal(run.LastPrice(p.Time) + 2 * Tick, p.Price));
		}

		[Fact]
		public void AutoExitLeavesALongWhenBearStrengthCrossesTheThreshold()
		{
			// The 400-tick stop is far enough away that exits here come from auto exit or the
			// session close; auto exits carry an empty exit name.
			var run = Run(("StopLoss", 400), ("AutoExit", true));
			var longs = run.Trades.Where(t => t.MarketPosition == MarketPosition.Long && t.ExitName == "").ToList();
			Assert.NotEmpty(longs);
			foreach (var alert in run.Host.Log.Where(l => l.Contains("04: Exit Longs")))
			{
				int bar = Trades.BarOf(alert);
				Assert.Contains(run.Events, e => e.Kind == "order" && e.Action == "Sell" && e.Name == "" && e.Bar == bar);
				// The regex accepts BEAR readings of 80%, 90% or 100% on the alert's bar.
				Assert.Contains(run.Host.AtBar(bar), l => System.Text.RegularExpressions.Regex.IsMatch(l, @"BEAR +(8|9|10)0%"));
			}

			// With AutoExit off, no trade leaves with an empty exit name.
			Assert.DoesNotContain(Run(("StopLoss", 400), ("AutoExit", false)).Trades, t => t.ExitName == "");
		}

		[Fact]
		public void PositionOpenAtTheDaysLastBarIsClosedThere()
		{
			var run = Run(("StopLoss", 400), ("AutoExit", false));
			var closed = run.Trades.Where(t => t.ExitName == "Exit on session close").ToList();
			Assert.NotEmpty(closed);
			var bars = run.Strategy.BarsArray[0];
			foreach (var trade in closed)
			{
				// Finds the last bar whose date is the exit date; the forced exit must carry that
				// bar's time and close.
				int last = Enumerable.Range(0, bars.Count).Last(i => bars.Times.GetValueAt(i).Date == trade.ExitTime.Date);
				Assert.Equal(bars.Times.GetValueAt(last), trade.ExitTime);
				Assert.Equal(bars.Closes.GetValueAt(last), trade.ExitPrice);
			}
		}
	}

	/// <summary>
	/// Runs the shared tests on DrametroBot through a subclass that notes each order update.
	/// </summary>
	public class DrametroBotTests : StrategyTests<DrametroBotTests.Recorded>
	{
		public class Recorded : DrametroBot, IRecordsOrderUpdates
		{
			public List<(string name, double limitPrice, OrderState state)> Seen { get; } = new List<(string, double, OrderState)>();
			protected override void OnOrderUpdate(Order order, double limitPrice, double stopPrice, int quantity, int filled,
				double averageFillPrice, OrderState orderState, DateTime time, ErrorCode error, string comment)
			{
				// The update is noted before the base handler runs, so Seen holds it in arrival
				// order.
				Seen.Add((order.Name, limitPrice, orderState));
				base.OnOrderUpdate(order, limitPrice, stopPrice, quantity, filled, averageFillPrice, orderState, time, error, comment);
			}
		}
	}

	/// <summary>
	/// Runs the same tests on DrametroBotOptimizer, recording updates in the same way.
	/// </summary>
	public class DrametroBotOptimizerTests : StrategyTests<DrametroBotOptimizerTests.Recorded>
	{
		public class Recorded : DrametroBotOptimizer, IRecordsOrderUpdates
		{
			public List<(string name, double limitPrice, OrderState state)> Seen { get; } = new List<(string, double, OrderState)>();
			protected override void OnOrderUpdate(Order order, double limitPrice, double stopPrice, int quantity, int filled,
				double averageFillPrice, OrderState orderState, DateTime time, ErrorCode error, string comment)
			{
				Seen.Add((order.Name, limitPrice, orderState));
				base.OnOrderUpdate(order, limitPrice, stopPrice, quantity, filled, averageFillPrice, orderState, time, error, comment);
			}
		}
	}
}
