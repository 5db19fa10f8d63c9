using System.ComponentModel;
using NinjaTrader.Core;

#region ChartMarkerSizeType

namespace NinjaTrader.NinjaScript.DrawingTools
{
	/// <summary>
	/// Values are ordered smallest to largest, so any code that compares or steps through sizes by
	/// their underlying integer depends on this order.
	/// </summary>
	[TypeConverter(typeof(CoreEnumConverter))]
	public enum ChartMarkerSize
	{
		/// <summary>
		/// <para>ExtraSmall</para> 
		/// </summary>
		ExtraSmall, 
		/// <summary>
		/// <para>Small</para> 
		/// </summary>
		Small, 
		/// <summary>
		/// <para>Medium</para> 
		/// </summary>
		Medium, 
		/// <summary>
		/// <para>Large</para> 
		/// </summary>
		Large,
		/// <summary>
		/// <para>ExtraLarge</para> 
		/// </summary>
		ExtraLarge
	}
}

#endregion
