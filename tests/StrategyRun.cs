using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Strategies;

namespace Drametro.Tests
{
	/// <summary>An order event as the host logs it.</summary>
	internal class OrderEvent
	{
		public int Bar;
		public DateTime Time;
		public string Kind, Action, Name;
		public double Price, FillPrice;
	}

	/// <summary>A strategy run behind the licence over the test's wave (or the trades given), with the settings given by name.</summary>
	internal class StrategyRun
	{
		public readonly Host Host = new Host();
		public readonly Strategy Strategy;

		public readonly List<TradeTick> Ticks;

		public StrategyRun(Type type, DateTime? realtimeFrom, params (string name, object value)[] settings)
			: this(type, host => host.RealtimeFrom = realtimeFrom, Tests.Trades.Wave(12000, 1, 15), settings) { }

		/// <summary>A run over the trades given, on a host set up as the test says.</summary>
		public StrategyRun(Type type, Action<Host> setUp, List<TradeTick> ticks, params (string name, object value)[] settings)
		{
			Ticks = ticks;
			Strategy = (Strategy)Activator.CreateInstance(type);
			Host.SetDefaults(Strategy);
			foreach (var s in settings) type.GetProperty(s.name).SetValue(Strategy, s.value);
			setUp(Host);
			Host.Run(Strategy, Ticks);
		}

		/// <summary>The price of the last trade at or before a time.</summary>
		public double LastPrice(DateTime time) { return Ticks.Last(t => t.Time <= time).Price; }

		private static readonly Regex Line = new Regex(
			@"^(\S+ \S+) \[0\] #(\d+) (order|filled|cancelled|change) (\w+) \d+ \w+ (?:(?:limit|stop) ([\d.]+)|market) '([^']*)'(?: at ([\d.]+))?");

		public List<OrderEvent> Events
		{
			get
			{
				return Host.Log.Select(l => Line.Match(l)).Where(m => m.Success).Select(m => new OrderEvent
				{
					Time = DateTime.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture),
					Bar = int.Parse(m.Groups[2].Value),
					Kind = m.Groups[3].Value,
					Action = m.Groups[4].Value,
					Price = m.Groups[5].Success ? double.Parse(m.Groups[5].Value, CultureInfo.InvariantCulture) : double.NaN,
					Name = m.Groups[6].Value,
					FillPrice = m.Groups[7].Success ? double.Parse(m.Groups[7].Value, CultureInfo.InvariantCulture) : double.NaN,
				}).ToList();
			}
		}

		/// <summary>The entries the strategy asked for: its limit orders at the close, named BUY or SELL*.</summary>
		public List<OrderEvent> Entries { get { return Events.Where(e => e.Kind == "order" && (e.Name == "BUY" || e.Name == "SELL*")).ToList(); } }

		public double Close(int bar) { return Strategy.BarsArray[0].Closes.GetValueAt(bar); }

		public List<Trade> Trades { get { return Strategy.SystemPerformance.AllTrades; } }
	}
}
