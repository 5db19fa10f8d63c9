using System;
using System.Collections.Generic;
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

		public static T Script<T>(Host host, Action<T> set = null) where T : NinjaScriptBase, new()
		{
			var script = new T();
			host.SetDefaults(script);
			if (set != null) set(script);
			return script;
		}
	}
}
