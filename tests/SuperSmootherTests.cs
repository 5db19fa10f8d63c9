using System;
using System.Linq;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Indicators;
using Xunit;

namespace Drametro.Tests
{
	public class SuperSmootherTests
	{
		[Fact]
		public void FollowsRisingThenFallingPricesWithTheirTrend()
		{
			var host = new Host();
			var ss = Trades.Script<AuSuperSmootherFilter>(host, s => s.Period = 9);
			// 40 rising then 40 falling 500-volume bars, one trade a bar.
			var prices = Trades.Run(4000, 1, 40).Concat(Trades.Run(4039, -1, 40));
			var trades = Trades.Path(new DateTime(2024, 3, 4, 9, 0, 0), prices, 500, 30);
			double[] smooth = new double[80], trend = new double[80];
			int bar = 0;
			host.Output = line => { if (line.Contains("SuperSmoother=")) { smooth[bar] = ss.SuperSmoother[0]; trend[bar] = ss.Trend[0]; bar++; } };

			host.Run(ss, trades);

			Assert.Equal(80, bar);
			Assert.All(Enumerable.Range(10, 30), i => Assert.Equal(1, trend[i]));
			Assert.All(Enumerable.Range(50, 30), i => Assert.Equal(-1, trend[i]));
			// It lags a steady trend by a few bars and stays on the price scale.
			Assert.InRange(4039 - smooth[39], 0, 6);
			Assert.InRange(smooth[79] - 4000, 0, 6);
		}
	}
}
