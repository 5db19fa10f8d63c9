#region Using declarations

#endregion

// This namespace holds PerformanceMetrics in this folder.
namespace NinjaTrader.NinjaScript.PerformanceMetrics
{
	/// <summary>
	/// Has no members of its own; the empty public constructor is kept so the platform can create
	/// the metric by reflection.
	/// </summary>
	public class PerformanceMetric : PerformanceMetricBase
	{	
		#region REQUIRED METHODS
		
		public PerformanceMetric()
		{
			
		}
		
		#endregion // End REQUIRED METHODS
	}
}
