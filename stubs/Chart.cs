// Stand-in for the platform's chart drawing (the platform is a host program, not rebuilt here): each
// Draw.* call keeps one object per tag on its script, and the host records what is drawn, played and
// coloured instead of showing it.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript.DrawingTools;

namespace NinjaTrader.NinjaScript
{
	public abstract partial class NinjaScriptBase
	{
		/// <summary>The chart's drawing objects by tag.</summary>
		public readonly Dictionary<string, DrawingTool> DrawObjects = new Dictionary<string, DrawingTool>();
		/// <summary>Bar colours and outlines set, by bar.</summary>
		public readonly Dictionary<int, Brush> BarBrushes = new Dictionary<int, Brush>();
		public readonly Dictionary<int, Brush> CandleOutlineBrushes = new Dictionary<int, Brush>();

		public NinjaTrader.Gui.Chart.ChartControl ChartControl { get; internal set; }

		internal void Emit(string text) { if (Host != null) Host.Emit(this, text); }

		internal T Drawn<T>(T tool) where T : DrawingTool
		{
			DrawingTool old;
			DrawObjects.TryGetValue(tool.Tag, out old);
			DrawObjects[tool.Tag] = tool;
			if (old == null || old.ToString() != tool.ToString()) Emit("draw " + tool);
			return tool;
		}

		public void RemoveDrawObject(string tag)
		{
			if (DrawObjects.Remove(tag)) Emit("remove " + tag);
		}

		public void PlaySound(string file)
		{
			// This stub plays nothing: it only logs the file name, taking backslashes as
			// separators, where the platform plays the sound file.
			Emit("sound " + System.IO.Path.GetFileName(file.Replace('\\', '/')));
		}

		public Brush BarBrush
		{
			get { Brush b; return BarBrushes.TryGetValue(CurrentBar, out b) ? b : null; }
			set { BarBrushes[CurrentBar] = value; Emit("bar colour " + value); }
		}

		public Brush CandleOutlineBrush
		{
			get { Brush b; return CandleOutlineBrushes.TryGetValue(CurrentBar, out b) ? b : null; }
			set { CandleOutlineBrushes[CurrentBar] = value; Emit("candle outline " + value); }
		}
	}
}

namespace NinjaTrader.NinjaScript.DrawingTools
{
	/// <summary>A point of a drawing: the bar index (beyond the last bar for negative bars ago), its time, and the price.</summary>
	public struct ChartAnchor
	{
		public int BarIndex;
		public DateTime Time;
		public double Price;
		public override string ToString() { return string.Format("bar {0} {1:yyyy-MM-dd HH:mm:ss} @ {2}", BarIndex, Time, Math.Round(Price, 6)); }
	}

	public abstract class DrawingTool
	{
		public string Tag { get; internal set; }
		public Brush Brush { get; internal set; }
		public ChartAnchor[] Anchors { get; internal set; }
		protected abstract string Kind { get; }
		protected virtual string Detail { get { return ""; } }
		public override string ToString()
		{
			return Kind + " " + Tag + Detail + (Anchors.Length > 0 ? " " + string.Join(" to ", Array.ConvertAll(Anchors, a => a.ToString())) : "") + " " + Brush;
		}
	}

	public class Text : DrawingTool
	{
		public string DisplayText { get; internal set; }
		protected override string Kind { get { return "Text"; } }
		protected override string Detail { get { return " \"" + DisplayText.Trim().Replace("\n", "\\n") + "\""; } }
	}

	public class TextFixed : Text
	{
		public TextPosition TextPosition { get; internal set; }
		protected override string Kind { get { return "TextFixed"; } }
		protected override string Detail
		{
			get
			{
				var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(TextPosition));
				return " [" + converter.ConvertToInvariantString(TextPosition) + "]" + base.Detail;
			}
		}
	}

	public class Line : DrawingTool
	{
		public DashStyleHelper DashStyle { get; internal set; }
		protected override string Kind { get { return "Line"; } }
	}

	public class Rectangle : DrawingTool { protected override string Kind { get { return "Rectangle"; } } }
	public class Ellipse : DrawingTool { protected override string Kind { get { return "Ellipse"; } } }
	public class Dot : DrawingTool { protected override string Kind { get { return "Dot"; } } }

	public enum TextAlignment { Center, Far, Justify, Near }

	public static class Draw
	{
		// Bars ago of the series in progress turn into a bar index; a bar not yet closed takes the last bar's time.
		private static ChartAnchor At(NinjaScriptBase owner, int barsAgo, double y)
		{
			int index = owner.CurrentBar - barsAgo;
			var list = owner.Bars.List;
			DateTime time = list.Count == 0 ? DateTime.MinValue : list[Math.Max(0, Math.Min(index, list.Count - 1))].Time;
			return new ChartAnchor { BarIndex = index, Time = time, Price = y };
		}

		private static ChartAnchor At(NinjaScriptBase owner, DateTime time, double y)
		{
			var list = owner.Bars.List;
			int index = list.FindLastIndex(b => b.Time <= time);
			return new ChartAnchor { BarIndex = index, Time = time, Price = y };
		}

		public static Text Text(NinjaScriptBase owner, string tag, string text, int barsAgo, double y, Brush brush)
		{
			return owner.Drawn(new Text { Tag = tag, DisplayText = text, Brush = brush, Anchors = new[] { At(owner, barsAgo, y) } });
		}

		public static Text Text(NinjaScriptBase owner, string tag, bool isAutoScale, string text, int barsAgo, double y, int yPixelOffset,
			Brush textBrush, SimpleFont font, TextAlignment alignment, Brush outlineBrush, Brush areaBrush, int areaOpacity)
		{
			// This overload drops the auto-scale flag, pixel offset, font, alignment, outline and
			// area arguments, which the platform's Draw.Text uses when drawing.
			return Text(owner, tag, text, barsAgo, y, textBrush);
		}

		public static TextFixed TextFixed(NinjaScriptBase owner, string tag, string text, TextPosition textPosition, Brush textBrush,
			SimpleFont font, Brush outlineBrush, Brush areaBrush, int areaOpacity)
		{
			// The font, outline and area arguments are ignored here, unlike the platform, which
			// draws the fixed text with them.
			return owner.Drawn(new TextFixed { Tag = tag, DisplayText = text, TextPosition = textPosition, Brush = textBrush, Anchors = new ChartAnchor[0] });
		}

		/// <summary>
		/// This stub ignores isAutoScale and width, and Rectangle and Ellipse below ignore their
		/// area brush and opacity, all of which the platform uses when drawing.
		/// </summary>
		public static Line Line(NinjaScriptBase owner, string tag, bool isAutoScale, int startBarsAgo, double startY, int endBarsAgo, double endY,
			Brush brush, DashStyleHelper dashStyle, int width)
		{
			return owner.Drawn(new Line { Tag = tag, Brush = brush, DashStyle = dashStyle, Anchors = new[] { At(owner, startBarsAgo, startY), At(owner, endBarsAgo, endY) } });
		}

		public static Line Line(NinjaScriptBase owner, string tag, bool isAutoScale, DateTime startTime, double startY, DateTime endTime, double endY,
			Brush brush, DashStyleHelper dashStyle, int width)
		{
			return owner.Drawn(new Line { Tag = tag, Brush = brush, DashStyle = dashStyle, Anchors = new[] { At(owner, startTime, startY), At(owner, endTime, endY) } });
		}

		public static Rectangle Rectangle(NinjaScriptBase owner, string tag, bool isAutoScale, int startBarsAgo, double startY, int endBarsAgo, double endY,
			Brush brush, Brush areaBrush, int areaOpacity)
		{
			return owner.Drawn(new Rectangle { Tag = tag, Brush = brush, Anchors = new[] { At(owner, startBarsAgo, startY), At(owner, endBarsAgo, endY) } });
		}

		public static Ellipse Ellipse(NinjaScriptBase owner, string tag, bool isAutoScale, int startBarsAgo, double startY, int endBarsAgo, double endY,
			Brush brush, Brush areaBrush, int areaOpacity)
		{
			return owner.Drawn(new Ellipse { Tag = tag, Brush = brush, Anchors = new[] { At(owner, startBarsAgo, startY), At(owner, endBarsAgo, endY) } });
		}

		public static Dot Dot(NinjaScriptBase owner, string tag, bool isAutoScale, int barsAgo, double y, Brush brush)
		{
			return owner.Drawn(new Dot { Tag = tag, Brush = brush, Anchors = new[] { At(owner, barsAgo, y) } });
		}
	}
}
