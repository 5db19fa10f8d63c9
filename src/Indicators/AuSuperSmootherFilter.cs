#region Using declarations
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript;
using System.Windows.Media;
#endregion

namespace NinjaTrader.NinjaScript.Indicators
{
	/// <summary>
	/// Two-pole super smoother of the input. SuperSmoother is a line on the price scale; Trend is +1
	/// while it rises, -1 while it falls and 0 while it is unchanged, so callers can test its sign or
	/// cross it over 0.
	/// </summary>
	public class AuSuperSmootherFilter : Indicator
	{
		private double c1, c2, c3;

		protected override void OnStateChange()
		{
			if (State == State.SetDefaults)
			{
				Name = "AuSuperSmootherFilter";
				Description = @"Two-pole super smoother with its trend direction.";
				Calculate = Calculate.OnBarClose;
				IsOverlay = true;
				Poles = 2;
				Period = 10;
				AddPlot(Brushes.Goldenrod, "SuperSmoother");
				AddPlot(Brushes.Transparent, "Trend");
			}
			else if (State == State.DataLoaded)
			{
				// Coefficients of the two-pole filter whose critical period is Period bars.
				double a1 = Math.Exp(-Math.Sqrt(2) * Math.PI / Period);
				c2 = 2 * a1 * Math.Cos(Math.Sqrt(2) * Math.PI / Period);
				c3 = -a1 * a1;
				c1 = 1 - c2 - c3;
			}
		}

		protected override void OnBarUpdate()
		{
			// The first two bars seed the filter with the input itself.
			if (CurrentBar < 2)
			{
				SuperSmoother[0] = Input[0];
				Trend[0] = 0;
				return;
			}

			SuperSmoother[0] = c1 * (Input[0] + Input[1]) / 2 + c2 * SuperSmoother[1] + c3 * SuperSmoother[2];
			Trend[0] = Math.Sign(SuperSmoother[0] - SuperSmoother[1]);
		}

		#region Properties
		[NinjaScriptProperty]
		[Range(2, 2)]
		[Display(Name = "Poles", Description = "Number of poles (the two-pole filter)", Order = 1, GroupName = "Parameters")]
		public int Poles { get; set; }

		[NinjaScriptProperty]
		[Range(2, int.MaxValue)]
		[Display(Name = "Period", Description = "Critical period in bars", Order = 2, GroupName = "Parameters")]
		public int Period { get; set; }

		[Browsable(false)]
		[XmlIgnore]
		public Series<double> SuperSmoother { get { return Values[0]; } }

		[Browsable(false)]
		[XmlIgnore]
		public Series<double> Trend { get { return Values[1]; } }
		#endregion
	}
}

#region NinjaScript generated code. Neither change nor remove.

namespace NinjaTrader.NinjaScript.Indicators
{
	public partial class Indicator
	{
		public AuSuperSmootherFilter AuSuperSmootherFilter(ISeries<double> input, int poles, int period)
		{
			return Hosted<AuSuperSmootherFilter>(input, poles + "," + period, i => { i.Poles = poles; i.Period = period; });
		}
	}
}

namespace NinjaTrader.NinjaScript.Strategies
{
	public partial class Strategy
	{
		public Indicators.AuSuperSmootherFilter AuSuperSmootherFilter(ISeries<double> input, int poles, int period)
		{
			return Hosted<Indicators.AuSuperSmootherFilter>(input, poles + "," + period, i => { i.Poles = poles; i.Period = period; });
		}
	}
}

#endregion
