/*
 * Checks DrametroPro's drawings, alerts and bar colours against the log lines and draw objects
 * that a Host records while running it over Trades.Wave data. Tests share one run, built once by
 * the Chart fixture with a 40-tick stop and a 1.5 target ratio, so no test may change that
 * script's settings. A test that needs other settings builds and runs a Host of its own. Bars are
 * found through the log lines that name them, and the gauge history is parsed from the log text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
using NinjaTrader.NinjaScript.Indicators;
using Xunit;

namespace Drametro.Tests
{
	/// <summary>
	/// IClassFixture makes xUnit build one Chart for the whole class and pass that same instance to
	/// every test, so the 3000-bar run happens once.
	/// </summary>
	public class DrametroProTests : IClassFixture<DrametroProTests.Chart>
	{
		/// <summary>One run behind the licence on the autopilot, with a stop of 40 ticks and a 1.5 target ratio.</summary>
		public class Chart
		{
			public readonly Host Host = new Host();
			public readonly DrametroPro Pro;
			public Chart()
			{
				Pro = Trades.Script<DrametroPro>(Host, p => { p.StopLoss = 40; p.StopLoss_To_Profit_Target_Ratio = 1.5; });
				Host.Run(Pro, Trades.Wave(3000));
			}

			/// <summary>The gauge's (bull, bear) percentages standing at the end of each bar that drew it.</summary>
			public SortedDictionary<int, (int bull, int bear)> Gauge()
			{
				// Assigning by bar overwrites, so when a bar logs the gauge more than once, its
				// last line wins.
				var gauge = new SortedDictionary<int, (int, int)>();
				foreach (string line in Host.Log.Where(l => l.Contains("TS_GAUGE_TOPRIGHT")))
				{
					Match m = Regex.Match(line, @"BULL\s+(\d+)%.*BEAR\s+(\d+)%");
					gauge[Trades.BarOf(line)] = (int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
				}
				return gauge;
			}
		}

		private readonly Chart chart;
		public DrametroProTests(Chart chart) { this.chart = chart; }

		private IEnumerable<int> BarsWith(string text)
		{
			return chart.Host.Log.Where(l => l.Contains(text)).Select(Trades.BarOf).Distinct();
		}

		[Fact]
		public void DivergenceDrawsItsLineWithTheGainingGroundPromptAndSound()
		{
			var bars = BarsWith("Gaining Ground").ToList();
			Assert.NotEmpty(bars);
			foreach (int n in bars)
			{
				var at = chart.Host.AtBar(n).ToList();
				// A bar counts as bearish unless some line on it mentions buyers, so the side is
				// taken from the prompt text itself.
				string side = at.Any(l => l.Contains("Buyers Gaining Ground")) ? "Bull" : "Bear";
				Assert.Contains(at, l => l.Contains("draw Line " + side));
				Assert.Contains(at, l => l.Contains(" sound "));
			}
		}

		[Fact]
		public void EntryConfirmationDrawsTargetAndStopLinesFromTheClose()
		{
			var bars = BarsWith("Entry Confirmed").ToList();
			Assert.NotEmpty(bars);
			const double tick = 0.25;
			foreach (int n in bars)
			{
				double close = chart.Pro.BarsArray[0].Closes.GetValueAt(n);
				var drawn = chart.Pro.DrawObjects.Values.Where(d => d.Tag.StartsWith(n + " ")).ToList();
				var target = drawn.OfType<Text>().Single(t => t.DisplayText.Trim() == "Target");
				// The side is read from where the Target text lies against the close: above means
				// long, below means short.
				int side = Math.Sign(target.Anchors[0].Price - close);
				Assert.Equal(close + side * 62 * tick, target.Anchors[0].Price);
				var lines = drawn.OfType<Line>().Select(l => l.Anchors[0].Price).ToList();
				Assert.Contains(close + side * 60 * tick, lines);
				Assert.Contains(close - side * 40 * tick, lines);
			}
		}

		[Fact]
		public void TrendStrengthGaugeSplitsFiveVotesBetweenBullAndBear()
		{
			var gauge = chart.Gauge().Values.Skip(1).ToList();   // the first is the empty placeholder
			Assert.True(gauge.Count > 10);
			// Each of the five votes is worth 20%, so both sides must be multiples of 20, and
			// together they never exceed 100.
			Assert.All(gauge, g => { Assert.Equal(0, g.bull % 20); Assert.Equal(0, g.bear % 20); Assert.InRange(g.bull + g.bear, 0, 100); });
			Assert.Contains(gauge, g => g.bull >= 80);
			Assert.Contains(gauge, g => g.bear >= 80);
		}

		[Fact]
		public void BarsTakeTheColourOfTheSideThatCanTrade()
		{
			var colours = chart.Pro.BarBrushes;
			Assert.Contains(colours.Values, b => b.ToString() == "Lime");
			Assert.Contains(colours.Values, b => b.ToString() == "Crimson");
			foreach (var bar in colours)
			{
				// Colouring is expected only from bar 100 on, and each bar's outline must match
				// its fill: dark green under lime, dark red under crimson.
				Assert.True(bar.Key >= 100);
				Assert.Equal(bar.Value.ToString() == "Lime" ? "DarkGreen" : "DarkRed", chart.Pro.CandleOutlineBrushes[bar.Key].ToString());
			}
		}

		[Fact]
		public void ExitAlertFiresWhenTheOppositeSideRisesThroughTheThreshold()
		{
			var gauge = chart.Gauge();
			var exits = BarsWith("04: Exit Longs").ToList();
			Assert.NotEmpty(exits);
			foreach (int n in exits)
			{
				Assert.True(gauge.ContainsKey(n), "the gauge changed on the alert's bar");
				// The previous gauge entry is the last one before the alert bar, so the check is a
				// cross: bear at 80 or more now, below 80 before.
				int before = gauge.Keys.Last(k => k < n);
				Assert.True(gauge[n].bear >= 80 && gauge[before].bear < 80);
			}
		}

		[Fact]
		public void ValidationWithBothLegsFiresOnTheLastLegAlone()
		{
			var host = new Host();
			// The dot-cross and dot-flip strategies are switched off so that only the last-leg
			// validation path can produce the confirmation prompt.
			host.Run(Trades.Script<DrametroPro>(host, p =>
			{
				p.UseValAsEntry_Opt2_TrendStrengthOnly = false;
				p.UseValAsEntry_Opt3_Both_LastLegWins = true;
				p.EnableDotCrossStrategy = false;
				p.EnableDotFlipS3 = false;
			}), Trades.Wave(3000));
			Assert.Contains(host.Log, l => l.Contains("Entry Confirmed — Surf the Momentum!"));
		}

		[Fact]
		public void ModeLabelShowsAFixedModeOrFollowsTheAutopilot()
		{
			// Collects the distinct upper-case words after "MODE: "; an autopilot run should show
			// several, while a run fixed to Track should show only TRACK.
			Func<Host, List<string>> modes = h => h.Log.Where(l => l.Contains("MODE: ")).Select(l => Regex.Match(l, "MODE: ([A-Z]+)").Groups[1].Value).Distinct().ToList();
			Assert.True(modes(chart.Host).Count > 1);

			var host = new Host();
			host.Run(Trades.Script<DrametroPro>(host, p => p.SelectedMode = TradingMode.Track), Trades.Wave(2500));
			Assert.Equal(new[] { "TRACK" }, modes(host));
		}
	}
}
