/*
 * Runs the program's entry point with console output and error captured, then checks its exit code
 * and messages: 2 for an unknown property or an out-of-range value, and 1 for a script that is
 * refused by its licence before any bar is run.
 */
using System;
using System.IO;
using Xunit;

namespace Drametro.Tests
{
	/// <summary>
	/// The console writers are shared by the whole process, so tests that swap them share this
	/// collection, and xUnit runs them one at a time.
	/// </summary>
	[Collection("console")]
	public class StartTests
	{
		internal static (int code, string output) Start(params string[] args)
		{
			var outWriter = new StringWriter();
			var errWriter = new StringWriter();
			TextWriter oldOut = Console.Out, oldErr = Console.Error;
			Console.SetOut(outWriter);
			Console.SetError(errWriter);
			// The tuple is evaluated left to right, so Main finishes before either writer is read;
			// the finally block restores the console even if Main throws.
			try { return (Program.Main(args), outWriter.ToString() + errWriter.ToString()); }
			finally { Console.SetOut(oldOut); Console.SetError(oldErr); }
		}

		internal static string Sample { get { return Path.Combine(AppContext.BaseDirectory, "trades.csv"); } }

		[Fact]
		public void RejectsAnUnknownPropertyAndAnOutOfRangeValue()
		{
			var unknown = Start("AuSuperSmootherFilter", Sample, "Lenght=9");
			Assert.Equal(2, unknown.code);
			Assert.Contains("unknown property Lenght", unknown.output);

			var range = Start("AuSuperSmootherFilter", Sample, "Period=1");
			Assert.Equal(2, range.code);
			Assert.Contains("Period: 1 is out of range", range.output);
		}

		[Fact]
		public void ALicensedScriptIsRefusedAndNotRun()
		{
			var refused = Start("DrametroPro", Sample);
			Assert.Equal(1, refused.code);
			Assert.Contains("licence refused: vendor ExampleVendor, product DrametroPro, www.vendor.example, sales@vendor.example", refused.output);
			// Bar log lines carry "#" and the bar number, so no "#" means no bar was processed.
			Assert.DoesNotContain("#", refused.output);
		}
	}
}
