using System.ComponentModel;

namespace NinjaTrader.NinjaScript.DrawingTools
{
	/// <summary>
	/// The converter is named by string and resolved at runtime, so a renamed or missing converter
	/// class fails only when the enum is shown.
	/// </summary>
	[TypeConverter("NinjaTrader.Custom.ResourceEnumConverter")]
	public enum TextPosition
	{
		/// <summary>
		/// <para>BottomLeft</para> 
		/// </summary>
		BottomLeft,
		/// <summary>
		/// <para>BottomRight</para> 
		/// </summary>
		BottomRight,
		/// <summary>
		/// <para>Center</para> 
		/// </summary>
		Center,
		/// <summary>
		/// <para>TopLeft</para> 
		/// </summary>
		TopLeft,
		/// <summary>
		/// <para>TopRight</para> 
		/// </summary>
		TopRight
	}
}
