// Stand-in for the trading platform's script base (the platform is a host program, not rebuilt here).
// Only the members that src/ calls, written from those callers; the host in Host.cs drives them.
using System;
using System.Collections.Generic;
using NinjaTrader.Cbi;
using NinjaTrader.Data;

namespace NinjaTrader.NinjaScript
{
	public enum State { SetDefaults, Configure, DataLoaded, Historical, Realtime, Terminated }

	public enum Calculate { OnBarClose, OnEachTick, OnPriceChange }

	[AttributeUsage(AttributeTargets.Property)]
	public class NinjaScriptPropertyAttribute : Attribute { }

	/// <summary>Values indexed by bars ago from the owner's current bar, or by absolute bar index.</summary>
	public interface ISeries<T>
	{
		T this[int barsAgo] { get; }
		int Count { get; }
		T GetValueAt(int barIndex);
	}

	/// <summary>A value per bar of the owner's bars; this[0] is the owner's current bar.</summary>
	public class Series<T> : ISeries<T>
	{
		private readonly List<T> values = new List<T>();
		internal readonly NinjaScriptBase Owner;

		public Series(NinjaScriptBase owner) { Owner = owner; }

		public int Count { get { return values.Count; } }

		public T this[int barsAgo]
		{
			get { return GetValueAt(Owner.CurrentBar - barsAgo); }
			set { int i = Owner.CurrentBar - barsAgo; while (values.Count <= i) values.Add(default(T)); values[i] = value; }
		}

		public T GetValueAt(int barIndex)
		{
			if (barIndex < 0) throw new ArgumentOutOfRangeException(nameof(barIndex));
			Owner.Sync(barIndex);
			return barIndex < values.Count ? values[barIndex] : default(T);
		}
	}

	/// <summary>Refused licence, as the licence stand-in answers every request.</summary>
	public class LicenseRefusal
	{
		public string Vendor, Product, Address, Email;
		public override string ToString() { return string.Format("licence refused: vendor {0}, product {1}, {2}, {3}", Vendor, Product, Address, Email); }
	}

	/// <summary>Licence server stand-in: it always refuses.</summary>
	internal static class LicenseServer
	{
		public static LicenseRefusal Ask(string vendor, string product, string address, string email)
		{
			return new LicenseRefusal { Vendor = vendor, Product = product, Address = address, Email = email };
		}
	}

	/// <summary>The script base: lifecycle state, series of the bars in progress, and the indicator factories.</summary>
	public abstract partial class NinjaScriptBase
	{
		internal Host Host;
		internal Bars[] bars = new Bars[0];
		internal int bip;
		internal readonly List<BarsPeriod> addedSeries = new List<BarsPeriod>();

		public LicenseRefusal LicenseRefusal { get; private set; }

		public State State { get; internal set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public Calculate Calculate { get; set; }
		public bool IsOverlay { get; set; }
		public bool DisplayInDataBox { get; set; }
		public bool DrawOnPricePanel { get; set; }
		public bool DrawHorizontalGridLines { get; set; }
		public bool DrawVerticalGridLines { get; set; }
		public bool PaintPriceMarkers { get; set; }
		public bool IsSuspendedWhileInactive { get; set; }
		public NinjaTrader.Gui.Chart.ScaleJustification ScaleJustification { get; set; }
		public virtual string DisplayName { get { return Name; } }

		protected void VendorLicense(string vendor, string product, string address, string email, object unused)
		{
			LicenseRefusal = LicenseServer.Ask(vendor, product, address, email);
		}

		protected virtual void OnStateChange() { }
		protected virtual void OnBarUpdate() { }

		internal void SetState(State state) { State = state; OnStateChange(); }
		internal void RunBarUpdate() { OnBarUpdate(); }

		protected void AddDataSeries(BarsPeriodType type, int value)
		{
			addedSeries.Add(new BarsPeriod { BarsPeriodType = type, Value = value });
		}

		public Bars[] BarsArray { get { return bars; } }
		public Bars Bars { get { return bars[bip]; } }
		public int BarsInProgress { get { return bip; } }
		public int CurrentBar { get { return bars[bip].Current; } }
		public int[] CurrentBars { get { int[] c = new int[bars.Length]; for (int i = 0; i < c.Length; i++) c[i] = bars[i].Current; return c; } }

		public PriceSeries Open { get { return bars[bip].Opens; } }
		public PriceSeries High { get { return bars[bip].Highs; } }
		public PriceSeries Low { get { return bars[bip].Lows; } }
		public PriceSeries Close { get { return bars[bip].Closes; } }
		public PriceSeries Volume { get { return bars[bip].Volumes; } }
		public TimeSeries Time { get { return bars[bip].Times; } }
		public PriceSeries[] Opens { get { return Array.ConvertAll(bars, b => b.Opens); } }
		public PriceSeries[] Highs { get { return Array.ConvertAll(bars, b => b.Highs); } }
		public PriceSeries[] Lows { get { return Array.ConvertAll(bars, b => b.Lows); } }
		public PriceSeries[] Closes { get { return Array.ConvertAll(bars, b => b.Closes); } }
		public PriceSeries[] Volumes { get { return Array.ConvertAll(bars, b => b.Volumes); } }
		public TimeSeries[] Times { get { return Array.ConvertAll(bars, b => b.Times); } }

		public Instrument Instrument { get { return Host.Instrument; } }
		public double TickSize { get { return Instrument.MasterInstrument.TickSize; } }

	}

	/// <summary>Base of performance metrics; the host creates each subclass by reflection for a strategy's run.</summary>
	public abstract class PerformanceMetricBase { }
}
