/*
 * Declares two public enums for the indicator's settings. The first chooses how a trade is
 * validated and the second chooses a trading profile. Each member carries a Display attribute
 * giving a label, a sort order and a description.
 */
#region Using declarations
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript.DrawingTools;
#endregion

namespace NinjaTrader.NinjaScript.Indicators
{
	#region enums
    /// <summary>
    /// Members take the implicit values 0 to 2 in declaration order, which matches each Display
    /// Order.
    /// </summary>
    public enum ValidationMode
    {
        [Display(Name="Trend Strength", Order = 0, Description="Validates that price remains above/below the SuperTrend line [recommended]")]
		TrendStrength,
		
		[Display(Name="Momentum", Order = 1, Description="Validates that price continues in the trade direction")]
		Momentum,

		[Display(Name="Both", Order = 2, Description="Validates both trend strength and momentum [most conservative]")]
		Both
	}
	
	/// <summary>
	/// Values run 0 to 4 in declaration order, matching the Order numbers, so reordering members
	/// changes both.
	/// </summary>
	public enum TradingMode
    {
        [Display(Name="Autopilot", Order = 0, Description="Optimized for high trading frequency")]
        Autopilot,
		
		[Display(Name="Track", Order = 1, Description="Optimized for trending markets (higher profit potential)")]
        Track,
		
		[Display(Name="Sport", Order = 2, Description="Balanced performance for different market conditions")]
		Sport,
		
		[Display(Name="Comfort", Order = 3, Description="Conservative profile with stronger filtering")]
        Comfort,
		
		[Display(Name="Eco", Order = 4, Description="Ultra-conservative profile with maximum noise protection")]
        Eco
	}
	#endregion
}
