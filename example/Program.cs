// The start: does the platform's part for one script over a trade file and prints what it does.
// Usage: <ScriptName> <trades.csv> [--primary Minute:N|Volume:N] [--tick-size X] [--point-value X]
//        [--realtime-from "yyyy-MM-dd HH:mm:ss"] [Property=Value ...]
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Reflection;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Strategies;

public static class Program
{
	/// <summary>
	/// Exit codes: 2 for a usage or argument error, 1 when the script refuses its licence, 0 after
	/// a run.
	/// </summary>
	public static int Main(string[] args)
	{
		if (args.Length < 2)
		{
			Console.Error.WriteLine("usage: <ScriptName> <trades.csv> [--primary Minute:N|Volume:N] [--tick-size X] [--point-value X] [--realtime-from \"yyyy-MM-dd HH:mm:ss\"] [Property=Value ...]");
			return 2;
		}
		// Matches the simple class name among non-abstract NinjaScriptBase subclasses in
		// NinjaScriptBase's assembly; if two namespaces hold the same name, the first type found
		// wins.
		Type type = typeof(NinjaScriptBase).Assembly.GetTypes()
			.FirstOrDefault(t => t.Name == args[0] && t.IsSubclassOf(typeof(NinjaScriptBase)) && !t.IsAbstract);
		if (type == null) { Console.Error.WriteLine("no script named " + args[0]); return 2; }

		// The platform creates the script by its class name; a refused licence stops it here.
		var script = (NinjaScriptBase)Activator.CreateInstance(type);
		if (script.LicenseRefusal != null)
		{
			Console.WriteLine(args[0] + ": " + script.LicenseRefusal);
			return 1;
		}

		var host = new Host { Output = Console.WriteLine };
		// Must precede the option loop: State.SetDefaults assigns each property's default, so
		// Property=Value arguments read afterwards override them, e.g. Period=14 replaces
		// AuSuperSmootherFilter's default of 10.
		host.SetDefaults(script);
		double tickSize = 0.25, pointValue = 50;
		try
		{
			// Options start after the script name and trade file; an option that takes a value
			// consumes the next argument with ++i, so one given last without its value throws
			// IndexOutOfRangeException, reported as a usage error.
			for (int i = 2; i < args.Length; i++)
			{
				// Property=Value splits at the first '=', so X=a=b gives property X the text a=b.
				string arg = args[i];
				if (arg == "--primary") host.Primary = Period(args[++i]);
				else if (arg == "--tick-size") tickSize = double.Parse(args[++i], CultureInfo.InvariantCulture);
				else if (arg == "--point-value") pointValue = double.Parse(args[++i], CultureInfo.InvariantCulture);
				else if (arg == "--realtime-from") host.RealtimeFrom = DateTime.ParseExact(args[++i], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
				else if (arg.Contains("=")) Set(script, arg.Substring(0, arg.IndexOf('=')), arg.Substring(arg.IndexOf('=') + 1));
				else throw new ArgumentException("unknown option " + arg);
			}
		}
		catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is NotSupportedException)
		{
			Console.Error.WriteLine(e.Message);
			return 2;
		}
		host.Instrument = new NinjaTrader.Cbi.Instrument(tickSize, pointValue);

		host.Run(script, Host.ReadTrades(args[1]));

		var strategy = script as Strategy;
		if (strategy != null)
		{
			var trades = strategy.SystemPerformance.AllTrades;
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: {1} trades, net profit {2:0.00}; metrics: {3}", args[0], trades.Count,
				trades.TradesPerformance.Currency.CumProfit, string.Join(", ", host.Metrics.Select(m => m.GetType().Name))));
		}
		return 0;
	}

	private static BarsPeriod Period(string text)
	{
		string[] parts = text.Split(':');
		if (parts.Length != 2) throw new ArgumentException("--primary takes Minute:N or Volume:N");
		// Minute:5 gives five-minute bars and Volume:500 gives 500-volume bars; the type name is
		// case-sensitive, and an unknown name or a non-numeric count throws ArgumentException or
		// FormatException, both caught as usage errors.
		return new BarsPeriod { BarsPeriodType = (BarsPeriodType)Enum.Parse(typeof(BarsPeriodType), parts[0]), Value = int.Parse(parts[1]) };
	}

	// Sets a property through its TypeConverter, as the property grid does, and checks its [Range].
	private static void Set(NinjaScriptBase script, string name, string text)
	{
		PropertyInfo property = script.GetType().GetProperty(name);
		if (property == null || !property.CanWrite) throw new ArgumentException("unknown property " + name);
		object value;
		// Any converter failure, including a type with no conversion from string, becomes an
		// ArgumentException so Main's filter reports it as a usage error.
		try { value = TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(text); }
		catch (Exception) { throw new ArgumentException(string.Format("{0}: '{1}' is not a {2}", name, text, property.PropertyType.Name)); }
		var range = property.GetCustomAttribute<RangeAttribute>();
		// Poles carries [Range(2, 2)], so Poles=3 is refused here before the script sees it.
		if (range != null && !range.IsValid(value))
			throw new ArgumentException(string.Format("{0}: {1} is out of range [{2}, {3}]", name, text, range.Minimum, range.Maximum));
		property.SetValue(script, value);
	}
}
