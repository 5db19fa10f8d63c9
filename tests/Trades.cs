using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NinjaTrader.NinjaScript;

namespace Drametro.Tests
{
	/// <summary>Trades made in the tests: a price path, one trade every few seconds.</summary>
	internal static class Trades
	{
		/// <summary>One trade per price step, spaced by seconds, each of the given volume.</summary>
		public static List<TradeTick> Path(DateTime start, IEnumerable<double> prices, double volume, double seconds)
		{
			var trades = new List<TradeTick>();
			DateTime t = start;
			foreach (double p in prices) { trades.Add(new TradeTick(t, p, volume)); t = t.AddSeconds(seconds); }
			return trades;
		}

		/// <summary>A straight run of n trades from a price by a step per trade.</summary>
		public static IEnumerable<double> Run(double from, double step, int n)
		{
			for (int i = 0; i < n; i++) yield return from + step * i;
		}

		/// <summary>A choppy wave from 4500, a quarter-point tick, one 50-lot trade every 6 seconds from 06:30:
		/// ten trades a 500-volume bar, so the five series all pass 100 bars within the run.</summary>
		public static List<TradeTick> Wave(int count, int seed = 1, double period = 25, DateTime? start = null)
		{
			var random = new Random(seed);
			var prices = new List<double>();
			double p = 4500;
			for (int i = 0; i < count; i++)
			{
				double drift = Math.Sin(i / period) * 0.6 + Math.Sin(i / 7.0) * 0.3;
				p += Math.Round((drift + (random.NextDouble() - 0.5) * 1.2) * 4) / 4;
				prices.Add(p);
			}
			var trades = Path(start ?? new DateTime(2024, 3, 4, 6, 30, 0), prices, 50, 6);
			// A session runs 06:30 to 13:00; the next trades go on at 06:30 the next day.
			TimeSpan shift = TimeSpan.Zero;
			for (int i = 0; i < trades.Count; i++)
			{
				DateTime t = trades[i].Time + shift;
				if (t.TimeOfDay > new TimeSpan(13, 0, 0)) { shift += t.Date.AddDays(1).AddHours(6.5) - t; t = t.Date.AddDays(1).AddHours(6.5); }
				trades[i] = new TradeTick(t, trades[i].Price, trades[i].Volume);
			}
			return trades;
		}

		/// <summary>The log lines of bar n of the primary series.</summary>
		public static IEnumerable<string> AtBar(this Host host, int n)
		{
			return host.Log.Where(l => l.Contains("[0] #" + n + " "));
		}

		public static int BarOf(string line)
		{
			return int.Parse(Regex.Match(line, @"\[0\] #(\d+) ").Groups[1].Value);
		}

		public static T Script<T>(Host host, Action<T> set = null) where T : NinjaScriptBase, new()
		{
			var script = new T();
			host.SetDefaults(script);
			if (set != null) set(script);
			return script;
		}
	}
}
