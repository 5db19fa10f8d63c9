using System.ComponentModel;

namespace NinjaTrader.NinjaScript.DrawingTools
{
	/// <summary>
	/// A finer grid than TextPosition with middle edges but no Center; the two enums are separate
	/// types and their values are not interchangeable by integer.
	/// </summary>
	[TypeConverter("NinjaTrader.Custom.ResourceEnumConverter")]
	public enum TextPositionFine
	{
		/// <summary>
		/// <para>BottomLeft</para> 
		/// </summary>
		BottomLeft,
		/// <summary>
		/// <para>BottomMiddle</para> 
		/// </summary>
		BottomMiddle,
		/// <summary>
		/// <para>BottomRight</para> 
		/// </summary>
		BottomRight,
		/// <summary>
		/// <para>MiddleLeft</para> 
		/// </summary>
		MiddleLeft,
		/// <summary>
		/// <para>MiddleRight</para> 
		/// </summary>
		MiddleRight,
		/// <summary>
		/// <para>TopLeft</para> 
		/// </summary>
		TopLeft,
		/// <summary>
		/// <para>TopMiddle</para> 
		/// </summary>
		TopMiddle,
		/// <summary>
		/// <para>TopRight</para> 
		/// </summary>
		TopRight
	}
}
