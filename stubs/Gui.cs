// Stand-in for the platform's and WPF's display type names that src/ uses (the platform is a host
// program, not rebuilt here): brushes, colours, fonts, dash styles and control names, with no behaviour.
using System;
using System.ComponentModel;

namespace System.Windows.Media
{
	public struct Color
	{
		public byte A, R, G, B;
		public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
		public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
	}

	public abstract class Brush
	{
		/// <summary>
		/// Freeze does nothing in this stub; in WPF it makes the brush unmodifiable.
		/// </summary>
		public void Freeze() { }
	}

	public class SolidColorBrush : Brush
	{
		private readonly string name;
		public Color Color { get; private set; }
		public SolidColorBrush(Color color) { Color = color; }
		internal SolidColorBrush(string name, uint argb) : this(Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb)) { this.name = name; }
		/// <summary>
		/// Named brushes print their name in this stub, where WPF prints the colour as #AARRGGBB
		/// hex.
		/// </summary>
		public override string ToString() { return name ?? Color.ToString(); }
	}

	public static class Brushes
	{
		public static readonly SolidColorBrush Black = new SolidColorBrush("Black", 0xFF000000);
		public static readonly SolidColorBrush Blue = new SolidColorBrush("Blue", 0xFF0000FF);
		public static readonly SolidColorBrush Crimson = new SolidColorBrush("Crimson", 0xFFDC143C);
		public static readonly SolidColorBrush DarkCyan = new SolidColorBrush("DarkCyan", 0xFF008B8B);
		public static readonly SolidColorBrush DarkGreen = new SolidColorBrush("DarkGreen", 0xFF006400);
		public static readonly SolidColorBrush DarkRed = new SolidColorBrush("DarkRed", 0xFF8B0000);
		public static readonly SolidColorBrush DeepPink = new SolidColorBrush("DeepPink", 0xFFFF1493);
		public static readonly SolidColorBrush DeepSkyBlue = new SolidColorBrush("DeepSkyBlue", 0xFF00BFFF);
		public static readonly SolidColorBrush DimGray = new SolidColorBrush("DimGray", 0xFF696969);
		public static readonly SolidColorBrush DodgerBlue = new SolidColorBrush("DodgerBlue", 0xFF1E90FF);
		public static readonly SolidColorBrush Firebrick = new SolidColorBrush("Firebrick", 0xFFB22222);
		public static readonly SolidColorBrush Goldenrod = new SolidColorBrush("Goldenrod", 0xFFDAA520);
		public static readonly SolidColorBrush Green = new SolidColorBrush("Green", 0xFF008000);
		public static readonly SolidColorBrush LightBlue = new SolidColorBrush("LightBlue", 0xFFADD8E6);
		public static readonly SolidColorBrush LightPink = new SolidColorBrush("LightPink", 0xFFFFB6C1);
		public static readonly SolidColorBrush Lime = new SolidColorBrush("Lime", 0xFF00FF00);
		public static readonly SolidColorBrush LimeGreen = new SolidColorBrush("LimeGreen", 0xFF32CD32);
		public static readonly SolidColorBrush Pink = new SolidColorBrush("Pink", 0xFFFFC0CB);
		public static readonly SolidColorBrush Red = new SolidColorBrush("Red", 0xFFFF0000);
		public static readonly SolidColorBrush Transparent = new SolidColorBrush("Transparent", 0x00FFFFFF);
		public static readonly SolidColorBrush White = new SolidColorBrush("White", 0xFFFFFFFF);
		public static readonly SolidColorBrush Yellow = new SolidColorBrush("Yellow", 0xFFFFFF00);
	}
}

namespace System.Windows
{
	/// <summary>
	/// This Size has no members, unlike WPF's, which carries Width and Height.
	/// </summary>
	public struct Size { }
	public enum HorizontalAlignment { Left, Center, Right, Stretch }
	public enum VerticalAlignment { Top, Center, Bottom, Stretch }
}

namespace System.Windows.Controls
{
	public class Control { }
	public class Grid { }
	public class ComboBox { }
	public class CheckBox { }
	public class StackPanel { }
	public class TextBlock { }
	public class TextBox { }
	public enum Orientation { Horizontal, Vertical }
}

namespace NinjaTrader.Gui
{
	public enum DashStyleHelper { Dash, DashDot, DashDotDot, Dot, Solid }

	[AttributeUsage(AttributeTargets.Property)]
	public class PropertyEditorAttribute : Attribute
	{
		public PropertyEditorAttribute(string editorKey) { }
	}
}

namespace NinjaTrader.Gui.Tools
{
	public class SimpleFont
	{
		public string Family { get; private set; }
		public double Size { get; set; }
		public bool Bold { get; set; }
		public SimpleFont(string family, double size) { Family = family; Size = size; }
	}
}

namespace NinjaTrader.Gui.Chart
{
	public enum ScaleJustification { Left, Right, Overlay }

	public class ChartControlProperties
	{
		public System.Windows.Media.Brush ChartText { get; set; }
	}

	public class ChartControl
	{
		public ChartControlProperties Properties { get; private set; }
		/// <summary>
		/// This stub always gives ChartText as Black; the platform takes it from the chart's
		/// settings.
		/// </summary>
		public ChartControl() { Properties = new ChartControlProperties { ChartText = System.Windows.Media.Brushes.Black }; }
	}
}

namespace NinjaTrader.Core
{
	/// <summary>Shows an enum's members by name, as the platform's property grid lists them.</summary>
	public class CoreEnumConverter : EnumConverter
	{
		public CoreEnumConverter(Type type) : base(type) { }
	}
}

namespace NinjaTrader.Custom
{
	/// <summary>The enum converter that TextPosition and TextPositionFine name by string: a plain enum converter.</summary>
	public class ResourceEnumConverter : EnumConverter
	{
		public ResourceEnumConverter(Type type) : base(type) { }
	}
}
