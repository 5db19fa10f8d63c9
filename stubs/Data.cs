// Stand-in for the platform's bar data and instrument (the platform is a host program, not rebuilt here).
using System;
using System.Collections.Generic;
using NinjaTrader.NinjaScript;

namespace NinjaTrader.Data
{
	public enum BarsPeriodType { Minute, Volume }

	public class BarsPeriod
	{
		public BarsPeriodType BarsPeriodType { get; set; }
		public int Value { get; set; }
		public override string ToString() { return BarsPeriodType + " " + Value; }
	}

	public class Bar
	{
		public DateTime Time;
		public double Open, High, Low, Close, Volume;
		public int LastTrade;   // index of the trade that closed the bar
	}

	/// <summary>The closed bars of one series; Count grows as the host closes them.</summary>
	public class Bars
	{
		internal readonly List<Bar> List = new List<Bar>();
		public BarsPeriod BarsPeriod { get; internal set; }
		public int Count { get { return List.Count; } }
		internal int cursor = -1;   // the bar a hosted indicator is computing; -1: the last closed bar
		internal int Current { get { return cursor >= 0 ? cursor : List.Count - 1; } }
		internal readonly PriceSeries Opens, Highs, Lows, Closes, Volumes;
		internal readonly TimeSeries Times;

		/// <summary>The bar that holds a time: the first whose (end) time is at or after it, else the last bar.</summary>
		public int GetBar(DateTime time)
		{
			int index = List.FindIndex(b => b.Time >= time);
			return index < 0 ? List.Count - 1 : index;
		}

		public Bars(BarsPeriod period)
		{
			BarsPeriod = period;
			Opens = new PriceSeries(this, b => b.Open);
			Highs = new PriceSeries(this, b => b.High);
			Lows = new PriceSeries(this, b => b.Low);
			Closes = new PriceSeries(this, b => b.Close);
			Volumes = new PriceSeries(this, b => b.Volume);
			Times = new TimeSeries(this);
		}
	}

	/// <summary>One price of each closed bar; this[0] is the last closed bar.</summary>
	public class PriceSeries : ISeries<double>
	{
		internal readonly Bars Bars;
		private readonly Func<Bar, double> pick;
		internal PriceSeries(Bars bars, Func<Bar, double> pick) { Bars = bars; this.pick = pick; }
		public int Count { get { return Bars.Count; } }
		public double this[int barsAgo] { get { return GetValueAt(Bars.Current - barsAgo); } }
		public double GetValueAt(int barIndex) { return pick(Bars.List[barIndex]); }
	}

	public class TimeSeries : ISeries<DateTime>
	{
		internal readonly Bars Bars;
		internal TimeSeries(Bars bars) { Bars = bars; }
		public int Count { get { return Bars.Count; } }
		public DateTime this[int barsAgo] { get { return GetValueAt(Bars.Current - barsAgo); } }
		public DateTime GetValueAt(int barIndex) { return Bars.List[barIndex].Time; }
	}
}

namespace NinjaTrader.Cbi
{
	public class MasterInstrument
	{
		public double TickSize { get; internal set; }
		public double PointValue { get; internal set; }

		public double RoundToTickSize(double price)
		{
			return Math.Round(Math.Round(price / TickSize) * TickSize, 10);
		}
	}

	public class Instrument
	{
		public MasterInstrument MasterInstrument { get; internal set; }
		internal Instrument(double tickSize, double pointValue)
		{
			MasterInstrument = new MasterInstrument { TickSize = tickSize, PointValue = pointValue };
		}
	}
}

namespace NinjaTrader.Core.FloatingPoint { }
namespace NinjaTrader.Gui.NinjaScript { }
