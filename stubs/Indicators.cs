// Stand-in for the platform's indicator base and the built-in indicators that src/ calls (the platform
// is a host program, not rebuilt here). Each built-in computes its textbook formula over its input.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript.Indicators;

namespace NinjaTrader.NinjaScript
{
	public abstract partial class NinjaScriptBase
	{
		internal virtual void Sync(int upTo) { }

		/// <summary>Creates a hosted indicator on an input, or returns the one made with the same arguments.</summary>
		internal T Hosted<T>(ISeries<double> input, string args, Action<T> set) where T : Indicator, new()
		{
			var key = Tuple.Create((object)input, typeof(T).Name + "(" + args + ")");
			object found;
			if (!hosted.TryGetValue(key, out found))
			{
				var ind = new T();
				ind.Host = Host;
				ind.bars = new[] { Indicator.BarsOf(input) };
				ind.input = input;
				ind.SetState(State.SetDefaults);
				set(ind);
				ind.SetState(State.Configure);
				ind.SetState(State.DataLoaded);
				hosted[key] = found = ind;
			}
			return (T)found;
		}
		internal readonly Dictionary<Tuple<object, string>, object> hosted = new Dictionary<Tuple<object, string>, object>();

		public Stochastics Stochastics(ISeries<double> input, int periodD, int periodK, int smooth)
		{ return Hosted<Stochastics>(input, periodD + "," + periodK + "," + smooth, i => { i.PeriodD = periodD; i.PeriodK = periodK; i.Smooth = smooth; }); }
		public RSI RSI(ISeries<double> input, int period, int smooth)
		{ return Hosted<RSI>(input, period + "," + smooth, i => { i.Period = period; i.Smooth = smooth; }); }
		public MACD MACD(ISeries<double> input, int fast, int slow, int smooth)
		{ return Hosted<MACD>(input, fast + "," + slow + "," + smooth, i => { i.Fast = fast; i.Slow = slow; i.Smooth = smooth; }); }
		public EMA EMA(int period) { return EMA(bars[0].Closes, period); }
		public EMA EMA(ISeries<double> input, int period) { return Hosted<EMA>(input, period.ToString(), i => i.Period = period); }
		public SMA SMA(ISeries<double> input, int period) { return Hosted<SMA>(input, period.ToString(), i => i.Period = period); }
		public StdDev StdDev(int period) { return StdDev(bars[0].Closes, period); }
		public StdDev StdDev(ISeries<double> input, int period) { return Hosted<StdDev>(input, period.ToString(), i => i.Period = period); }
		public ATR ATR(int period) { return Hosted<ATR>(bars[0].Closes, period.ToString(), i => i.Period = period); }
		public ADX ADX(int period) { return ADX(bars[0].Closes, period); }
		public ADX ADX(ISeries<double> input, int period) { return Hosted<ADX>(input, period.ToString(), i => i.Period = period); }
		public LinReg LinReg(int period) { return LinReg(bars[0].Closes, period); }
		public LinReg LinReg(ISeries<double> input, int period) { return Hosted<LinReg>(input, period.ToString(), i => i.Period = period); }
		public LinRegSlope LinRegSlope(ISeries<double> input, int period) { return Hosted<LinRegSlope>(input, period.ToString(), i => i.Period = period); }

		public bool CrossAbove(ISeries<double> a, double b, int lookBackPeriod) { return Cross(a, n => b, lookBackPeriod, 1); }
		public bool CrossAbove(ISeries<double> a, ISeries<double> b, int lookBackPeriod) { return Cross(a, n => b[n], lookBackPeriod, 1); }
		public bool CrossBelow(ISeries<double> a, double b, int lookBackPeriod) { return Cross(a, n => b, lookBackPeriod, -1); }
		public bool CrossBelow(ISeries<double> a, ISeries<double> b, int lookBackPeriod) { return Cross(a, n => b[n], lookBackPeriod, -1); }

		// A cross within the last lookBackPeriod bars: a was at or on the other side of b, and now is beyond it.
		private bool Cross(ISeries<double> a, Func<int, double> b, int lookBackPeriod, int side)
		{
			for (int n = 0; n < lookBackPeriod; n++)
			{
				if (CurrentBar - n < 1) return false;
				if (side * (a[n] - b(n)) > 0 && side * (a[n + 1] - b(n + 1)) <= 0) return true;
			}
			return false;
		}

		public int HighestBar(ISeries<double> series, int period) { return ExtremeBar(series, period, 1); }
		public int LowestBar(ISeries<double> series, int period) { return ExtremeBar(series, period, -1); }

		// Bars ago of the highest (side 1) or lowest (side -1) value over period bars; the most recent wins ties.
		private int ExtremeBar(ISeries<double> series, int period, int side)
		{
			int best = 0;
			for (int n = 1; n < period && n < series.Count; n++)
				if (side * (series[n] - series[best]) > 0) best = n;
			return best;
		}
	}
}

namespace NinjaTrader.NinjaScript.Indicators
{
	/// <summary>Indicator base. A hosted indicator computes each bar of its input's series when first read.</summary>
	public partial class Indicator : NinjaScriptBase, ISeries<double>
	{
		internal ISeries<double> input;
		private readonly List<Series<double>> plots = new List<Series<double>>();
		private int computed = -1;
		private bool computing;

		public ISeries<double> Input { get { return input ?? bars[bip].Closes; } }
		public Series<double>[] Values { get { return plots.ToArray(); } }
		public Series<double> Value { get { return plots[0]; } }

		internal readonly List<string> PlotNames = new List<string>();

		protected void AddPlot(Brush brush, string name) { plots.Add(new Series<double>(this)); PlotNames.Add(name); }

		internal static Bars BarsOf(ISeries<double> series)
		{
			var price = series as PriceSeries;
			return price != null ? price.Bars : ((Indicator)series).bars[0];
		}

		public double this[int barsAgo] { get { return Value[barsAgo]; } }
		public int Count { get { return bars[0].Count; } }
		public double GetValueAt(int barIndex) { return Value.GetValueAt(barIndex); }

		internal override void Sync(int upTo)
		{
			if (input == null || computing) return;
			computing = true;
			Bars b = bars[0];
			int saved = b.cursor;
			try
			{
				for (int i = computed + 1; i <= upTo && i < b.Count; i++)
				{
					b.cursor = i;
					OnBarUpdate();
					computed = i;
				}
			}
			finally { b.cursor = saved; computing = false; }
		}
	}

	/// <summary>The formulas the built-in indicators share.</summary>
	internal static class Calc
	{
		// Average of the last period values (fewer on the first bars).
		internal static double Average(ISeries<double> s, int period, int currentBar)
		{
			int n = Math.Min(period, currentBar + 1);
			double sum = 0;
			for (int i = 0; i < n; i++) sum += s[i];
			return sum / n;
		}

		// One step of an exponential average with smoothing 2 / (1 + period).
		internal static double Next(double value, double previous, int period)
		{
			double k = 2.0 / (1 + period);
			return k * value + (1 - k) * previous;
		}

		// True range of the current bar (its high-low range on the first bar).
		internal static double TrueRange(Indicator i)
		{
			if (i.CurrentBar == 0) return i.High[0] - i.Low[0];
			return Math.Max(i.High[0] - i.Low[0], Math.Max(Math.Abs(i.High[0] - i.Close[1]), Math.Abs(i.Low[0] - i.Close[1])));
		}

		// Fits y over x = 0 (oldest) .. n-1 (current bar); returns the slope per bar and the fitted current value.
		internal static void Fit(ISeries<double> s, int period, int currentBar, out double slope, out double end)
		{
			int n = Math.Min(period, currentBar + 1);
			double sx = 0, sy = 0, sxx = 0, sxy = 0;
			for (int i = 0; i < n; i++)
			{
				double x = n - 1 - i, y = s[i];
				sx += x; sy += y; sxx += x * x; sxy += x * y;
			}
			double den = n * sxx - sx * sx;
			slope = den == 0 ? 0 : (n * sxy - sx * sy) / den;
			end = (sy - slope * sx) / n + slope * (n - 1);
		}
	}

	/// <summary>Simple moving average over the last Period values (fewer on the first bars).</summary>
	public class SMA : Indicator
	{
		public int Period { get; set; }
		protected override void OnStateChange() { if (State == State.SetDefaults) AddPlot(Brushes.Goldenrod, "SMA"); }
		protected override void OnBarUpdate() { Value[0] = Calc.Average(Input, Period, CurrentBar); }
	}

	/// <summary>Exponential moving average, smoothing 2 / (1 + Period), seeded with the first value.</summary>
	public class EMA : Indicator
	{
		public int Period { get; set; }
		protected override void OnStateChange() { if (State == State.SetDefaults) AddPlot(Brushes.Goldenrod, "EMA"); }
		protected override void OnBarUpdate() { Value[0] = Calc.Next(Input[0], CurrentBar == 0 ? Input[0] : Value[1], Period); }
	}

	/// <summary>Population standard deviation over the last Period values.</summary>
	public class StdDev : Indicator
	{
		public int Period { get; set; }
		protected override void OnStateChange() { if (State == State.SetDefaults) AddPlot(Brushes.DarkCyan, "StdDev"); }
		protected override void OnBarUpdate()
		{
			int n = Math.Min(Period, CurrentBar + 1);
			double mean = Calc.Average(Input, Period, CurrentBar), sum = 0;
			for (int i = 0; i < n; i++) sum += (Input[i] - mean) * (Input[i] - mean);
			Value[0] = Math.Sqrt(sum / n);
		}
	}

	/// <summary>Average true range with Wilder's smoothing.</summary>
	public class ATR : Indicator
	{
		public int Period { get; set; }
		protected override void OnStateChange() { if (State == State.SetDefaults) AddPlot(Brushes.DarkCyan, "ATR"); }
		protected override void OnBarUpdate()
		{
			double tr = Calc.TrueRange(this);
			int n = Math.Min(CurrentBar + 1, Period);
			Value[0] = CurrentBar == 0 ? tr : ((n - 1) * Value[1] + tr) / n;
		}
	}

	/// <summary>Stochastics: fast %K over PeriodK bars' high-low range, K its Smooth-bar average, D K's PeriodD-bar average.</summary>
	public class Stochastics : Indicator
	{
		public int PeriodD { get; set; }
		public int PeriodK { get; set; }
		public int Smooth { get; set; }
		private Series<double> fastK;
		public Series<double> D { get { return Values[0]; } }
		public Series<double> K { get { return Values[1]; } }

		protected override void OnStateChange()
		{
			if (State == State.SetDefaults) { AddPlot(Brushes.DodgerBlue, "D"); AddPlot(Brushes.Goldenrod, "K"); }
			else if (State == State.DataLoaded) fastK = new Series<double>(this);
		}

		protected override void OnBarUpdate()
		{
			double hh = High[0], ll = Low[0];
			for (int i = 1; i < PeriodK && i <= CurrentBar; i++) { hh = Math.Max(hh, High[i]); ll = Math.Min(ll, Low[i]); }
			double range = hh - ll;
			fastK[0] = range == 0 ? (CurrentBar == 0 ? 50 : fastK[1]) : Math.Min(100, Math.Max(0, 100 * (Input[0] - ll) / range));
			K[0] = Calc.Average(fastK, Smooth, CurrentBar);
			D[0] = Calc.Average(K, PeriodD, CurrentBar);
		}
	}

	/// <summary>Wilder's relative strength index; Avg is its Smooth-bar EMA.</summary>
	public class RSI : Indicator
	{
		public int Period { get; set; }
		public int Smooth { get; set; }
		private double avgUp, avgDown;
		public Series<double> Avg { get { return Values[1]; } }

		protected override void OnStateChange() { if (State == State.SetDefaults) { AddPlot(Brushes.DodgerBlue, "RSI"); AddPlot(Brushes.Goldenrod, "Avg"); } }

		protected override void OnBarUpdate()
		{
			if (CurrentBar == 0) { Value[0] = 50; Avg[0] = 50; return; }
			double up = Math.Max(0, Input[0] - Input[1]), down = Math.Max(0, Input[1] - Input[0]);
			int n = Math.Min(CurrentBar, Period);
			avgUp = ((n - 1) * avgUp + up) / n;
			avgDown = ((n - 1) * avgDown + down) / n;
			Value[0] = avgDown == 0 ? (avgUp == 0 ? 50 : 100) : 100 - 100 / (1 + avgUp / avgDown);
			Avg[0] = Calc.Next(Value[0], Avg[1], Smooth);
		}
	}

	/// <summary>MACD: fast EMA less slow EMA; Avg its Smooth-bar EMA; Diff the two's difference.</summary>
	public class MACD : Indicator
	{
		public int Fast { get; set; }
		public int Slow { get; set; }
		public int Smooth { get; set; }
		private double fastEma, slowEma;
		public Series<double> Avg { get { return Values[1]; } }
		public Series<double> Diff { get { return Values[2]; } }

		protected override void OnStateChange()
		{
			if (State == State.SetDefaults) { AddPlot(Brushes.DarkCyan, "Macd"); AddPlot(Brushes.Crimson, "Avg"); AddPlot(Brushes.DodgerBlue, "Diff"); }
		}

		protected override void OnBarUpdate()
		{
			fastEma = CurrentBar == 0 ? Input[0] : Calc.Next(Input[0], fastEma, Fast);
			slowEma = CurrentBar == 0 ? Input[0] : Calc.Next(Input[0], slowEma, Slow);
			Value[0] = fastEma - slowEma;
			Avg[0] = CurrentBar == 0 ? Value[0] : Calc.Next(Value[0], Avg[1], Smooth);
			Diff[0] = Value[0] - Avg[0];
		}
	}

	/// <summary>Wilder's average directional index over the bars' high, low and close.</summary>
	public class ADX : Indicator
	{
		public int Period { get; set; }
		private double sumTr, sumDmPlus, sumDmMinus;

		protected override void OnStateChange() { if (State == State.SetDefaults) AddPlot(Brushes.DarkCyan, "ADX"); }

		protected override void OnBarUpdate()
		{
			double tr = Calc.TrueRange(this);
			double dmPlus = 0, dmMinus = 0;
			if (CurrentBar > 0)
			{
				double upMove = High[0] - High[1], downMove = Low[1] - Low[0];
				dmPlus = upMove > downMove && upMove > 0 ? upMove : 0;
				dmMinus = downMove > upMove && downMove > 0 ? downMove : 0;
			}
			if (CurrentBar < Period) { sumTr += tr; sumDmPlus += dmPlus; sumDmMinus += dmMinus; }
			else
			{
				sumTr = sumTr - sumTr / Period + tr;
				sumDmPlus = sumDmPlus - sumDmPlus / Period + dmPlus;
				sumDmMinus = sumDmMinus - sumDmMinus / Period + dmMinus;
			}
			double diPlus = sumTr == 0 ? 0 : 100 * sumDmPlus / sumTr;
			double diMinus = sumTr == 0 ? 0 : 100 * sumDmMinus / sumTr;
			double dx = diPlus + diMinus == 0 ? 0 : 100 * Math.Abs(diPlus - diMinus) / (diPlus + diMinus);
			Value[0] = CurrentBar == 0 ? dx : ((Period - 1) * Value[1] + dx) / Period;
		}
	}

	/// <summary>Least-squares line over the last Period values: its value at the current bar.</summary>
	public class LinReg : Indicator
	{
		public int Period { get; set; }
		protected override void OnStateChange() { if (State == State.SetDefaults) AddPlot(Brushes.Goldenrod, "LinReg"); }
		protected override void OnBarUpdate() { double slope, end; Calc.Fit(Input, Period, CurrentBar, out slope, out end); Value[0] = end; }
	}

	/// <summary>Slope per bar of the least-squares line over the last Period values.</summary>
	public class LinRegSlope : Indicator
	{
		public int Period { get; set; }
		protected override void OnStateChange() { if (State == State.SetDefaults) AddPlot(Brushes.Goldenrod, "LinRegSlope"); }
		protected override void OnBarUpdate() { double slope, end; Calc.Fit(Input, Period, CurrentBar, out slope, out end); Value[0] = slope; }
	}
}
