/*
 * Runs a bar-close trading strategy on the primary chart plus four added series (1-minute, then
 * 300-, 400- and 500-volume bars). It keeps a breakout-based long/short gate and a five-vote
 * trend-strength gauge. It scans stochastic cross events on every series to arm a bull or bear
 * wait window, and it enters with limit orders when a dot/cross validation, a dot flip or a
 * validation transition fires inside that window. OnBarUpdate drives everything on primary bars
 * only, in a fixed order: knob tuning, support/resistance, auto mode, trend gate, gauge,
 * pending-order handling, S3 entries, the scan with its confirm checks, validation entries and
 * exits. State passes between bars through bar-index fields that hold -1 until first set and
 * through canTradeLong/canTradeShort. OnOrderUpdate follows entry orders by signal name and can
 * replace a timed-out limit with a capped marketable limit.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
using NinjaTrader.NinjaScript.Indicators;

using NinjaTrader.Gui.NinjaScript;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NinjaTrader.Gui.Tools;


#endregion

namespace NinjaTrader.NinjaScript.Strategies
{
    /// <summary>
    /// The platform calls OnStateChange, OnBarUpdate and OnOrderUpdate on this instance. All of its
    /// state lives in fields. Because IsInstantiatedOnEachOptimizationIteration is set, each
    /// optimization pass starts from a fresh instance rather than from values left by the previous
    /// pass.
    /// </summary>
    public class DrametroBot : Strategy
    {
		 #region UI Variables
		/// <summary>
		/// Also sizes the bold gauge font, which is built only once at DataLoaded, so a new value
		/// reaches the gauge only after a reload. The other labels build a new font from this value
		/// each time they draw.
		/// </summary>
		[NinjaScriptProperty]
		[Range(8, 24)]
		[Display(Name = "Chart UI Font Size", GroupName = "Parameters", Order = 100)]
		public int UiFontSize { get; set; } = 13;

		#endregion
		
		#region Wait Window Parameters
		private bool tlsBullWaiting;
		private bool tlsBearWaiting;
		private bool tlsBullLatchedTrend;
		private bool tlsBullLatchedTS;
		private bool tlsBearLatchedTrend;
		private bool tlsBearLatchedTS;
		private int tlsBullArmBar = -1;
		private int tlsBearArmBar = -1;
		
		/// <summary>
		/// Read only through EffectiveWaitBars. It bounds both the S3 window, counted from
		/// s3BullArmBar, and the classic confirm window, counted from lastBullDivBar. With 12 and
		/// an arm on bar 500, bar 512 still qualifies and bar 513 does not.
		/// </summary>
		[NinjaScriptProperty]
		[Range(0, 20)]
		[Display(Name = "MaxWaitBars", Order = 106, GroupName = "01 • Wait Window",Description = "Bars allowed to wait after a divergence for a confirmation.")]
		public int MaxWaitBars { get; set; } = 12;	
		
		public bool ConfirmOnlyOnFlipBar;
		
		public bool EnableTwinLatchTLS;
		
		public bool AllowPrevCrossDotNow;
		
		public bool EnableOppositeDotAssist;
		
		/// <summary>
		/// Turns on both S3 paths: the gap scan near the top of the entry logic and the
		/// consecutive-bar flip check inside the waiting blocks. Arming opens an S3 window only
		/// while this is on.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Enable PullBack (Dot-Flip)", Order = 4,  GroupName = "02 • Entry Validation",Description = "Bull: red dot (prev) → green dot (now) after a bull divergence. " +"Bear: green dot (prev) → red dot (now) after a bear divergence. " +"First hit only within MaxWaitBars.")]
		public bool EnableDotFlipS3 { get; set; } = true;

		/// <summary>
		/// With S3MinGapBars it sets the k range passed to S3_BullFlipWithGap/S3_BearFlipWithGap. A
		/// minimum above the maximum is clamped, so Min 15 with Max 12 scans only k = 12.
		/// </summary>
		[NinjaScriptProperty]
		[Range(0, 20)]
		[Display(Name = "Max Gap Bars", Order = 6, GroupName = "02 • Entry Validation",Description = "Max bars BETWEEN the opposite dot and the current dot.")]
		public int S3MaxGapBars { get; set; } = 12;
		
		/// <summary>
		/// When off, BullConfirmNow/BearConfirmNow return false and UpdateDotCrossValidations wipes
		/// all four validation bars. Only the S3 and validation-entry paths can then open trades.
		/// </summary>
		[NinjaScriptProperty]		
		[Display(Name = "Enable BreakOut (Dot & Cross)",  Order = 10, GroupName = "02 • Entry Validation")]
		public bool EnableDotCrossStrategy { get; set; } = true;
		
		/// <summary>
		/// Maximum age, in primary bars, of an S1 or S2 validation bar for the confirm checks to
		/// accept it. With 1, a validation on this bar or on the previous bar passes.
		/// </summary>
		[NinjaScriptProperty]
		[Range(0,20)]
		[Display(Name = "First Candle Max Distance", Order = 11, GroupName = "02 • Entry Validation", Description = "Bars allowed from validation to the first trend candle (your spec is 0..8).")]
		public int FirstCandleMaxDistance { get; set; } = 1;

		/// <summary>
		/// Largest allowed gap between the latest dot and the latest SS9 cross. With 1, a cross on
		/// bar 503 and a dot on bar 504 validate, while a dot on bar 505 does not.
		/// </summary>
		[NinjaScriptProperty]
		[Range(0,5)]
		[Display(Name="Dot & Cross Align Window", Order=12, GroupName="02 • Entry Validation", Description="Max bars between Dot and Cross for S1 alignment or S2 slip.")]
		public int AlignWindowBars{ get; set; } = 1;
		
		/// <summary>
		/// The default of 0 leaves the lower end of the k scan at the previous bar. See the
		/// effMin/effMax clamp in OnBarUpdate for how it combines with the maximum.
		/// </summary>
		[NinjaScriptProperty]
		[Range(0, 20)]	
		[Display(Name = "Min Gap Bars", Order = 5, GroupName = "02 • Entry Validation",Description = "Min bars BETWEEN the opposite dot and the current dot (0 = previous bar).")]
		public int S3MinGapBars { get; set; }

		/// <summary>
		/// Chooses which gate ValidationGateLongSatisfiedNow/ValidationGateShortSatisfiedNow apply
		/// on the firing bar. It does not decide which transitions latch legs; the three option
		/// flags below do that. SetDefaults picks Both, and any value outside the three handled
		/// cases also requires both.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Validation Mode",GroupName = "02 • Entry Validation", Order = 15, Description = "Select how each strategy validates: canTrade only, Trend Strength only, or both")]
		public ValidationBotMode ValidationBotModeSelection { get; set; }

		/// <summary>
		/// Master switch for the validation-entry block. When it is off, the three option flags
		/// below have no effect.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Enable Validation as Entry", GroupName = "02 • Entry Validation", Order = 16, Description = "Allow validation events to act as the entry when strategy is pending")]
		public bool EnableValidationAsEntry { get; set; }

		/// <summary>
		/// Lets the trend-strength transition (bull % rising from below MinBullPctForLong to at
		/// least it) fire an entry on its own or latch leg B. That transition exists only while
		/// UseTSFilter is on.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Option 1 — Use Trend Strength", GroupName = "02 • Entry Validation", Order = 17)]
		public bool UseValAsEntry_Opt2_TrendStrengthOnly { get; set; }

		/// <summary>
		/// Lets a canTradeLong/canTradeShort false-to-true transition fire an entry on its own or
		/// latch leg A.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Option 2 — Use Momentum flip", GroupName = "02 • Entry Validation", Order = 18)]
		public bool UseValAsEntry_Opt1_CanTradeOnly { get; set; }

		/// <summary>
		/// When on, it overrides the single-leg options: both legs are needed, and the entry fires
		/// on the bar the second transition arrives while the other leg is already latched. If both
		/// transitions land on the same bar, both latch first and the entry fires.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Option 3 — Use BOTH, last leg wins", GroupName = "02 • Entry Validation", Order = 19, Description = "When both legs are needed, fire on whichever occurs last")]
		public bool UseValAsEntry_Opt3_Both_LastLegWins { get; set; }	
		
		#endregion

		#region TrendStrength Parameters
		/// <summary>
		/// When on, S3 entries check LongFiltersOK/ShortFiltersOK instead of the bare gate, the
		/// confirm checks reject percentages below the thresholds, and trend-strength transitions
		/// can latch legs. When off, the percentages still draw but no longer gate entries.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Use TrendStrength Filter", Order = 0, GroupName= "03 • Filters")]
		public bool UseTSFilter { get; set; } = true;
		
		/// <summary>
		/// Compared with _bullPct, which moves in steps of 20 because there are five votes. The
		/// default 80 therefore means at least four bullish votes, and any setting from 61 to 80
		/// behaves the same.
		/// </summary>
		[NinjaScriptProperty]
		[Range(0, 100)]
		[Display(Name = "Min Bull % for Long", Order = 1, GroupName= "03 • Filters")]
		public int MinBullPctForLong { get; set; } = 80;
		
		/// <summary>
		/// Same step-of-20 behavior as the long threshold, applied to _bearPct.
		/// </summary>
		[NinjaScriptProperty]
		[Range(0, 100)]
		[Display(Name = "Min Bear % for Short", Order = 2, GroupName= "03 • Filters")]
		public int MinBearPctForShort { get; set; } = 80;
		
		#endregion
		#region Exit Strategy Parameters	
		/// <summary>
		/// An exit also needs AutoExit. With AutoExit off, nothing in the exit section sends an
		/// order even when this is on.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "EnableExitAlerts",Order = 100, GroupName= "04 • Exit Strategy")]
		public bool EnableExitAlerts { get; set; } = true;
		
		/// <summary>
		/// An exit fires on the bar the opposing percentage rises from below this value to at least
		/// it. With the default 80, a bear share going from 60 to 80 closes a long.
		/// </summary>
		[Range(0, 100)]
		[NinjaScriptProperty]
		[Display(Name = "ExitThreshold", Order = 101, GroupName= "04 • Exit Strategy")]
		public int ExitThreshold { get; set; } = 80;
		
		/// <summary>
		/// Minimum primary bars between two exits on the same side; 0 allows an exit on every
		/// qualifying bar.
		/// </summary>
		[Range(0, 100)]
		[NinjaScriptProperty]
		[Display(Name="ExitCooldownBars",Order = 102, GroupName= "04 • Exit Strategy")]
		public int ExitCooldownBars {get;set;}
		
		/// <summary>
		/// Set to true in SetDefaults. Together with EnableExitAlerts it is required for either
		/// exit order to be sent.
		/// </summary>
		[Display(Name = "Auto exit", Order = 103, GroupName= "04 • Exit Strategy")]
		public bool AutoExit { get; set; }

		/// <summary>
		/// Starting at int.MinValue lets the first exit pass the cooldown. int.MinValue plus an
		/// ExitCooldownBars value of 0 to 100 stays in range, so the sum cannot overflow.
		/// </summary>
		private int _lastExitLongBar = int.MinValue;
		private int _lastExitShortBar = int.MinValue;
		#endregion
		
		#region Execution Parameters
		/// <summary>
		/// When on, RequestBuyEntry/RequestSellEntry ignore the price passed in and rest the order
		/// at LongLimitPrice/ShortLimitPrice rounded to tick. The entry paths also label that price
		/// on the chart.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "UseLimitPullbackEntry", Order = 0, GroupName = "06 • Execution")]
		public bool UseLimitPullbackEntry { get; set; }

		/// <summary>
		/// Applied after the anchor is clamped to the close. With 2 ticks, a buy limit therefore
		/// always sits at least 2 ticks below the close, and a sell limit at least 2 ticks above
		/// it.
		/// </summary>
		[NinjaScriptProperty]
		[Range(0, 4)]
		[Display(Name = "PullbackTicks", Order = 1, GroupName = "06 • Execution", Description = "Extra ticks beyond SS9/mid for the limit.")]
		public int PullbackTicks { get; set; }

		/// <summary>
		/// Counted by ManagePendingEntries, which runs before any new request on a bar. With 1, a
		/// limit sent on bar N is cancelled on bar N+1 if it is still working.
		/// </summary>
		[NinjaScriptProperty]
		[Range(1, 20)]
		[Display(Name = "PendingOrderMaxBars", Order = 100, GroupName = "Orders")]
		public int PendingOrderMaxBars { get; set; } = 1;

		/// <summary>
		/// Chasing runs only in real time (not on historical bars and not in the Strategy
		/// Analyzer), and at most once per bar per side.
		/// </summary>
		[NinjaScriptProperty]
		[Range(0, 10)]
		[Display(Name = "ChaseTicks", Order = 101, GroupName = "Orders", Description = "Ticks to follow price while order is Working. 0 = no chasing.")]
		public int ChaseTicks { get; set; }

		/// <summary>
		/// The replacement is a limit at the touch plus or minus MaxPromotionSlippageTicks, sent
		/// under the *_MKT signal name. It goes out only if the cancel completes while the position
		/// is flat.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "PromoteToMarketOnTimeout", Order = 102, GroupName = "Orders", Description = "If true, replace a timed-out limit with a market order.")]
		public bool PromoteToMarketOnTimeout { get; set; } = true;

		[NinjaScriptProperty]
		[Range(0, 50)]
		[Display(Name = "MaxSlippageTicks", Order = 103, GroupName = "Orders", Description = "Max ticks allowed from signal reference to current touch when promoting")]
		public int MaxSlippageTicks { get; set; } = 2;

		[NinjaScriptProperty]
		[Range(0, 10)]
		[Display(Name = "AllowAdverseChaseTicks", Order = 104, GroupName = "Orders", Description = "Max ticks you will worsen price toward market before promotion. 0 = purely passive.")]
		public int AllowAdverseChaseTicks { get; set; }

		/// <summary>
		/// With 2 ticks of 0.25 and an ask of 100.00, the promoted buy limit is 100.50; the
		/// promoted sell is placed the same distance below the bid.
		/// </summary>
		[NinjaScriptProperty]
		[Range(0, 100)]
		[Display(Name = "MaxPromotionSlippageTicks", Order = 105, GroupName = "Orders", Description = "Hard cap on slippage when promoting (marketable limit). 0 = use inside price only.")]
		public int MaxPromotionSlippageTicks { get; set; } = 2;

		/// <summary>
		/// Starting point for DynLongThreshold and DynShortThreshold. They add 0.4 in chop or weak
		/// ADX, take 0.2 off when the bias and the gate agree, and never go below 1.6.
		/// </summary>
		public double EntryScoreThreshold = 2.2;
		public double StopAtrX = 0.9;
		public double TargetR = 1.2;
		public double BreakEvenAtR = 0.6;
		public double TrailAtrX = 0.6;
		#endregion
		
		#region TrendStrength Variables
		private int _scanPct = 0;     // 0..100
		private int _scanDir = 0;     // +1 bull, -1 bear, 0 neutral
		/// <summary>
		/// Single tag for the gauge text, so each bar's draw replaces the previous panel instead of
		/// adding a new one.
		/// </summary>
		private const string _scanTag = "TS_GAUGE_TOPRIGHT";
		private SimpleFont _scanFont;
		/// <summary>
		/// Bull and bear shares of the five trend votes, in steps of 20, plus the previous bar's
		/// values. The exit section and the trend-strength validation compare previous with current
		/// to detect an upward crossing of a threshold.
		/// </summary>
		private int _bullPct = 0, _bearPct = 0, _prevBullPct = 0, _prevBearPct = 0;
		#endregion
		
		#region Trend Channel 
		/// <summary>
		/// When on, the first block of OnBarUpdate derives the breakout cushion, hold and cooldown
		/// from ATR, ATR(3) and ADX on every bar. When off, the three manual values are copied in
		/// unchanged.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Use Auto Momentum Wave Tuning", Order = 0, GroupName = "05 • Trend Engine",Description = "If ON, the breakout cushion / hold-time / cooldown adapt to volatility & trend strength automatically.")]
		public bool   UseAutoOW { get; set; } = true;

		[NinjaScriptProperty]
		[Range(0, 20)]
		[Display(Name = "Breakout cushion (ticks)", Order = 1, GroupName = "05 • Trend Engine",Description = "How far price must break beyond the last swing to count as a real breakout. Higher = stricter.")]
		public int    ManualBreakoutCushionTicks { get; set; } = 3;

		[NinjaScriptProperty]
		[Range(1, 10)]
		[Display(Name = "Hold-time after breakout (bars)", Order = 2, GroupName = "05 • Trend Engine", Description = "Bars the breakout condition must persist before flipping the trend. Higher = fewer false flips.")]
		public int    ManualHoldBarsAfterBreakout { get; set; } = 1;

		[NinjaScriptProperty]
		[Range(0, 10)]
		[Display(Name = "Cooldown after flip (bars)", Order = 3, GroupName = "05 • Trend Engine", Description = "Minimum bars to wait after a flip before allowing an opposite flip. Higher = less ping-pong.")]
		public int    ManualCooldownBarsAfterFlip { get; set; } = 1;
		/// <summary>
		/// volatility, slope14 and choppiness mirror the median volume series picked by the
		/// auto-mode step. Choppiness is read elsewhere, by the cooldown tuning, the
		/// trend-anticipation checks and the entry scores.
		/// </summary>
		private double volatility;
		private double choppiness;
		private double slope14;
		private bool marketFrozen;
		
		#endregion
	    #region Variables
		
		/// <summary>
		/// Series indices that must match the AddDataSeries order in State.Configure. Index 1 is
		/// the 1-minute series, followed by the 300, 400 and 500 volume series.
		/// </summary>
		private const int volBip300 = 2;
		private const int volBip400 = 3;
		private const int volBip500 = 4;
		
		/// <summary>
		/// Per-volume-series RSI and MACD created at DataLoaded. The auto-mode scorer reads the RSI
		/// value and the MACD Diff from the set that matches each series it scores.
		/// </summary>
		private RSI  rsiIndicator300;
		private MACD macdIndicator300;
		private RSI  rsiIndicator400;
		private MACD macdIndicator400;
		private RSI  rsiIndicator500;
		private MACD macdIndicator500;
		
	        #region technical analysis
		
	        #region Stochastics 1
		/// <summary>
		/// GrossProfit is the cumulative-profit snapshot taken at the day roll. NetProfit is the
		/// day's realized P/L and is refreshed only while flat.
		/// </summary>
		double GrossProfit;
		double NetProfit;

		/// <summary>
		/// Daily switch. It is cleared when the day's P/L passes either limit and set again on the
		/// first bar of a new day.
		/// </summary>
		bool ok_to_trade;
		int GO;

		#region UI variables
		private Grid      uiGrid;
		private ComboBox  modeSelector;
		private CheckBox  autoExitToggle;
		#endregion
		
		#region SR Control var
		/// <summary>
		/// Rewritten every bar by UpdateAutoTrendGate from _owTrend, so at most one of the two is
		/// true. Both stay false until the first confirmed breakout flip.
		/// </summary>
		bool canTradeLong = false;
		bool canTradeShort = false;
		#endregion
		/// <summary>
		/// Three stochastics per series, all with the 7 and 2 settings and periods 14, 28 and 42
		/// (see DataLoaded). Each signal test passes when any one of the three matches.
		/// </summary>
		private Stochastics Stochastics1;
		private Stochastics Stochastics2;
		private Stochastics Stochastics3;
		private Stochastics Stochastics300_1;
		private Stochastics Stochastics300_2;
		private Stochastics Stochastics300_3;
		private Stochastics Stochastics400_1;
		private Stochastics Stochastics400_2;
		private Stochastics Stochastics400_3;
		private Stochastics Stochastics500_1;
		private Stochastics Stochastics500_2;
		private Stochastics Stochastics500_3;
		
		/// <summary>
		/// Quantity for every entry order and for ExitLong/ExitShort.
		/// </summary>
		[NinjaScriptProperty]
		[Range(1, int.MaxValue)]	
		[Display(Name="Contract", Order=15, GroupName="Parameters")]
		public int Contract
		{ get; set; }
		
		/// <summary>
		/// Stop distance in ticks. It is bound to all four signal names at DataLoaded and is also
		/// the basis for the drawn stop and target lines.
		/// </summary>
		[NinjaScriptProperty]
		[Range(1, int.MaxValue)]
		[Display(Name="StopLoss", Order=94, GroupName="Parameters")]
		public int StopLoss
		{ get; set; }
		
		/// <summary>
		/// Target ticks are StopLoss times this ratio, rounded; StopLoss 50 with 1.5 gives a
		/// 75-tick target.
		/// </summary>
		[NinjaScriptProperty]
		[Range(0, double.MaxValue)]
		[Display(Name="StopLoss_To_Profit_Target_Ratio", Order=95, GroupName="Parameters")]
		public double StopLoss_To_Profit_Target_Ratio
		{ get; set; }
				
		/// <summary>
		/// Only the time of day is compared with the primary bar time, inclusive at both ends. A
		/// Start later than End lets no bar through.
		/// </summary>
		[NinjaScriptProperty]
		[PropertyEditor("NinjaTrader.Gui.Tools.TimeEditorKey")]
		[Display(Name="Start", Order=96, GroupName="Parameters")]
		public DateTime Start
		{ get; set; }
		
		[NinjaScriptProperty]
		[PropertyEditor("NinjaTrader.Gui.Tools.TimeEditorKey")]
		[Display(Name="End", Order=97, GroupName="Parameters")]
		public DateTime End
		{ get; set; }
		
		/// <summary>
		/// A negative number. Trading stops for the day once the day's P/L falls below it, for
		/// example below -1000 with the default.
		/// </summary>
		[NinjaScriptProperty]
		[Range(-99999, double.MaxValue)]	
		[Display(Name="Daily_Max_Loss", Order=98, GroupName="Parameters")]
		public double Daily_Max_Loss
		{ get; set; }
		
		/// <summary>
		/// Trading stops for the day once the day's P/L rises above this value.
		/// </summary>
		[NinjaScriptProperty]
		[Range(1, double.MaxValue)]
		[Display(Name="Daily_Max_Profit", Order=99, GroupName="Parameters")]
		public double Daily_Max_Profit
		{ get; set; }
		
	        #region Sniper Scope
		/// <summary>
		/// Last bar a bull scope was drawn. DrawScopeIfNeeded compares it with CurrentBar so one
		/// bar gets at most one scope per side.
		/// </summary>
		private int _lastScopeBullBar = -1;
		private int _lastScopeBearBar = -1;
		
        #endregion
		#endregion

		#region Wave Trend Strategy
		/// <summary>
		/// Primary bar on which the current S3 window opened; the wait limit is measured from here.
		/// </summary>
		private int s3BullArmBar = -1;
		private int s3BearArmBar = -1;
        #endregion
        #region Wave Trend Strategy variables
		/// <summary>
		/// Absolute bar of the signal that last opened an S3 window. A signal at or before it
		/// cannot reopen the window or reset the fired flags.
		/// </summary>
		private int s3BullDivAbs = -1, s3BearDivAbs = -1;
		
		// Dot (3.5) and Cross (SS9) — latest event bars
		private int lastBullDotBar   = -1, lastBearDotBar   = -1;
		/// <summary>
		/// A value of -1 means the event has not happened yet. UpdateDotCrossValidations requires
		/// both event bars to be at or after the arming bar.
		/// </summary>
		private int lastBullCrossBar = -1, lastBearCrossBar = -1;
		
		// Validations we want to remember across bars
		private int bullValidationBar_S1 = -1, bullValidationBar_S2 = -1;
		/// <summary>
		/// Bars of the latest S1/S2 validations, or -1 if none. They are not cleared on re-arm, so
		/// the confirm checks rely on their age (FirstCandleMaxDistance) rather than on a reset.
		/// </summary>
		private int bearValidationBar_S1 = -1, bearValidationBar_S2 = -1;
		private int bullArmFlipBar = -1;
		private int bearArmFlipBar = -1;
		
		// Divergence arming state
		private int lastBullDivBar = -1, lastBearDivBar = -1;
		private int lastBullSignalBarChecked = -1, lastBearSignalBarChecked = -1;
		/// <summary>
		/// Absolute bar of the last armed signal, computed as CurrentBar minus the scan offset. The
		/// arm methods reject any signal at or before it, so the same stochastic event seen again
		/// on later bars does not re-arm.
		/// </summary>
		private int bullArmAbsBar = -1, bearArmAbsBar = -1;
		private int bullValSeedBar = -1, bearValSeedBar = -1;
		private bool isWaitingBullFlip;
		private bool isWaitingBearFlip;
		
        #endregion
        #region Trading Bot Variables
		/// <summary>
		/// Guards the in-window S3 path. It is reset whenever a new S3 window opens.
		/// </summary>
		private bool s3BullFiredThisArm = false; // at most one fire per arm
		private bool s3BearFiredThisArm = false;
        #endregion		
        #region Wave Trend Strategy Variables
		// ===== S3 (Dot Flip with Gap) state =====
		private bool  s3BullWaiting = false, s3BearWaiting = false;
		/// <summary>
		/// s3BullWaiting marks an open S3 gap-scan window and s3BullFired its single allowed entry.
		/// Both are set by arming and cleared on a fire or, for the waiting flag, on expiry.
		/// </summary>
		private bool  s3BullFired   = false, s3BearFired   = false;
		
		#region TradeZap Signal Fields
		/// <summary>
		/// Latest buy-side order reported to OnOrderUpdate under either buy signal name. It is null
		/// when no buy order is live, which lets RequestBuyEntry send a new one.
		/// </summary>
		private Order buyOrder, sellOrder;
		/// <summary>
		/// Primary bars a limit has been working. The count is reset to 0 on each request and when
		/// the order ends.
		/// </summary>
		private int   buyBarsWorking, sellBarsWorking;
		/// <summary>
		/// Set when ManagePendingEntries cancels an order for timeout. OnOrderUpdate reads it when
		/// the cancel arrives and then clears it.
		/// </summary>
		private bool  promoteBuyPending, promoteSellPending;
		/// <summary>
		/// Bar of the last chase change, so each side is moved at most once per bar.
		/// </summary>
		private int   lastChangeBarBuy = -1, lastChangeBarSell = -1;
		/// <summary>
		/// Price of the original request, and NaN while no order is live. The chase target is
		/// capped by it: never above it for buys, never below it for sells.
		/// </summary>
		private double lastRequestedBuyPrice = double.NaN, lastRequestedSellPrice = double.NaN;
		private double buySignalRefPrice = double.NaN, sellSignalRefPrice = double.NaN;
		private double _waitEma = -1;

		// Signal Names: treat these names as a SIGNAL, without side inference
		private const string SigBuyLmt  = "BUY";
		private const string SigSellLmt = "SELL*";
		private const string SigBuyMkt  = "BUY_MKT";
		private const string SigSellMkt = "SELL_MKT";
		#endregion
		
		#region Generic MTF handling variables
		/// <summary>
		/// Two smoothers on the primary close. Close crossing the 35 version defines the dots and
		/// the side check of most entries. The sign change of the 9 version's Trend series through
		/// zero defines the SS9 cross.
		/// </summary>
		private NinjaTrader.NinjaScript.Indicators.AuSuperSmootherFilter AuSuperSmootherFilter9;
		private NinjaTrader.NinjaScript.Indicators.AuSuperSmootherFilter AuSuperSmootherFilter35;
		private NinjaTrader.NinjaScript.Indicators.LinReg[] lrByBip;
		private int[] lrActivePeriodByBip;
		private bool inTradeBull = false;
		private bool inTradeBear = false;
		private bool prevCanLong = false;
		private bool prevCanShort = false;
        /// <summary>
        /// True while a confirm window is open. It is set by the arm methods and cleared by any
        /// entry (each entry clears both sides) or by expiry.
        /// </summary>
        private bool isWaitingBull;
        private bool isWaitingBear;
				
		// Per-BIP TrendEMA
		private double[] trendEmaByBip;
		
		// 1-minute series helpers
		private ADX adx1m;
		private EMA ema1m50;
		private EMA ema1m200;
		private double _emaNormGate;
		private int _persistUp;
		private int _persistDn;
		private double _normEma;
		private bool reentryActiveBull;
		private bool reentryActiveBear;
		
        // Sniper scope visuals when flip occurs after validation
        private bool bullScopeFlip = false, bearScopeFlip = false;
				
		private int _lastFlipBar  = -1000;
		private int _lastFlipBar2 = -1000;
		private int _lastBOBarUp  = -1000;
		private int _lastBOBarDn  = -1000;
		private int _lastPBBarUp  = -1000;
		private int _lastPBBarDn  = -1000;
		
		/// <summary>
		/// Starts far in the past so the recency boost in the entry scores stays off until a value
		/// is stored.
		/// </summary>
		private int _lastBullAlignBar = -100000;
		private int _lastBearAlignBar = -100000;
		
		/// <summary>
		/// Bars since the last scope flip and the direction it set, both maintained by
		/// UpdateTrendStateFromFlips. The start value 9999 means no recent flip.
		/// </summary>
		private int _sinceFlip = 9999;
		private int _trendDir  = 0;						// 0 flat, +1 up, -1 down
		private int _trendBars = 0;						// streak count of bars in current dir
		private int _upOkCnt = 0, _dnOkCnt = 0;
		/// <summary>
		/// Bars since the trend gate last flipped, incremented at the top of every
		/// UpdateAutoTrendGate call. Starting at 9999 lets the first flip pass any cooldown.
		/// </summary>
		private int _owSinceFlip = 9999;
		/// <summary>
		/// Breakout reference levels. Pivots in UpdateSwings set them, the first gate update seeds
		/// them, and a flip re-anchors them to the flip bar's low (up flip) or high (down flip).
		/// </summary>
		private double _swingHigh = double.NaN, _swingLow = double.NaN;
		private int _swingHighBar = -1, _swingLowBar = -1;
		/// <summary>
		/// Changes only through a confirmed flip that has passed its cooldown, and never returns to
		/// 0 once set.
		/// </summary>
		private int _owTrend = 0;						// -1/0/+1
		private int _owPersistOk = 0;					// signed count

		private double _owTickTolEff   = 2;				// effective breakout cushion
		private int    _owCooldownEff  = 1;				// effective cooldown
		private int    _owPersistEff   = 1;				// effective hold-time
		
		/// <summary>
		/// OW_PIV_LEN 1 makes pivots three-bar fractals. OW_RANGE_LOOK is the warm-up guard for
		/// ATR/ADX reads and the shortest window RunSRDetector accepts. OW_ATR_RATIO is used by the
		/// hold tuning and by CleanTape; the overlap and ADX limits are CleanTape thresholds.
		/// </summary>
		private const int OW_PIV_LEN = 1;
		private const int OW_RANGE_LOOK = 20;
		private const double OW_OVERLAP_MAX = 0.55;
		private const double OW_ATR_RATIO = 0.7;		// ATR(3) vs ATR(14)
		private const int    OW_ADX_MIN = 16;
		
        /// <summary>
        /// Validation-entry legs. A latches on a gate rising edge and B on a trend-strength rising
        /// edge, each only while the arm's window is open. Both reset on arming and after a
        /// validation entry.
        /// </summary>
        private bool bullLegA_MomentumValidated = false;
		private bool bullLegB_TsValidated       = false;
		
		private bool bearLegA_MomentumValidated = false;
		private bool bearLegB_TsValidated       = false;
		#endregion
		
		#region Wave / Micro trend variables
		/// <summary>
		/// Linear regressions over WaveLen 34 and MicroLen 10 closes. Three-bar rising or falling
		/// runs of these values drive the wave and micro trends.
		/// </summary>
		private LinReg lrWaveInd;
		private LinReg lrMicroInd;
		private ATR atr14;
		private ATR atr3;
		private EMA ema55;
		private ADX adx;
		private bool suppressAnchors;
		/// <summary>
		/// Last confirmed pivot levels, set only in UpdateSwings. They stay 0 until the first pivot
		/// and are read by the wave trend and the BOS proximity checks.
		/// </summary>
		private double lastSwingHigh;
		private double lastSwingLow;
		/// <summary>
		/// Bars in a row the micro trend has been Up or Down. The opposite counter resets when the
		/// direction changes, and SideAlignedLong/SideAlignedShort require at least MinRun.
		/// </summary>
		private int consecUp;
		private int consecDn;

		/// <summary>
		/// Fixed settings of the wave/micro engine: the regression lengths, the minimum micro run,
		/// the bars required between alignments, tolerances in ATR multiples and the ADX floor.
		/// </summary>
		private int WaveLen = 34;
		private int MicroLen = 10;
		private int MinRun = 3;
		private int Cooldown = 7;
		private double BosTolATR = 0.25;
		private double EarlyTolATR = 0.5;
		private double CompressATRFac = 0.6;
		private double OverlapMax = 0.6;
		private double AdxFloor = 18;
		private int LookbackDot = 7;

		/// <summary>
		/// Direction states for the wave/micro engine; None means no direction has been established
		/// yet.
		/// </summary>
		private enum Trend { Up, Down, None }
		private Trend waveTrend   = Trend.None;
		private Trend microTrend  = Trend.None;
		private Trend wavePrev    = Trend.None;
		private Trend microPrev   = Trend.None;
		/// <summary>
		/// Direction expected after a divergence seed. It counts as alignment when price is near
		/// the matching swing. It is cleared when price breaks that swing, 15 bars after seedBar,
		/// or once an alignment on that side is recorded.
		/// </summary>
		private Trend pendingFlip = Trend.None;
		private int seedBar = -1;
		private int lastLongBar = -1000;
		private int lastShortBar = -1000;
		#endregion
		#endregion
		#endregion
		#endregion

		/// <summary>
		/// Runs the platform's vendor license check when the strategy object is created.
		/// </summary>
		public DrametroBot()
		{
			VendorLicense("AlvalorInc", "DrametroBot", "www.vendor.example", "sales@vendor.example", null);
		}

		#region OnBarUpdate
        /// <summary>
        /// Acts only on primary bar closes, once every series has 100 bars. Order matters here. The
        /// breakout knobs are set before UpdateAutoTrendGate uses them, and the gate and
        /// percentages are refreshed before any entry check reads them. Pending orders are handled
        /// before new requests, so a fresh order is not counted on its own bar.
        /// prevCanLong/prevCanShort are written last, or just before an entry return, so the next
        /// bar sees this bar's edges.
        /// </summary>
        protected override void OnBarUpdate()
		{
			// Secondary-series updates also arrive here and are ignored. Their values are read
			// through the indexed series while a primary bar is being processed.
			if (BarsInProgress != 0 || CurrentBars[0] < 100 || CurrentBars[1] < 100 || CurrentBars[2] < 100 || CurrentBars[3] < 100|| CurrentBars[4] < 100) return;
			#region Trend Channel Tuning
// Auto pull knobs from live volatility (before SR/trend decisions)
if (UseAutoOW)
{
    // Falls back to the current bar's range while ATR(14) is not yet usable.
    double atr   = (atr14 != null && CurrentBar > OW_RANGE_LOOK) ? atr14[0] : (High[0] - Low[0]);
    // The cushion is 15% of ATR in ticks, clamped to 2..6 and rounded. ATR of 28 ticks gives 4.2,
    // so 4; ATR of 8 ticks gives 1.2, which is clamped to 2.
    double tol   = Math.Round(Math.Max(2, Math.Min(6, 0.15 * (atr / TickSize))));  // 2–6 ticks (rounded)
    // Hold is 2 bars when ATR(3) is at least 0.7 × ATR(14), otherwise 3. With ATR(14) at 20 ticks,
    // an ATR(3) of 15 gives 2 and an ATR(3) of 12 gives 3.
    int    persistBars = ((atr3 != null && CurrentBar > 5 ? atr3[0] : (High[0] - Low[0])) >= OW_ATR_RATIO * atr) ? 2 : 3; // less hold when short-term range expands
    // Cooldown is 2 bars when ADX ≥ 22 and choppiness ≤ 55, otherwise 4; without ADX the fallback
    // of 20 forces 4. Choppiness is whatever the auto-mode step, which runs later in this method,
    // last stored.
    int    cooldownBars  = ((adx != null && CurrentBar > OW_RANGE_LOOK ? adx[0] : 20) >= 22 && choppiness <= 55) ? 2 : 4;   // tighter cooldown in clean trend

    _owTickTolEff   = tol;
    _owPersistEff   = persistBars;
    _owCooldownEff  = cooldownBars;
}
else
{
    // Manual values skip the clamps above; the property ranges allow a 0-tick cushion.
    _owTickTolEff   = ManualBreakoutCushionTicks;
    _owPersistEff   = ManualHoldBarsAfterBreakout;
    _owCooldownEff  = ManualCooldownBarsAfterFlip;
}

#endregion
			#region Trading Chart & SR/TA 		
			// Draws support or resistance zones from the 1-minute series. It sets no field that
			// the entry logic reads.
			RunSRDetector();
			
			#region Auto Mode
            // Refreshes autopilotSelectedMode and the median-series metrics (choppiness, bias)
            // before the scan window sizes and the gates read them.
            UpdateAutoTradingBotMode();
			#endregion

			#region Auto Trend Gate
			// Recomputes canTradeLong/canTradeShort for this bar, so every check below reads this
			// bar's gate.
			UpdateAutoTrendGate(); 
			#endregion	
			#region Trend Strength
			// LinReg(200) needs a previous value. Until 202 primary bars exist, the gauge shows
			// zeros and the rest of the bar is skipped, entries and exits included.
			if (CurrentBar < 202) { _scanPct=0; _scanDir=0; Draw.TextFixed(this, _scanTag, "Trend Strength\nBULL  0% [                    ]\nBEAR  0% [                    ]", TextPosition.TopLeft, Brushes.White, _scanFont, Brushes.Black, Brushes.DimGray, 70); return; }
				
			// Raw bull/bear votes on the primary series
			int curBull=0, curBear=0;
				// Five votes: the one-bar slopes of LinReg 200, 100 and 50 (a flat slope votes for
				// neither side), the close against the 35 smoother, and the sign of the 9 filter's
				// Trend. The last two always vote, so at least two votes are cast on every bar.
				var regPeriod200 = LinReg(Close, 200);
				double normReg200 = regPeriod200[0] - regPeriod200[1];
				if (normReg200 > 0) curBull++;
				else if (normReg200 < 0) curBear++;

				var regPeriod100 = LinReg(Close, 100);
				double normReg100 = regPeriod100[0] - regPeriod100[1];
				if (normReg100 > 0) curBull++;
				else if (normReg100 < 0) curBear++;

				var regPeriod50 = LinReg(Close, 50);
				double normReg50 = regPeriod50[0] - regPeriod50[1];
				if (normReg50 > 0) curBull++;
				else if (normReg50 < 0) curBear++;

				if (Close[0] >= AuSuperSmootherFilter35.SuperSmoother[0]) curBull++;
				else curBear++;

				if (AuSuperSmootherFilter9.Trend[0] > 0)curBull++;
				else curBear++;

			// Strength = dominant side share of the 5 votes, in percent
			int strengthBars = (curBull >= curBear) ? curBull : curBear;
			// Example: 3 bull, 1 bear and 1 flat regression give strengthBars 3, _scanPct 60 and
			// _scanDir +1. Two bull, two bear and one flat give 40 and 0.
			_scanPct = (int)Math.Round(strengthBars * 100.0 / 5.0);
				_scanDir = curBull > curBear ?  1 : curBear > curBull ? -1 : 0;

				// Store previous values for next bar comparison
				int prevBull = _bullPct;
				// Captured before the overwrite below. Every bar from 202 on reaches this point,
				// so _prevBullPct/_prevBearPct are exactly one bar old.
				int prevBear = _bearPct;

				// Store current values
				int bullPct = (int)Math.Round(curBull * 100.0 / 5.0);
				int bearPct = (int)Math.Round(curBear * 100.0 / 5.0);
				// Each side is its own vote count times 20, so bull and bear need not add up to
				// 100 when a regression is flat.
				_bullPct=bullPct; _bearPct=bearPct;_prevBullPct=prevBull; _prevBearPct=prevBear;
			
			#region New Trend Strength Draw
			int cells = 20;
			// Fills round(pct/100 × 20) cells: 80% draws 16 filled cells and 4 dots.
			Func<int,string> bar = (pct) => {
				int fill = (int)Math.Round((pct/100.0) * cells);
				return new string('■', fill).PadRight(cells, '·');
			};

			// The panel border color follows the dominant side, and neutral gray on a tie.
			Brush mid = (_scanDir > 0) ? Brushes.DarkGreen : (_scanDir < 0) ? Brushes.Firebrick : Brushes.DimGray;

			string panel =
				"Trend Strength\n" +
				$"BULL {bullPct,3}% [{bar(bullPct)}]\n" +
				$"BEAR {bearPct,3}% [{bar(bearPct)}]";

			// Drawn under the same tag as the warm-up panel, so it replaces that text rather than
			// stacking on it.
			Draw.TextFixed(this, _scanTag, panel,
				TextPosition.TopLeft, Brushes.White, _scanFont, Brushes.Black, mid, 50);
			#endregion
			#endregion
			
			#region Handling Trendstrength
            // Wave and micro trends are refreshed first, and stale pending flips are cleared,
            // before the alignment tests below.
            UpdateWaveTrend();
            UpdateMicroTrend();
            MaybeClearPending();

            // An alignment stamps lastLongBar, which starts the Cooldown of bars before the next
            // one, and consumes an up pending flip.
            if (SideAlignedLong() && CooldownLongOK())
            {
						lastLongBar = CurrentBar;
						pendingFlip = pendingFlip == Trend.Up ? Trend.None : pendingFlip;
            }
            if (SideAlignedShort() && CooldownShortOK())
            {
						lastShortBar = CurrentBar;
						pendingFlip = pendingFlip == Trend.Down ? Trend.None : pendingFlip;
            }

			
			// --- Scope flip detection ---
				// Start with no scope for this bar
				bullScopeFlip = false; 
				bearScopeFlip = false;

				// prevCanShort and prevCanLong hold the previous bar's gate, because they are
				// updated only at the end of this method and before each early return.
				if (CurrentBar > 1)
				{
					// A true flip to BULL happens when we flip from bearish state to bullish state
					if (prevCanShort && canTradeLong)
						bullScopeFlip = true;

					// A true flip to BEAR happens when we flip from bullish state to bearish state
					if (prevCanLong && canTradeShort)
						bearScopeFlip = true;
				}
				// ==== Update trend state right now (first instant a flip is confirmed) ====
				UpdateTrendStateFromFlips();
			#endregion
			#region Display of Auto Mode
			// Draw / refresh a display of the mode on chart (removes previous instance)
			 if (SelectedMode != TradingBotMode.Autopilot)
			{
				// In manual mode the label follows the selection right away; in Autopilot it shows
				// what the auto-mode step picked.
				autopilotSelectedMode = SelectedMode;
			}
			// Removing the old object first keeps a single mode label on the chart.
			RemoveDrawObject(modeTextTag);
			
			Draw.TextFixed(
				this,
				modeTextTag,
				"MODE: " + autopilotSelectedMode.ToString().ToUpper(),
				TextPosition.Center,        
				Brushes.Yellow,
				new SimpleFont("Arial", UiFontSize),
				Brushes.Black,              
				Brushes.Black,           
				30
			);
			#endregion
			
			#region Dot & Cross Events
				// Track the latest time each event appears so we can measure window distances
				UpdateDotCrossEvents();
			#endregion
			#region Account Management
			// Daily P/L is cumulative profit minus the day's snapshot. These two checks run before
			// the day-roll reset below, so on the first bar of a new day the reset wins and
			// trading reopens.
			if (SystemPerformance.AllTrades.TradesPerformance.Currency.CumProfit - GrossProfit < Daily_Max_Loss)
					{ok_to_trade = false;}
				if	(SystemPerformance.AllTrades.TradesPerformance.Currency.CumProfit - GrossProfit > Daily_Max_Profit)
					{ok_to_trade = false;}

				// With no chart (the Strategy Analyzer) there is no chart text brush and no label.
				if 	(ChartControl != null && SystemPerformance.AllTrades.TradesPerformance.Currency.CumProfit - GrossProfit == NetProfit)
					{
					Draw.TextFixed(this, "ScalpMasterSTR Fixed text_501", 
						"P/L: $" + Convert.ToString(NetProfit),
						NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopRight,ChartControl.Properties.ChartText,new NinjaTrader.Gui.Tools.SimpleFont("Calibri Light",18),Brushes.Blue,Brushes.Green,0);			
					}
				// Time of day going backwards between consecutive primary bars marks a new
				// calendar day. This is the only place the daily snapshot and ok_to_trade are
				// renewed.
				if	(Times[0][0].TimeOfDay < Times[0][1].TimeOfDay)
					{
					ok_to_trade = true;
					GrossProfit = SystemPerformance.AllTrades.TradesPerformance.Currency.CumProfit;
					}
				if	(Position.MarketPosition == MarketPosition.Flat)	
					{
					// Refreshed only while flat, so during an open trade it keeps the last
					// realized figure.
					NetProfit = SystemPerformance.AllTrades.TradesPerformance.Currency.CumProfit - GrossProfit;
					}
			#endregion
			#region Auto Color and Dot
			if (CurrentBars[0] >= 1)  // need T-1 and T0
			{
				// These dots and rectangles are chart markers only. The entry logic detects dots
				// and SS9 crosses separately through Dot35At/Dot35BearAt and
				// CrossSS9At/CrossSS9DownAt.
				if (CrossAbove(Close, AuSuperSmootherFilter35.SuperSmoother, 1))
				{
					Draw.Dot(
						this,
						$"Dot_35Bull_{CurrentBar}",
						false,
						0,               // place on current bar (close-only => current close must cross above)
						Low[0],
						Brushes.Green
					);
				}
				else if (CrossBelow(Close, AuSuperSmootherFilter35.SuperSmoother, 1))
				{
					Draw.Dot(
						this,
						$"Dot_35Bear_{CurrentBar}",
						false,
						0,               // current bar
						High[0],
						Brushes.Red
					);
				}
			}
			if (CurrentBars[0] >= 1) // need T-1 and T0
			{
				// Bull: color at most once per (T-1 -> T0) transition
				if (CrossAbove(AuSuperSmootherFilter9.Trend, 0.0, 1))
				{
					// The wide rectangle spans from 4 bars back to 4 bars ahead at the low, and
					// the small one is a ±4-tick mark on this bar. Tags include CurrentBar so each
					// event keeps its own drawing.
					Draw.Rectangle(this, $"Rect_SS9BullBig_{CurrentBar}",   false,  4, Low[0],  -4, Low[0],  Brushes.DarkGreen, Brushes.DarkGreen, 1);//bar 
					Draw.Rectangle(this, $"Rect_SS9BullSmall_{CurrentBar}", false, 0, Low[0] + 4*TickSize, 0, Low[0]- 4*TickSize, Brushes.DarkGreen, Brushes.DarkGreen, 1); // trigger
				}
				else if (CrossBelow(AuSuperSmootherFilter9.Trend, 0.0, 1))
				{
					Draw.Rectangle(this, $"Rect_SS9BearBig_{CurrentBar}",   false,  4, High[0],  -4, High[0],  Brushes.DarkRed, Brushes.DarkRed, 1);// bar
					Draw.Rectangle(this, $"Rect_SS9BearSmall_{CurrentBar}", false, 0, High[0]  + 4*TickSize, 0, High[0] - 4*TickSize, Brushes.DarkRed, Brushes.DarkRed, 1);// trigger
				}	
			}
			
			#endregion	
			// Working entries are counted, chased and promoted once per primary bar, before any
			// new entry is requested.
			ManagePendingEntries();
			// Inclusive time-of-day window combined with the daily switch. Every entry path
			// requires it; the exits do not.
			bool validTradingHour = ok_to_trade == true && Times[0][0].TimeOfDay >= Start.TimeOfDay && Times[0][0].TimeOfDay <= End.TimeOfDay;	
			#region Wave Trend Strategy
			if(EnableDotFlipS3)
			{
			// S3: Fire as soon as a fresh gap-valid Dot flip shows; no need to wait for a later prompt
			int effMin = Math.Max(0, Math.Min(S3MinGapBars, S3MaxGapBars));
			// effMin is clamped into 0..S3MaxGapBars and effMax never falls below it. Min 2 with
			// Max 5 scans k = 2..5, which means a red dot 3 to 6 bars back.
			int effMax = Math.Max(effMin, S3MaxGapBars);
			int waitLimit = EffectiveWaitBars();
			
			if (s3BullWaiting && !s3BullFired)
			{
				// This block runs before the scan that arms, so an arm made on bar 500 is first
				// checked on bar 501. With a wait of 12 it is last checked on bar 512.
				if (CurrentBar - s3BullArmBar <= waitLimit)
				{
					bool pass = false;
					// Any k in range is enough. The current bar must carry a green dot and the bar
					// k+1 back a red dot.
					for (int k = effMin; k <= effMax; k++)
					{
						if (S3_BullFlipWithGap(k)) { pass = true; break; }
					}
					if (pass)
					{
						// respect master filters (prevents firing against the trend when the filters are on)
						if ((UseTSFilter ? LongFiltersOK() : canTradeLong) && validTradingHour)
						{
							// Firing marks the arm as used and closes the window even if
							// RequestBuyEntry then refuses because a position or a working order
							// exists.
							s3BullFired   = true;
							s3BullWaiting = false;
							// Limit at this bar's close, unless UseLimitPullbackEntry makes
							// RequestBuyEntry use the pullback price instead.
							RequestBuyEntry(Close[0] + 0 * TickSize);
							DoBullEntryActions();
						}
					}
				}
				else
				{
					s3BullWaiting = false; // window elapsed → this arm is dead
				}
			}
			
			if (s3BearWaiting && !s3BearFired)
			{
				if (CurrentBar - s3BearArmBar <= waitLimit)
				{
					bool pass = false;
					for (int k = effMin; k <= effMax; k++)
					{
						if (S3_BearFlipWithGap(k)) { pass = true; break; }
					}
					if (pass)
					{
						// Bear mirror of the long S3 check: a green dot k+1 bars back, a red dot
						// now, and the short filters.
						if ((UseTSFilter ? ShortFiltersOK() : canTradeShort) && validTradingHour)
						{
							s3BearFired   = true;
							s3BearWaiting = false;
							RequestSellEntry(Close[0] + 0 * TickSize);
							DoBearEntryActions();
						}
					}
				}
				else
				{
					s3BearWaiting = false;
				}
			}
			}
			#endregion
			#region Trend Message and Divergence Scan
			// The trend message and the bar colors follow the trend gate, and only one gate can be
			// true, so at most one branch draws. With neither gate true, bars keep their default
			// colors.
			if(canTradeLong)
				{
			Draw.TextFixed(this,"wave",PadTop(12) + "03: Bullish Pressure Leading the Move\n", TextPosition.TopLeft,Brushes.DeepSkyBlue,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
				BarBrush = Brushes.Lime;
				CandleOutlineBrush = Brushes.DarkGreen;
				}

			if(canTradeShort)
				{
			Draw.TextFixed(this,"wave",PadTop(12) + "03: Bearish Pressure Dominant\n", TextPosition.TopLeft,Brushes.DeepPink,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
				BarBrush = Brushes.Crimson;
				CandleOutlineBrush = Brushes.DarkRed;
				}
				// Scan offsets run from the mode's start to its lookback, inclusive. For Sport on
				// a time chart that is 15..40; on a 500-volume primary it is 12..31.
				int effectiveStart = GetDivergenceStartByMode();

				// Handle coloring/entries for divergences in the Start → Lookback range
				int lookback = GetDivergenceLookbackByMode();
				// The first offset with any signal ends the scan by break or return, and bull is
				// tested before bear, so a bull match at an offset hides a bear one there. The
				// waiting checks further down sit inside this loop and run on each offset tried
				// before a match. A fire returns, and an expiry clears the flag, so later repeats
				// find nothing to do.
				for (int s = effectiveStart; s <= lookback; s++)
				{
					if (s < effectiveStart) continue;

					// Run every divergence detection and coloring method
					if (BullDivAt(s)) DrawBullDivLinesAt(s);
					if (BearDivAt(s)) DrawBearDivLinesAt(s);
					if (BullDivAt300(s)) DrawBullDivLinesAt300(s);
					if (BearDivAt300(s)) DrawBearDivLinesAt300(s);
					if (BullDivAt400(s)) DrawBullDivLinesAt400(s);
					if (BearDivAt400(s)) DrawBearDivLinesAt400(s);
					if (BullDivAt500(s)) DrawBullDivLinesAt500(s);
					if (BearDivAt500(s)) DrawBearDivLinesAt500(s);

					// Core Entry Logic: Arm the system upon detecting a divergence
					bool bullishDiv = BullDivAt(s)||BullDivAt300(s)||BullDivAt400(s)||BullDivAt500(s);
					bool bearishDiv = BearDivAt(s)||BearDivAt300(s)||BearDivAt400(s)||BearDivAt500(s);

					if (bullishDiv)
					{
						lastBullDivSeenBar = CurrentBar;   // remember when we last saw ANY bull div
					}
					if (bearishDiv)
					{
						lastBearDivSeenBar = CurrentBar;
					}
					if (bullishDiv) 
					{
						// A duplicate signal (same or older absolute bar than the last arm) stops
						// the whole scan for this bar.
						if (!ArmBullFromSignalBarsAgo(s)) break;
						lastBullSignalBarChecked = CurrentBar;
						
						// Immediate confirm on the arming bar. It needs a recent S1/S2 validation
						// through BullConfirmNow, the filters, the trading window and a close at
						// or above the 35 smoother.
						if (EnableDotCrossStrategy && BullConfirmNow() && IsBullSROkay() && validTradingHour   && ok_to_trade && Close[0] >= AuSuperSmootherFilter35.SuperSmoother[0] )
						{
							// Clearing both waits means a long entry also abandons any open bear
							// arm.
							isWaitingBull = false; 
							isWaitingBear = false;
							if (UseLimitPullbackEntry)
							{
								// Only a label here; RequestBuyEntry computes and rounds the same
								// price itself.
								double bullLimitPx = LongLimitPrice();
								Draw.Text(this,$"BullLimit_{CurrentBar}",$"LIMIT @ {bullLimitPx:0.00}",0,bullLimitPx + 3*TickSize,Brushes.Lime);
							}
							DrawScopeIfNeeded(true);
							Draw.TextFixed(this,"RnS",PadTop(14) + "✅ Bull Entry Confirmed — Buy Now!",TextPosition.TopLeft,Brushes.Green,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);

							RequestBuyEntry(Close[0] + 0 * TickSize); 
							PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");

							Draw.Text(this, Convert.ToString(CurrentBars[0]) + " Text_211221281509", "               Target", 0, Close[0] + Convert.ToInt32(StopLoss*StopLoss_To_Profit_Target_Ratio + 2)*TickSize, Brushes.Blue);
							Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_211221281509", false, 0, Close[0] + Convert.ToInt32(StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, -14, Close[0] + Convert.ToInt32(StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, Brushes.Red, DashStyleHelper.Solid, 4);
							Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_211331281509", false, 0, Close[0] + Convert.ToInt32(StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, -14, Close[0] + Convert.ToInt32(StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, Brushes.White, DashStyleHelper.Dash, 2);
							Draw.Text(this, Convert.ToString(CurrentBars[0]) + " Text_211441281509", SigBuyLmt, 0, Low[0]-14*TickSize, Brushes.Yellow);
							// The stop line is drawn StopLoss ticks below the close, from 4 bars
							// back to 4 bars ahead. It is a drawing only; the live stop is the one
							// set at DataLoaded.
							Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_22242441281509", false, 4, Close[0] - StopLoss*TickSize, -4, Close[0] - StopLoss*TickSize, Brushes.Yellow, DashStyleHelper.Solid, 4);
							Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_22092423421281509", false, 4, Close[0] - StopLoss*TickSize, -4, Close[0] - StopLoss*TickSize, Brushes.Red, DashStyleHelper.Dash, 2);
							// The early return skips the validation entry and the exits for this
							// bar, so the prev-state update is done here.
							prevCanLong = canTradeLong; prevCanShort = canTradeShort;
							return;
						}
						else
						{
							// Armed but not confirmed; the confirm window stays open for the
							// waiting block on later bars.
							Draw.TextFixed(this,"RnS",PadTop(14) + "Bull Surge Forming — Buyers Stepping In Strong!",TextPosition.TopLeft,Brushes.LightBlue,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
						}
						// Leaves the scan after the first bull match, so the waiting blocks are
						// not reached on this bar.
						break;
					}
					else if (bearishDiv)
					{
						if (!ArmBearFromSignalBarsAgo(s)) break;
						lastBearSignalBarChecked = CurrentBar;
						
						// Bear mirror of the arming-bar confirm, requiring a close at or below the
						// 35 smoother.
						if(EnableDotCrossStrategy&&BearConfirmNow() && IsBearSROkay()&& validTradingHour   && ok_to_trade && Close[0] <= AuSuperSmootherFilter35.SuperSmoother[0] )
						{
							isWaitingBear = false;
							isWaitingBull = false;
							if (UseLimitPullbackEntry)
							{
								double shortLimitPx = ShortLimitPrice();
								Draw.Text(this,$"BearLimit_{CurrentBar}",$"LIMIT @ {shortLimitPx:0.00}",0,shortLimitPx - 3*TickSize,Brushes.DeepPink);
							}

							DrawScopeIfNeeded(false);
							
							Draw.TextFixed(this,"RnS",PadTop(14) + "✅ Bear Entry Confirmed — Sell Now!",TextPosition.TopLeft,Brushes.Red,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
						
							// ... submits an order to go short
						
							RequestSellEntry(Close[0] + 0 * TickSize);
						
							PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");

							// Short target lines sit below the close, 50 ticks for the line and 52
							// for the label with StopLoss 50 and ratio 1. The stop lines are drawn
							// 50 ticks above.
							Draw.Text(this, Convert.ToString(CurrentBars[0]) + " Text_2211235422291509", "               Target", 0, Close[0] + Convert.ToInt32(-StopLoss*StopLoss_To_Profit_Target_Ratio - 2)*TickSize, Brushes.Blue);
							Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_2222235422291509", false, 0, Close[0] + Convert.ToInt32(-StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, -14, Close[0] + Convert.ToInt32(-StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, Brushes.Green, DashStyleHelper.Solid, 4);
							Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_2233235422291509", false, 0, Close[0] + Convert.ToInt32(-StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, -14, Close[0] + Convert.ToInt32(-StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, Brushes.White, DashStyleHelper.Dash, 2);
							Draw.Text(this, Convert.ToString(CurrentBars[0]) + " Text_2244235422291509", "SELL", 0, High[0]+14*TickSize, Brushes.Yellow);
							Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_2223424235422291509", false, 4, Close[0] + StopLoss*TickSize, -4, Close[0] + StopLoss*TickSize, Brushes.Yellow, DashStyleHelper.Solid, 4);
							Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_20924243235222491509", false, 4, Close[0] + StopLoss*TickSize, -4, Close[0] + StopLoss*TickSize, Brushes.Red, DashStyleHelper.Dash, 2);
							prevCanLong = canTradeLong; prevCanShort = canTradeShort;
							return;
						}
						else
						{
							Draw.TextFixed(this,"RnS",PadTop(14) + "Bear Surge Forming — Sellers Stepping In Strong!",TextPosition.TopLeft,Brushes.LightPink,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
						}
						break;
					}

				// The classic window is measured from lastBullDivBar, which is the arming bar, not
				// the signal bar.
				int waitBars   = EffectiveWaitBars(); 
				if (isWaitingBull)
					{
						int barssince = CurrentBar - lastBullDivBar;

						// ---------- S3 (fires only while we're waiting) ----------
						if (EnableDotFlipS3 && !s3BullFiredThisArm && barssince <= EffectiveWaitBars())
						{
							if ((UseTSFilter ? LongFiltersOK() : canTradeLong) &&
								S3_RedThenGreenDotNow() && validTradingHour)
							{
								s3BullFiredThisArm = true;
								isWaitingBull = false;
								isWaitingBear = false;
								RequestBuyEntry(Close[0] + 0 * TickSize);
								DoBullEntryActions();
								prevCanLong = canTradeLong; prevCanShort = canTradeShort;
								return; // exit OnBarUpdate early
							}
						}
						// ----------------------------------------------------------------

						// S2/S1 confirm:
						if(EnableDotCrossStrategy && BullConfirmNow() && IsBullSROkay() && validTradingHour   && ok_to_trade && Close[0] >= AuSuperSmootherFilter35.SuperSmoother[0] )
						{
							isWaitingBull = false;
							isWaitingBear = false;
							if (UseLimitPullbackEntry)
							{
								double bullLimitPx = LongLimitPrice();
								Draw.Text(this,$"BullLimit_{CurrentBar}",$"LIMIT @ {bullLimitPx:0.00}",0,bullLimitPx + 3*TickSize,Brushes.Lime);
							}
							DrawScopeIfNeeded(true);
							Draw.TextFixed(this,"RnS",PadTop(14) + "✅ Bull Entry Confirmed — Buy Now!",TextPosition.TopLeft,Brushes.Green,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);

							RequestBuyEntry(Close[0] + 0*TickSize);
							PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");

							Draw.Text(this, Convert.ToString(CurrentBars[0]) + " Text_211221281509", "               Target", 0, Close[0] + Convert.ToInt32(StopLoss*StopLoss_To_Profit_Target_Ratio + 2)*TickSize, Brushes.Blue);
							Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_211221281509", false, 0, Close[0] + Convert.ToInt32(StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, -14, Close[0] + Convert.ToInt32(StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, Brushes.Red, DashStyleHelper.Solid, 4);
							Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_211331281509", false, 0, Close[0] + Convert.ToInt32(StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, -14, Close[0] + Convert.ToInt32(StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, Brushes.White, DashStyleHelper.Dash, 2);
							Draw.Text(this, Convert.ToString(CurrentBars[0]) + " Text_211441281509", SigBuyLmt, 0, Low[0]-14*TickSize, Brushes.Yellow);
							Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_22242441281509", false, 4, Close[0] - StopLoss*TickSize, -4, Close[0] - StopLoss*TickSize, Brushes.Yellow, DashStyleHelper.Solid, 4);
							Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_22092423421281509", false, 4, Close[0] - StopLoss*TickSize, -4, Close[0] - StopLoss*TickSize, Brushes.Red, DashStyleHelper.Dash, 2);
							prevCanLong = canTradeLong; prevCanShort = canTradeShort;
							return;
						}
						else if (barssince >= waitBars)
						{
							// Expiry comes only after the confirm has had its try on the bar where
							// barssince reaches waitBars.
							isWaitingBull = false;
							Draw.TextFixed(this,"RnS",PadTop(14) + "⚠️ Bull Wave Faded — Awaiting the Next Set...",TextPosition.TopLeft,Brushes.DeepSkyBlue,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
						}
					}
					
				if (isWaitingBear)
					{
						int barssince = CurrentBar - lastBearDivBar;

						// ---------- S3 ----------
						if (EnableDotFlipS3 && !s3BearFiredThisArm && barssince <= EffectiveWaitBars())
						{
							if ((UseTSFilter ? ShortFiltersOK() : canTradeShort) &&
								S3_GreenThenRedDotNow() && validTradingHour)
							{
								s3BearFiredThisArm = true;
								isWaitingBear = false;
								isWaitingBull = false;
								RequestSellEntry(Close[0] + 0 * TickSize);
								DoBearEntryActions();
								prevCanLong = canTradeLong; prevCanShort = canTradeShort;
								return;
							}
						}
						// --------------------------------

						// S2/S1 confirm:
						if(EnableDotCrossStrategy &&BearConfirmNow() && IsBearSROkay() && validTradingHour   && ok_to_trade && Close[0] <= AuSuperSmootherFilter35.SuperSmoother[0] )
						{
							isWaitingBear = false;
							isWaitingBull = false;
							if (UseLimitPullbackEntry)
							{
								double shortLimitPx = ShortLimitPrice();
								Draw.Text(this,$"BearLimit_{CurrentBar}",$"LIMIT @ {shortLimitPx:0.00}",0,shortLimitPx - 3*TickSize,Brushes.DeepPink);
							}
							
							DrawScopeIfNeeded(false);
							Draw.TextFixed(this,"RnS",PadTop(14) + "✅ Bear Entry Confirmed — Sell Now!",TextPosition.TopLeft,Brushes.Red,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);

							RequestSellEntry(Close[0] + 0*TickSize);
							PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");

							Draw.Text(this, Convert.ToString(CurrentBars[0]) + " Text_2211235422291509", "               Target", 0, Close[0] + Convert.ToInt32(-StopLoss*StopLoss_To_Profit_Target_Ratio - 2)*TickSize, Brushes.Blue);
							Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_2222235422291509", false, 0, Close[0] + Convert.ToInt32(-StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, -14, Close[0] + Convert.ToInt32(-StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, Brushes.Green, DashStyleHelper.Solid, 4);
							Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_2233235422291509", false, 0, Close[0] + Convert.ToInt32(-StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, -14, Close[0] + Convert.ToInt32(-StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, Brushes.White, DashStyleHelper.Dash, 2);
							Draw.Text(this, Convert.ToString(CurrentBars[0]) + " Text_2244235422291509", "SELL", 0, High[0]+14*TickSize, Brushes.Yellow);
							Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_2223424235422291509", false, 4, Close[0] + StopLoss*TickSize, -4, Close[0] + StopLoss*TickSize, Brushes.Yellow, DashStyleHelper.Solid, 4);
							Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_20924243235222491509", false, 4, Close[0] + StopLoss*TickSize, -4, Close[0] + StopLoss*TickSize, Brushes.Red, DashStyleHelper.Dash, 2);
							prevCanLong = canTradeLong; prevCanShort = canTradeShort;
							return;
						}
						else if (barssince >= waitBars)
						{
							isWaitingBear = false;
							Draw.TextFixed(this,"RnS",PadTop(14) + "⚠️ Bear Wave Faded — Awaiting the Next Set...",TextPosition.TopLeft,Brushes.DeepPink,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
						}
					}
				}
				#endregion
			#region Validation as Entry

			// Runs only if no earlier entry returned on this bar. It reads the wait flags as the
			// scan left them, so an arm made on this bar is already visible here.
			if(EnableValidationAsEntry)
			{
				// 1) Armed sides and their wait windows
				bool isWaitBull  = isWaitingBull;
				bool isWaitBear  = isWaitingBear;
				// Measured from lastBullDivBar/lastBearDivBar; -1 (never armed) gives false.
				bool bullWithinWindow = WithinWaitWindow(true);
				bool bearWithinWindow = WithinWaitWindow(false);

				// 2) Transition detectors
				bool bullWentTrue  = CurrentBar > 1 && prevCanLong  == false && canTradeLong  == true;   // canTrade* just became true
				bool bearWentTrue  = CurrentBar > 1 && prevCanShort == false && canTradeShort == true;

				// Rising edge of the bull percentage through MinBullPctForLong, for example 60 on
				// the last bar and 80 now with the default. It requires UseTSFilter.
				bool bullWentTrue2  = UseTSFilter && _prevBullPct < MinBullPctForLong 
									 && !(_bullPct < MinBullPctForLong);  // TS just crossed into range
				bool bearWentTrue2  = UseTSFilter && _prevBearPct < MinBearPctForShort 
									 && !(_bearPct < MinBearPctForShort);
				// 3) When a validation leg turns true, latch it by its own transition
				if (isWaitBull && bullWithinWindow)
				{
					// Legs latch only inside the window, so a transition before arming or after
					// expiry is lost. Arming also resets both legs.
					if ( (UseValAsEntry_Opt1_CanTradeOnly || UseValAsEntry_Opt3_Both_LastLegWins)   &&  bullWentTrue ) bullLegA_MomentumValidated = true;
					if ( (UseValAsEntry_Opt2_TrendStrengthOnly || UseValAsEntry_Opt3_Both_LastLegWins) &&  bullWentTrue2 ) bullLegB_TsValidated       = true;
				
					// Example with Opt3: canTradeLong turns true on bar 503, so leg A latches but
					// nothing fires because B is not latched. Bull % then crosses 80 on bar 506
					// with A latched, and the flag is set on bar 506.
					bool validationFlagL =
						(UseValAsEntry_Opt3_Both_LastLegWins &&
							((bullWentTrue && bullLegB_TsValidated) ||
							(bullWentTrue2 && bullLegA_MomentumValidated))) ||
						(!UseValAsEntry_Opt3_Both_LastLegWins &&
							((UseValAsEntry_Opt1_CanTradeOnly   && bullWentTrue) ||
							 (UseValAsEntry_Opt2_TrendStrengthOnly  && bullWentTrue2)));
					// On the firing bar the gate chosen by ValidationBotModeSelection must still
					// hold, along with the trading window, the daily switch and a close at or
					// above the 35 smoother.
					if (validationFlagL && ValidationGateLongSatisfiedNow()  && validTradingHour   && ok_to_trade && Close[0] >= AuSuperSmootherFilter35.SuperSmoother[0])
					{
						// Clearing the wait and both legs afterwards limits this path to one entry
						// per arm.
						RequestBuyEntry(Close[0] + 0 * TickSize);
						DoBullEntryActions();
						isWaitingBull = false;
						bullLegA_MomentumValidated = bullLegB_TsValidated = false;
						bullValSeedBar = -1;
					}
				}

				if (isWaitBear && bearWithinWindow)
				{
					if ((UseValAsEntry_Opt1_CanTradeOnly || UseValAsEntry_Opt3_Both_LastLegWins)      && bearWentTrue ) bearLegA_MomentumValidated = true;
					if ((UseValAsEntry_Opt2_TrendStrengthOnly || UseValAsEntry_Opt3_Both_LastLegWins)        && bearWentTrue2) bearLegB_TsValidated       = true;
				
					bool validationFlagS =
						(UseValAsEntry_Opt3_Both_LastLegWins &&
							((bearWentTrue  && bearLegB_TsValidated) ||
							(bearWentTrue2 && bearLegA_MomentumValidated))) ||
						(!UseValAsEntry_Opt3_Both_LastLegWins &&
							((UseValAsEntry_Opt1_CanTradeOnly      && bearWentTrue) ||
							 (UseValAsEntry_Opt2_TrendStrengthOnly        && bearWentTrue2)));
					if (validationFlagS && ValidationGateShortSatisfiedNow()  && validTradingHour   && ok_to_trade && Close[0] <= AuSuperSmootherFilter35.SuperSmoother[0])
					{
						RequestSellEntry(Close[0] + 0 * TickSize);
						DoBearEntryActions();
						isWaitingBear = false;
						bearLegA_MomentumValidated = bearLegB_TsValidated = false;
						bearValSeedBar = -1;
					}
				}
			}
			#endregion		
			#region Exit Section 
			// Exits ignore the trading-hours window and the daily P/L limits.
			if (EnableExitAlerts && CurrentBar > 0)
					{
						// --- Exit longs on bear strength ---
						// Triggers when the PREVIOUS bear% was below threshold and the CURRENT is no longer below
						// AND we are currently long and cooldown satisfied.
						if (_prevBearPct < ExitThreshold && !(_bearPct < ExitThreshold) 
							&& CurrentBar >= _lastExitLongBar + ExitCooldownBars
							&& Position.MarketPosition == MarketPosition.Long
							&& AutoExit
							)
						{
							Draw.TextFixed(this, "RnS", PadTop(14) + "04: Exit Longs", TextPosition.TopLeft,
										   Brushes.Yellow, new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),
										   Brushes.Transparent, Brushes.Transparent, 0);
							PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
							// Stamped before the exit order is sent, so the cooldown counts from
							// the signal bar even if the exit does not fill.
							_lastExitLongBar = CurrentBar;
							// Close the long position
							ExitLong(Contract, "", "");
						}
						// --- Exit shorts on bull strength ---
						// Triggers when the PREVIOUS bull% was below threshold and the CURRENT is no longer below
						// AND we are currently short and cooldown satisfied.
						if (_prevBullPct < ExitThreshold && !(_bullPct < ExitThreshold) 
							&& CurrentBar >= _lastExitShortBar + ExitCooldownBars
							&& Position.MarketPosition == MarketPosition.Short
							&& AutoExit
							)
						{
							Draw.TextFixed(this, "RnS", PadTop(14) + "04: Exit Shorts", TextPosition.TopLeft,
										   Brushes.Yellow, new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),
										   Brushes.Transparent, Brushes.Transparent, 0);
							PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
							_lastExitShortBar = CurrentBar;
							// Close the short position
							ExitShort(Contract, "", "");
						}
						
					}
			#endregion

				#endregion

				#region Keep Prev States for next bar
				// Keep previous canTrade states for flip detection next bar (used for scope)
				prevCanLong  = canTradeLong;
				// The canTrade state is carried into the next bar for transition detection. Each
				// earlier return on this bar does the same first.
				prevCanShort = canTradeShort;
				#endregion
		}
		#endregion
		#region AU Brush Helper
		/// <summary>
		/// Frozen WPF brushes are read-only and can be used from threads other than the one that
		/// created them, which chart rendering requires.
		/// </summary>
		private System.Windows.Media.Brush MakeBrush(byte a, byte r, byte g, byte b)
		{
			var brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(a,r,g,b));
			brush.Freeze();
			return brush;
		}
		#endregion
        #region Energy Checker
		private enum TrendPhase { Flat, UpBreakout, UpTrend, DownBreakout, DownTrend }
        private TrendPhase _phase = TrendPhase.Flat;
        /// <summary>
        /// _mMacd, _mSlope and _mBias are filled from the median volume series by the auto-mode
        /// step. _mBias lowers the dynamic entry thresholds when it agrees with the gate.
        /// </summary>
        private double _mMacd, _mSlope;
        private int    _mBias;
		
        #endregion
		#region Autopilot Particulars
		   // Autopilot internal state
		private TradingBotMode autopilotSelectedMode = TradingBotMode.Sport;
		private int lrActivePeriod = -1;

		// Text tag constants for drawing/removal
		private string modeTextTag = "AutoModeDisplay";
		
		/// <summary>
		/// Bar of the most recent signal detection of any kind, updated even when the arm is
		/// rejected as a duplicate. BullDivStillActive/BearDivStillActive measure from it.
		/// </summary>
		private int lastBullDivSeenBar = -1;
		private int lastBearDivSeenBar = -1;
		private int lastBullResetBar = -1;
		private int lastBearResetBar = -1;
		#endregion
		
		/// <summary>
		/// Delegates to the median scorer, so callers depend only on this entry point.
		/// </summary>
		private void UpdateAutoTradingBotMode()
		{
			UpdateAutoTradingBotMode_AllVolumes_Median();
		}
        #region Auto Mode (Median + Bias)
		/// <summary>
		/// RSI and choppiness start at a neutral 50 until a median series is chosen.
		/// </summary>
		private double _mRsi = 50.0, _mChop = 50.0;
		/// <summary>
		/// Scores each volume series that has at least 35 bars, takes the median score, and maps it
		/// to Eco, Comfort, Sport or Track. The metrics of the series holding that median become
		/// the strategy-wide choppiness, volatility, slope and bias. If no series is ready, the
		/// method returns without changing anything, including the manual-mode copy at the end.
		/// </summary>
		private void UpdateAutoTradingBotMode_AllVolumes_Median()
		{
			// Secondary volume BIPs
			int[] bips = new[] { volBip300, volBip400, volBip500 };

			// up to three scores/flat flags (packed in order of the ready BIPs)
			int[] scores = new int[3];
			bool[] flats = new bool[3];
			int[] bips_used = new int[3];

			// also keep metrics so we can set fields from the chosen median BIP
			double[] vols   = new double[3];
			double[] slopes = new double[3];

			// raw metrics (per ready BIP, aligned with indices above)
			double[] chops  = new double[3];
			double[] rsis   = new double[3];
			double[] macds  = new double[3];
			int usedCount = 0;
			for (int i = 0; i < bips.Length; i++)
			{
				// The arrays are packed by ready series, so a skipped series shifts the later ones
				// down; bips_used keeps the mapping back to series indices.
				int bip = bips[i];
				// Make sure the secondary series is loaded
				if (bip >= BarsArray.Length || CurrentBars[bip] < 35)
					continue; // can't compute safely on this BIP yet

				// Per-BIP metrics (always read from the correct data series)
				double volatility = StdDev(Closes[bip], 34)[0]; 
				// These locals hide the fields of the same names; the fields change only in the
				// median step below.
				double slope14    = LinRegSlope(Closes[bip], 14)[0]; 
				// Picks the 300-series indicator for any index other than 400 or 500.
				double rsi        = bip == volBip400 ? rsiIndicator400[0] : bip == volBip500 ? rsiIndicator500[0] : rsiIndicator300[0];
				double macdDiff   = bip == volBip400 ? macdIndicator400.Diff[0] : bip == volBip500 ? macdIndicator500.Diff[0] : macdIndicator300.Diff[0];

				// --- Chop% for this BIP (uses its own High/Low/Close series & array-indexed bars ago) ---
				double atrSum   = 0.0;
				double hh       = Highs[bip][0];
				double ll       = Lows[bip][0];
				// Sums 14 true ranges, each needing the prior close so the loop reads back 15
				// bars, and tracks the high and low over those bars.
				for (int k = 0; k < 14; k++) // period 14
				{
					double tr = Math.Max(Highs[bip][k] - Lows[bip][k],
						 Math.Max(Math.Abs(Highs[bip][k] - Closes[bip][k + 1]),
								  Math.Abs(Lows [bip][k] - Closes[bip][k + 1])));
					atrSum += tr;
					hh = Math.Max(hh, Highs[bip][k]);
					ll = Math.Min(ll, Lows [bip][k]);
				}
				// Choppiness index: 100 × log10(sum of TR / range) / log10(14). True ranges adding
				// up to the full range give 0; fourteen bars each spanning the whole range give
				// 100. The 1e-4 floor avoids dividing by a zero range.
				double chopPct = 100.0 * Math.Log10(atrSum / Math.Max(1e-4, hh - ll)) / Math.Log10(14.0);

				// --- Flat test: three identical closes + negligible volume (per BIP) ---
				bool isFlat =
					Math.Abs(Closes[bip][0] - Closes[bip][1]) < TickSize &&
					Math.Abs(Closes[bip][1] - Closes[bip][2]) < TickSize &&
					Volumes[bip][0] < 10;

				// --- Score this BIP ---
				int s = 0;

				// choppiness weight
				if (chopPct < 45.0) s += 2;
				else if (chopPct > 65.0) s -= 2;

				// volatility weight (compare to its own 20-period MA of StdDev)
				double volMA = SMA(StdDev(Closes[bip], 34), 20)[0];
				// Volatility only adds. With chop ±2, slope ±2, RSI ±2 and MACD ±2 on top, a
				// series scores between -8 and +9.
				if (volatility > 1.15 * volMA) s += 1;

				// slope weight
				if (slope14 > 0.02) s += 2;
				else if (slope14 < -0.015) s -= 2;

				// RSI weight
				if (rsi >= 60.0) s += 2;
				else if (rsi >= 50.0 && rsi < 60.0) s += 1;
				else if (rsi <= 40.0) s -= 2;
				else if (rsi < 50.0) s -= 1;

				// MACD diff weight
				if (macdDiff >= 0.10) s += 2;
				else if (macdDiff >= 0.02) s += 1;
				else if (macdDiff <= -0.10) s -= 2;
				else if (macdDiff < -0.02) s -= 1;

				// Save this BIP's outputs
				scores[usedCount]    = s;
				flats[usedCount]     = isFlat;
				bips_used[usedCount] = bip;

				// Keep for setting knobs/metrics later:
				vols[usedCount]   = volatility;
				slopes[usedCount] = slope14;
				chops[usedCount]  = chopPct;
				rsis[usedCount]   = rsi;
				macds[usedCount]  = macdDiff;
				usedCount++;
			}

			// If none of the secondary BIPs were ready, bail out safely
			if (usedCount == 0) return;

			// --- Flat requires ALL ready BIPs flat ---
			bool allFlat = true;
			// A single non-flat series is enough to keep the mode out of the forced-Eco branch.
			for (int i = 0; i < usedCount; i++) allFlat &= flats[i];

			if (allFlat)
			{
				autopilotSelectedMode = TradingBotMode.Eco;
			}
			else
			{
			// --- Median of available scores (3 -> middle; 2 -> upper middle) ---
			int[] tmp = new int[usedCount];
			Array.Copy(scores, tmp, usedCount);
			Array.Sort(tmp, 0, usedCount);
			// Median by position: three scores take the middle one, two take the upper one, one
			// takes itself. Scores 7, 4 and 2 sort to 2, 4, 7, giving 4 and Sport.
			int medianScore = tmp[usedCount / 2];

			// --- Map score → TradingBotMode ---
			if (medianScore >= 6)      autopilotSelectedMode = TradingBotMode.Track;
			else if (medianScore >= 3) autopilotSelectedMode = TradingBotMode.Sport;
			else if (medianScore >= 1) autopilotSelectedMode = TradingBotMode.Comfort;
			else                       autopilotSelectedMode = TradingBotMode.Eco;

			// Index of the BIP that had the median score
			int medianIdx = 0;
			// The first ready series, in 300, 400, 500 order, whose score equals the median
			// supplies the metrics.
			for (; medianIdx < usedCount; medianIdx++)
				if (scores[medianIdx] == medianScore) break;

			// Keep the key fields in sync with the median BIP
			volatility = vols[medianIdx];
			slope14    = slopes[medianIdx];
			choppiness = chops[medianIdx];

			// Keep the indicator-wide bias values aligned to the chosen median BIP
			_mRsi  = rsis[medianIdx];
			_mMacd = macds[medianIdx];
			_mSlope= slopes[medianIdx];
			_mChop = chops[medianIdx];

			// (Re)compute a light bias with the same rule as the indicator:
			int bullPts = 0, bearPts = 0;
			// The bias is a three-point vote on slope sign, RSI outside 48..52 and MACD sign.
			// Ties, including all neutral, give 0.
			if (_mSlope > 0) bullPts++; else if (_mSlope < 0) bearPts++;
			if (_mRsi   > 52.0) bullPts++; else if (_mRsi < 48.0) bearPts++;
			if (_mMacd  > 0) bullPts++; else if (_mMacd < 0) bearPts++;
			_mBias = (bullPts > bearPts) ? +1 : (bearPts > bullPts) ? -1 : 0;
			}

			// Honor explicit selection if not Auto
			if (SelectedMode != TradingBotMode.Autopilot)
			{
				autopilotSelectedMode = SelectedMode;
			}
		}
		#endregion
		#region Calculation of Lookback & Start Price
		/// <summary>
		/// Nearest scan offset for the stochastic signal scan, by resolved mode. Only the primary
		/// series reaches this method, so the volume branch applies when the chart itself is
		/// volume-based. Example: a 500-volume primary scales by √0.6 ≈ 0.775, turning Sport's 15
		/// into 12 and Eco's 4 into 3, the floor.
		/// </summary>
		private int GetDivergenceStartByMode()
		{
			TradingBotMode mode = SelectedMode == TradingBotMode.Autopilot 
				? autopilotSelectedMode 
				: SelectedMode;

			// Base values
			int baseTrackStart = 20;  
			int baseSport   = 15;
			int baseComfort = 10;
			int baseEco     = 4;   

			int barVolume    = 300;

			// ---- Check if volume chart is active on THIS BIP ----
			bool isVolume = false;
			if (BarsInProgress < BarsArray.Length && BarsArray[BarsInProgress] != null)
			{
				var bp = BarsArray[BarsInProgress].BarsPeriod;
				isVolume = (bp.BarsPeriodType == BarsPeriodType.Volume);
				if (isVolume)
					barVolume = Math.Max(1, bp.Value); // 300/400/500
			}

			if (isVolume)
			{
				// Scale by sqrt of volume ratio (300 volume = 1.0x, larger bars → smaller)
				double scale = Math.Sqrt(300.0 / barVolume);

				Func<int,int> scaleStart = (v) => Math.Max(3, (int)Math.Round(v * scale));
				

				switch (mode)
				{
					case TradingBotMode.Track:     return scaleStart(baseTrackStart); 
					case TradingBotMode.Sport:     return scaleStart(baseSport);
					case TradingBotMode.Comfort:   return scaleStart(baseComfort);
					case TradingBotMode.Eco:       return scaleStart(baseEco);
					default:                    return scaleStart(baseComfort);
				}
			}
			else
			{
				// Time-based charts: original values
				switch (mode)
				{
					case TradingBotMode.Track:   return baseTrackStart;
					case TradingBotMode.Sport:   return baseSport;
					case TradingBotMode.Comfort: return baseComfort;
					case TradingBotMode.Eco:     return baseEco;
					default:                  return baseComfort;
				}
			}
		}
		
		/// <summary>
		/// Farthest scan offset, scaled the same way with a floor of 12. On a 500-volume primary,
		/// Track's 50 becomes 39 and Eco's 20 becomes 15. It is also the age limit used by
		/// BullDivStillActive/BearDivStillActive.
		/// </summary>
		private int GetDivergenceLookbackByMode()
		{
			TradingBotMode mode = SelectedMode == TradingBotMode.Autopilot 
				? autopilotSelectedMode 
				: SelectedMode;

			// Base values
			int baseTrackLook    = 50;  
			int baseSportLook    = 40;
			int baseComfortLook  = 30;
			int baseEcoLook      = 20;   

			int barVolume    = 300;


			// ---- Check if volume chart is active on THIS BIP ----
			bool isVolume = false;
			if (BarsInProgress < BarsArray.Length && BarsArray[BarsInProgress] != null)
			{
				var bp = BarsArray[BarsInProgress].BarsPeriod;
				isVolume = (bp.BarsPeriodType == BarsPeriodType.Volume);
				if (isVolume)
					barVolume = Math.Max(1, bp.Value); // 300/400/500
			}

			if (isVolume)
			{
				// Scale by sqrt of volume ratio (300 volume = 1.0x, larger bars → smaller)
				double scale = Math.Sqrt(300.0 / barVolume);

				Func<int,int> scaleLB    = (v) => Math.Max(12, (int)Math.Round(v * scale));

				switch (mode)
				{
					case TradingBotMode.Track:     return scaleLB(baseTrackLook);
					case TradingBotMode.Sport:     return scaleLB(baseSportLook);
					case TradingBotMode.Comfort:   return scaleLB(baseComfortLook);
					case TradingBotMode.Eco:       return scaleLB(baseEcoLook);
					default:                    return scaleLB(baseComfortLook);
				}
			}
			else
			{
				// Time-based charts: original values
				switch (mode)
				{
					case TradingBotMode.Track:     return baseTrackLook;
					case TradingBotMode.Sport:     return baseSportLook;
					case TradingBotMode.Comfort:   return baseComfortLook;
					case TradingBotMode.Eco:       return baseEcoLook;
					default:                    return baseComfortLook;
				}
			}
		}
		
		#endregion
		#region Auto Lin Reg Period
        /// <summary>
        /// Regression length by resolved mode. Volume charts start from smaller bases and scale by
        /// √(300/volume) with a floor of 5, so Sport on 500 volume gives round(21 × 0.775) = 16.
        /// </summary>
        private int GetLinRegPeriodByMode()
        {
			   TradingBotMode mode = (SelectedMode == TradingBotMode.Autopilot) 
				? autopilotSelectedMode 
				: SelectedMode;

            int baseTrack   = 50;
            int baseSport   = 34;
            int baseComfort = 21;
            int baseEco     = 14;  
            var bp = BarsArray[BarsInProgress].BarsPeriod;
            if (bp.BarsPeriodType == BarsPeriodType.Volume)
            {
				int volTrack = 34, volSport = 21, volComfort = 14, volEco = 10;
				// Scale by sqrt of volume ratio (300 volume = 1.0x)
                double scale = Math.Sqrt(300.0 / Math.Max(1, bp.Value));
                Func<int,int> scaleLen = (p) => Math.Max(5, (int)Math.Round(p * scale));  // Max ensures min 5

                switch(mode)
                {
                    case TradingBotMode.Track:   return scaleLen(volTrack);
                    case TradingBotMode.Sport:   return scaleLen(volSport);        
                    case TradingBotMode.Comfort: return scaleLen(volComfort);
                    case TradingBotMode.Eco:     return scaleLen(volEco);
                    default:                     return scaleLen(volComfort);
                }
            }
            else
            {
                switch(mode)
                {
                    case TradingBotMode.Track:   return baseTrack;
                    case TradingBotMode.Sport:       return baseSport;
                    case TradingBotMode.Comfort: return baseComfort;
                    case TradingBotMode.Eco:     return baseEco;
                    default:                     return baseComfort;
                }
            }
        }
		#endregion
		#region Dot and Cross Detection
		/// <summary>
		/// Bull dot at lag: the close is at or above the 35 smoother on that bar and strictly below
		/// it on the bar before. It returns false when there is too little history.
		/// </summary>
		private bool Dot35At(int lag)
				{
					// Requires at least lag+1 bars so we can compare lag vs lag+1
					if (CurrentBar < lag + 1) return false;
				
					// SuperSmoother filter
					var ss35 = AuSuperSmootherFilter35.SuperSmoother;
				
					// Bullish 3.5 dot: price crosses ABOVE filter (close-only logic)
					return Close[lag] >= ss35[lag] && Close[lag + 1] < ss35[lag + 1];
				}
			
				/// <summary>
				/// SS9 bull cross at lag: the 9 filter's Trend becomes positive after being zero or
				/// below. A Trend resting at exactly 0 and then rising still counts.
				/// </summary>
				private bool CrossSS9At(int lag)
				{
					if (CurrentBar < lag + 1) return false;
				
					var trend9 = AuSuperSmootherFilter9.Trend;
				
					// SS9 flip to bullish at bar 'lag'
					return trend9[lag] > 0 && trend9[lag + 1] <= 0;
				}
				
				// Bear versions ([0]=current, [1]=prev)
				private bool Dot35BearAt(int lag)
				{
					if (CurrentBar < lag + 1) return false;
					var ss35 = AuSuperSmootherFilter35.SuperSmoother;
					// price CROSS BELOW the 3.5 smoother
					return Close[lag] <= ss35[lag] && Close[lag + 1] > ss35[lag + 1];
				}
				/// <summary>
				/// Mirror of the bull cross: Trend becomes negative after being zero or above.
				/// </summary>
				private bool CrossSS9DownAt(int lag)
				{
					if (CurrentBar < lag + 1) return false;
					var t9 = AuSuperSmootherFilter9.Trend;
					return t9[lag] < 0 && t9[lag + 1] >= 0;
				}
				
		#endregion
		#region Divergence Detection
		#region Arm Wave Trend Strategy

			/// <summary>
			/// Opens a bull arm for the signal found barsAgo bars back. It returns false for a
			/// signal no newer than the last armed one, which the caller treats as a reason to stop
			/// scanning. On success it opens the classic window at this bar, opens a fresh S3
			/// window when the signal is newer than the last S3 one, and clears the validation
			/// legs.
			/// </summary>
			private bool ArmBullFromSignalBarsAgo(int barsAgo)
			{
			int sigAbs = CurrentBar - barsAgo;
			// ignore duplicates of the same signal
			if (sigAbs <= bullArmAbsBar) return false;

			isWaitingBull        = true;
			lastBullDivBar       = CurrentBar;       // enters classic confirm window
			bullArmAbsBar        = sigAbs;           // remember signal bar

			// enter S3 window at the same time
			if (EnableDotFlipS3 && sigAbs > s3BullDivAbs)
			{
				s3BullDivAbs   = sigAbs;
				s3BullFired    = false;
				s3BullFiredThisArm = false;
				s3BullWaiting  = true;
				s3BullArmBar   = CurrentBar;
			}

			bullLegA_MomentumValidated = bullLegB_TsValidated = false;
			bullValSeedBar = CurrentBar;
			return true;
			}

			/// <summary>
			/// Bear mirror of ArmBullFromSignalBarsAgo, with its own dedup and S3 fields.
			/// </summary>
			private bool ArmBearFromSignalBarsAgo(int barsAgo)
			{
			int sigAbs = CurrentBar - barsAgo;
			if (sigAbs <= bearArmAbsBar) return false;

			isWaitingBear        = true;
			lastBearDivBar       = CurrentBar;
			bearArmAbsBar        = sigAbs;

			if (EnableDotFlipS3 && sigAbs > s3BearDivAbs)
			{
				s3BearDivAbs   = sigAbs;
				s3BearFired    = false;
				s3BearFiredThisArm = false;
				s3BearWaiting  = true;
				s3BearArmBar   = CurrentBar;
			}

			bearLegA_MomentumValidated = bearLegB_TsValidated = false;
			bearValSeedBar = CurrentBar;
			return true;
			}

			/// <summary>
			/// True while the last bull detection is no older than the mode's lookback. With
			/// lookback 40 and a detection on bar 460, it holds through bar 500 and fails from bar
			/// 501; -1 (never seen) gives false.
			/// </summary>
			private bool BullDivStillActive()
			{
				int lookback = GetDivergenceLookbackByMode();
				return lastBullDivSeenBar >= 0 && !(CurrentBar - lastBullDivSeenBar > lookback);
			}

			private bool BearDivStillActive()
			{
				int lookback = GetDivergenceLookbackByMode();
				return lastBearDivSeenBar >= 0 && !(CurrentBar - lastBearDivSeenBar > lookback);
			}

		#endregion
		
		#region Divergence Lines
		//Bull Start=========================================
				private bool BullDivAt300(int start)
				{
				// Bull signal on the 300-volume series. For any of its three stochastics, %K
				// crossed above %D start bars back (counted in 300-series bars) with both below
				// 20, and on the current 300 bar %K crosses above 20 while %D is between 20 and
				// 50.
				int shift = start +1;
				// Needs start+1 bars of 300-series history for the shifted read.
				if (CurrentBars[2] < shift) return false;
				var bullCondition11 =   Stochastics300_1.K[start] > Stochastics300_1.D[start] 
									 && Stochastics300_1.K[shift] < Stochastics300_1.D[shift]
									 && Stochastics300_1.K[start] < 20  
									 && Stochastics300_1.D[start] < 20 
									 && Stochastics300_1.D[0]>20
									 && CrossAbove(Stochastics300_1.K, 20,1)
									 && Stochastics300_1.D[0]<50 ;
						var bullCondition22 =    Stochastics300_2.K[start] > Stochastics300_2.D[start] 
									 && Stochastics300_2.K[shift] < Stochastics300_2.D[shift]
									 && Stochastics300_2.K[start] < 20  
									 && Stochastics300_2.D[start] < 20 
									 && Stochastics300_2.D[0]>20
									 && CrossAbove(Stochastics300_2.K, 20,1)
									 && Stochastics300_2.D[0]<50 ;
						var bullCondition33 =    Stochastics300_3.K[start] > Stochastics300_3.D[start] 
									 && Stochastics300_3.K[shift] < Stochastics300_3.D[shift]
									 && Stochastics300_3.K[start] < 20  
									 && Stochastics300_3.D[start] < 20 
									 && Stochastics300_3.D[0]>20
									 && CrossAbove(Stochastics300_3.K, 20,1)
									 && Stochastics300_3.D[0]<50 ;
					if(bullCondition11||bullCondition22||bullCondition33)
					{
					return true;	
					}
					else
					{
						return false;
					}
				}
			//=========================================    
			    private bool BearDivAt300(int start)
				{
				int shift = start +1;
				if (CurrentBars[2] < shift) return false;
				// Bear mirror: %K crossed below %D start bars back with both above 80, and now %K
				// crosses below 80 while %D is between 50 and 80.
				var bearCondition11 =  Stochastics300_1.K[start] < Stochastics300_1.D[start] 
									 && Stochastics300_1.K[shift] > Stochastics300_1.D[shift]
									 && Stochastics300_1.K[start] > 80  
									 && Stochastics300_1.D[start] > 80 
									 && Stochastics300_1.D[0]<80  
									 && CrossBelow(Stochastics300_1.K, 80,1)
									 && Stochastics300_1.D[0]>50;
				var bearCondition22 =  
			    	                 Stochastics300_2.K[start] < Stochastics300_2.D[start] 
									 && Stochastics300_2.K[shift] > Stochastics300_2.D[shift]
									 && Stochastics300_2.K[start] > 80  
									 && Stochastics300_2.D[start] > 80 
									 && Stochastics300_2.D[0]<80  
									 && CrossBelow(Stochastics300_2.K, 80,1)
									 && Stochastics300_2.D[0]>50;
				var bearCondition33 =  Stochastics300_3.K[start] < Stochastics300_3.D[start] 
									 && Stochastics300_3.K[shift] > Stochastics300_3.D[shift]
									 && Stochastics300_3.K[start] > 80  
									 && Stochastics300_3.D[start] > 80 
									 && Stochastics300_3.D[0]<80  
									 && CrossBelow(Stochastics300_3.K, 80,1)
									 && Stochastics300_3.D[0]>50;
					if(bearCondition11||bearCondition22||bearCondition33)
					{
					return true;	
					}
					else
					{
						return false;
					}
				}
			//=========================================        
			private void DrawBullDivLinesAt300(int start)
			{
				// Recomputes the three conditions so each matching stochastic gets its own colored
				// line: green, blue and deep sky blue for periods 14, 28 and 42. The tags include
				// CurrentBar and start, so lines do not overwrite each other.
				if (CurrentBars[2] < 1+start) return;
						var bullCondition11 =   Stochastics300_1.K[start] > Stochastics300_1.D[start] 
									 && Stochastics300_1.K[1+start] < Stochastics300_1.D[1+start]
									 && Stochastics300_1.K[start] < 20  
									 && Stochastics300_1.D[start] < 20 
									 && Stochastics300_1.D[0]>20
									 && CrossAbove(Stochastics300_1.K, 20,1)
									 && Stochastics300_1.D[0]<50 ;
						var bullCondition22 =   Stochastics300_2.K[start] > Stochastics300_2.D[start] 
									 && Stochastics300_2.K[1+start] < Stochastics300_2.D[1+start]
									 && Stochastics300_2.K[start] < 20  
									 && Stochastics300_2.D[start] < 20 
									 && Stochastics300_2.D[0]>20
									 && CrossAbove(Stochastics300_2.K, 20,1)
									 && Stochastics300_2.D[0]<50 ;
						var bullCondition33 =   Stochastics300_3.K[start] > Stochastics300_3.D[start] 
									 && Stochastics300_3.K[1+start] < Stochastics300_3.D[1+start]
									 && Stochastics300_3.K[start] < 20  
									 && Stochastics300_3.D[start] < 20 
									 && Stochastics300_3.D[0]>20
									 && CrossAbove(Stochastics300_3.K, 20,1)
									 && Stochastics300_3.D[0]<50 ;
				if (bullCondition11)
				{
					// The start point is the 300 series low at that offset, placed at that 300 bar's
					// time, and the end is the primary Low[0].
					Draw.Line(this,"BullLine11_" + CurrentBar + "_" + start, false, Times[2][start], Lows[2][start], Time[0], Low[0],  Brushes.Green, DashStyleHelper.Dash , 3);	
					// All three branches write the same 'oceancurrent' tag, so only one such label
					// shows at a time.
					Draw.TextFixed(this,"oceancurrent",PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",TextPosition.TopLeft, Brushes.Lime,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
					PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
				}
				if (bullCondition22)
				{
					Draw.Line(this,"BullLine22_" + CurrentBar + "_" + start, false, Times[2][start], Lows[2][start], Time[0], Low[0],  Brushes.Blue, DashStyleHelper.Dash , 3);	
					Draw.TextFixed(this,"oceancurrent",PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",TextPosition.TopLeft, Brushes.Lime,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
					PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
				}
				if (bullCondition33)
				{
					Draw.Line(this,"BullLine33_" + CurrentBar + "_" + start, false, Times[2][start], Lows[2][start], Time[0], Low[0],  Brushes.DeepSkyBlue, DashStyleHelper.Dash , 3);	
					Draw.TextFixed(this,"oceancurrent",PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",TextPosition.TopLeft, Brushes.Lime,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
					PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
				}
			}
			//End=========================================				
			//Bear Start=========================================
			private void DrawBearDivLinesAt300(int start)
			{
				if (CurrentBars[2] < 1+start) return;
						var bearCondition11 =   Stochastics300_1.K[start] < Stochastics300_1.D[start] 
									 && Stochastics300_1.K[1+start] > Stochastics300_1.D[1+start]
									 && Stochastics300_1.K[start] > 80  
									 && Stochastics300_1.D[start] > 80 
									 && Stochastics300_1.D[0]<80  
									 && CrossBelow(Stochastics300_1.K, 80,1)
									 && Stochastics300_1.D[0]>50;
						var bearCondition22 =   Stochastics300_2.K[start] < Stochastics300_2.D[start] 
									 && Stochastics300_2.K[1+start] > Stochastics300_2.D[1+start]
									 && Stochastics300_2.K[start] > 80  
									 && Stochastics300_2.D[start] > 80 
									 && Stochastics300_2.D[0]<80  
									 && CrossBelow(Stochastics300_2.K, 80,1)
									 && Stochastics300_2.D[0]>50;
						var bearCondition33 =   Stochastics300_3.K[start] < Stochastics300_3.D[start] 
									 && Stochastics300_3.K[1+start] > Stochastics300_3.D[1+start]
									 && Stochastics300_3.K[start] > 80  
									 && Stochastics300_3.D[start] > 80 
									 && Stochastics300_3.D[0]<80  
									 && CrossBelow(Stochastics300_3.K, 80,1)
									 && Stochastics300_3.D[0]>50;
					if (bearCondition11)
					{  
						Draw.Line(this,"BearLine11_" + CurrentBar + "_" + start, false, Times[2][start], Highs[2][start], Time[0], High[0],  Brushes.Red, DashStyleHelper.Dash , 3);	
						Draw.TextFixed(this,"oceancurrent",PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",TextPosition.TopLeft, Brushes.Yellow,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
						PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
					}
					if (bearCondition22)
					{
						Draw.Line(this,"BearLine22_" + CurrentBar + "_" + start, false, Times[2][start], Highs[2][start], Time[0], High[0],  Brushes.Yellow, DashStyleHelper.Dash , 3);	
						Draw.TextFixed(this,"oceancurrent",PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",TextPosition.TopLeft, Brushes.Yellow,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
						PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
					}
					if (bearCondition33)
					{
						Draw.Line(this,"BearLine33_" + CurrentBar + "_" + start, false, Times[2][start], Highs[2][start], Time[0], High[0],  Brushes.DeepPink, DashStyleHelper.Dash , 3);	
						Draw.TextFixed(this,"oceancurrent",PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",TextPosition.TopLeft, Brushes.Yellow,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
						PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
					}
			}
			//End=========================================					
			//Bull Start=========================================
				private bool BullDivAt400(int start)
				{
					// Same test as the 300-volume version, run on the 400-volume stochastics with
					// offsets counted in 400-series bars.
					int shift = start +1;
					if (CurrentBars[3] < shift) return false;
				var bullCondition11 =   Stochastics400_1.K[start] > Stochastics400_1.D[start] 
									 && Stochastics400_1.K[shift] < Stochastics400_1.D[shift]
									 && Stochastics400_1.K[start] < 20  
									 && Stochastics400_1.D[start] < 20 
									 && Stochastics400_1.D[0]>20
									 && CrossAbove(Stochastics400_1.K, 20,1)
									 && Stochastics400_1.D[0]<50 ;
						var bullCondition22 =   Stochastics400_2.K[start] > Stochastics400_2.D[start] 
									 && Stochastics400_2.K[shift] < Stochastics400_2.D[shift]
									 && Stochastics400_2.K[start] < 20  
									 && Stochastics400_2.D[start] < 20 
									 && Stochastics400_2.D[0]>20
									 && CrossAbove(Stochastics400_2.K, 20,1)
									 && Stochastics400_2.D[0]<50 ;
						var bullCondition33 =   Stochastics400_3.K[start] > Stochastics400_3.D[start] 
									 && Stochastics400_3.K[shift] < Stochastics400_3.D[shift]
									 && Stochastics400_3.K[start] < 20  
									 && Stochastics400_3.D[start] < 20 
									 && Stochastics400_3.D[0]>20
									 && CrossAbove(Stochastics400_3.K, 20,1)
									 && Stochastics400_3.D[0]<50 ;
					if(bullCondition11||bullCondition22||bullCondition33)
					{
					return true;	
					}
					else
					{
						return false;
					}
				}
			//=========================================    
			    private bool BearDivAt400(int start)
				{
					int shift = start +1;
					if (CurrentBars[3] < shift) return false;
				var bearCondition11 =  Stochastics400_1.K[start] < Stochastics400_1.D[start] 
									 && Stochastics400_1.K[shift] > Stochastics400_1.D[shift]
									 && Stochastics400_1.K[start] > 80  
									 && Stochastics400_1.D[start] > 80 
									 && Stochastics400_1.D[0]<80  
									 && CrossBelow(Stochastics400_1.K, 80,1)
									 && Stochastics400_1.D[0]>50;
				var bearCondition22 =     
			    	                 Stochastics400_2.K[start] < Stochastics400_2.D[start] 
									 && Stochastics400_2.K[shift] > Stochastics400_2.D[shift]
									 && Stochastics400_2.K[start] > 80  
									 && Stochastics400_2.D[start] > 80 
									 && Stochastics400_2.D[0]<80  
									 && CrossBelow(Stochastics400_2.K, 80,1)
									 && Stochastics400_2.D[0]>50;
				var bearCondition33 =   Stochastics400_3.K[start] < Stochastics400_3.D[start] 
									 && Stochastics400_3.K[shift] > Stochastics400_3.D[shift]
									 && Stochastics400_3.K[start] > 80  
									 && Stochastics400_3.D[start] > 80 
									 && Stochastics400_3.D[0]<80  
									 && CrossBelow(Stochastics400_3.K, 80,1)
									 && Stochastics400_3.D[0]>50;
					if(bearCondition11||bearCondition22||bearCondition33)
					{
					return true;	
					}
					else
					{
						return false;
					}
				}
			//=========================================        
			private void DrawBullDivLinesAt400(int start)
			{
					// Draws one line without re-testing; the caller invokes it only after
					// BullDivAt400 matched. Both ends come from the 400 series (the signal bar's
					// low and the current 400 bar's low), and auto-scale is on, unlike the
					// 300-volume lines.
					Draw.Line(this,"Bull400_" + CurrentBar+ "_" + start, true, Times[3][start], Lows[3][start], Times[3][0], Lows[3][0],  Brushes.Green, DashStyleHelper.DashDot , 3);	
				
				Draw.TextFixed(this,"oceancurrent",PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",TextPosition.TopLeft, Brushes.Lime,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
				
				PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
			}
			//End=========================================				
			//Bear Start=========================================
			private void DrawBearDivLinesAt400(int start)
			{
					Draw.Line(this,"Bear400_" + CurrentBar+ "_" + start, true, Times[3][start], Highs[3][start], Times[3][0], Highs[3][0],  Brushes.Red, DashStyleHelper.DashDot , 3);	
				
					Draw.TextFixed(this,"oceancurrent",PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",TextPosition.TopLeft, Brushes.Yellow,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
					
					PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
				}
			//End=========================================				
															
			//Bull Start=========================================
				private bool BullDivAt500(int start)
				{
					int shift = start +1;
					if (CurrentBars[4] < shift) return false;
				var bullCondition11 =   Stochastics500_1.K[start] > Stochastics500_1.D[start] 
									 && Stochastics500_1.K[shift] < Stochastics500_1.D[shift]
									 && Stochastics500_1.K[start] < 20  
									 && Stochastics500_1.D[start] < 20 
									 && Stochastics500_1.D[0]>20
									 && CrossAbove(Stochastics500_1.K, 20,1)
									 && Stochastics500_1.D[0]<50 ;
						var bullCondition22 =   Stochastics500_2.K[start] > Stochastics500_2.D[start] 
									 && Stochastics500_2.K[shift] < Stochastics500_2.D[shift]
									 && Stochastics500_2.K[start] < 20  
									 && Stochastics500_2.D[start] < 20 
									 && Stochastics500_2.D[0]>20
									 && CrossAbove(Stochastics500_2.K, 20,1)
									 && Stochastics500_2.D[0]<50 ;
						var bullCondition33 =   Stochastics500_3.K[start] > Stochastics500_3.D[start] 
									 && Stochastics500_3.K[shift] < Stochastics500_3.D[shift]
									 && Stochastics500_3.K[start] < 20  
									 && Stochastics500_3.D[start] < 20 
									 && Stochastics500_3.D[0]>20
									 && CrossAbove(Stochastics500_3.K, 20,1)
									 && Stochastics500_3.D[0]<50 ;
					if(bullCondition11||bullCondition22||bullCondition33)
					{
					return true;	
					}
					else
					{
						return false;
					}
				}
			//=========================================    
			    private bool BearDivAt500(int start)
				{
					int shift = start +1;
					if (CurrentBars[4] < shift) return false;
				var bearCondition11 =  Stochastics500_1.K[start] < Stochastics500_1.D[start] 
									 && Stochastics500_1.K[shift] > Stochastics500_1.D[shift]
									 && Stochastics500_1.K[start] > 80  
									 && Stochastics500_1.D[start] > 80 
									 && Stochastics500_1.D[0]<80  
									 && CrossBelow(Stochastics500_1.K, 80,1)
									 && Stochastics500_1.D[0]>50;
				var bearCondition22 =    
			    	                 Stochastics500_2.K[start] < Stochastics500_2.D[start] 
									 && Stochastics500_2.K[shift] > Stochastics500_2.D[shift]
									 && Stochastics500_2.K[start] > 80  
									 && Stochastics500_2.D[start] > 80 
									 && Stochastics500_2.D[0]<80  
									 && CrossBelow(Stochastics500_2.K, 80,1)
									 && Stochastics500_2.D[0]>50;
				var bearCondition33 =  Stochastics500_3.K[start] < Stochastics500_3.D[start] 
									 && Stochastics500_3.K[shift] > Stochastics500_3.D[shift]
									 && Stochastics500_3.K[start] > 80  
									 && Stochastics500_3.D[start] > 80 
									 && Stochastics500_3.D[0]<80  
									 && CrossBelow(Stochastics500_3.K, 80,1)
									 && Stochastics500_3.D[0]>50;
					if(bearCondition11||bearCondition22||bearCondition33)
					{
					return true;	
					}
					else
					{
						return false;
					}
				}
			//=========================================        
			private void DrawBullDivLinesAt500(int start)
			{
					Draw.Line(this,"Bull500_" + CurrentBar+ "_" + start, true, Times[4][start], Lows[4][start], Times[4][0], Lows[4][0],  Brushes.Green, DashStyleHelper.Dot , 3);	
				    
					Draw.TextFixed(this,"oceancurrent",PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",TextPosition.TopLeft, Brushes.Lime,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
				
				    PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
			}
			//End=========================================				
			//Bear Start=========================================
			private void DrawBearDivLinesAt500(int start)
			{
					Draw.Line(this,"Bear500_" + CurrentBar+ "_" + start, true, Times[4][start], Highs[4][start], Times[4][0], Highs[4][0],  Brushes.Red, DashStyleHelper.Dot , 3);	
					
					Draw.TextFixed(this,"oceancurrent",PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",TextPosition.TopLeft, Brushes.Yellow,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
				
					PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
			}
					//End=========================================				
				//Bull Start=========================================
				private bool BullDivAt(int start)
				{
					// Primary-series version: offsets are primary bars and the history guard is
					// CurrentBar.
					int shift = start +1;
					if (CurrentBar < shift) return false;
				var bullCondition1 =  Stochastics1.K[start] > Stochastics1.D[start] 
									 && Stochastics1.K[shift] < Stochastics1.D[shift]
									 && Stochastics1.K[start] < 20  
									 && Stochastics1.D[start] < 20 
									 && Stochastics1.D[0]>20
									 && CrossAbove(Stochastics1.K, 20,1)
									 && Stochastics1.D[0]<50 ;
						var bullCondition2 =  Stochastics2.K[start] > Stochastics2.D[start] 
									 && Stochastics2.K[shift] < Stochastics2.D[shift]
									 && Stochastics2.K[start] < 20  
									 && Stochastics2.D[start] < 20 
									 && Stochastics2.D[0]>20
									 && CrossAbove(Stochastics2.K, 20,1)
									 && Stochastics2.D[0]<50 ;
						var bullCondition3 =  Stochastics3.K[start] > Stochastics3.D[start] 
									 && Stochastics3.K[shift] < Stochastics3.D[shift]
									 && Stochastics3.K[start] < 20  
									 && Stochastics3.D[start] < 20 
									 && Stochastics3.D[0]>20
									 && CrossAbove(Stochastics3.K, 20,1)
									 && Stochastics3.D[0]<50 ;
					if(bullCondition1||bullCondition2||bullCondition3)
					{
					return true;	
					}
					else
					{
						return false;
					}
				}
			//=========================================    
			    private bool BearDivAt(int start)
				{
					int shift = start +1;
					if (CurrentBar < shift) return false;
				var bearCondition1 =  Stochastics1.K[start] < Stochastics1.D[start] 
									 && Stochastics1.K[shift] > Stochastics1.D[shift]
									 && Stochastics1.K[start] > 80  
									 && Stochastics1.D[start] > 80 
									 && Stochastics1.D[0]<80  
									 && CrossBelow(Stochastics1.K, 80,1)
									 && Stochastics1.D[0]>50;
				var bearCondition2 =  
			    	                 Stochastics2.K[start] < Stochastics2.D[start] 
									 && Stochastics2.K[shift] > Stochastics2.D[shift]
									 && Stochastics2.K[start] > 80  
									 && Stochastics2.D[start] > 80 
									 && Stochastics2.D[0]<80  
									 && CrossBelow(Stochastics2.K, 80,1)
									 && Stochastics2.D[0]>50;
				var bearCondition3 =  Stochastics3.K[start] < Stochastics3.D[start] 
									 && Stochastics3.K[shift] > Stochastics3.D[shift]
									 && Stochastics3.K[start] > 80  
									 && Stochastics3.D[start] > 80 
									 && Stochastics3.D[0]<80  
									 && CrossBelow(Stochastics3.K, 80,1)
									 && Stochastics3.D[0]>50;
					if(bearCondition1||bearCondition2||bearCondition3)
					{
					return true;	
					}
					else
					{
						return false;
					}
				}
			//=========================================       
			 
			private void DrawBullDivLinesAt(int start)
			{
				// Draws one solid line per matching stochastic, from the low start bars back to
				// the current low.
				int shift = start +1;
				if (CurrentBar < shift) return;
						var bullCondition1 =  Stochastics1.K[start] > Stochastics1.D[start] 
									 && Stochastics1.K[shift] < Stochastics1.D[shift]
									 && Stochastics1.K[start] < 20  
									 && Stochastics1.D[start] < 20 
									 && Stochastics1.D[0]>20
									 && CrossAbove(Stochastics1.K, 20,1)
									 && Stochastics1.D[0]<50 ;
						var bullCondition2 =  Stochastics2.K[start] > Stochastics2.D[start] 
									 && Stochastics2.K[shift] < Stochastics2.D[shift]
									 && Stochastics2.K[start] < 20  
									 && Stochastics2.D[start] < 20 
									 && Stochastics2.D[0]>20
									 && CrossAbove(Stochastics2.K, 20,1)
									 && Stochastics2.D[0]<50 ;
						var bullCondition3 =  Stochastics3.K[start] > Stochastics3.D[start] 
									 && Stochastics3.K[shift] < Stochastics3.D[shift]
									 && Stochastics3.K[start] < 20  
									 && Stochastics3.D[start] < 20 
									 && Stochastics3.D[0]>20
									 && CrossAbove(Stochastics3.K, 20,1)
									 && Stochastics3.D[0]<50 ;
				if (bullCondition1)
				{
				    Draw.Line(this,"BullLine1_" + CurrentBar + "_" + start, false, start, Low[start], 0, Low[0],  Brushes.Green, DashStyleHelper.Solid , 3);	
				    Draw.TextFixed(this,"oceancurrent",PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",TextPosition.TopLeft, Brushes.Lime,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
				    PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
				}
				if (bullCondition2)
				{
				    Draw.Line(this,"BullLine2_" + CurrentBar + "_" + start, false, start, Low[start], 0, Low[0],  Brushes.Blue, DashStyleHelper.Solid , 3);	
				    Draw.TextFixed(this,"oceancurrent",PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",TextPosition.TopLeft, Brushes.Lime,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
				    PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
				}
				if (bullCondition3)
				{
				    Draw.Line(this,"BullLine3_" + CurrentBar + "_" + start, false, start, Low[start], 0, Low[0],  Brushes.DeepSkyBlue, DashStyleHelper.Solid , 3);	
				    Draw.TextFixed(this,"oceancurrent",PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",TextPosition.TopLeft, Brushes.Lime,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
				    PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
				}
			}
			//End=========================================				
			//Bear Start=========================================
			private void DrawBearDivLinesAt(int start)
			{
				int shift = start +1;
				if (CurrentBar < shift) return;
						var bearCondition1 =  Stochastics1.K[start] < Stochastics1.D[start] 
									 && Stochastics1.K[shift] > Stochastics1.D[shift]
									 && Stochastics1.K[start] > 80  
									 && Stochastics1.D[start] > 80 
									 && Stochastics1.D[0]<80  
									 && CrossBelow(Stochastics1.K, 80,1)
									 && Stochastics1.D[0]>50;
						var bearCondition2 =  Stochastics2.K[start] < Stochastics2.D[start] 
									 && Stochastics2.K[shift] > Stochastics2.D[shift]
									 && Stochastics2.K[start] > 80  
									 && Stochastics2.D[start] > 80 
									 && Stochastics2.D[0]<80  
									 && CrossBelow(Stochastics2.K, 80,1)
									 && Stochastics2.D[0]>50;
						var bearCondition3 =  Stochastics3.K[start] < Stochastics3.D[start] 
									 && Stochastics3.K[shift] > Stochastics3.D[shift]
									 && Stochastics3.K[start] > 80  
									 && Stochastics3.D[start] > 80 
									 && Stochastics3.D[0]<80  
									 && CrossBelow(Stochastics3.K, 80,1)
									 && Stochastics3.D[0]>50;
				if (bearCondition1)
				{
				    Draw.Line(this,"BearLine1_" + CurrentBar + "_" + start, false, start, High[start], 0, High[0],  Brushes.Red, DashStyleHelper.Solid , 3	);
				    Draw.TextFixed(this,"oceancurrent",PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",TextPosition.TopLeft, Brushes.Yellow,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
				    PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
				}
				if (bearCondition2)
				{
				    Draw.Line(this,"BearLine2_" + CurrentBar + "_" + start, false, start, High[start], 0, High[0],  Brushes.Yellow, DashStyleHelper.Solid , 3);	
				    Draw.TextFixed(this,"oceancurrent",PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",TextPosition.TopLeft, Brushes.Yellow,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
				    PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
				}
				if (bearCondition3)
				{
				   Draw.Line(this,"BearLine3_" + CurrentBar + "_" + start, false, start, High[start], 0, High[0],  Brushes.DeepPink, DashStyleHelper.Solid , 3);	
				    Draw.TextFixed(this,"oceancurrent",PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",TextPosition.TopLeft, Brushes.Yellow,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
				    PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
				}
			}
			#endregion	
			#endregion
				#region Auto SS9/Dot likelihood and trend test 
		/// <summary>
		/// Base gate per mode, scaled by √(300/volume) when the series in progress is volume-based
		/// and floored at 0.005. Sport on a 500-volume chart gives 0.10 × 0.775 ≈ 0.077, while
		/// other chart types keep the base value.
		/// </summary>
		private double ModeGate(TradingBotMode m)
		{
			double baseGate;

			switch (m)
			{
				case TradingBotMode.Eco:       baseGate = 0.03; break;
				case TradingBotMode.Comfort:   baseGate = 0.06; break;
				case TradingBotMode.Sport:     baseGate = 0.10; break;
				case TradingBotMode.Track:     baseGate = 0.15; break;
				default:                       baseGate = 0.08; break;
			}
			
            double gate = baseGate;

            // --- Volume chart scaling: larger bars → lower gate ---
            if (BarsArray != null && BarsInProgress < BarsArray.Length 
                && BarsArray[BarsInProgress] != null)
            {
                var bp = BarsArray[BarsInProgress].BarsPeriod;

                if (bp.BarsPeriodType == BarsPeriodType.Volume)
                {
                    int barVolume = Math.Max(1, bp.Value);
                    
                    // Adjust for 300 volume as baseline (1.0x)
                    // 400 volume bars: lower gate (~0.87x)
                    // 500 volume bars: lowest gate (~0.77x)
                    double scale = Math.Sqrt(300.0 / barVolume); 
                    gate = Math.Max(0.005, baseGate * scale);
                }
            }

            return gate;
		}
				#region Mode Gate per BIP
				//  BarsInProgress : 2=300, 3=400, 4=500
				private double ModeGateForBip(TradingBotMode m, int bip)
				{
					// Same mapping for an explicit series index instead of the one in progress. An
					// out-of-range index or a non-volume series keeps the base value.
					double baseGate;
					switch (m)
					{
						case TradingBotMode.Eco:       baseGate = 0.03; break;
						case TradingBotMode.Comfort:   baseGate = 0.06; break;
						case TradingBotMode.Sport:     baseGate = 0.10; break;
						case TradingBotMode.Track:     baseGate = 0.15; break;
						default:
							baseGate = 0.08; break;
					}
				
					double gate = baseGate;
				
					// BIP is the secondary data series index. Guard null/out-of-range.
					if (bip >= 0 && BarsArray != null && bip < BarsArray.Length 
						&& BarsArray[bip] != null 
						&& BarsArray[bip].BarsPeriod.BarsPeriodType == BarsPeriodType.Volume)
					{
						int bipVol = Math.Max(1, BarsArray[bip].BarsPeriod.Value);  // 300/400/500 typically
			
						double scale = Math.Sqrt(300.0 / bipVol); 
						gate = Math.Max(0.005, baseGate * scale);

					}
					return gate;
				}
			#endregion
			#endregion
		/// <summary>
		/// Breakout trend gate. A bar counts toward up when the close is above the 35 smoother, the
		/// 9 filter's Trend is positive and the close beats the swing high by the cushion; down is
		/// the mirror. A signed run must reach the hold count, and a change of side also needs the
		/// cooldown since the last flip. Example with hold 2, cooldown 2 and a 3-tick cushion: two
		/// such up bars in a row switch a non-long gate to long on the second bar.
		/// </summary>
		private void UpdateAutoTrendGate()
		{
			SeedSwingsIfNaN();   // ensure we have valid swing levels from bar 0 onward
			UpdateSwings();      // UpdateSwings internally ensures bar index >= 2 for pivot detection
			// Aged before the flip test, so with a cooldown of 2 a new flip is allowed two bars
			// after the last one.
			_owSinceFlip++;
			

			// --- Candidate regime via SS35/SS9 ---
			bool candUp    = Close[0] > AuSuperSmootherFilter35.SuperSmoother[0] && AuSuperSmootherFilter9.Trend[0] > 0;
			bool candDn    = Close[0] < AuSuperSmootherFilter35.SuperSmoother[0] && AuSuperSmootherFilter9.Trend[0] < 0;

			// --- Breakout confirm: beat the actual swing with a tick cushion ---
			bool brokeUp   = !double.IsNaN(_swingHigh) && Close[0] > _swingHigh + _owTickTolEff * TickSize;
			bool brokeDown = !double.IsNaN(_swingLow)  && Close[0] < _swingLow  - _owTickTolEff * TickSize;

			bool upOK      = candUp && brokeUp;
			bool dnOK      = candDn && brokeDown;

			// --- Persistence before flip ---
			if (upOK)
			{
				// Max with 0 discards an opposite run, so a change of side restarts the count at
				// 1. A bar that qualifies for neither side resets it to 0.
				_owPersistOk = Math.Max(0, _owPersistOk) + 1;
			}
			else if (dnOK)
			{
				_owPersistOk = Math.Min(0, _owPersistOk) - 1;
			}
			else
			{
				_owPersistOk = 0;
			}

			int proposed = 0;
			if (_owPersistOk >= _owPersistEff)   proposed = 1;
			if (_owPersistOk <= -_owPersistEff)  proposed = -1;

			// --- Cooldown gate on flips ---
			if (proposed != 0 && proposed != _owTrend && _owSinceFlip >= _owCooldownEff)
			{
				// The run is zeroed on a flip, so the opposite direction must rebuild its count
				// from scratch.
				_owTrend    = proposed;
				_owSinceFlip = 0;
				_owPersistOk = 0;

				// Anchor the active swing on the bar that just flipped
				if (_owTrend == 1) { _swingLow  = Low[0];  _swingLowBar  = CurrentBar; }
				if (_owTrend == -1){ _swingHigh = High[0]; _swingHighBar = CurrentBar; }
			}

			// --- Publish gates for consumers ---
			canTradeLong  = (_owTrend ==  1);
			canTradeShort = (_owTrend == -1);
		}
				#region Trend check
				private bool IsBullSROkay()
				{
					// S/R gate bypassed
					return true;
				}
				
				private bool IsBearSROkay()
				{
					return true; 
				}
				#endregion
				#region Sniper Scope
				/// <summary>
				/// Draws a ring of ±6 ticks around this bar's low (bull) or high (bear), one bar
				/// wide on each side, plus four short marks. Tags carry the side and the bar, so
				/// each scope is a separate object. Call it through DrawScopeIfNeeded to draw once
				/// per bar.
				/// </summary>
				private void DrawSniperScope(bool bullish)
				{
					// Vertical anchor: the low for bull; the high for bear
					double yAnchor = bullish ? Low[0] : High[0];
				
					// Color cue for context
					var clr = bullish ? Brushes.DarkGreen : Brushes.DarkRed;
				
					// === Sizing (tick-normalized) ===
					int barsAroundCenter = 1;                          // horizontal span: 1*2+1 = 3 bars wide (center bar ±1)
					int ringRadiusTicks  = 6;                          // ring size (±6 ticks)
					double R = ringRadiusTicks * TickSize;
				
					// --- Reticle ring (circle) ---
					// Circle is centered at (CurrentBar, yAnchor) and spans ±1 bar and ±R in price
					Draw.Ellipse(this, "ScopeRing_" + (bullish ? "B" : "S") + "_" + CurrentBar,
						/*isAutoScale*/ false,
						/*startBarsAgo*/ barsAroundCenter, /*startY*/ (yAnchor + R),
						/*endBarsAgo*/  -barsAroundCenter, /*endY*/   (yAnchor - R),
						clr, Brushes.Transparent, 2);
				
					// --- Crosshair lines (thin arms) ---
					// Vertical crosshair (north–south)
					double crossLen = R * 0.4;
					// The north and south marks run inward from the ring edge by 40% of the
					// radius. With a 0.25 tick, R is 1.50 and each mark is 0.60 long.
					Draw.Line(this, "ScopeN_" + (bullish ? "B" : "S") + "_" + CurrentBar,
						false, 0, yAnchor + R, 0, yAnchor + R - crossLen, clr, DashStyleHelper.Solid, 3);
					Draw.Line(this, "ScopeS_" + (bullish ? "B" : "S") + "_" + CurrentBar,
						false, 0, yAnchor - R, 0, yAnchor - R + crossLen, clr, DashStyleHelper.Solid, 3);
				
					// Horizontal crosshair (east–west)
					Draw.Line(this, "ScopeW_" + (bullish ? "B" : "S") + "_" + CurrentBar,
						false, -1, yAnchor - (crossLen * 0.15), -1, yAnchor + (crossLen * 0.15), clr, DashStyleHelper.Solid, 3);
					Draw.Line(this, "ScopeE_" + (bullish ? "B" : "S") + "_" + CurrentBar,
						false,  1, yAnchor - (crossLen * 0.15),  1, yAnchor + (crossLen * 0.15), clr, DashStyleHelper.Solid, 3);
				
				  }
				#endregion
				
				// NR7 test: current bar is the narrowest of the last 7
				private bool IsNR7()
				{
					// Ties lose: a bar exactly as narrow as any of the prior six is not counted as
					// NR7.
					if (CurrentBar < 7) return false;
					double range0 = High[0] - Low[0];
					for (int i = 1; i <= 6; i++)
					{
						if ((High[i] - Low[i]) <= range0) return false; // current bar must be the narrowest
					}
					return true;
				}
				

						#region Auto SS9/Dot likelihood and trend test
						/// <summary>
						/// A scope flip on this bar sets the direction and restarts both counters
						/// at 0. Otherwise _sinceFlip grows every bar and _trendBars grows only
						/// while a direction is set. Bull is checked first, though the exclusive
						/// gates cannot produce both flips on one bar.
						/// </summary>
						private void UpdateTrendStateFromFlips()
						{
							// Treat a flip THIS bar as the freshest signal
							if (bullScopeFlip)
							{
								_trendDir  = 1;
								_sinceFlip = 0;
								_trendBars = 0;     // reset streak on flip
								return;
							}
							else if (bearScopeFlip)
							{
								_trendDir  = -1;
								_sinceFlip = 0;
								_trendBars = 0;     // reset streak on flip
								return;
							}

							// No flip this bar: age the state and maintain streak
							if (_trendDir != 0)
							{
								_sinceFlip++;
								_trendBars++;       // continue streak while trend is alive
							}
							else
							{
								// flat — keep ticking sinceFlip but don't accumulate streak
								_sinceFlip++;
							}
						}
						/// <summary>
						/// True while a bear signal is still within the lookback, or on the very
						/// bar the trend direction flipped down.
						/// </summary>
						private bool OppFlipAgainstBull()
						{
							// True if a bear divergence is still active or we just flipped down this bar.
							return BearDivStillActive() || (_trendDir == -1 && _sinceFlip == 0);
						}

						private bool OppFlipAgainstBear()
						{
							return BullDivStillActive() || (_trendDir == 1 && _sinceFlip == 0);
						}
						/// <summary>
						/// Mode gate times 0.95; Sport on a time chart gives 0.095.
						/// </summary>
						private double CurrentEnterGate()
						{
							var mode = SelectedMode == TradingBotMode.Autopilot ? autopilotSelectedMode : SelectedMode;
							double baseGate = ModeGate(mode); // from Auto-Pilot (Eco/Comfort/Sport/Track)
							double warmup   = 0.95;          // slight loosening on fresh trend
							return baseGate * warmup;
						}
		
						/// <summary>
						/// Requires choppiness under 72, a 1-minute ADX of at least 16 when that
						/// indicator exists, a close above the 35 smoother, a positive 9-filter
						/// Trend, and _normEma above 85% of the enter gate.
						/// </summary>
						private bool TrendUpAnticipated()
						{
							// pre-exhaust upslope: price above SS35, SS9 up, modest energy, not chop/flat
							return  !(choppiness >= 72) &&
									!(adx1m  != null && adx1m[0] < 16) &&
									Close[0] > AuSuperSmootherFilter35.SuperSmoother[0] &&
									AuSuperSmootherFilter9.Trend[0] > 0 &&
									_normEma > (CurrentEnterGate() * 0.85);   // near enter-gate
						}

						private bool TrendDnAnticipated()
						{
							return  !(choppiness >= 72) &&
									!(adx1m  != null && adx1m[0] < 16) &&
									Close[0] < AuSuperSmootherFilter35.SuperSmoother[0] &&
									AuSuperSmootherFilter9.Trend[0] < 0 &&
									_normEma < -(CurrentEnterGate() * 0.85);  // near exit-gate
						}
						#region Dot & Cross Confirmation
						/// <summary>
						/// Refreshes the dot/cross event bars and the validations, then accepts if
						/// either the S1 or the S2 validation bar is at most FirstCandleMaxDistance
						/// bars old and LongFiltersOK holds. Once past the first two checks, it
						/// updates those fields even when it returns false.
						/// </summary>
						private bool BullConfirmNow()
						{   
							if (!EnableDotCrossStrategy) return false;
							if (!isWaitingBull) return false;

							// Re-seen events (no persistence)
							UpdateDotCrossEvents();
							UpdateDotCrossValidations();

							int maxBarsAway  = FirstCandleMaxDistance;
							int candidateBar = -1;

							if (bullValidationBar_S1 >= 0)
							{
								int barsSince = CurrentBar - bullValidationBar_S1;
								if (barsSince >= 0 && barsSince <= maxBarsAway)
									candidateBar = (candidateBar < 0) ? bullValidationBar_S1 : Math.Min(candidateBar, bullValidationBar_S1);
							}
							if (bullValidationBar_S2 >= 0)
							{
								int barsSince = CurrentBar - bullValidationBar_S2;
								if (barsSince >= 0 && barsSince <= maxBarsAway)
									candidateBar = (candidateBar < 0) ? bullValidationBar_S2 : Math.Min(candidateBar, bullValidationBar_S2);
							}
							if (candidateBar < 0) return false;                                        // validation not recent enough
							if (UseTSFilter && _bullPct < MinBullPctForLong) return false;
												return LongFiltersOK();                                                       // then the usual filters

						}

						private bool BearConfirmNow()
						{
							if (!EnableDotCrossStrategy) return false;
							if (!isWaitingBear) return false;
							UpdateDotCrossEvents();
							UpdateDotCrossValidations();

							int maxBarsAway = FirstCandleMaxDistance;
							int candidateBar = -1;									
							if (bearValidationBar_S1 >= 0)
							{
								int barsSince = CurrentBar - bearValidationBar_S1;
								if (barsSince >= 0 && barsSince <= maxBarsAway)
									candidateBar = (candidateBar < 0) ? bearValidationBar_S1 : Math.Min(candidateBar, bearValidationBar_S1);
							}
							if (bearValidationBar_S2 >= 0)
							{
								int barsSince = CurrentBar - bearValidationBar_S2;
								if (barsSince >= 0 && barsSince <= maxBarsAway)
									candidateBar = (candidateBar < 0) ? bearValidationBar_S2 : Math.Min(candidateBar, bearValidationBar_S2);
							}

							if (candidateBar < 0) return false;
							if (UseTSFilter && _bearPct < MinBearPctForShort) return false;
								
							return ShortFiltersOK();
						}
						#endregion
						#endregion
			// Preferred limit price:
			// - buys: the higher of the 9 filter and bar mid, capped at the close, then PullbackTicks lower
			private double LongLimitPrice()
			{
				double smooth9   = AuSuperSmootherFilter9.SuperSmoother[0];
				// Example with a 0.25 tick: filter 100.50, mid 100.25 and close 100.75 give a max
				// of 100.50, and the min with the close keeps 100.50. With PullbackTicks 2 the
				// limit is 100.00.
				double anchor    = Math.Min(Math.Max(smooth9, (High[0] + Low[0]) * 0.5), Close[0]);
				return anchor - (PullbackTicks * TickSize);
			}

			// - sells: the lower of the 9 filter and bar mid, floored at the close, then PullbackTicks higher
			private double ShortLimitPrice()
			{
				double smooth9   = AuSuperSmootherFilter9.SuperSmoother[0];
				// Example: filter 99.50, mid 99.75 and close 99.25 give a min of 99.50, and the
				// max with the close keeps 99.50. Two ticks higher is 100.00.
				double anchor    = Math.Max(Math.Min(smooth9, (High[0] + Low[0]) * 0.5), Close[0]);
				return anchor + (PullbackTicks * TickSize);
			}
			
						#region Swing helpers
						/// <summary>
						/// Runs on every call but acts only once per level, at the first gate
						/// update, so breakout tests have a level to compare against before any
						/// pivot forms.
						/// </summary>
						private void SeedSwingsIfNaN()
						{
							// Use current bar as a seed so first trend can be anchored early
							if (double.IsNaN(_swingHigh)) { _swingHigh = High[0]; _swingHighBar = CurrentBar; }
							if (double.IsNaN(_swingLow))  { _swingLow  = Low[0];  _swingLowBar  = CurrentBar; }
						}
						#endregion
				#region Core routines
        /// <summary>
        /// Strictly monotone over three bars; an equal pair fails both tests.
        /// </summary>
        private bool SlopeUp(ISeries<double> s)     { return s[0] > s[1] && s[1] > s[2]; }
        private bool SlopeDown(ISeries<double> s)   { return s[0] < s[1] && s[1] < s[2]; }

        /// <summary>
        /// Shared range of this bar and the prior bar divided by their combined range. Bars of
        /// 10–12 and 11–13 share 1 of 3, giving 0.33; a combined range of one tick or less returns
        /// 0.
        /// </summary>
        private double OverlapRatio(int barsAgo = 0)
        {
            double curH = High[barsAgo], curL = Low[barsAgo];
            double prevH = High[barsAgo + 1], prevL = Low[barsAgo + 1];
            double top = Math.Min(curH, prevH);
            double bot = Math.Max(curL, prevL);
            double inter = Math.Max(0.0, top - bot);
            double denom = Math.Max(curH, prevH) - Math.Min(curL, prevL);
            if (denom <= TickSize) return 0.0;
            return inter / denom;
        }

        /// <summary>
        /// True when ATR(3) is below 0.6 × ATR(14), or when the bar overlaps its predecessor by
        /// more than 0.6.
        /// </summary>
        private bool IsCompression()
        { // storm suppression (ATR contraction + overlap)
            return (atr3[0] < CompressATRFac * atr14[0]) || (OverlapRatio(0) > OverlapMax);
        }

        /// <summary>
        /// Holds when the close is at least the last swing high minus a quarter of ATR(14), so a
        /// close above the swing also counts.
        /// </summary>
        private bool NearBOSUp() { return Close[0] >= lastSwingHigh - BosTolATR * atr14[0]; }
        private bool NearBOSDown() { return Close[0] <= lastSwingLow  + BosTolATR * atr14[0]; }
		
		private int FindNearestDot(Trend dir, int lookback)
		{
		    return -1; // no dots
		}

		    private void BackfillMicro(int fromBarsAgo, int toBarsAgo, Trend dir)
		    {
		        for (int i = toBarsAgo; i <= fromBarsAgo; i++)
		            SetMicroState(i, dir);
		    }
        private void SetMicroState(int barsAgo, Trend dir) {  }
        private void SetWaveState(int barsAgo, Trend dir) {  }
		// ---------- Trends ----------
        private void UpdateWaveTrend()
        {
            // Up needs a close above the last swing high with the 34-bar regression rising three
            // bars in a row; down is the mirror. Otherwise the previous wave trend stands.
            wavePrev = waveTrend;
            bool up   = SlopeUp(lrWaveInd);
            bool down = SlopeDown(lrWaveInd);

            if (Close[0] > lastSwingHigh && up)    waveTrend = Trend.Up;
            else if (Close[0] < lastSwingLow && down)   waveTrend = Trend.Down;
            else if (waveTrend == Trend.None) waveTrend = wavePrev;

            SetWaveState(0, waveTrend);
        }

        private void UpdateMicroTrend()
        {
            // The micro trend follows the three-bar slope of the 10-bar regression, except during
            // compression, when the previous value is kept.
            microPrev = microTrend;
            suppressAnchors = IsCompression();

            Trend proposed = Trend.None;
            if (SlopeUp(lrMicroInd)) proposed = Trend.Up;
            if (SlopeDown(lrMicroInd)) proposed = Trend.Down;

            if (!suppressAnchors && proposed != Trend.None) microTrend = proposed;
            else if (microTrend == Trend.None) microTrend = microPrev;

            // The counters grow only while the trend keeps its direction; a Down bar zeroes
            // consecUp and an Up bar zeroes consecDn.
            if (microTrend == Trend.Up)   { consecUp++; consecDn = 0; }
            if (microTrend == Trend.Down) { consecDn++; consecUp = 0; }

            SetMicroState(0, microTrend);
        }

        /// <summary>
        /// Seeds an up pending flip at this bar and forces the micro trend up before the backfill
        /// attempt.
        /// </summary>
        private void OnBullishDivergence()
        {
            pendingFlip = Trend.Up;
            seedBar = CurrentBar;
            microTrend = Trend.Up;             // force seed on the divergence bar
            BackfillFromDot(Trend.Up);
        }

        private void OnBearishDivergence()
        {
            pendingFlip = Trend.Down;
            seedBar = CurrentBar;
            microTrend = Trend.Down;           // force seed on the divergence bar
            BackfillFromDot(Trend.Down);
        }

        private void BackfillFromDot(Trend dir)
        {
		    int dot = FindNearestDot(dir, LookbackDot);
		    if (dot >= 0)
		        BackfillMicro(dot, 0, dir);
        }

        private void MaybeClearPending()
        {
            // An up seed is spent once the close breaks the last swing high. Any seed lapses 15
            // bars after seedBar.
            if (pendingFlip == Trend.Up && Close[0] > lastSwingHigh) pendingFlip = Trend.None;
            if (pendingFlip == Trend.Down && Close[0] < lastSwingLow) pendingFlip = Trend.None;
            if (seedBar > -1 && (CurrentBar - seedBar) > 15) pendingFlip = Trend.None; // don't forget too quickly
        }

        /// <summary>
        /// Long alignment needs wave and micro both up, or an up pending flip near the swing high.
        /// It also needs a rising micro regression, ADX above 18, a close at or above EMA(55)
        /// (waived while an up flip is pending) and at least 3 consecutive up micro bars.
        /// </summary>
        private bool SideAlignedLong()
		{
			bool okWave   = waveTrend == Trend.Up;
			bool okMicro  = microTrend == Trend.Up;
			bool okPend   = (pendingFlip == Trend.Up && NearBOSUp());   // <-- BOS gate
			bool okEither = (okWave && okMicro) || okPend;
			
			bool microSlopeSignal = lrMicroInd[0] > lrMicroInd[1] && lrMicroInd[1] > lrMicroInd[2];
			bool adxOk    = adx[0] > AdxFloor;
            bool priceOK  = Close[0] >= ema55[0] || pendingFlip == Trend.Up;

            return okEither && microSlopeSignal && adxOk && priceOK && !(consecUp < MinRun);
        }

        private bool SideAlignedShort()
		{
			bool okWave   = waveTrend == Trend.Down;
			bool okMicro  = microTrend == Trend.Down;
			bool okPend   = (pendingFlip == Trend.Down && NearBOSDown()); // <-- BOS gate
			bool okEither = (okWave && okMicro) || okPend;
			
			bool microSlopeSignal = lrMicroInd[0] < lrMicroInd[1] && lrMicroInd[1] < lrMicroInd[2];
			bool adxOk    = adx[0] > AdxFloor;
            bool priceOK  = Close[0] <= ema55[0] || pendingFlip == Trend.Down;

            return okEither && microSlopeSignal && adxOk && priceOK && !(consecDn < MinRun);
        }

        /// <summary>
        /// Cooldown bars must pass between recorded alignments on a side; with 7, an alignment on
        /// bar 100 allows the next one on bar 107.
        /// </summary>
        private bool CooldownLongOK()  { return (CurrentBar - lastLongBar)  >= Cooldown; }
        private bool CooldownShortOK() { return (CurrentBar - lastShortBar) >= Cooldown; }
        #endregion
		
		 // ===================== Auto-Trend gates & helpers =====================
        
        // Fractal swings (len=1 => typical 3-bar fractals)
        private bool IsPivotHigh(int len = OW_PIV_LEN)
        {
            // With len 1 the pivot is confirmed one bar late: High[1] must be above both
            // neighbors, and equal highs do not qualify.
            if (CurrentBar < (len + 2)) return false;
            return High[len] > High[len - 1] && High[len] > High[len + 1];
        }
        private bool IsPivotLow(int len = OW_PIV_LEN)
        {
            if (CurrentBar < (len + 2)) return false;
            return Low[len] < Low[len - 1] && Low[len] < Low[len + 1];
        }
        private void UpdateSwings()
        {
            // A pivot updates both the breakout level and the wave level. The stored bar index is
            // the pivot bar, not the current one.
            if (IsPivotHigh(OW_PIV_LEN)) { _swingHigh = lastSwingHigh = High[OW_PIV_LEN]; _swingHighBar = CurrentBar - OW_PIV_LEN; }
            if (IsPivotLow(OW_PIV_LEN))  { _swingLow  = lastSwingLow  = Low [OW_PIV_LEN]; _swingLowBar  = CurrentBar - OW_PIV_LEN; }
        }
        #region Trend Channel Filters
        /// <summary>
        /// Requires expanding short-term ATR, overlap of at most 0.55, ADX of at least 16 (20 is
        /// assumed without ADX) and choppiness under 72.
        /// </summary>
        private bool CleanTape()
        {
            bool volExp  = (atr3[0] >= OW_ATR_RATIO * atr14[0]);                 // volatility expansion
            bool overlap = (OverlapRatio(0) <= OW_OVERLAP_MAX);                  // not choppy geometry
            bool trending= ((adx != null ? adx[0] : 20) >= OW_ADX_MIN);          // ADX filter on
            return volExp && overlap && trending
                   && (choppiness < 72);                                          // choppiness sanity
        }

        /// <summary>
        /// Same regime condition the trend gate uses for its candidates, without the breakout test.
        /// </summary>
        private bool RegimeUp()   { return Close[0] > AuSuperSmootherFilter35.SuperSmoother[0] && AuSuperSmootherFilter9.Trend[0] > 0; }
        private bool RegimeDown() { return Close[0] < AuSuperSmootherFilter35.SuperSmoother[0] && AuSuperSmootherFilter9.Trend[0] < 0; }

        #endregion
        #region Breakouts, Scope and Scoring
        /// <summary>
        /// Same breakout test as in UpdateAutoTrendGate, using this bar's effective cushion.
        /// </summary>
        private bool BrokeAboveSwing()
        {
            if (double.IsNaN(_swingHigh)) return false;
            return Close[0] > (_swingHigh + _owTickTolEff * TickSize);
        }
        private bool BrokeBelowSwing()
        {
            if (double.IsNaN(_swingLow)) return false;
            return Close[0] < (_swingLow - _owTickTolEff * TickSize);
        }

        // ---------------------------
        // Sniper scope draw (once per bar)
        // ---------------------------
        private void DrawScopeIfNeeded(bool bull)
        {
            // Each side keeps its own bar stamp, so a bull and a bear scope can both appear on one
            // bar, but never two of the same side.
            if (bull)
            {
                if (_lastScopeBullBar == CurrentBar) return;
                DrawSniperScope(true);
                _lastScopeBullBar = CurrentBar;
            }
            else
            {
                if (_lastScopeBearBar == CurrentBar) return;
                DrawSniperScope(false);
                _lastScopeBearBar = CurrentBar;
            }
        }

        // ---------------------------
        // Confirm + scope (bull/bear)
        // ---------------------------
        private bool BullConfirmAndScope()
        {
            // Draws the scope only when the confirm passes, and carries BullConfirmNow's field
            // updates with it.
            bool ok = BullConfirmNow();
            if (ok) DrawScopeIfNeeded(true);
            return ok;
        }

        private bool BearConfirmAndScope()
        {
            bool ok = BearConfirmNow();
            if (ok) DrawScopeIfNeeded(false);
            return ok;
        }
		
		// entry score: small, interpretable, easy to tweak
        private double LongEntryScore()
        {
            // The maximum score is 3.7. A dot and a cross alone give 2.0, which misses the 2.2
            // base threshold; adding an up regime gives 2.4, which clears it.
            double s = 0;
            if (Dot35At(0)) s += 1.0;                       // SS filter dot
            if (CrossSS9At(0)) s += 1.0;                    // SS9 cross
            if (bullScopeFlip) s += 0.6;                    // just flipped into long
            if (RegimeUp()) s += 0.4;                       // macro regime
            if (adx != null && adx[0] > 18) s += 0.3;       // trend strength
            if (choppiness < 60) s += 0.2;                  // not chop
            if ((CurrentBar - _lastBullAlignBar) <= 2) s += 0.2; // recency boost
            return s;
        }

        private double ShortEntryScore()
        {
            double s = 0;
            if (Dot35BearAt(0)) s += 1.0;
            if (CrossSS9DownAt(0)) s += 1.0;
            if (bearScopeFlip) s += 0.6;
            if (RegimeDown()) s += 0.4;
            if (adx != null && adx[0] > 18) s += 0.3;
            if (choppiness < 60) s += 0.2;
            if ((CurrentBar - _lastBearAlignBar) <= 2) s += 0.2;
            return s;
        }

        // keep thresholds conservative but usable: compare to cross-bot style 2.2 - ish
        private double DynLongThreshold()
        {
            // Example: the 2.2 base rises to 2.6 in chop, and to 2.4 in chop when the bias and the
            // long gate agree. The 1.6 floor matters only if the base is set lower.
            double th = EntryScoreThreshold;
            if (choppiness > 65 || (adx != null && adx[0] < 16)) th += 0.4; // tighten in chop/weak trend
            if (_mBias == +1 && canTradeLong) th -= 0.2;                    // ease when bias aligned
            return Math.Max(1.6, th);
        }

        private double DynShortThreshold()
        {
            double th = EntryScoreThreshold;
            if (choppiness > 65 || (adx != null && adx[0] < 16)) th += 0.4;
            if (_mBias == -1 && canTradeShort) th -= 0.2;
            return Math.Max(1.6, th);
        }
		/// <summary>
        /// Support/resistance touch detector on the 1-minute series.
        /// </summary>
        private void RunSRDetector()
		{
		    // Check secondary BIP data has enough history
		    if (CurrentBars[1] < 120) return;  // BIP 1 (1 minute) must have 120+ bars
		    
		    // With the 120-bar guard above, maxLook is always 100 here, so 101 one-minute bars are
		    // searched.
		    int maxLook = Math.Min(100, CurrentBars[1] - 1);
		    
		    if (maxLook < OW_RANGE_LOOK) return;
		    
		    bool supportFound = false;
		    bool resistanceFound = false;
		
		    //------------------ 1) PRICE‑TOUCH DETECTION ------------------//
		    // SUPPORT: Look for multiple bars touching the same low, with at least p touches
		    for (int p = 3; p <= 50; p++)
		    {
		        // The level is the lowest 1-minute low in the window. A touch is any bar whose low
		        // is within one tick of it and whose close is above it, so the lowest bar itself
		        // counts only if it closed above its low.
		        int lowestIdx = LowestBar(Lows[1], maxLook + 1);
		        double levelLow = Lows[1][lowestIdx];
		        int touches = 0;
		
		        for (int i = 0; i <= maxLook; i++)
		        {
		            // If this bar's low is within 1 tick of levelLow AND its close is strictly above levelLow, count it as a touch
		            if (Math.Abs(Lows[1][i] - levelLow) <= TickSize && Closes[1][i] > levelLow)
		            {
		                touches++;
		                if (touches == p)
		                {
		                    supportFound = true;
		
		                    // Draw the support label at the primary bar that holds that 1m bar
		                    int labelBarIndex = CurrentBar - BarsArray[0].GetBar(Times[1][i]);
		                    // labelBarIndex turns the 1-minute bar's time into a primary bars-ago
		                    // value. The zone then runs from that bar to 32 bars right of the
		                    // current bar.
		                    Draw.Text(this, $"Sup{p}_{CurrentBar}", "", labelBarIndex, levelLow - 5 * TickSize, Brushes.LimeGreen);
		                    Draw.Rectangle(this, $"SupZone{p}_{CurrentBar}",false,labelBarIndex,levelLow-2*TickSize,-32,levelLow+2*TickSize,Brushes.DarkGreen,Brushes.Transparent,20);				
							Draw.TextFixed(this,"MainAlert",PadTop(4) + "01: Support Zone Detected \nExpect a Bounce or Buying Pressure Incoming \n",TextPosition.TopLeft, Brushes.DeepSkyBlue,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
		
		                    break; // Exit support period loop
		                }
		            }
		        }
		        if (supportFound) break;
		    }
		
		    // RESISTANCE: Look for multiple bars touching the same high, with at least p touches
		    if (!supportFound)
		    {
		        // Resistance is searched only when no support was found on this bar, using the
		        // mirrored touch rule at the highest high.
		        for (int p = 3; p <= 50; p++)
		        {
		            int highestIdx = HighestBar(Highs[1], maxLook + 1);
		            double levelHigh = Highs[1][highestIdx];
		            int touches = 0;
		
		            for (int i = 0; i <= maxLook; i++)
		            {
		                // If this bar's high is within 1 tick of levelHigh AND its close is strictly below levelHigh, count it as a touch
		                if (Math.Abs(Highs[1][i] - levelHigh) <= TickSize && Closes[1][i] < levelHigh)
		                {
		                    touches++;
		                    if (touches == p)
		                    {
		                        resistanceFound = true;
		
		                        // Draw the resistance label at the primary bar that holds that 1m bar
		                        int labelBarIndex = CurrentBar - BarsArray[0].GetBar(Times[1][i]);
		                        Draw.Text(this, $"Res{p}_{CurrentBar}", "", labelBarIndex, levelHigh + 5 * TickSize, Brushes.Pink);
		                        Draw.Rectangle(this, $"ResZone{p}_{CurrentBar}",false,labelBarIndex,levelHigh+2*TickSize,-32,levelHigh-2*TickSize,Brushes.DarkRed,Brushes.Transparent,20);
								Draw.TextFixed(this,"MainAlert",PadTop(4) + "01: Resistance Zone Detected \nExpect a Pullback or Selling Pressure Incoming \n",TextPosition.TopLeft, Brushes.DeepPink,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
                                
		                        break; // Exit resistance period loop
		                    }
		                }
		            }
		            if (resistanceFound) break;
		        }
		    }
		}
        #endregion
        #region Dot & Cross Event Detection
        /// <summary>
        /// Track the latest bar each Dot and SS9 cross occurred.
        /// </summary>
        private void UpdateDotCrossEvents()
        {
            // Only raises the stamps: an event bar is kept until a newer event replaces it, so
            // calling this several times on one bar has no extra effect.
            if (Dot35At(0)) lastBullDotBar   = CurrentBar;   // bullish dot hit on this bar
            if (Dot35BearAt(0)) lastBearDotBar = CurrentBar;   // bearish dot hit on this bar
        
            if (CrossSS9At(0)) lastBullCrossBar = CurrentBar;
            if (CrossSS9DownAt(0)) lastBearCrossBar = CurrentBar;
        }

        /// <summary>
        /// Validate Strategy 1 (aligned) and Strategy 2 (slip) using pointer comparisons only.
        /// No continuous tracking; just compare the two latest event bars.
        /// Strategy 1 (aligned): abs(lastBullDotBar - lastBullCrossBar) &lt;= AlignWindowBars and Dot not before Cross → set bullValidationBar_S1
        /// Strategy 2 (Dot fired 0..AlignWindowBars bars after cross) → set bullValidationBar_S2
        /// </summary>
        private void UpdateDotCrossValidations()
        {
            // Turning the dot/cross strategy off erases every validation, so all of them must be
            // rebuilt after it is turned back on.
            if (!EnableDotCrossStrategy)
            {
                bullValidationBar_S1 = bullValidationBar_S2 = -1;
                bearValidationBar_S1 = bearValidationBar_S2 = -1;
                return;
            }
        
            // Only for the side that's armed
            if (isWaitingBull)
            {
                // Need both events AFTER the most recent divergence seed
                if (lastBullDivBar >= 0 &&
                    lastBullDotBar >= lastBullDivBar && lastBullCrossBar >= lastBullDivBar)
                {
                    // S1 aligned: Dot and Cross happened close together (≤ window), Dot not before Cross
                    if (Math.Abs(lastBullDotBar - lastBullCrossBar) <= AlignWindowBars &&lastBullDotBar >= lastBullCrossBar)
                        bullValidationBar_S1 = Math.Max(lastBullDotBar, lastBullCrossBar);
        
                    // S2 slip: Cross came first, then Dot within window
                    int dotToCross = lastBullDotBar - lastBullCrossBar; // non-negative when Dot is at or after Cross
                    // Example with window 1 and an arm on bar 500: a cross on 503 and a dot on 504
                    // give dotToCross 1, so S1 (the later of the two) and S2 both become 504. A
                    // dot on 502 comes before the cross and sets neither.
                    if (dotToCross >= 0 && dotToCross <= AlignWindowBars)
                        bullValidationBar_S2 = lastBullDotBar; // validated on the Dot side of the pair
                }
            }
        
        
                if (isWaitingBear)
            {
                if (lastBearDivBar >= 0 &&
                    lastBearDotBar >= lastBearDivBar && lastBearCrossBar >= lastBearDivBar)
                {
                    if (Math.Abs(lastBearDotBar - lastBearCrossBar) <= AlignWindowBars && lastBearDotBar >= lastBearCrossBar)
                        bearValidationBar_S1 = Math.Max(lastBearDotBar, lastBearCrossBar);
        
                    int dotToCross = lastBearDotBar - lastBearCrossBar;
                    if (dotToCross >= 0 && dotToCross <= AlignWindowBars)
                        bearValidationBar_S2 = lastBearDotBar;
                }
            }
        }
        #endregion
		#region Red Green/Detection then latch
				/// <summary>
				/// Red dot on the previous bar and green dot now; the same test as
				/// S3_BullFlipWithGap with k = 0.
				/// </summary>
				private bool RedThenGreenDotNow()
				{ // previous bar red dot, current bar green dot
					if (CurrentBar < 1) return false;
					return Dot35BearAt(1) && Dot35At(0);
				}
			
				private bool GreenThenRedDotNow()
				{ // previous bar green dot, current bar red dot
					if (CurrentBar < 1) return false;
					return Dot35At(1) && Dot35BearAt(0);
				}
		#endregion
				#region Signal Entry S3 Detection & Action
				// ===== FIRE-ONLY segment dot detection =====
				private bool S3_RedThenGreenDotNow()
				{
					// red at prev bar, then green NOW
					return CurrentBar >= 1 && Dot35BearAt(1) && Dot35At(0);
				}
				
				/// <summary>
				/// Used by the bear waiting block; both dots must fall on consecutive bars.
				/// </summary>
				private bool S3_GreenThenRedDotNow()
				{
					// green at prev bar, then red NOW
					return CurrentBar >= 1 && Dot35At(1) && Dot35BearAt(0);
				}
				/// <summary>
				/// Chart and sound side of a long entry only; the caller sends the order before
				/// this runs. It uses the same drawing tags as the confirm path, so both paths on
				/// one bar share their drawings.
				/// </summary>
				private void DoBullEntryActions()
				{
					if (UseLimitPullbackEntry)
					{
						double bullLimitPx = LongLimitPrice();
						Draw.Text(this,$"BullLimit_{CurrentBar}",$"LIMIT @ {bullLimitPx:0.00}",0,bullLimitPx + 3*TickSize,Brushes.Lime);
					}
					DrawScopeIfNeeded(true);
				
					Draw.TextFixed(this,"RnS",PadTop(14) + "✅ Entry Confirmed — Surf the Momentum!",TextPosition.TopLeft,Brushes.Green,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
					PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
				
					Draw.Text(this, Convert.ToString(CurrentBars[0]) + " Text_211221281509", "               Target", 0, Close[0] + Convert.ToInt32(StopLoss*StopLoss_To_Profit_Target_Ratio + 2)*TickSize, Brushes.Blue);
					Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_211221281509", false, 0, Close[0] + Convert.ToInt32(StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, -14, Close[0] + Convert.ToInt32(StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, Brushes.Red, DashStyleHelper.Solid, 4);
					Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_211331281509", false, 0, Close[0] + Convert.ToInt32(StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, -14, Close[0] + Convert.ToInt32(StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, Brushes.White, DashStyleHelper.Dash, 2);
					Draw.Text(this, Convert.ToString(CurrentBars[0]) + " Text_211441281509", SigBuyLmt, 0, Low[0]-14*TickSize, Brushes.Yellow);
					Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_22242441281509", false, 4, Close[0] - StopLoss*TickSize, -4, Close[0] - StopLoss*TickSize, Brushes.Yellow, DashStyleHelper.Solid, 4);
					Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_22092423421281509", false, 4, Close[0] - StopLoss*TickSize, -4, Close[0] - StopLoss*TickSize, Brushes.Red, DashStyleHelper.Dash, 2);
				
				}
				
				private void DoBearEntryActions()
				{
					if (UseLimitPullbackEntry)
					{
						double shortLimitPx = ShortLimitPrice();
						Draw.Text(this,$"BearLimit_{CurrentBar}",$"LIMIT @ {shortLimitPx:0.00}",0,shortLimitPx - 3*TickSize,Brushes.DeepPink);
					}
					DrawScopeIfNeeded(false);
				
					Draw.TextFixed(this,"RnS",PadTop(14) + "✅ Entry Confirmed — Surf the Momentum!",TextPosition.TopLeft,Brushes.Red,new NinjaTrader.Gui.Tools.SimpleFont("Arial", UiFontSize),Brushes.Transparent,Brushes.Transparent,0);
					PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
				
					Draw.Text(this, Convert.ToString(CurrentBars[0]) + " Text_2211235422291509", "               Target", 0, Close[0] + Convert.ToInt32(-StopLoss*StopLoss_To_Profit_Target_Ratio - 2)*TickSize, Brushes.Blue);
					Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_2222235422291509", false, 0, Close[0] + Convert.ToInt32(-StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, -14, Close[0] + Convert.ToInt32(-StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, Brushes.Green, DashStyleHelper.Solid, 4);
					Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_2233235422291509", false, 0, Close[0] + Convert.ToInt32(-StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, -14, Close[0] + Convert.ToInt32(-StopLoss*StopLoss_To_Profit_Target_Ratio)*TickSize, Brushes.White, DashStyleHelper.Dash, 2);
					Draw.Text(this, Convert.ToString(CurrentBars[0]) + " Text_2244235422291509", "SELL", 0, High[0]+14*TickSize, Brushes.Yellow);
					Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_2223424235422291509", false, 4, Close[0] + StopLoss*TickSize, -4, Close[0] + StopLoss*TickSize, Brushes.Yellow, DashStyleHelper.Solid, 4);
					Draw.Line(this, Convert.ToString(CurrentBars[0]) + " Line_20924243235222491509", false, 4, Close[0] + StopLoss*TickSize, -4, Close[0] + StopLoss*TickSize, Brushes.Red, DashStyleHelper.Dash, 2);
				
				}
				
				// ===== Dot-flip with gap =====
				private bool S3_BullFlipWithGap(int k)
				{
					// Gap k bars BETWEEN: prev dot at (barsAgo = k+1) must be RED, then current dot GREEN
					int prevBarsAgo = k + 1;
					// Dot35BearAt needs one more bar of history than this guard checks, so it
					// returns false on its own when history is short.
					if (CurrentBar < prevBarsAgo) return false;
				
					bool prevIsRed  = Dot35BearAt(prevBarsAgo);
					bool nowIsGreen = Dot35At(0);
				
					return prevIsRed && nowIsGreen;
				}
				
				private bool S3_BearFlipWithGap(int k)
				{
					int prevBarsAgo = k + 1;
					if (CurrentBar < prevBarsAgo) return false;
				
					bool prevIsGreen = Dot35At(prevBarsAgo);
					bool nowIsRed    = Dot35BearAt(0);
				
					return prevIsGreen && nowIsRed;
				}
				#region Filter 
				// Master veto (regime/trend): 
			
				private bool LongFiltersOK()
				{
					// The gate is required whatever UseTSFilter is; the percentage check applies
					// only while that filter is on.
					if (!canTradeLong) return false;
					if (UseTSFilter && (_bullPct < MinBullPctForLong)) return false;
					return true;
				}
				
				private bool ShortFiltersOK()
				{
					if (!canTradeShort) return false;
					if (UseTSFilter && (_bearPct < MinBearPctForShort)) return false;
					return true;
				}
				#endregion
				#endregion
				
				#region Validation Gates
		   /// <summary>
		   /// Checks the state on this bar, not an edge. The validation block has already required
		   /// a rising edge, and this confirms the chosen gate still holds on the firing bar.
		   /// </summary>
		   private bool ValidationGateLongSatisfiedNow()
			{
				// Base momentum gate
				bool canTradeL = canTradeLong;
				// Optional TS gate
				bool tsL = !(UseTSFilter && _bullPct < MinBullPctForLong);

				switch (ValidationBotModeSelection)
				{
					case ValidationBotMode.Momentum:
						return canTradeL;
					case ValidationBotMode.TrendStrength:
						return tsL;
					case ValidationBotMode.Both:
						return canTradeL && tsL;
						
					default:
						return (canTradeL && tsL);
				}
			}

			private bool ValidationGateShortSatisfiedNow()
			{
				bool canTradeS = canTradeShort;
				bool tsS = !(UseTSFilter && _bearPct < MinBearPctForShort);

				switch (ValidationBotModeSelection)
				{
					case ValidationBotMode.Momentum:
						return canTradeS;
					case ValidationBotMode.TrendStrength:
						return tsS;
					case ValidationBotMode.Both:
						return canTradeS && tsS;
						
					default:
						return (canTradeS && tsS);
				}
			}
				/// <summary>
				/// Same inclusive window as the classic confirm, measured from
				/// lastBullDivBar/lastBearDivBar.
				/// </summary>
				private bool WithinWaitWindow(bool bullSide)
			{
				int waitBars = EffectiveWaitBars();
				int seed = bullSide ? lastBullDivBar : lastBearDivBar;
				if (seed < 0) return false;
				return (CurrentBar - seed) <= waitBars;
			}
			#endregion
		#region Wait and Tick Helpers
		//S3 Timing of entry
		private int EffectiveWaitBars()
		{
			// true wait bars = MaxWaitBars
			return Math.Max(0, MaxWaitBars);
		}
		/// <summary>
		/// Rounds half away from zero: a gap of 0.375 with a 0.25 tick is 1.5, which gives 2.
		/// </summary>
		private int TicksBetween(double a, double b)
        {
            return (int)Math.Round(Math.Abs(a - b) / TickSize, MidpointRounding.AwayFromZero);
        }
		
		#endregion
		#region UI Helpers
        /// <summary>
        /// TextFixed labels at TopLeft share one corner, and leading newlines stack them: 4 lines
        /// for the support/resistance alert, 8 for signal text, 12 for the trend message and 14 for
        /// entry prompts. Reusing a tag replaces that row.
        /// </summary>
        private static string PadTop(int lines)
        {
            return new string('\n', Math.Max(0, lines));
        }
		#endregion
		#region TradeZap Signal Entry/Managment

			// === Request an entry LONG (side carried via Signal Name) ===
			private void RequestBuyEntry(double limitPrice)
			{
				// One position and one working buy at a time; a request while either exists is
				// dropped without notice.
				if (Position.MarketPosition != MarketPosition.Flat) return;
				if (buyOrder != null && buyOrder.OrderState == OrderState.Working) return;
				// With UseLimitPullbackEntry the limit rests at the pullback price that the chart labels.
				if (UseLimitPullbackEntry) limitPrice = RoundToTick(LongLimitPrice());

				// Saved as the chase cap, and the working count is reset. buyOrder itself is
				// assigned only later, in OnOrderUpdate.
				lastRequestedBuyPrice = limitPrice;
				buyBarsWorking = 0;
				// The signal name selects the stop and target bound at DataLoaded.
				EnterLongLimit(Contract, limitPrice, SigBuyLmt);
			}

			// === Request an entry SHORT (side carried via Signal Name) ===
			private void RequestSellEntry(double limitPrice)
			{
				if (Position.MarketPosition != MarketPosition.Flat) return;
				if (sellOrder != null && sellOrder.OrderState == OrderState.Working) return;
				if (UseLimitPullbackEntry) limitPrice = RoundToTick(ShortLimitPrice());

				lastRequestedSellPrice = limitPrice;
				sellBarsWorking = 0;
				EnterShortLimit(Contract, limitPrice, SigSellLmt);
			}

		// === Centralized working-order management with chase + promotion ===
		private void ManagePendingEntries()
		{
			// Long (BUY) working management
			if (buyOrder != null && buyOrder.OrderState == OrderState.Working && buyOrder.Name == SigBuyLmt)
			{
				// Counts the first bar after submission. The submission bar itself is not counted
				// because this runs before new requests.
				buyBarsWorking++;

				// Chase price toward touch-minus-ChaseTicks
				if (IsRealtime && ChaseTicks > 0 && lastChangeBarBuy != CurrentBar)
				{
					// Example with a 0.25 tick and ChaseTicks 2: an ask of 100.00 gives a target
					// of 99.50. With a request at 99.75 the min keeps 99.50, and the order moves
					// because it differs by at least a tick.
					double tgt = GetSafeAskOrClose() - ChaseTicks * TickSize;
                    double cappedTarget = RoundToTick(Math.Min(lastRequestedBuyPrice, tgt));
					if (cappedTarget > 0 && Math.Abs(cappedTarget - buyOrder.LimitPrice) >= TickSize)
					{
						ChangeOrder(buyOrder, buyOrder.Quantity, cappedTarget, 0);
						lastChangeBarBuy = CurrentBar;
					}
				}

				// Time-based promotion on window close
				if (buyBarsWorking >= PendingOrderMaxBars)
				{
					// Promotion happens later, in OnOrderUpdate, when the cancel is confirmed. If
					// the order fills first, nothing is promoted.
					promoteBuyPending = PromoteToMarketOnTimeout;
					CancelOrder(buyOrder);
					// handled in OnOrderUpdate on cancel
				}
			}

			// Short (SELL) working management
			if (sellOrder != null && sellOrder.OrderState == OrderState.Working && sellOrder.Name == SigSellLmt)
			{
				sellBarsWorking++;

				if (IsRealtime && ChaseTicks > 0 && lastChangeBarSell != CurrentBar)
				{
					// The sell chase target is the bid plus ChaseTicks, never below the original
					// request.
					double tgt = GetSafeBidOrClose() + ChaseTicks * TickSize;
				    double cappedTarget = RoundToTick(Math.Max(lastRequestedSellPrice, tgt));
					if (cappedTarget > 0 && Math.Abs(cappedTarget - sellOrder.LimitPrice) >= TickSize)
					{
						ChangeOrder(sellOrder, sellOrder.Quantity, cappedTarget, 0);
						lastChangeBarSell = CurrentBar;
					}
				}

				if (sellBarsWorking >= PendingOrderMaxBars)
				{
					promoteSellPending = PromoteToMarketOnTimeout;
					CancelOrder(sellOrder);
				}
			}
		}
		
		// === Safe helpers ===
		private bool IsRealtime { get { return State == State.Realtime && !IsInStrategyAnalyzer; } }

		private double RoundToTick(double px)
		{
			return Instrument.MasterInstrument.RoundToTickSize(px);
		}

		/// <summary>
		/// Outside real time, or when the bid is NaN, not positive or throws, the bar's close is
		/// returned.
		/// </summary>
		private double GetSafeBidOrClose()
		{
			if (State == State.Realtime)
			{
				try
				{
					double bid = GetCurrentBid();
					if (!double.IsNaN(bid) && bid > 0) return bid;
				}
				catch { /* fall through */ }
			}
			return Close[0];
		}

		private double GetSafeAskOrClose()
		{
			if (State == State.Realtime)
			{
				try
				{
					double ask = GetCurrentAsk();
					if (!double.IsNaN(ask) && ask > 0) return ask;
				}
				catch { /* fall through */ }
			}
			return Close[0];
		}
		
		// === helper to compute a capped marketable limit for promotion ===
		private double GetPromotionLimitPrice(bool isBuy)
		{
			// The bounded price is the current ask for a buy and the current bid for a sell, moved
			// by at most the cap.
			double touch = isBuy ? GetSafeAskOrClose() : GetSafeBidOrClose();

			// MaxPromotionSlippageTicks is the ceiling (e.g., 1–2 ticks)
			int cap = Math.Max(0, MaxPromotionSlippageTicks);

			if (isBuy)
			{
				// Marketable buy: cap above touch
				return RoundToTick(touch + cap * TickSize);
			}
			else
			{
				// Marketable sell: cap below touch
				return RoundToTick(touch - cap * TickSize);
			}
		}

		// === Order lifecycle tracking ===
		protected override void OnOrderUpdate(
			Order        order,
			double       limitPrice,
			double       stopPrice,
			int          quantity,
			int          filled,
			double       averageFillPrice,
			OrderState   orderState,
			DateTime     time,
			ErrorCode    error,
			string       nativeError)
		{
			// Track active buy leg
			if (order.Name == SigBuyLmt || order.Name == SigBuyMkt)
				buyOrder = order;

			// Track active sell leg
			if (order.Name == SigSellLmt || order.Name == SigSellMkt)
				sellOrder = order;

			// Clear local refs when leg ends
			if (order == buyOrder)
			{
				// Filled, cancelled or rejected all end the leg and clear its tracking, which lets
				// RequestBuyEntry send again.
				if (orderState == OrderState.Filled || orderState == OrderState.Cancelled || orderState == OrderState.Rejected)
				{
					bool wasCancelled = (orderState == OrderState.Cancelled);
					
					buyOrder = null;
					buyBarsWorking = 0;
					lastRequestedBuyPrice = double.NaN;
					lastChangeBarBuy = -1;
					
					// Honor promotion only on cancel and only if flat
					if (wasCancelled && promoteBuyPending && Position.MarketPosition == MarketPosition.Flat)
					{
						// Marketable limit promotion (no naked final leg)
						double bounded = GetPromotionLimitPrice(true); // true = buy
						// The promoted order uses the _MKT name, which ManagePendingEntries
						// neither chases nor times out, and it carries that name's stop and
						// target.
						EnterLongLimit(Contract, bounded, SigBuyMkt);
					}
					// Cleared on every leg end, so a pending promotion never carries over to a
					// later order.
					promoteBuyPending     = false;
				}
			}

			if (order == sellOrder)
			{
				if (orderState == OrderState.Filled || orderState == OrderState.Cancelled || orderState == OrderState.Rejected)
				{
					bool wasCancelled = (orderState == OrderState.Cancelled);
					
					sellOrder = null;
					sellBarsWorking = 0;
					lastRequestedSellPrice = double.NaN;
					lastChangeBarSell = -1;
					
					// Honor promotion only on cancel and only if flat
					if (wasCancelled && promoteSellPending && Position.MarketPosition == MarketPosition.Flat)
					{
						// Marketable limit promotion (no naked final leg)
						double bounded = GetPromotionLimitPrice(false); // false = sell
						EnterShortLimit(Contract, bounded, SigSellMkt);
					}
					promoteSellPending     = false;
				}
			}
		}
			#endregion
		#region OnStateChange Managment
        /// <summary>
        /// SetDefaults fills in defaults. Configure adds the four extra series, whose order fixes
        /// BarsInProgress 1 to 4. DataLoaded binds stops and targets and builds the indicators;
        /// because stop and target ticks are read from StopLoss there, later edits need a reload.
        /// </summary>
        protected override void OnStateChange()
		{
			if (State == State.SetDefaults)
			{	
			Name = "DrametroBot";
			Description = "Regime-adaptive signal engine that detects divergence across multiple lookbacks, arms a bar-limited confirmation window and expires cleanly if not confirmed. Auto-tunes by market regime (or fixed mode) and provides clear pre-signal and confirm/expire prompts for discretionary or automated execution.";
			// Bar-close evaluation: all logic runs once per completed bar, and index [0] is that
			// closed bar.
			Calculate = Calculate.OnBarClose;
			IsOverlay = true;
			// OnBarUpdate also waits for 100 bars on every series itself.
			BarsRequiredToTrade = 100;
			EntriesPerDirection = 1;
			EntryHandling = EntryHandling.AllEntries;
			IsExitOnSessionCloseStrategy = true;
			ExitOnSessionCloseSeconds = 30;
			// Each fill gets its own stop and target sized to that fill.
			StopTargetHandling = StopTargetHandling.PerEntryExecution;
			Slippage = 0;
			TraceOrders = false;
			RealtimeErrorHandling = RealtimeErrorHandling.StopCancelCloseIgnoreRejects;
			// Gives each optimization pass a new instance, so field state does not leak between
			// passes.
			IsInstantiatedOnEachOptimizationIteration = true;

			//Variables Ticking
			GrossProfit = 0;  
			StopLoss = 50;
			StopLoss_To_Profit_Target_Ratio = 1;
			Daily_Max_Loss = -1000;
			Daily_Max_Profit = 1000; 
			ok_to_trade = true;
			Contract = 1;
			GrossProfit = 0;
			AutoExit	= true;
			// Only the time of day is compared later; the date part from parsing is ignored.
			Start 	= DateTime.Parse("06:30", System.Globalization.CultureInfo.InvariantCulture);
			End 	= DateTime.Parse("13:00", System.Globalization.CultureInfo.InvariantCulture);
			        ValidationBotModeSelection = ValidationBotMode.Both;
        // Opt1 – “RS&SR at same time” path
        EnableValidationAsEntry = false;
        UseValAsEntry_Opt1_CanTradeOnly = false;

        // Opt2 – “RS at least” path
        UseValAsEntry_Opt2_TrendStrengthOnly = false;

        // Opt3 – junction pattern, last leg arrives within window
        UseValAsEntry_Opt3_Both_LastLegWins = false;

		}

			else if (State == State.Configure)
			{
				// This order sets BarsInProgress: 1 is the 1-minute series, then 2, 3 and 4 are
				// 300, 400 and 500 volume. volBip300/400/500 and every CurrentBars[n]/Closes[n]
				// index assume it.
				AddDataSeries(BarsPeriodType.Minute, 1);
				AddDataSeries(BarsPeriodType.Volume, 300);
				AddDataSeries(BarsPeriodType.Volume, 400);
				AddDataSeries(BarsPeriodType.Volume, 500);
			}

			else if (State == State.DataLoaded)
			{                     			
				// Each signal name used for entries needs its own stop/target pair here; an entry
				// under a name not listed would have no stop or target.
				SetStopLoss(SigBuyLmt, CalculationMode.Ticks, StopLoss, false);
				// Math.Round rounds half to even, so 50 × 1.25 = 62.5 gives a 62-tick target.
				SetProfitTarget(SigBuyLmt, CalculationMode.Ticks, (int)Math.Round(StopLoss*StopLoss_To_Profit_Target_Ratio));
				SetStopLoss(SigSellLmt, CalculationMode.Ticks, StopLoss, false);
				SetProfitTarget(SigSellLmt, CalculationMode.Ticks, (int)Math.Round(StopLoss*StopLoss_To_Profit_Target_Ratio));
				SetStopLoss(SigBuyMkt,  CalculationMode.Ticks, StopLoss, false);
				SetProfitTarget(SigBuyMkt, CalculationMode.Ticks, (int)Math.Round(StopLoss*StopLoss_To_Profit_Target_Ratio));
				SetStopLoss(SigSellMkt, CalculationMode.Ticks, StopLoss, false);
				SetProfitTarget(SigSellMkt, CalculationMode.Ticks, (int)Math.Round(StopLoss*StopLoss_To_Profit_Target_Ratio));
				// Three periods per series; the 300, 400 and 500 sets take their own closes and so
				// are indexed in their own bars.
				Stochastics1 = Stochastics(Close, 7, 14, 2);
				Stochastics2 = Stochastics(Close, 7, 28, 2);
				Stochastics3 = Stochastics(Close, 7, 42, 2);
				Stochastics300_1 = Stochastics(Closes[2], 7, 14, 2);
				Stochastics300_2 = Stochastics(Closes[2], 7, 28, 2);
				Stochastics300_3 = Stochastics(Closes[2], 7, 42, 2);
				Stochastics400_1 = Stochastics(Closes[3], 7, 14, 2);
				Stochastics400_2 = Stochastics(Closes[3], 7, 28, 2);
				Stochastics400_3 = Stochastics(Closes[3], 7, 42, 2);
				Stochastics500_1 = Stochastics(Closes[4], 7, 14, 2);
				Stochastics500_2 = Stochastics(Closes[4], 7, 28, 2);
				Stochastics500_3 = Stochastics(Closes[4], 7, 42, 2);
				rsiIndicator300 = RSI(Closes[2], 14, 3);
				macdIndicator300 = MACD(Closes[2], 12, 26, 9);
				rsiIndicator400 = RSI(Closes[3], 14, 3);
				macdIndicator400 = MACD(Closes[3], 12, 26, 9);
				rsiIndicator500 = RSI(Closes[4], 14, 3);
				macdIndicator500 = MACD(Closes[4], 12, 26, 9);
				
			    // Both smoothers run on the primary close.
			    AuSuperSmootherFilter9 = AuSuperSmootherFilter(Close, 2, 9);
				AuSuperSmootherFilter35 = AuSuperSmootherFilter(Close, 2, 35);
			#region Trendstrength Variables
			// --- Auto Lin Reg Period Setup ---
			
			lrByBip = new NinjaTrader.NinjaScript.Indicators.LinReg[BarsArray.Length];
			lrActivePeriodByBip = new int[BarsArray.Length];
			for (int i = 0; i < lrActivePeriodByBip.Length; i++)
				lrActivePeriodByBip[i] = -1;

			trendEmaByBip = new double[BarsArray.Length];
		for (int i = 0; i < trendEmaByBip.Length; i++) trendEmaByBip[i] = 0.0;
			
			#endregion
			
				lrWaveInd = LinReg(Close, WaveLen);
				lrMicroInd = LinReg(Close, MicroLen);
				atr14 = ATR(14);
				atr3  = ATR(3);
				ema55 = EMA(55);
				adx = ADX(14);

				// Create them once; keep references for later use
				if (BarsArray.Length > 1 && BarsArray[1] != null) {
					// The 1-minute ADX and EMAs are created only when the extra series exists.
					adx1m   = ADX(Closes[1],  14);
					ema1m50 = EMA(Closes[1], 50);
					ema1m200= EMA(Closes[1], 200);
				}
				// The gauge font size is fixed here from UiFontSize.
				_scanFont = new NinjaTrader.Gui.Tools.SimpleFont("Consolas", UiFontSize) { Bold = true };
			}
		}
		#endregion
		
        #region Properties
        /// <summary>
        /// Returns the bare Name for chart and list labels.
        /// </summary>
        public override string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// Read-only guide text in the property grid; the empty setter lets the grid and serializer
        /// assign to it without effect.
        /// </summary>
        [NinjaScriptProperty]
		[Display(Name = "📌 Chart Setup Tip", Order = 0, GroupName = "00 • Strategy Setup Guide")]
		[ReadOnly(true)]
		[Browsable(true)]
		public string ChartSetupTip
		{
			get {return "Use a Volume chart with \nbar value 500–1000 (default: 500).";}
			set { } // non-user editable
		}

		/// <summary>
		/// Autopilot lets the auto-mode scorer pick. Any other value is copied into
		/// autopilotSelectedMode and used directly for scan windows, regression length and gates.
		/// </summary>
		[NinjaScriptProperty]
		[Display(
		Name   = "Trading Mode",
		Description = "Select your trading strategy mode",
		Order  = 1,
		GroupName= "Mode Settings"
		)]
		public TradingBotMode SelectedMode { get; set; }
		
		/// <summary>
		/// Guide text only. It has no NinjaScriptProperty attribute, so it is not passed as a
		/// strategy parameter.
		/// </summary>
		[Display(Name = "⏳ Wait Window — Guide", Order = 0, GroupName = "01 • Wait Window")]
		[ReadOnly(true)]
		[Browsable(true)]
		public string WaitWindowTip
		{
			get {return "How many candles to wait after a signal.\n0 = no wait. If no confirmation by then,\n skip the trade.";}
			set { } // non-user editable
		}
		#endregion
    }
}
