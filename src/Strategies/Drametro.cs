/*
 * Declares four public enums for strategy settings. Two are validation-mode enums with the members
 * TrendStrength, Momentum and Both, and two are trading-profile enums with Autopilot, Track,
 * Sport, Comfort and Eco. Each member carries a Display attribute with a label, a sort order and a
 * description. The members match the indicator's ValidationMode and TradingMode in name and order.
 */
#region Using declarations
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript.Indicators;
#endregion

namespace NinjaTrader.NinjaScript.Strategies
{
	/// <summary>
	/// Values are 0 to 2 in declaration order, the same as ValidationMode, so a cast such as
	/// (ValidationMode)ValidationBotMode.Both yields ValidationMode.Both; distinct enum types need
	/// that explicit cast.
	/// </summary>
	public enum ValidationBotMode
	{
		/// <summary>
		/// <para>TrendStrength</para> 
		/// </summary>
		[Display(Name="Trend Strength", Order = 0, Description="Validates that price remains above/below the SuperTrend line [recommended]")]
		TrendStrength,
		/// <summary>
		/// <para>Momentum</para> 
		/// </summary>
		[Display(Name="Momentum", Order = 1, Description="Validates that price continues in the trade direction")]
		Momentum,
		/// <summary>
		/// <para>Both</para> 
		/// </summary>
		[Display(Name="Both", Order = 2, Description="Validates both trend strength and momentum [most conservative]")]
		Both
	}

	/// <summary>
	/// Values run 0 to 4 as in TradingMode, so TradingBotMode.Comfort is 3, and casting it to
	/// TradingMode gives Comfort.
	/// </summary>
	public enum TradingBotMode
	{
		/// <summary>
		/// <para>Autopilot</para> 
		/// </summary>
		[Display(Name="Autopilot", Order = 0, Description="Optimized for highfrequency")]
		Autopilot,
		/// <summary>
		/// <para>Track</para> 
		/// </summary>
		[Display(Name="Track", Order = 1, Description="Optimized for trending markets (higher profit potential)")]
		Track,
		/// <summary>
		/// <para>Sport</para> 
		/// </summary>
		[Display(Name="Sport", Order = 2, Description="Balanced performance for different market conditions")]
		Sport,
		/// <summary>
		/// <para>Comfort</para> 
		/// </summary>
		[Display(Name="Comfort", Order = 3, Description="Conservative profile with stronger filtering")]
		Comfort,
		/// <summary>
		/// <para>Eco</para> 
		/// </summary>
		[Display(Name="Eco", Order = 4, Description="Ultra-Conservative profile for maximum noise protection")]
		Eco
	}

	/// <summary>
	/// Same names, values and Display text as ValidationBotMode, but a separate type, so one cannot
	/// be assigned to the other without a cast.
	/// </summary>
	public enum ValidationBotOptimizerMode
	{
		/// <summary>
		/// <para>TrendStrength</para> 
		/// </summary>
		[Display(Name="Trend Strength", Order = 0, Description="Validates that price remains above/below the SuperTrend line [recommended]")]
		TrendStrength,
		/// <summary>
		/// <para>Momentum</para> 
		/// </summary>
		[Display(Name="Momentum", Order = 1, Description="Validates that price continues in the trade direction")]
		Momentum,
		/// <summary>
		/// <para>Both</para> 
		/// </summary>
		[Display(Name="Both", Order = 2, Description="Validates both trend strength and momentum [most conservative]")]
		Both
	}

	/// <summary>
	/// Mirrors TradingBotMode member for member with values 0 to 4; only the descriptions differ,
	/// each opening with its mode number, which is Order plus one.
	/// </summary>
	public enum TradingBotOptimizerMode
	{
		/// <summary>
		/// <para>Autopilot</para> 
		/// </summary>
		[Display(Name="Autopilot", Order = 0, Description="Mode #1: Optimized for high trading frequency")]
		Autopilot,
		/// <summary>
		/// <para>Track</para> 
		/// </summary>
		[Display(Name="Track", Order = 1, Description="Mode #2: Optimized for trending markets (higher profit potential)")]
		Track,
		/// <summary>
		/// <para>Sport</para> 
		/// </summary>
		[Display(Name="Sport", Order = 2, Description="Mode #3: Balanced performance for different market conditions")]
		Sport,
		/// <summary>
		/// <para>Comfort</para> 
		/// </summary>
		[Display(Name="Comfort", Order = 3, Description="Mode #4: Conservative profile with stronger filtering")]
		Comfort,
		/// <summary>
		/// <para>Eco</para> 
		/// </summary>
		[Display(Name="Eco", Order = 4, Description="Mode #5: Ultra-Conservative profile for maximum noise protection")]
		Eco
	}
}
