/*
 * Declares an internal enum with two members, Time and Price, usable only inside this assembly.
 */
#region Using declarations
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Core.FloatingPoint;
using NinjaTrader.Gui.Tools;
#endregion

namespace NinjaTrader.NinjaScript.DrawingTools
{
    #region Enums

    internal enum RegionHighlightMode
    {
        Time,
        Price
    }

    #endregion
}
