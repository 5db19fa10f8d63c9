// Stand-in for the platform's host (the platform is a host program, not rebuilt here): reads a trade
// file, builds the bar series, runs a script's lifecycle bar by bar, and records what it does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript.Indicators;
using NinjaTrader.NinjaScript.Strategies;

namespace NinjaTrader.NinjaScript
{
	public struct TradeTick
	{
		public DateTime Time;
		public double Price;
		public double Volume;
		public TradeTick(DateTime time, double price, double volume) { Time = time; Price = price; Volume = volume; }
	}

	public class Host
	{
		public BarsPeriod Primary = new BarsPeriod { BarsPeriodType = BarsPeriodType.Volume, Value = 500 };
		public Instrument Instrument = new Instrument(0.25, 50);
		/// <summary>Trades from this time on are played one at a time in State.Realtime.</summary>
		public DateTime? RealtimeFrom;
		/// <summary>Runs a strategy as the Strategy Analyzer does: with no chart.</summary>
		public bool StrategyAnalyzer;
		/// <summary>One line per event, as the start prints them.</summary>
		public readonly List<string> Log = new List<string>();
		public Action<string> Output;
		/// <summary>The performance metrics created for a strategy's run.</summary>
		public readonly List<PerformanceMetricBase> Metrics = new List<PerformanceMetricBase>();

		/// <summary>Reads `time,price,volume` lines after a header, time as yyyy-MM-dd HH:mm:ss with optional fractions.</summary>
		public static List<TradeTick> ReadTrades(string path)
		{
			var trades = new List<TradeTick>();
			foreach (string line in File.ReadLines(path).Skip(1))
			{
				if (line.Trim().Length == 0) continue;
				string[] f = line.Split(',');
				trades.Add(new TradeTick(
					DateTime.ParseExact(f[0].Trim(), new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF" }, CultureInfo.InvariantCulture, DateTimeStyles.None),
					double.Parse(f[1], CultureInfo.InvariantCulture), double.Parse(f[2], CultureInfo.InvariantCulture)));
			}
			return trades;
		}

		public void SetDefaults(NinjaScriptBase script)
		{
			script.Host = this;
			script.SetState(State.SetDefaults);
		}

		private DateTime clock;   // the closing bar's time, or in realtime the trade's

		internal void Emit(NinjaScriptBase script, string text)
		{
			string at = script.bars.Length > 0 && script.Bars.Count > 0
				? string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] #{2} ", clock, script.BarsInProgress, script.CurrentBar) : "";
			string line = at + text;
			Log.Add(line);
			if (Output != null) Output(line);
		}

		/// <summary>Runs a script whose defaults and properties are set: Configure, DataLoaded, Historical, each closed bar, Terminated.</summary>
		public void Run(NinjaScriptBase script, IList<TradeTick> trades)
		{
			script.Host = this;
			script.bars = new[] { new Bars(Primary) };
			script.SetState(State.Configure);
			script.bars = new[] { Primary }.Concat(script.addedSeries).Select(p => new Bars(p)).ToArray();
			var strategy = script as Strategy;
			script.ChartControl = strategy != null && StrategyAnalyzer ? null : new NinjaTrader.Gui.Chart.ChartControl();
			if (strategy != null)
			{
				strategy.IsInStrategyAnalyzer = StrategyAnalyzer;
				foreach (Type t in typeof(PerformanceMetricBase).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(PerformanceMetricBase)) && !t.IsAbstract))
					Metrics.Add((PerformanceMetricBase)Activator.CreateInstance(t));
			}
			script.SetState(State.DataLoaded);
			script.SetState(State.Historical);

			List<Bar>[] built = script.bars.Select(b => Build(b.BarsPeriod, trades)).ToArray();
			var closes = built.SelectMany((list, bip) => list.Select(bar => new { bar, bip }))
				.OrderBy(e => e.bar.LastTrade).ThenBy(e => e.bip).ToList();
			// The last primary bar of each calendar day, for the exit on session close.
			var dayEnds = new HashSet<Bar>(built[0].GroupBy(b => trades[b.LastTrade].Time.Date).Select(g => g.Last()));

			int next = 0;
			for (int t = 0; t < trades.Count; t++)
			{
				TradeTick tick = trades[t];
				bool realtime = RealtimeFrom.HasValue && tick.Time >= RealtimeFrom.Value;
				if (realtime && script.State != State.Realtime)
				{
					script.bip = 0;
					script.SetState(State.Realtime);
					Emit(script, "state Realtime");
				}
				if (realtime && strategy != null)
				{
					clock = tick.Time;
					script.bip = 0;
					strategy.lastPrice = tick.Price;
					strategy.Work(-1, tick.Price, tick.Price, tick.Price, tick.Time);
				}
				for (; next < closes.Count && closes[next].bar.LastTrade == t; next++)
				{
					Bar bar = closes[next].bar;
					int bip = closes[next].bip;
					script.bars[bip].List.Add(bar);
					script.bip = bip;
					clock = bar.Time;
					if (strategy != null && !realtime) strategy.Work(bip, bar.Open, bar.High, bar.Low, bar.Time);
					script.RunBarUpdate();
					if (bip == 0) Plotted(script);
					if (bip == 0 && strategy != null && strategy.IsExitOnSessionCloseStrategy && dayEnds.Contains(bar))
						strategy.ClosePosition(bar.Close, bar.Time, "Exit on session close");
				}
			}
			script.bip = 0;
			script.SetState(State.Terminated);
		}

		private void Plotted(NinjaScriptBase script)
		{
			var indicator = script as Indicator;
			if (indicator == null || indicator.Values.Length == 0) return;
			Emit(script, string.Join(" ", indicator.Values.Select((s, i) => indicator.PlotNames[i] + "=" + Math.Round(s[0], 6).ToString(CultureInfo.InvariantCulture))));
		}

		/// <summary>Builds a series' bars: volume bars close when their volume is reached (a larger trade spills
		/// into the next bar); minute bars carry their end time and close on the first trade of a later minute.</summary>
		internal static List<Bar> Build(BarsPeriod period, IList<TradeTick> trades)
		{
			var bars = new List<Bar>();
			Bar open = null;
			for (int t = 0; t < trades.Count; t++)
			{
				TradeTick tick = trades[t];
				if (period.BarsPeriodType == BarsPeriodType.Minute)
				{
					DateTime end = EndOfMinutes(tick.Time, period.Value);
					if (open != null && end > open.Time) { bars.Add(open); open.LastTrade = t; open = null; }
					if (open == null) open = new Bar { Time = end, Open = tick.Price, High = tick.Price, Low = tick.Price };
					Add(open, tick, tick.Volume);
					continue;
				}
				double left = tick.Volume;
				while (left > 0)
				{
					if (open == null) open = new Bar { Open = tick.Price, High = tick.Price, Low = tick.Price };
					double take = Math.Min(left, period.Value - open.Volume);
					Add(open, tick, take);
					left -= take;
					open.Time = tick.Time;
					if (open.Volume >= period.Value) { open.LastTrade = t; bars.Add(open); open = null; }
				}
			}
			return bars;
		}

		private static void Add(Bar bar, TradeTick tick, double volume)
		{
			bar.High = Math.Max(bar.High, tick.Price);
			bar.Low = Math.Min(bar.Low, tick.Price);
			bar.Close = tick.Price;
			bar.Volume += volume;
		}

		private static DateTime EndOfMinutes(DateTime time, int minutes)
		{
			long size = TimeSpan.FromMinutes(minutes).Ticks;
			long start = time.Ticks / size * size;
			return new DateTime(start == time.Ticks ? start : start + size);
		}
	}
}
