/*
 * Chart indicator that, on each closed primary bar, reads added 1-minute and 300/400/500-volume
 * series and draws stochastic setup lines, a trend-strength gauge, and entry, stop, target and
 * exit prompts with sounds. OnBarUpdate runs in a fixed order: breakout settings, a 1-minute
 * support/resistance scan, mode scoring by median, the swing-breakout gate behind
 * canTradeLong/canTradeShort, then the gauge. A scan over a bars-ago range sized by the mode arms
 * bull or bear waits. A Dot & Cross pair, a dot flip or a validation flip can confirm a wait
 * inside its window. Every path past warm-up saves the gate into prevCanLong/prevCanShort for next
 * bar's edge tests.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
using System.Windows.Media;
#endregion

namespace NinjaTrader.NinjaScript.Indicators
{
	/// <summary>
	/// All state lives in instance fields that persist between bars. The order in which OnBarUpdate
	/// touches them decides what each later step sees on the same bar.
	/// </summary>
	public class DrametroPro : Indicator
	{
		/// <summary>
		/// Direction states for the wave and micro trend trackers and for pendingFlip. None is the
		/// start value and means no direction has been set yet.
		/// </summary>
		private enum Trend { Up, Down, None }
		private enum TrendPhase { Flat, UpBreakout, UpTrend, DownBreakout, DownTrend }

		/// <summary>
		/// Size for every Arial text object drawn by the class. The gauge font is built from it
		/// once in State.DataLoaded, so a change reaches the gauge only after the indicator
		/// reloads.
		/// </summary>
		[NinjaScriptProperty]
		[Range(8, 24)]
		[Display(Name = "Chart UI Font Size", GroupName = "Parameters", Order = 96)]
		public int UiFontSize { get; set; } = 13;         // default size
		public bool ConfirmOnlyOnFlipBar;
		public bool EnableTwinLatchTLS ;
		public bool AllowPrevCrossDotNow ;
		public bool EnableOppositeDotAssist;
		
		/* ===== Trend Strength gauge (bull% | bear%) ===== */
		private int _scanPct = 0;                // 0..100 (overall score)
		/// <summary>
		/// Set from the gauge votes: +1 when bull votes outnumber bear votes, -1 for the reverse, 0
		/// on a tie. It only selects the gauge background colour.
		/// </summary>
		private int _scanDir = 0;                // +1 up, -1 down
		/// <summary>
		/// One fixed tag, so each Draw.TextFixed call for the gauge replaces the previous gauge
		/// instead of adding another object.
		/// </summary>
		private const string _scanTag = "TS_GAUGE_TOPRIGHT";
		private SimpleFont _scanFont;

		// We still hold last displayed percentages (for UI), but we no longer show them on the console line.
		private int _bullPct = 0;                // 0..100 (current)
		private int _bearPct = 0;                // 0..100 (current)
		/// <summary>
		/// Previous-bar copies of _bullPct/_bearPct. The rising-through tests in the
		/// validation-as-entry and exit-alert blocks compare them with the current values, so they
		/// must be written after the new percentages are computed and before those blocks run.
		/// </summary>
		private int _prevBullPct = 0;            // 0..100 (previous)
		private int _prevBearPct = 0;            // 0..100 (previous)

		// Track if the strategy is waiting for a combination of dot flip and crossing SS9
		private bool tlsBullWaiting = false;
		private bool tlsBearWaiting = false;

		// Track if the strategy is waiting for a combination of dot flip and crossing SS9
		private bool tlsBullLatchedTrend = false;  // 35↔9 fired once this session
		private bool tlsBullLatchedTS    = false;  // 35↔9 fired once this session

		private bool tlsBearLatchedTrend = false;  // 35↔9 fired once this session
		private bool tlsBearLatchedTS    = false;  // 35↔9 fired once this session
		/// <summary>
		/// Both filters run on the primary Close. The 35 filter's SuperSmoother series is the line
		/// Close is compared with for dots, regime and gauge votes. The 9 filter's Trend series is
		/// read by sign: a move from non-positive to positive is a bull cross, and a move from
		/// non-negative to negative is a bear cross.
		/// </summary>
		private AuSuperSmootherFilter AuSuperSmootherFilter9, AuSuperSmootherFilter35;
		/// <summary>
		/// Three stochastic setups on the primary series that differ only in K period (14, 28, 42,
		/// with D 7 and smoothing 2, set in State.DataLoaded). A K/D turn on any one of them counts
		/// as an event.
		/// </summary>
		private Stochastics Stochastics1, Stochastics2, Stochastics3;
		/// <summary>
		/// The same three setups on the 300-volume series (BarsInProgress index 2). The 400 and 500
		/// groups below use indexes 3 and 4.
		/// </summary>
		private Stochastics Stochastics300_1, Stochastics300_2, Stochastics300_3;   // 300-volume
		private Stochastics Stochastics400_1, Stochastics400_2, Stochastics400_3;   // 400-volume
		private Stochastics Stochastics500_1, Stochastics500_2, Stochastics500_3;   // 500-volume
		/// <summary>
		/// Wait flags. They are set when a new event is armed and cleared by timeout or by a
		/// confirmed entry. The Dot &amp; Cross, gap-0 dot-flip and arming-bar confirmations clear
		/// both flags, so after one of them neither side is left pending.
		/// </summary>
		private bool isWaitingBull, isWaitingBear;
		/// <summary>
		/// Written from the median-score row in the mode scoring only when not every volume series
		/// is in its low-volatility state. Otherwise they keep their last values.
		/// </summary>
		private double volatility;
		/// <summary>
		/// Choppiness reading of the median row; a higher value means more sideways movement. The
		/// auto cooldown resolver reads it before the mode update runs, so it sees the previous
		/// bar's value.
		/// </summary>
		private double choppiness;
		private double slope14;
		private bool marketFrozen = false;

		// Parameters
		private RSI rsiIndicator300, rsiIndicator400, rsiIndicator500;
		/// <summary>
		/// RSI and MACD for each volume series, read only by the mode scoring and by the export of
		/// the median row. Only MACD's Diff series is used.
		/// </summary>
		private MACD macdIndicator300, macdIndicator400, macdIndicator500;

		// State
		private bool canTradeLong, canTradeShort;

		// === Lin-reg avg (Adaptive_LinReg_Avg) helpers ===
		private const int volBip300 = 2;
		/// <summary>
		/// BarsInProgress indexes of the added volume series. They depend on the order of the
		/// AddDataSeries calls in State.Configure, where index 1 is the 1-minute series.
		/// </summary>
		private const int volBip400 = 3;
		private const int volBip500 = 4;
		private LinReg[] lrByBip;               // per-BIP LinReg
		private int[] lrActivePeriodByBip;      // chosen period per BIP

		// --- PROTECT TL/SR FLIPS: track state changes
		private bool inTradeBull, inTradeBear;
		/// <summary>
		/// Gate values saved at the end of the previous processed bar. The flip edges
		/// bullScopeFlip/bearScopeFlip and the momentum rising edge for validation-as-entry compare
		/// them with the current canTradeLong/canTradeShort.
		/// </summary>
		private bool prevCanLong, prevCanShort;

		// --- PROTECT TL/SR FLIPS: scope on flip edges (then we use normal 35/9 confirmations)
		private bool bullScopeFlip;  // TL/SR flipped up this bar (no immediate dot enter)
		/// <summary>
		/// Cleared at the start of signal processing each bar and set only on the bar where the
		/// gate changes side. UpdateTrendStateFromFlips reads them.
		/// </summary>
		private bool bearScopeFlip;  // TL/SR flipped down this bar (no immediate dot enter)

		// ---- Trend (35) tint working series (per-bip; we'll use 0/300/400/500)
		private double[] trendEmaByBip;   // EMA(close) per-BIP for trend tinting

		#region Auto Mode (Market-Adaptive Selection)
		/* Auto Mode removed from UI — autopilot logic retained below */

		// ===== Adaptive TS (Eco/Comfort/Sport/Track) =====
		private ADX adx1m;
		private EMA ema1m50, ema1m200;
		private double _emaNormGate;      // EMA(normRaw) for adaptive thresholds
		private int _persistUp, _persistDn;
		private TrendPhase _phase = TrendPhase.Flat;

		// For diagnostics/scanner: last raw features used by the autopilot
		private double _mMacd, _mSlope;
		/// <summary>
		/// Majority of three votes from the median row: slope sign, RSI above 52 or below 48, and
		/// MACD Diff sign. It lowers the long or short entry threshold by 0.2 when it agrees with
		/// the open gate.
		/// </summary>
		private int _mBias;               // -1 = bear, 0 = flat, +1 = bull
		private double _normEma;          // normalized score EMA used for Track breakouts

		#endregion

		// === Dynamic reentry override flags ===
		private bool reentryActiveBull = false;
		private bool reentryActiveBear = false;

		#region Wave/Trend Detection

		// Indicators and Importable Series (Wave and Micro)
		private LinReg lrWaveInd, lrMicroInd;
		/// <summary>
		/// ATR(14) and ATR(3) on the primary series. Their ratio decides the auto hold time and
		/// feeds the compression and clean-tape tests.
		/// </summary>
		private ATR atr14, atr3;
		/// <summary>
		/// EMA(55) and ADX(14) on the primary series, used by the side-alignment tests. ADX also
		/// feeds the auto cooldown and the entry scoring.
		/// </summary>
		private EMA ema55;
		private ADX adx;

		// Zero-lag divergence and movement state
		private bool suppressAnchors;
		private double lastSwingHigh, lastSwingLow;
		/// <summary>
		/// Count the consecutive bars the micro trend stayed up or down; each one resets the other.
		/// SideAlignedLong/Short require at least MinRun bars.
		/// </summary>
		private int consecUp, consecDn;
		#endregion

		// ============================================================================
		// AUTO DETERMINED MOMENTUM WAVE TREND FILTER (NO-LAG COMPUTE) — DrametroPro
		// (AUTO controls: Breakout cushion / Hold-time / Cooldown — adapts to market)
		// ============================================================================

		private int _trendDir = 0, _trendBars = 0;

		// Rolling confirmations used by flip logic
		private int _upOkCnt = 0, _dnOkCnt = 0;

		// ---- TREND STATE (exported for strategy gates)
		private int _owTrend = 0;                 // +1 up, -1 down, 0 chop/cool
		/// <summary>
		/// Signed persistence counter in UpdateAutoTrendGate. It grows upward on consecutive
		/// up-breakout bars and downward on consecutive down-breakout bars, resets to 0 on a bar
		/// with neither, and is cleared again whenever the trend flips.
		/// </summary>
		private int _owPersistOk = 0;             // converted from bars-okay counter
		/// <summary>
		/// Pivot half-width for IsPivotHigh/IsPivotLow. With 1, a pivot is a bar higher (or lower)
		/// than the one bar on each side, and it is confirmed one bar later.
		/// </summary>
		private const int OW_PIV_LEN     = 1;     // pivot left/right length
		private const int OW_RANGE_LOOK  = 20;    // lookback bars to measure range / overlap
		private const double OW_OVERLAP_MAX  = 0.55;  // max bar overlap allowed for a clean tape
		/// <summary>
		/// Used by the auto resolver and by CleanTape: a bar counts as expanding when ATR(3) is at
		/// least 0.70 times ATR(14).
		/// </summary>
		private const double OW_ATR_RATIO    = 0.70;  // require ATR_fast >= ratio * ATR_slow
		private const int OW_ADX_MIN         = 16;  // quality floor

		// --- S3 Dot-Flip / validation-as-entry state
		private bool isWaitingBullFlip, isWaitingBearFlip;
		/// <summary>
		/// Per-arm fire flags for the dot-flip path. The arm methods reset them only when the
		/// dot-flip option is on and the event is newer than the last dot-flip event.
		/// </summary>
		private bool s3BullFiredThisArm, s3BearFiredThisArm;
		private bool s3BullWaiting, s3BearWaiting;
		private bool s3BullFired, s3BearFired;
		private bool bullLegA_MomentumValidated, bullLegB_TsValidated;
		/// <summary>
		/// Validation-as-entry legs: A is the gate's rising edge and B is Trend Strength rising
		/// through its minimum. Both are cleared on each new arm and after a validation entry, and
		/// Option 3 uses them to remember which leg came first.
		/// </summary>
		private bool bearLegA_MomentumValidated, bearLegB_TsValidated;

		/// <summary>
		/// Bars since the gate last flipped. Starting at 9999 lets the first flip pass any
		/// cooldown.
		/// </summary>
		private int _owSinceFlip = 9999;
		/// <summary>
		/// Last confirmed swing high and low for the breakout test. They stay NaN until
		/// SeedSwingsIfNaN copies the first bar's high and low.
		/// </summary>
		private double _swingHigh = double.NaN;
		private double _swingLow  = double.NaN;
		private int _swingHighBar = -1;
		private int _swingLowBar  = -1;

		// -------- AUTO-resolved flip parameters (used by intelligence layer)
		private double _owTickTolEff = 2;         // effective breakout cushion in ticks (AUTO or Manual)
		private int    _owCooldownEff = 1;        // effective cooldown bars (AUTO or Manual)
		private int    _owPersistEff  = 1;        // effective hold-time bars (AUTO or Manual)
		#region Scope Gating


		// UI signature gating for "Waiting for" and "Bull/Bear Surge Forming"
		private int _lastScopeBullBar = -1;
		/// <summary>
		/// Last bar a scope was drawn for each side. DrawScopeIfNeeded compares it with CurrentBar,
		/// so several confirm paths on one bar draw only one scope.
		/// </summary>
		private int _lastScopeBearBar = -1;
		#endregion

		// --- Event counters for Dot/Cross anywhere in window
		private int lastBullDotBar   = -1;   // last bar when 35 Dot (any side) appeared
		/// <summary>
		/// Absolute bar indexes of the latest dot and cross events for each side, with -1 meaning
		/// none seen yet. UpdateDotCrossValidations compares them with the arm bar.
		/// </summary>
		private int lastBearDotBar   = -1;   // last bar when 35 Dot (any side) appeared
		private int lastBullCrossBar = -1;   // last bar when SS9 Cross (any side) appeared
		private int lastBearCrossBar = -1;   // last bar when SS9 Cross (any side) appeared
		/// <summary>
		/// These hold absolute bar indexes, not bars ago. They are cleared only when the Dot &amp;
		/// Cross option is off, so BullConfirmNow and BearConfirmNow limit them by their distance
		/// from the current bar.
		/// </summary>
		private int bullValidationBar_S1 = -1, bullValidationBar_S2 = -1;   // Dot & Cross — bars_ago from current bar
		private int bearValidationBar_S1 = -1, bearValidationBar_S2 = -1;   // Dot & Cross — bars_ago from current bar

		// --- Arming bar tracking (Pull Back / Dot-Flip)
		private int bullArmFlipBar  = -1;   // bar when Bull flip occurred (isWaitingBull = true)
		private int bearArmFlipBar  = -1;   // bar when Bear flip occurred (isWaitingBear = true)

		/// <summary>
		/// Bar where the current dot-flip wait began. The dot-flip window in OnBarUpdate is
		/// measured from here.
		/// </summary>
		private int s3BullArmBar = -1;
		private int s3BearArmBar = -1;

		// Anchor to the one active bull divergence
		private int s3BullDivAbs = -1; // absolute bar index of the armed bull divergence bar
		/// <summary>
		/// Absolute index of the newest event that armed the dot-flip path. An event at the same or
		/// an older index does not rearm it.
		/// </summary>
		private int s3BearDivAbs = -1; // same for bear

		/// <summary>
		/// Set to the arm bar on each new arm and back to -1 after a validation entry.
		/// </summary>
		private int bullValSeedBar  = -1;
		private int bearValSeedBar  = -1;

		private double _waitEma   = -1.0;

		public DrametroPro()
		{
			VendorLicense("ExampleVendor", "DrametroPro", "www.vendor.example", "sales@vendor.example", null);
		}

		#region Properties
		/// <summary>
		/// Read-only guide text. The empty setter ignores any stored value, so the property always
		/// shows the constant.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "📌 Chart Setup Tip", Order = 0, GroupName = "00 • Strategy Setup Guide")]
		[Browsable(true)]
		[ReadOnly(true)]
		public string ChartSetupTip { get { return "Use a Volume chart with \nbar value 500–1000 (default: 500).";} set { } }

		/// <summary>
		/// Autopilot lets the mode chosen by the volume-series scoring apply. Any other value
		/// overrides it everywhere the mode is resolved.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Trading Mode", Description = "Select your trading strategy mode", Order = 1, GroupName = "Mode Settings")]
		public TradingMode SelectedMode { get; set; }

		/// <summary>
		/// Stop distance in ticks for the drawn stop line. The target distance is this value times
		/// the ratio below.
		/// </summary>
		[NinjaScriptProperty]
		[Range(1, int.MaxValue)]
		[Display(Name = "StopLoss", Order = 94, GroupName = "Parameters")]
		public int StopLoss { get; set; }

		/// <summary>
		/// Target ticks = Convert.ToInt32(StopLoss × ratio), which rounds halves to even: 50 × 1
		/// gives 50, 25 × 1.5 = 37.5 gives 38, and 50 × 0.25 = 12.5 gives 12.
		/// </summary>
		[NinjaScriptProperty]
		[Range(0, double.MaxValue)]
		[Display(Name = "StopLoss_To_Profit_Target_Ratio", Order = 95, GroupName = "Parameters")]
		public double StopLoss_To_Profit_Target_Ratio { get; set; }

		/// <summary>
		/// Turns on the dot-flip path. Each new bull or bear event arms it, and it fires at most
		/// once per arm.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Enable PullBack (Dot-Flip)", GroupName = "02 • Entry Validation", Order = 4, Description = "Bull: red dot (prev) → green dot (now) after a bull divergence. Bear: green dot (prev) → red dot (now) after a bear divergence. First hit only within MaxWaitBars.")]
		public bool EnableDotFlipS3 { get; set; } = true;

		/// <summary>
		/// Gap in bars between the opposite dot and the current dot. The scan in OnBarUpdate clamps
		/// this to no more than S3MaxGapBars, and a gap g means the opposite dot sits g+1 bars
		/// back.
		/// </summary>
		[NinjaScriptProperty]
		[Range(0, 20)]
		[Display(Name = "Min Gap Bars", GroupName = "02 • Entry Validation", Order = 5, Description = "Min bars BETWEEN the opposite dot and the current dot (0 = previous bar).")]
		public int S3MinGapBars { get; set; }

		[NinjaScriptProperty]
		[Range(0, 20)]
		[Display(Name = "Max Gap Bars", GroupName = "02 • Entry Validation", Order = 6, Description = "Max bars BETWEEN the opposite dot and the current dot.")]
		public int S3MaxGapBars { get; set; } = 12;

		[NinjaScriptProperty]
		[Display(Name = "Enable BreakOut (Dot & Cross)", GroupName = "02 • Entry Validation", Order = 10)]
		public bool EnableDotCrossStrategy { get; set; } = true;

		/// <summary>
		/// BullConfirmNow/BearConfirmNow accept a validation bar only if it is 0 to this many bars
		/// before the current bar. With 1, a validation on bar 480 can confirm on bar 480 or 481.
		/// </summary>
		[NinjaScriptProperty]
		[Range(0, 20)]
		[Display(Name = "First Candle Max Distance", GroupName = "02 • Entry Validation", Order = 11, Description = "Bars allowed from validation to the first trend candle (your spec is 0..8).")]
		public int FirstCandleMaxDistance { get; set; } = 1;

		/// <summary>
		/// Decides which legs ValidationGateLongSatisfiedNow/ShortSatisfiedNow require. Any value
		/// not listed is treated as Both.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Validation Mode", GroupName = "02 • Entry Validation", Order = 15, Description = "Select how each strategy validates: canTrade only, Trend Strength only, or both")]
		public ValidationMode ValidationModeSelection { get; set; }

		[NinjaScriptProperty]
		[Display(Name = "Enable Validation as Entry", GroupName = "02 • Entry Validation", Order = 16, Description = "Allow validation events to act as the entry when strategy is pending")]
		public bool EnableValidationAsEntry { get; set; }

		/// <summary>
		/// Bound to the Trend Strength leg of validation-as-entry, although it is listed first in
		/// the panel.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Option 1 — Use Trend Strength", GroupName = "02 • Entry Validation", Order = 17)]
		public bool UseValAsEntry_Opt2_TrendStrengthOnly { get; set; }

		/// <summary>
		/// Bound to the gate rising-edge (momentum) leg of validation-as-entry.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Option 2 — Use Momentum flip", GroupName = "02 • Entry Validation", Order = 18)]
		public bool UseValAsEntry_Opt1_CanTradeOnly { get; set; }

		/// <summary>
		/// When on, this option takes precedence over the other two. A validation entry then needs
		/// both legs and fires on the bar the second one arrives.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Option 3 — Use BOTH, last leg wins", GroupName = "02 • Entry Validation", Order = 19, Description = "When both legs are needed, fire on whichever occurs last")]
		public bool UseValAsEntry_Opt3_Both_LastLegWins { get; set; }

		/// <summary>
		/// Largest allowed gap from the SS9 cross to a later 35 dot for a Dot &amp; Cross
		/// validation. With 0, both must fall on the same bar.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Dot & Cross Align Window", GroupName = "02 • Entry Validation", Order = 12, Description = "Max bars between Dot and Cross for S1 alignment or S2 slip.")]
		[Range(0, 5)]
		public int AlignWindowBars { get; set; } = 1;

		[NinjaScriptProperty]
		[Display(Name = "Use TrendStrength Filter", GroupName = "03 • Filters", Order = 0)]
		public bool UseTSFilter { get; set; } = true;

		/// <summary>
		/// Gauge percentages move in steps of 20 (five votes), so 80 needs at least four of five
		/// bull votes. Any value from 61 to 80 behaves the same.
		/// </summary>
		[NinjaScriptProperty]
		[Range(0, 100)]
		[Display(Name = "Min Bull % for Long", GroupName = "03 • Filters", Order = 1)]
		public int MinBullPctForLong { get; set; } = 80;
		[NinjaScriptProperty]
		[Range(0, 100)]
		[Display(Name = "Min Bear % for Short", GroupName = "03 • Filters", Order = 2)]
		public int MinBearPctForShort { get; set; } = 80;

		// EXIT for trend bar
		// ===================== Exit/Flatten Alerts — properties =====================
		[NinjaScriptProperty]
		[Display(Name = "EnableExitAlerts", GroupName = "04 • Exit Strategy", Order = 100)]
		public bool EnableExitAlerts { get; set; } = true;

		/// <summary>
		/// An exit alert fires when the opposing side's gauge percentage rises from below this
		/// value to at or above it. With 0 the from-below test can never hold, so no alert fires.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "ExitThreshold", GroupName = "04 • Exit Strategy", Order = 101)]
		[Range(0, 100)]
		public int ExitThreshold { get; set; } = 80;

		/// <summary>
		/// Minimum bars between two exit alerts on the same side. With 0 there is no spacing beyond
		/// the rising-through test itself.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "ExitCooldownBars", GroupName = "04 • Exit Strategy", Order = 102)]
		[Range(0, 100)]
		public int ExitCooldownBars { get; set; }

		// Validation State
		public double EntryScoreThreshold = 2.2;   // base bar: ~2.2, hot: ~2.5
		public double StopAtrX            = 0.90;  // stop = 0.9*ATR(14)
		public double TargetR             = 1.20;  // TP = 1.2R
		public double BreakEvenAtR        = 0.60;  // move to BE at ~0.6R
		public double TrailAtrX           = 0.60;  // chandelier = 0.6*ATR(14)

		/// <summary>
		/// Starting at int.MinValue makes the first cooldown test pass. Adding ExitCooldownBars
		/// (0..100) to it cannot overflow.
		/// </summary>
		private int _lastExitLongBar  = int.MinValue;
		private int _lastExitShortBar = int.MinValue;

		/// <summary>
		/// Chooses between the auto resolver at the top of OnBarUpdate and the three manual sliders
		/// for the breakout cushion, hold time and cooldown.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Use Auto Momentum Wave Tuning", GroupName = "05 • Trend Engine", Order = 0, Description = "If ON, the breakout cushion / hold-time / cooldown adapt to volatility & trend strength automatically.")]
		public bool UseAutoOW { get; set; } = true;

		/// <summary>
		/// Ticks beyond the last swing that Close must clear before a bar counts toward a breakout.
		/// The auto resolver keeps its own value within 2..6.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Breakout cushion (ticks)", GroupName = "05 • Trend Engine", Order = 1, Description = "How far price must break beyond the last swing to count as a real breakout. Higher = stricter.")]
		[Range(0, 20)]
		public int ManualBreakoutCushionTicks { get; set; } = 3;

		/// <summary>
		/// Consecutive breakout bars needed before the gate flips, used as _owPersistEff. With 1,
		/// the gate flips on the first qualifying bar.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Hold-time after breakout (bars)", GroupName = "05 • Trend Engine", Order = 2, Description = "Bars the breakout condition must persist before flipping the trend. Higher = fewer false flips.")]
		[Range(1, 10)]
		public int ManualHoldBarsAfterBreakout { get; set; } = 1;

		/// <summary>
		/// Bars since the last flip that must pass before another flip. With 0, flips can come on
		/// back-to-back bars.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "Cooldown after flip (bars)", GroupName = "05 • Trend Engine", Order = 3, Description = "Minimum bars to wait after a flip before allowing an opposite flip. Higher = less ping-pong.")]
		[Range(0, 10)]
		public int ManualCooldownBarsAfterFlip { get; set; } = 1;

		// Execution / Order placement
		[NinjaScriptProperty]
		[Display(Name = "UseLimitPullbackEntry", GroupName = "06 • Execution", Order = 0)]
		public bool UseLimitPullbackEntry { get; set; }                    // default OFF

		/// <summary>
		/// Ticks subtracted from (long) or added to (short) the pullback price in
		/// LongLimitPrice/ShortLimitPrice. It only moves the drawn LIMIT label.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name = "PullbackTicks", GroupName = "06 • Execution", Order = 1, Description = "Extra ticks beyond SS9/mid for the limit.")]
		[Range(0, 4)]
		public int PullbackTicks { get; set; }    // small improvement inside the bar
		#endregion

		// ---- Divergence arming / bookkeeping
		private int tlsBullArmBar = -1;
		private int tlsBearArmBar = -1;
		/// <summary>
		/// Bar on which the current wait was armed: CurrentBar at arming, not the bar of the event.
		/// Wait windows and the after-arm test for dots and crosses count from here.
		/// </summary>
		private int lastBullDivBar = -1;
		private int lastBearDivBar = -1;
		private int lastBullSignalBarChecked = -1;
		private int lastBearSignalBarChecked = -1;
		/// <summary>
		/// Absolute index of the event bar that last armed each side. The arm methods refuse an
		/// event at or before it, which keeps the same event from rearming as it slides back in the
		/// scan.
		/// </summary>
		private int bullArmAbsBar = -1;
		private int bearArmAbsBar = -1;
		/// <summary>
		/// Resolved mode used by every mode-dependent lookup. It starts as Sport until the first
		/// scoring pass, and SelectedMode overwrites it whenever that is not Autopilot.
		/// </summary>
		private TradingMode autopilotSelectedMode = TradingMode.Sport;
		private int lrActivePeriod = -1;
		/// <summary>
		/// Tag of the centre mode label, which is removed and redrawn on every processed bar.
		/// </summary>
		private string modeTextTag = "AutoModeDisplay";
		/// <summary>
		/// Last bar on which any bull (or bear) event was seen in the scan, whether or not it
		/// armed. BullDivStillActive/BearDivStillActive measure from it.
		/// </summary>
		private int lastBullDivSeenBar = -1;
		private int lastBearDivSeenBar = -1;
		private int lastBullResetBar = -1;
		private int lastBearResetBar = -1;
		private int _lastFlipBar  = -1000;
		private int _lastFlipBar2 = -1000;
		private int _lastBOBarUp  = -1000;
		private int _lastBOBarDn  = -1000;
		private int _lastPBBarUp  = -1000;
		private int _lastPBBarDn  = -1000;
		private double _mRsi  = 50.0;
		private double _mChop = 50.0;
		private int _lastBullAlignBar = -100000;
		private int _lastBearAlignBar = -100000;

		// ---- Wave / Micro trend settings
		private int    WaveLen        = 34;
		private int    MicroLen       = 10;
		/// <summary>
		/// Streak length that consecUp/consecDn must reach before SideAlignedLong/Short can pass.
		/// </summary>
		private int    MinRun         = 3;
		/// <summary>
		/// Minimum bars between two stamps made by the side-alignment checks in
		/// lastLongBar/lastShortBar.
		/// </summary>
		private int    Cooldown       = 7;
		private double BosTolATR      = 0.25;
		private double EarlyTolATR    = 0.5;
		private double CompressATRFac = 0.6;
		private double OverlapMax     = 0.6;
		/// <summary>
		/// ADX(14) must be above this for side alignment to pass.
		/// </summary>
		private double AdxFloor       = 18.0;
		private int    LookbackDot    = 7;

		private Trend waveTrend   = Trend.None;
		private Trend microTrend  = Trend.None;
		private Trend wavePrev    = Trend.None;
		private Trend microPrev   = Trend.None;
		private Trend pendingFlip = Trend.None;
		private int seedBar      = -1;
		/// <summary>
		/// Bars stamped when SideAlignedLong/Short passed and the cooldown allowed it. Starting at
		/// -1000 lets the first stamp pass.
		/// </summary>
		private int lastLongBar  = -1000;
		private int lastShortBar = -1000;
		private int _sinceFlip   = 9999;


		// ---- Wait-window resolver: bars allowed after a divergence (MaxWaitBars) ----
		private int EffectiveWaitBars()
		{
			// Clamps a negative setting to 0. Each caller compares elapsed bars with the result,
			// some inclusively with <= and the timeout with >=.
			return Math.Max(0, MaxWaitBars);
		}
		/// <summary>
		/// The chart label shows only Name.
		/// </summary>
		public override string DisplayName { get { return Name; } }

		/// <summary>
		/// One wait length shared by the Dot &amp; Cross, dot-flip and validation-as-entry paths.
		/// </summary>
		[NinjaScriptProperty]
		[Range(0, 20)]
		[Display(Name = "MaxWaitBars", GroupName = "01 • Wait Window", Order = 106, Description = "Bars allowed to wait after a divergence for a confirmation.")]
		public int MaxWaitBars { get; set; } = 12;            // default = 12

		// Optional tooltip card under the numeric
		[Display(Name = "⏳ Wait Window — Guide", GroupName = "01 • Wait Window", Order = 0)]
		[Browsable(true)]
		[ReadOnly(true)]
		public string WaitWindowTip { get { return "How many candles to wait after a signal.\n0 = no wait. If no confirmation by then,\n skip the trade."; } set { } }

		// ==================== AUTO MODE (Market-Adaptive) — full implementation ====================
		// --- Autopilot: analyze 300/400/500 volume-based BIPs and select trading mode ---
		private void UpdateAutoTradingMode()
		{
			// Single entry point for the mode update. It is called once per processed bar, after
			// the support/resistance scan and before the trend gate.
			UpdateAutoTradingMode_AllVolumes_Median();
		}

		/// <summary>
		/// Scores every volume series that has data, takes the median score to choose the mode, and
		/// copies that series' features into the fields the rest of the class reads. The score
		/// combines choppiness (±2), volatility above 1.15× its 20-bar average (+1), LinReg slope
		/// (±2), RSI (±2/±1) and MACD Diff (±2/±1), so it runs from -8 to +9. A fixed SelectedMode
		/// overrides the chosen mode at the end, after the export.
		/// </summary>
		private void UpdateAutoTradingMode_AllVolumes_Median()
		{
			int[] bips = new int[] { volBip300, volBip400, volBip500 };

			// metrics per BIP
			int[] scores = new int[bips.Length];
			bool[] validLow = new bool[bips.Length];
			int[] bipsUsed = new int[bips.Length];
			double[] vols = new double[bips.Length];
			double[] slopes = new double[bips.Length];
			double[] chops = new double[bips.Length];

			// dynamic size
			int count = 0;

			// local calc configs
			int atrPeriod = 14;
			int stdDevPeriod = 34;

			for (int i = 0; i < bips.Length; i++)
			{
				int bip = bips[i];
				// A series index beyond BarsArray is skipped, which leaves fewer rows.
				if (bip >= BarsArray.Length) continue;
				// Needs more bars than the StdDev period. The ATR loop below also reads back 14
				// bars plus one earlier close.
				if (CurrentBars[bip] < stdDevPeriod + 1) continue;

				double volatility = StdDev(Closes[bip], stdDevPeriod)[0];
				double slope14    = LinRegSlope(Closes[bip], 14)[0];
				double rsi        = (bip == volBip400) ? rsiIndicator400[0] :
				                    (bip == volBip500) ? rsiIndicator500[0] : rsiIndicator300[0];
				double macdDiff   = (bip == volBip400) ? macdIndicator400.Diff[0] :
				                    (bip == volBip500) ? macdIndicator500.Diff[0] : macdIndicator300.Diff[0];

				// local ATR(14)
				double atrSum = 0;
				// True range over the last 14 bars of this series. The same loop tracks the
				// highest high and lowest low over those bars for the choppiness ratio.
				double hi = Highs[bip][0], lo = Lows[bip][0];
				for (int j = 0; j < atrPeriod; j++)
				{
					double tr = Math.Max(Highs[bip][j] - Lows[bip][j],
					              Math.Max(Math.Abs(Highs[bip][j] - Closes[bip][j+1]),
					                       Math.Abs(Lows[bip][j]  - Closes[bip][j+1])));
					atrSum += tr;
					if (Highs[bip][j] > hi) hi = Highs[bip][j];
					if (Lows[bip][j]  < lo) lo = Lows[bip][j];
				}
				// Choppiness = 100·log10(sum of true ranges / (highest − lowest)) / log10(14).
				// Example: a sum of 20 and a range of 10 give 100·0.301/1.146 ≈ 26, a trending
				// reading. The 0.0001 floor avoids dividing by zero when the range is flat.
				double chop = 100 * Math.Log10(atrSum / Math.Max(0.0001, hi - lo)) / Math.Log10(atrPeriod);

				// low-vol guard candidate
				bool isLowVol = Math.Abs(Closes[bip][0] - Closes[bip][1]) < TickSize
				             && Math.Abs(Closes[bip][1] - Closes[bip][2]) < TickSize
				             && Volumes[bip][0] < 10;

				// scoring
				int score = 0;
				// Below 45 scores as trending (+2), above 65 as choppy (−2), and anything in
				// between scores nothing.
				if (chop < 45)  score += 2; else if (chop > 65) score -= 2;

				// Twenty-bar average of the same StdDev series, so the +1 needs current volatility
				// 15% above its recent level.
				double avgVol = SMA(StdDev(Closes[bip], stdDevPeriod), 20)[0];
				if (volatility > 1.15 * avgVol)               score += 1;

				if      (slope14 > 0.02)  score += 2;
				else if (slope14 < -0.015) score -= 2;

				// RSI bands: 60 and up +2, 50 up to 60 +1, 40 and below −2, above 40 and under 50
				// −1.
				if      (rsi >= 60) score += 2;
				else if (rsi >= 50 && rsi < 60) score += 1;
				else if (rsi <= 40) score -= 2;
				else if (rsi < 50)  score -= 1;

				// MACD Diff bands: 0.10 and up +2, 0.02 up to 0.10 +1, −0.10 and below −2, between
				// −0.10 and −0.02 −1.
				if      (macdDiff >=  0.10) score += 2;
				else if (macdDiff >=  0.02) score += 1;
				else if (macdDiff <= -0.10) score -= 2;
				else if (macdDiff <  -0.02) score -= 1;

				// store
				scores[count]   = score;
				// A series counts as low-volatility only when its last two close-to-close moves
				// are each under one tick and the current bar's volume is below 10.
				validLow[count] = isLowVol;
				// Rows are packed from index 0 by count, so skipped series leave no gaps. bipsUsed
				// records which series each row came from.
				bipsUsed[count]  = bip;
				vols[count]   = volatility;
				slopes[count] = slope14;
				chops[count]  = chop;
				count++;
			}

			// With no series ready, the mode and features keep their previous values and the
			// override at the end is skipped. OnBarUpdate applies a fixed mode separately.
			if (count == 0) return;

			// All used BIPs 'valid low vol'?
			bool anyValidLow = true; for (int i=0;i<count;i++) anyValidLow &= validLow[i];

			// Median score decides mode
			if (anyValidLow)
			{
				// The &= fold above is true only when every counted series is low-volatility. In
				// that case Eco is chosen and the feature export is skipped.
				autopilotSelectedMode = TradingMode.Eco;
			}
			else
			{
				int[] sorted = new int[count];
				Array.Copy(scores, sorted, count);
				Array.Sort(sorted);
				// Middle element of the sorted scores; with two rows it takes the higher one at
				// index 1. Example: scores 4, −1, 7 sort to −1, 4, 7, the median is 4, and the
				// mode becomes Sport.
				int median = sorted[count / 2];

				// Median 6 or more gives Track, 3 to 5 Sport, 1 to 2 Comfort, and 0 or below Eco.
				if (median >= 6)      autopilotSelectedMode = TradingMode.Track;
				else if (median >= 3) autopilotSelectedMode = TradingMode.Sport;
				else if (median >= 1) autopilotSelectedMode = TradingMode.Comfort;
				else                  autopilotSelectedMode = TradingMode.Eco;

				// Export median row's features for the 1m Scanner (what feeds the % bar)
				int idx = 0;
				// First row whose score equals the median. One always exists because the median
				// was taken from these scores.
				for (; idx < count; idx++) if (scores[idx] == median) break;

				// These assignments write the fields, not the loop locals of the same names, so
				// the rest of the class sees the median row.
				volatility = vols[idx];
				slope14    = slopes[idx];
				choppiness = chops[idx];

				// Sync the 1m Scanner's gauge inputs to the chosen BIP
				_mRsi  = (bipsUsed[idx] == volBip300) ? rsiIndicator300[0] :
				         (bipsUsed[idx] == volBip400) ? rsiIndicator400[0] : rsiIndicator500[0];
				_mMacd = (bipsUsed[idx] == volBip300) ? macdIndicator300.Diff[0] :
				         (bipsUsed[idx] == volBip400) ? macdIndicator400.Diff[0] : macdIndicator500.Diff[0];
				_mSlope= slope14;
				_mChop = choppiness;

				// Three-vote bias from the exported features. RSI between 48 and 52, or a slope or
				// Diff of exactly zero, gives no vote, and a tie gives 0.
				int b = 0, s = 0;
				if (_mSlope > 0) b++; else if (_mSlope < 0) s++;
				if (_mRsi   > 52) b++; else if (_mRsi   < 48) s++;
				if (_mMacd  > 0) b++; else if (_mMacd  < 0) s++;
				_mBias = (b > s ? 1 : (s > b ? -1 : 0));
			}

			// --- Master UI override ---
			if (SelectedMode != TradingMode.Autopilot)
				autopilotSelectedMode = SelectedMode;
		}


		// ====== Regime-aware divergence start helper ======
		// Autopilot follows the autopilot-selected mode. Other modes map a preset value.

		private int GetDivergenceStartByMode()
		{
			// Start of the bars-ago range scanned for events in OnBarUpdate. The effective mode is
			// the scored mode under Autopilot and the user's choice otherwise.
			TradingMode mode = (SelectedMode == TradingMode.Autopilot) ? autopilotSelectedMode : SelectedMode;

			const int presetTrack   = 20;  // allow earliest divergence wave to begin
			const int presetSport   = 15; // never earliest; still scalp friendly
			const int presetComfort = 10; // never earliest; intraday default
			const int presetEco     = 4;  // never earliest; low-noise regimes

			// --- auto-scale if we're on a VOLUME chart at the current BIP ---
			bool   isVolume = false;
			double Pcur     = 300.0;   // fallback if needed

			// Called from OnBarUpdate, which only gets past its first line for BarsInProgress 0,
			// so this reads the primary series' bar type.
			if (BarsInProgress < BarsArray.Length && BarsArray[BarsInProgress] != null)
			{
				var bp = BarsArray[BarsInProgress].BarsPeriod;
				isVolume = (bp.BarsPeriodType == BarsPeriodType.Volume);
				if (isVolume)
					Pcur = Math.Max(1, bp.Value);
			}

			if (isVolume)
			{
				// Scales the bars-ago count to the primary volume size around 300. Example at
				// 500-volume: scale ≈ 0.775, so Track 20 → 15, Sport 15 → 12, Comfort 10 → 8, Eco
				// 4 → 3. Math.Round rounds halves to even, and the result never drops below 3.
				double scale = Math.Sqrt(300.0 / Pcur);  // sqrt(G/P)
				int scaled(int v) { return Math.Max(3, (int)Math.Round(v * scale)); }
				switch (mode)
				{
					case TradingMode.Track:   return scaled(presetTrack);
					case TradingMode.Sport:   return scaled(presetSport);
					case TradingMode.Comfort: return scaled(presetComfort);
					case TradingMode.Eco:     return scaled(presetEco);
					default:                  return scaled(presetComfort);
				}
			}

			// Other charts: keep the original clean values
			switch (mode)
			{
				case TradingMode.Track:   return presetTrack;
				case TradingMode.Sport:   return presetSport;
				case TradingMode.Comfort: return presetComfort;
				case TradingMode.Eco:     return presetEco;
				default:                  return presetComfort;
			}
		}

		/// <summary>
		/// Inclusive end of the bars-ago scan, paired with GetDivergenceStartByMode. Example at
		/// 500-volume: Track 50 → 39, Sport 40 → 31, Comfort 30 → 23, Eco 20 → 15, with a floor of
		/// 12. On 100-volume the scale is about 1.73, so Track becomes 87.
		/// </summary>
		private int GetDivergenceLookbackByMode()
		{
			TradingMode mode = (SelectedMode == TradingMode.Autopilot) ? autopilotSelectedMode : SelectedMode;

			// Regime-true lookback: how far back we can see divergence arm
			const int lbTrack   = 50;   // swing context
			const int lbSport   = 40;   // scalp context
			const int lbComfort = 30;   // intraday baseline
			const int lbEco     = 20;   // ultra-low-vol: cleaner signals, faster resolution

			// --- scale ONLY when on a VOLUME chart
			bool   isVolume = false;
			double Pcur     = 300.0;   // fallback if we can't detect

			if (BarsInProgress < BarsArray.Length && BarsArray[BarsInProgress] != null)
			{
				var bp = BarsArray[BarsInProgress].BarsPeriod;
				isVolume = (bp.BarsPeriodType == BarsPeriodType.Volume);
				if (isVolume)
					Pcur = Math.Max(1, bp.Value); // e.g., 100, 300, 500, 800...
			}

			if (isVolume)
			{
				double scale = Math.Sqrt(300.0 / Pcur);  // sqrt(G/P)
				// Keep a minimum of 12 bars
				int scaled(int v) { return Math.Max(12, (int)Math.Round(v * scale)); }

				switch (mode)
				{
					case TradingMode.Track:   return scaled(lbTrack);
					case TradingMode.Sport:   return scaled(lbSport);
					case TradingMode.Comfort: return scaled(lbComfort);
					case TradingMode.Eco:     return scaled(lbEco);
					default:                  return scaled(lbComfort);
				}
			}

			// Other charts: unchanged constants
			switch (mode)
			{
				case TradingMode.Track:   return lbTrack;
				case TradingMode.Sport:   return lbSport;
				case TradingMode.Comfort: return lbComfort;
				case TradingMode.Eco:     return lbEco;
				default:                  return lbComfort;
			}
		}


		// ---- MicFrac/Bias External Time Frame
		private int GetLinRegPeriodByMode()
		{
			TradingMode mode = (SelectedMode == TradingMode.Autopilot) ? autopilotSelectedMode : SelectedMode;

			// If BIP is a volume chart, scale by sqrt(300/P) to preserve lookback across bar sizes
			var bp = BarsArray[BarsInProgress].BarsPeriod;
			if (bp.BarsPeriodType == BarsPeriodType.Volume)
			{
				int baseTrack=34, baseSport=21, baseComfort=14, baseEco=10;
				double scale = Math.Sqrt(300.0 / Math.Max(1, bp.Value));
				int scaled(int p){ return Math.Max(5, (int)Math.Round(p*scale)); }

				switch (mode)
				{
					case TradingMode.Track:   return scaled(baseTrack);
					case TradingMode.Sport:   return scaled(baseSport);
					case TradingMode.Comfort: return scaled(baseComfort);
					case TradingMode.Eco:     return scaled(baseEco);
					default:                  return scaled(baseComfort);
				}
			}

			switch (mode)
			{
				case TradingMode.Track:   return 50;
				case TradingMode.Sport:   return 34;
				case TradingMode.Comfort: return 21;
				case TradingMode.Eco:     return 14;
				default:                  return 21;
			}
		}
									
		/// <summary>
		/// True when Close moved from below the 35 SuperSmoother on the bar before lag to at or
		/// above it on bar lag, which is a bull dot. Example for lag 0: Close[1] &lt; SS[1] and
		/// Close[0] ≥ SS[0].
		/// </summary>
		private bool Dot35At(int lag)
		{
			// Need current bar lag AND a previous bar for the comparison
			if (CurrentBar < (lag + 1))
				return false;

			// 1-pole output series
			var ss = AuSuperSmootherFilter35.SuperSmoother;

			// "lag" = bars_ago; previous bar is "lag + 1"
			bool upNow   = Close[lag]     >= ss[lag];
			bool wasBelow= Close[(lag+1)] <  ss[(lag+1)];

			return upNow && wasBelow;
		}

		/// <summary>
		/// Bull cross of the 9 filter's Trend series at lag: not positive on the bar before and
		/// positive on that bar. The CurrentBar guard makes sure the older bar exists.
		/// </summary>
		private bool CrossSS9At(int lag)
		{
			if (CurrentBar < (lag + 1))
				return false;

			 // SS9 Trend: 0/1 direction
			var tr = AuSuperSmootherFilter9.Trend; 

			bool crossNow  = tr[lag]       > 0;
			bool wasNeg    = tr[(lag + 1)] <= 0;

			return crossNow && wasNeg;
		}

		// === Bear counterparts ===
		private bool Dot35BearAt(int lag)
		{
			// Bear dot: Close above the 35 line on the bar before and at or below it at lag. A bar
			// whose Close equals the line can be a bull dot or a bear dot, depending on which side
			// the prior bar was on.
			if (CurrentBar < (lag + 1)) return false;
			var ss = AuSuperSmootherFilter35.SuperSmoother;
			bool dnNow    = Close[lag]     <= ss[lag];
			bool wasAbove = Close[(lag+1)] >  ss[(lag+1)];
			return dnNow && wasAbove;
		}

		/// <summary>
		/// Bear cross: Trend non-negative on the bar before and negative at lag. A zero reading
		/// therefore counts as the earlier state for both directions.
		/// </summary>
		private bool CrossSS9DownAt(int lag)
		{
			if (CurrentBar < (lag + 1)) return false;
			var tr = AuSuperSmootherFilter9.Trend; // 0/1
			bool crossNow = tr[lag]       < 0;
			bool wasPos   = tr[(lag + 1)] >= 0;
			return crossNow && wasPos;
		}

		// Mark a bull-div using *absolute* bar index from "barsAgo" now
		private bool ArmBullFromSignalBarsAgo(int barsAgo)
		{
			// Converts bars ago to an absolute index, so the same event seen again on a later bar,
			// one more bar back, maps to the same index. Example: CurrentBar 500 and barsAgo 20
			// give 480; on bar 501 the event is found at 21, gives 480 again and is refused. The
			// caller stops its scan when this returns false.
			int absBar = CurrentBar - barsAgo;
			if (absBar <= bullArmAbsBar) return false;   // same event as last process

			isWaitingBull   = true;
			// The wait is measured from the bar of arming, not from the event bar.
			lastBullDivBar  = CurrentBar;
			bullArmAbsBar   = absBar;

			// S3 arm on every NEW bull div (no dependence on isWaitingBull)
			if (EnableDotFlipS3 && absBar > s3BullDivAbs)
			{
				// Dot-flip arming keeps its own newest-event index, so it rearms on every new
				// event even while a bull wait is already pending.
				s3BullDivAbs  = absBar;
				// Allow another flip attempt for this new div
				s3BullFired   = false;
				s3BullFiredThisArm = false;
				s3BullWaiting = true;
				s3BullArmBar = CurrentBar;          // our S3 window starts NOW
			}

			// reset Strategy-2 validations & record arm bar
			bullLegA_MomentumValidated = bullLegB_TsValidated = false;
			// Resetting both validation-as-entry legs keeps legs recorded for an earlier arm from
			// combining with this one.
			bullValSeedBar = CurrentBar;

			return true;
		}

		// Mark a bear-div using *absolute* bar index from "barsAgo" now
		private bool ArmBearFromSignalBarsAgo(int barsAgo)
		{
			// Bear mirror of ArmBullFromSignalBarsAgo, with its own duplicate check and its own
			// dot-flip state.
			int absBar = CurrentBar - barsAgo;
			if (absBar <= bearArmAbsBar) return false;   // same event as last process

			isWaitingBear  = true;
			lastBearDivBar = CurrentBar;
			bearArmAbsBar  = absBar;

			// S3 arm on every NEW bear div (no dependence on isWaitingBear)
			if (EnableDotFlipS3 && absBar > s3BearDivAbs)
			{
				s3BearDivAbs  = absBar;
				// Allow another flip attempt for this new div
				s3BearFired   = false;
				s3BearFiredThisArm = false;
				s3BearWaiting = true;
				s3BearArmBar = CurrentBar;          // our S3 window starts NOW
			}

			// reset Strategy-2 validations & record arm bar
			bearLegA_MomentumValidated = bearLegB_TsValidated = false;
			bearValSeedBar = CurrentBar;

			return true;
		}

		// Track how long since last div we saw in the lookback window
		private bool BullDivStillActive()
		{
			// True while the last bull event seen is within the mode's lookback. The start value
			// of -1 (none seen) returns false.
			int lookback = GetDivergenceLookbackByMode();
			return (lastBullDivSeenBar >= 0) && ((CurrentBar - lastBullDivSeenBar) <= lookback);
		}

		private bool BearDivStillActive()
		{
			int lookback = GetDivergenceLookbackByMode();
			return (lastBearDivSeenBar >= 0) && ((CurrentBar - lastBearDivSeenBar) <= lookback);
		}

        // Bull divergence check
        private bool BullDivAt300(int s)
        {
            // s is bars ago on the 300-volume series (index 2) and p is the bar before it. The
            // guard needs s+1 bars on that series.
            int p = s + 1;
            if (CurrentBars[2] < p) return false;

            // Setup A
            bool bull_S1_14_35_A =
                ( Stochastics300_1.K[s] > Stochastics300_1.D[s] &&
                  Stochastics300_1.K[p] < Stochastics300_1.D[p] &&
                  Stochastics300_1.K[s] < 20 &&
                  Stochastics300_1.D[s] < 20 &&
                  Stochastics300_1.D[0] > 20 &&
                  CrossAbove(Stochastics300_1.K, 20, 1) &&
                  Stochastics300_1.D[0] < 50 );

            // Setup B
            bool bull_S1_28_35_B =
                ( Stochastics300_2.K[s] > Stochastics300_2.D[s] &&
                  Stochastics300_2.K[p] < Stochastics300_2.D[p] &&
                  Stochastics300_2.K[s] < 20 &&
                  Stochastics300_2.D[s] < 20 &&
                  Stochastics300_2.D[0] > 20 &&
                  CrossAbove(Stochastics300_2.K, 20, 1) &&
                  Stochastics300_2.D[0] < 50 );

            // Setup C
            bool bull_S1_42_35_C =
                ( Stochastics300_3.K[s] > Stochastics300_3.D[s] &&
                  Stochastics300_3.K[p] < Stochastics300_3.D[p] &&
                  Stochastics300_3.K[s] < 20 &&
                  Stochastics300_3.D[s] < 20 &&
                  Stochastics300_3.D[0] > 20 &&
                  CrossAbove(Stochastics300_3.K, 20, 1) &&
                  Stochastics300_3.D[0] < 50 );

            // Any one setup is enough. Each needs K crossing above D at s with both below 20
            // there, and now D between 20 and 50 with K having just crossed above 20. The setups
            // differ only in K period (14, 28, 42).
            return bull_S1_14_35_A || bull_S1_28_35_B || bull_S1_42_35_C;
        }
        // Bear divergence check
        private bool BearDivAt300(int s)
        {
            // Mirror of BullDivAt300: K crosses below D with both above 80 at s, and now D is
            // between 50 and 80 with K having just crossed below 80.
            int p = s + 1;
            if (CurrentBars[2] < p) return false;

            // Setup A
            bool bear_S1_14_35_A =
                ( Stochastics300_1.K[s] < Stochastics300_1.D[s] &&
                  Stochastics300_1.K[p] > Stochastics300_1.D[p] &&
                  Stochastics300_1.K[s] > 80 &&
                  Stochastics300_1.D[s] > 80 &&
                  Stochastics300_1.D[0] < 80 &&
                  CrossBelow(Stochastics300_1.K, 80, 1) &&
                  Stochastics300_1.D[0] > 50 );

            // Setup B
            bool bear_S1_28_35_B =
                ( Stochastics300_2.K[s] < Stochastics300_2.D[s] &&
                  Stochastics300_2.K[p] > Stochastics300_2.D[p] &&
                  Stochastics300_2.K[s] > 80 &&
                  Stochastics300_2.D[s] > 80 &&
                  Stochastics300_2.D[0] < 80 &&
                  CrossBelow(Stochastics300_2.K, 80, 1) &&
                  Stochastics300_2.D[0] > 50 );

            // Setup C
            bool bear_S1_42_35_C =
                ( Stochastics300_3.K[s] < Stochastics300_3.D[s] &&
                  Stochastics300_3.K[p] > Stochastics300_3.D[p] &&
                  Stochastics300_3.K[s] > 80 &&
                  Stochastics300_3.D[s] > 80 &&
                  Stochastics300_3.D[0] < 80 &&
                  CrossBelow(Stochastics300_3.K, 80, 1) &&
                  Stochastics300_3.D[0] > 50 );

            return bear_S1_14_35_A || bear_S1_28_35_B || bear_S1_42_35_C;
        }
        // Draw logic for Bull
        private void DrawBullDivLinesAt300(int s)
        {
            // Recomputes the three setups so that each matching one draws its own line. Callers
            // only call this after BullDivAt300 returned true.
            int p = s + 1;
            if (CurrentBars[2] < p) return;

            bool bull_S1_14_35_A =
                ( Stochastics300_1.K[s] > Stochastics300_1.D[s] &&
                  Stochastics300_1.K[p] < Stochastics300_1.D[p] &&
                  Stochastics300_1.K[s] < 20 &&
                  Stochastics300_1.D[s] < 20 &&
                  Stochastics300_1.D[0] > 20 &&
                  CrossAbove(Stochastics300_1.K, 20, 1) &&
                  Stochastics300_1.D[0] < 50 );

            bool bull_S1_28_35_B =
                ( Stochastics300_2.K[s] > Stochastics300_2.D[s] &&
                  Stochastics300_2.K[p] < Stochastics300_2.D[p] &&
                  Stochastics300_2.K[s] < 20 &&
                  Stochastics300_2.D[s] < 20 &&
                  Stochastics300_2.D[0] > 20 &&
                  CrossAbove(Stochastics300_2.K, 20, 1) &&
                  Stochastics300_2.D[0] < 50 );

            bool bull_S1_42_35_C =
                ( Stochastics300_3.K[s] > Stochastics300_3.D[s] &&
                  Stochastics300_3.K[p] < Stochastics300_3.D[p] &&
                  Stochastics300_3.K[s] < 20 &&
                  Stochastics300_3.D[s] < 20 &&
                  Stochastics300_3.D[0] > 20 &&
                  CrossAbove(Stochastics300_3.K, 20, 1) &&
                  Stochastics300_3.D[0] < 50 );

            if (bull_S1_14_35_A)
            {
                // Line from the 300-volume bar s ago (its time and low) to the current primary
                // bar's low. The tag holds CurrentBar and s, so each bar keeps its own lines and a
                // repeat on the same bar replaces one. All event messages share one TextFixed tag,
                // so the newest replaces the old.
                Draw.Line(this, "BullLine11_" + CurrentBar + "_" + s, false, Times[2][s], Lows[2][s], Time[0], Low[0], Brushes.Green, DashStyleHelper.Dash, 3);
                Draw.TextFixed(this, "oceancurrent", PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n", TextPosition.TopLeft, Brushes.Lime, new SimpleFont("Arial", UiFontSize), Brushes.Transparent, Brushes.Transparent, 0);
                // The sound plays once per matching setup, so two setups on the same bar sound
                // twice.
                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }
            if (bull_S1_28_35_B)
            {
                Draw.Line(this, "BullLine22_" + CurrentBar + "_" + s, false, Times[2][s], Lows[2][s], Time[0], Low[0], Brushes.Blue,  DashStyleHelper.Dash, 3);
                Draw.TextFixed(this, "oceancurrent", PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n", TextPosition.TopLeft, Brushes.Lime, new SimpleFont("Arial", UiFontSize), Brushes.Transparent, Brushes.Transparent, 0);
                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }
            if (bull_S1_42_35_C)
            {
                Draw.Line(this, "BullLine33_" + CurrentBar + "_" + s, false, Times[2][s], Lows[2][s], Time[0], Low[0], Brushes.DeepSkyBlue, DashStyleHelper.Dash, 3);
                Draw.TextFixed(this, "oceancurrent", PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n", TextPosition.TopLeft, Brushes.Lime, new SimpleFont("Arial", UiFontSize), Brushes.Transparent, Brushes.Transparent, 0);
                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }
        }
        // Draw logic for Bear
        private void DrawBearDivLinesAt300(int s)
        {
            // Bear mirror of DrawBullDivLinesAt300, checking the bear conditions of the three
            // setups again.
            int p = s + 1;
            if (CurrentBars[2] < p) return;

            bool bear_S1_14_35_A =
                ( Stochastics300_1.K[s] < Stochastics300_1.D[s] &&
                  Stochastics300_1.K[p] > Stochastics300_1.D[p] &&
                  Stochastics300_1.K[s] > 80 &&
                  Stochastics300_1.D[s] > 80 &&
                  Stochastics300_1.D[0] < 80 &&
                  CrossBelow(Stochastics300_1.K, 80, 1) &&
                  Stochastics300_1.D[0] > 50 );

            bool bear_S1_28_35_B =
                ( Stochastics300_2.K[s] < Stochastics300_2.D[s] &&
                  Stochastics300_2.K[p] > Stochastics300_2.D[p] &&
                  Stochastics300_2.K[s] > 80 &&
                  Stochastics300_2.D[s] > 80 &&
                  Stochastics300_2.D[0] < 80 &&
                  CrossBelow(Stochastics300_2.K, 80, 1) &&
                  Stochastics300_2.D[0] > 50 );

            bool bear_S1_42_35_C =
                ( Stochastics300_3.K[s] < Stochastics300_3.D[s] &&
                  Stochastics300_3.K[p] > Stochastics300_3.D[p] &&
                  Stochastics300_3.K[s] > 80 &&
                  Stochastics300_3.D[s] > 80 &&
                  Stochastics300_3.D[0] < 80 &&
                  CrossBelow(Stochastics300_3.K, 80, 1) &&
                  Stochastics300_3.D[0] > 50 );

            if (bear_S1_14_35_A)
            {
                // Bear lines run between highs instead of lows and use the same tag scheme.
                Draw.Line(this, "BearLine11_" + CurrentBar + "_" + s, false, Times[2][s], Highs[2][s], Time[0], High[0], Brushes.Red, DashStyleHelper.Dash, 3);
                Draw.TextFixed(this, "oceancurrent", PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n", TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize), Brushes.Transparent, Brushes.Transparent, 0);
                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }
            if (bear_S1_28_35_B)
            {
                Draw.Line(this, "BearLine22_" + CurrentBar + "_" + s, false, Times[2][s], Highs[2][s], Time[0], High[0], Brushes.Yellow, DashStyleHelper.Dash, 3);
                Draw.TextFixed(this, "oceancurrent", PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n", TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize), Brushes.Transparent, Brushes.Transparent, 0);
                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }
            if (bear_S1_42_35_C)
            {
                Draw.Line(this, "BearLine33_" + CurrentBar + "_" + s, false, Times[2][s], Highs[2][s], Time[0], High[0], Brushes.DeepPink, DashStyleHelper.Dash, 3);
                Draw.TextFixed(this, "oceancurrent", PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n", TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize), Brushes.Transparent, Brushes.Transparent, 0);
                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }
        }
        // Bull divergence check for 400-volume BIP
        private bool BullDivAt400(int s)
        {
            // Same test as BullDivAt300, applied to the 400-volume series (index 3).
            int p = s + 1;
            if (CurrentBars[3] < p) return false;

            // Setup A
            bool bull_S1_14_35_A =
                ( Stochastics400_1.K[s] > Stochastics400_1.D[s] &&
                  Stochastics400_1.K[p] < Stochastics400_1.D[p] &&
                  Stochastics400_1.K[s] < 20 &&
                  Stochastics400_1.D[s] < 20 &&
                  Stochastics400_1.D[0] > 20 &&
                  CrossAbove(Stochastics400_1.K, 20, 1) &&
                  Stochastics400_1.D[0] < 50 );

            // Setup B
            bool bull_S1_28_35_B =
                ( Stochastics400_2.K[s] > Stochastics400_2.D[s] &&
                  Stochastics400_2.K[p] < Stochastics400_2.D[p] &&
                  Stochastics400_2.K[s] < 20 &&
                  Stochastics400_2.D[s] < 20 &&
                  Stochastics400_2.D[0] > 20 &&
                  CrossAbove(Stochastics400_2.K, 20, 1) &&
                  Stochastics400_2.D[0] < 50 );

            // Setup C
            bool bull_S1_42_35_C =
                ( Stochastics400_3.K[s] > Stochastics400_3.D[s] &&
                  Stochastics400_3.K[p] < Stochastics400_3.D[p] &&
                  Stochastics400_3.K[s] < 20 &&
                  Stochastics400_3.D[s] < 20 &&
                  Stochastics400_3.D[0] > 20 &&
                  CrossAbove(Stochastics400_3.K, 20, 1) &&
                  Stochastics400_3.D[0] < 50 );

            return bull_S1_14_35_A || bull_S1_28_35_B || bull_S1_42_35_C;
        }

        // Bear divergence check for 400-volume BIP
        private bool BearDivAt400(int s)
        {
            // Same test as BearDivAt300, applied to the 400-volume series.
            int p = s + 1;
            if (CurrentBars[3] < p) return false;

            // Setup A
            bool bear_S1_14_35_A =
                ( Stochastics400_1.K[s] < Stochastics400_1.D[s] &&
                  Stochastics400_1.K[p] > Stochastics400_1.D[p] &&
                  Stochastics400_1.K[s] > 80 &&
                  Stochastics400_1.D[s] > 80 &&
                  Stochastics400_1.D[0] < 80 &&
                  CrossBelow(Stochastics400_1.K, 80, 1) &&
                  Stochastics400_1.D[0] > 50 );

            // Setup B
            bool bear_S1_28_35_B =
                ( Stochastics400_2.K[s] < Stochastics400_2.D[s] &&
                  Stochastics400_2.K[p] > Stochastics400_2.D[p] &&
                  Stochastics400_2.K[s] > 80 &&
                  Stochastics400_2.D[s] > 80 &&
                  Stochastics400_2.D[0] < 80 &&
                  CrossBelow(Stochastics400_2.K, 80, 1) &&
                  Stochastics400_2.D[0] > 50 );

            // Setup C
            bool bear_S1_42_35_C =
                ( Stochastics400_3.K[s] < Stochastics400_3.D[s] &&
                  Stochastics400_3.K[p] > Stochastics400_3.D[p] &&
                  Stochastics400_3.K[s] > 80 &&
                  Stochastics400_3.D[s] > 80 &&
                  Stochastics400_3.D[0] < 80 &&
                  CrossBelow(Stochastics400_3.K, 80, 1) &&
                  Stochastics400_3.D[0] > 50 );

            return bear_S1_14_35_A || bear_S1_28_35_B || bear_S1_42_35_C;
        }

        // Draw logic for 400-volume BIP Bull
        private void DrawBullDivLinesAt400(int s)
        {
            // Draws one line without checking the setups again. Both ends are on the 400-volume
            // series and auto-scale is on, unlike the 300 group.
            Draw.Line(this, "Bull400_" + CurrentBar + "_" + s, true, Times[3][s], Lows[3][s], Times[3][0], Lows[3][0], Brushes.Green, DashStyleHelper.DashDot, 3);

            Draw.TextFixed(this, "oceancurrent",
                PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",
                TextPosition.TopLeft, Brushes.Lime, new SimpleFont("Arial", UiFontSize),
                Brushes.Transparent, Brushes.Transparent, 0);

            PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
        }

        // Draw logic for 400-volume BIP Bear
        private void DrawBearDivLinesAt400(int s)
        {
            Draw.Line(this, "Bear400_" + CurrentBar + "_" + s, true, Times[3][s], Highs[3][s], Times[3][0], Highs[3][0], Brushes.Red, DashStyleHelper.DashDot, 3);

            Draw.TextFixed(this, "oceancurrent",
                PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",
                TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize),
                Brushes.Transparent, Brushes.Transparent, 0);

            PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
        }

        // Bull divergence check for 500-volume BIP
        private bool BullDivAt500(int s)
        {
            // Same test as BullDivAt300, applied to the 500-volume series (index 4).
            int p = s + 1;
            if (CurrentBars[4] < p) return false;

            // Setup A
            bool bull_S1_14_35_A =
                ( Stochastics500_1.K[s] > Stochastics500_1.D[s] &&
                  Stochastics500_1.K[p] < Stochastics500_1.D[p] &&
                  Stochastics500_1.K[s] < 20 &&
                  Stochastics500_1.D[s] < 20 &&
                  Stochastics500_1.D[0] > 20 &&
                  CrossAbove(Stochastics500_1.K, 20, 1) &&
                  Stochastics500_1.D[0] < 50 );

            // Setup B
            bool bull_S1_28_35_B =
                ( Stochastics500_2.K[s] > Stochastics500_2.D[s] &&
                  Stochastics500_2.K[p] < Stochastics500_2.D[p] &&
                  Stochastics500_2.K[s] < 20 &&
                  Stochastics500_2.D[s] < 20 &&
                  Stochastics500_2.D[0] > 20 &&
                  CrossAbove(Stochastics500_2.K, 20, 1) &&
                  Stochastics500_2.D[0] < 50 );

            // Setup C
            bool bull_S1_42_35_C =
                ( Stochastics500_3.K[s] > Stochastics500_3.D[s] &&
                  Stochastics500_3.K[p] < Stochastics500_3.D[p] &&
                  Stochastics500_3.K[s] < 20 &&
                  Stochastics500_3.D[s] < 20 &&
                  Stochastics500_3.D[0] > 20 &&
                  CrossAbove(Stochastics500_3.K, 20, 1) &&
                  Stochastics500_3.D[0] < 50 );

            return bull_S1_14_35_A || bull_S1_28_35_B || bull_S1_42_35_C;
        }

        // Bear divergence check for 500-volume BIP
        private bool BearDivAt500(int s)
        {
            int p = s + 1;
            if (CurrentBars[4] < p) return false;

            // Setup A
            bool bear_S1_14_35_A =
                ( Stochastics500_1.K[s] < Stochastics500_1.D[s] &&
                  Stochastics500_1.K[p] > Stochastics500_1.D[p] &&
                  Stochastics500_1.K[s] > 80 &&
                  Stochastics500_1.D[s] > 80 &&
                  Stochastics500_1.D[0] < 80 &&
                  CrossBelow(Stochastics500_1.K, 80, 1) &&
                  Stochastics500_1.D[0] > 50 );

            // Setup B
            bool bear_S1_28_35_B =
                ( Stochastics500_2.K[s] < Stochastics500_2.D[s] &&
                  Stochastics500_2.K[p] > Stochastics500_2.D[p] &&
                  Stochastics500_2.K[s] > 80 &&
                  Stochastics500_2.D[s] > 80 &&
                  Stochastics500_2.D[0] < 80 &&
                  CrossBelow(Stochastics500_2.K, 80, 1) &&
                  Stochastics500_2.D[0] > 50 );

            // Setup C
            bool bear_S1_42_35_C =
                ( Stochastics500_3.K[s] < Stochastics500_3.D[s] &&
                  Stochastics500_3.K[p] > Stochastics500_3.D[p] &&
                  Stochastics500_3.K[s] > 80 &&
                  Stochastics500_3.D[s] > 80 &&
                  Stochastics500_3.D[0] < 80 &&
                  CrossBelow(Stochastics500_3.K, 80, 1) &&
                  Stochastics500_3.D[0] > 50 );

            return bear_S1_14_35_A || bear_S1_28_35_B || bear_S1_42_35_C;
        }

        // Draw logic for 500-volume BIP Bull
        private void DrawBullDivLinesAt500(int s)
        {
            // One dotted line between 500-volume lows, drawn without checking the setups again,
            // just as the 400 group does.
            Draw.Line(this, "Bull500_" + CurrentBar + "_" + s, true, Times[4][s], Lows[4][s], Times[4][0], Lows[4][0], Brushes.Green, DashStyleHelper.Dot, 3);

            Draw.TextFixed(this, "oceancurrent",
                PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",
                TextPosition.TopLeft, Brushes.Lime, new SimpleFont("Arial", UiFontSize),
                Brushes.Transparent, Brushes.Transparent, 0);

            PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
        }

        // Draw logic for 500-volume BIP Bear
        private void DrawBearDivLinesAt500(int s)
        {
            Draw.Line(this, "Bear500_" + CurrentBar + "_" + s, true, Times[4][s], Highs[4][s], Times[4][0], Highs[4][0], Brushes.Red, DashStyleHelper.Dot, 3);

            Draw.TextFixed(this, "oceancurrent",
                PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",
                TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize),
                Brushes.Transparent, Brushes.Transparent, 0);

            PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
        }

        // Bull divergence check
        private bool BullDivAt(int s)
        {
            // Primary-series version. s and p are bars ago on the chart's own bars, so the guard
            // uses CurrentBar.
            int p = s + 1;
            if (CurrentBar < p) return false;

            // Setup A
            bool bull_S1_14_35_A =
                ( Stochastics1.K[s] > Stochastics1.D[s] &&
                  Stochastics1.K[p] < Stochastics1.D[p] &&
                  Stochastics1.K[s] < 20 &&
                  Stochastics1.D[s] < 20 &&
                  Stochastics1.D[0] > 20 &&
                  CrossAbove(Stochastics1.K, 20, 1) &&
                  Stochastics1.D[0] < 50 );

            // Setup B
            bool bull_S1_28_35_B =
                ( Stochastics2.K[s] > Stochastics2.D[s] &&
                  Stochastics2.K[p] < Stochastics2.D[p] &&
                  Stochastics2.K[s] < 20 &&
                  Stochastics2.D[s] < 20 &&
                  Stochastics2.D[0] > 20 &&
                  CrossAbove(Stochastics2.K, 20, 1) &&
                  Stochastics2.D[0] < 50 );

            // Setup C
            bool bull_S1_42_35_C =
                ( Stochastics3.K[s] > Stochastics3.D[s] &&
                  Stochastics3.K[p] < Stochastics3.D[p] &&
                  Stochastics3.K[s] < 20 &&
                  Stochastics3.D[s] < 20 &&
                  Stochastics3.D[0] > 20 &&
                  CrossAbove(Stochastics3.K, 20, 1) &&
                  Stochastics3.D[0] < 50 );

            return bull_S1_14_35_A || bull_S1_28_35_B || bull_S1_42_35_C;
        }

        // Bear divergence check
        private bool BearDivAt(int s)
        {
            int p = s + 1;
            if (CurrentBar < p) return false;

            // Setup A
            bool bear_S1_14_35_A =
                ( Stochastics1.K[s] < Stochastics1.D[s] &&
                  Stochastics1.K[p] > Stochastics1.D[p] &&
                  Stochastics1.K[s] > 80 &&
                  Stochastics1.D[s] > 80 &&
                  Stochastics1.D[0] < 80 &&
                  CrossBelow(Stochastics1.K, 80, 1) &&
                  Stochastics1.D[0] > 50 );

            // Setup B
            bool bear_S1_28_35_B =
                ( Stochastics2.K[s] < Stochastics2.D[s] &&
                  Stochastics2.K[p] > Stochastics2.D[p] &&
                  Stochastics2.K[s] > 80 &&
                  Stochastics2.D[s] > 80 &&
                  Stochastics2.D[0] < 80 &&
                  CrossBelow(Stochastics2.K, 80, 1) &&
                  Stochastics2.D[0] > 50 );

            // Setup C
            bool bear_S1_42_35_C =
                ( Stochastics3.K[s] < Stochastics3.D[s] &&
                  Stochastics3.K[p] > Stochastics3.D[p] &&
                  Stochastics3.K[s] > 80 &&
                  Stochastics3.D[s] > 80 &&
                  Stochastics3.D[0] < 80 &&
                  CrossBelow(Stochastics3.K, 80, 1) &&
                  Stochastics3.D[0] > 50 );

            return bear_S1_14_35_A || bear_S1_28_35_B || bear_S1_42_35_C;
        }

        // Draw logic for Bull
        private void DrawBullDivLinesAt(int s)
        {
            int p = s + 1;
            if (CurrentBar < p) return;

            bool bull_S1_14_35_A =
                ( Stochastics1.K[s] > Stochastics1.D[s] &&
                  Stochastics1.K[p] < Stochastics1.D[p] &&
                  Stochastics1.K[s] < 20 &&
                  Stochastics1.D[s] < 20 &&
                  Stochastics1.D[0] > 20 &&
                  CrossAbove(Stochastics1.K, 20, 1) &&
                  Stochastics1.D[0] < 50 );

            bool bull_S1_28_35_B =
                ( Stochastics2.K[s] > Stochastics2.D[s] &&
                  Stochastics2.K[p] < Stochastics2.D[p] &&
                  Stochastics2.K[s] < 20 &&
                  Stochastics2.D[s] < 20 &&
                  Stochastics2.D[0] > 20 &&
                  CrossAbove(Stochastics2.K, 20, 1) &&
                  Stochastics2.D[0] < 50 );

            bool bull_S1_42_35_C =
                ( Stochastics3.K[s] > Stochastics3.D[s] &&
                  Stochastics3.K[p] < Stochastics3.D[p] &&
                  Stochastics3.K[s] < 20 &&
                  Stochastics3.D[s] < 20 &&
                  Stochastics3.D[0] > 20 &&
                  CrossAbove(Stochastics3.K, 20, 1) &&
                  Stochastics3.D[0] < 50 );

            if (bull_S1_14_35_A)
            {
                // Lines here use bars-ago positions on the primary series and solid strokes, which
                // sets them apart from the dashed (300), dash-dot (400) and dotted (500) lines.
                Draw.Line(this, "BullLine1_" + CurrentBar + "_" + s, false, s, Low[s], 0, Low[0], Brushes.Green,      DashStyleHelper.Solid, 3);
                Draw.TextFixed(this, "oceancurrent",
                    PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",
                    TextPosition.TopLeft, Brushes.Lime, new SimpleFont("Arial", UiFontSize),
                    Brushes.Transparent, Brushes.Transparent, 0);
                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }
            if (bull_S1_28_35_B)
            {
                Draw.Line(this, "BullLine2_" + CurrentBar + "_" + s, false, s, Low[s], 0, Low[0], Brushes.Blue,  DashStyleHelper.Solid, 3);
                Draw.TextFixed(this, "oceancurrent",
                    PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",
                    TextPosition.TopLeft, Brushes.Lime, new SimpleFont("Arial", UiFontSize),
                    Brushes.Transparent, Brushes.Transparent, 0);
                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }
            if (bull_S1_42_35_C)
            {
                Draw.Line(this, "BullLine3_" + CurrentBar + "_" + s, false, s, Low[s], 0, Low[0], Brushes.DeepSkyBlue, DashStyleHelper.Solid, 3);
                Draw.TextFixed(this, "oceancurrent",
                    PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",
                    TextPosition.TopLeft, Brushes.Lime, new SimpleFont("Arial", UiFontSize),
                    Brushes.Transparent, Brushes.Transparent, 0);
                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }
        }

        // Draw logic for Bear
        private void DrawBearDivLinesAt(int s)
        {
            int p = s + 1;
            if (CurrentBar < p) return;

            bool bear_S1_14_35_A =
                ( Stochastics1.K[s] < Stochastics1.D[s] &&
                  Stochastics1.K[p] > Stochastics1.D[p] &&
                  Stochastics1.K[s] > 80 &&
                  Stochastics1.D[s] > 80 &&
                  Stochastics1.D[0] < 80 &&
                  CrossBelow(Stochastics1.K, 80, 1) &&
                  Stochastics1.D[0] > 50 );

            bool bear_S1_28_35_B =
                ( Stochastics2.K[s] < Stochastics2.D[s] &&
                  Stochastics2.K[p] > Stochastics2.D[p] &&
                  Stochastics2.K[s] > 80 &&
                  Stochastics2.D[s] > 80 &&
                  Stochastics2.D[0] < 80 &&
                  CrossBelow(Stochastics2.K, 80, 1) &&
                  Stochastics2.D[0] > 50 );

            bool bear_S1_42_35_C =
                ( Stochastics3.K[s] < Stochastics3.D[s] &&
                  Stochastics3.K[p] > Stochastics3.D[p] &&
                  Stochastics3.K[s] > 80 &&
                  Stochastics3.D[s] > 80 &&
                  Stochastics3.D[0] < 80 &&
                  CrossBelow(Stochastics3.K, 80, 1) &&
                  Stochastics3.D[0] > 50 );

            if (bear_S1_14_35_A)
            {
                Draw.Line(this, "BearLine1_" + CurrentBar + "_" + s, false, s, High[s], 0, High[0], Brushes.Red,  DashStyleHelper.Solid, 3);
                Draw.TextFixed(this, "oceancurrent",
                    PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",
                    TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize),
                    Brushes.Transparent, Brushes.Transparent, 0);
                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }
            if (bear_S1_28_35_B)
            {
                Draw.Line(this, "BearLine2_" + CurrentBar + "_" + s, false, s, High[s], 0, High[0], Brushes.Yellow, DashStyleHelper.Solid, 3);
                Draw.TextFixed(this, "oceancurrent",
                    PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",
                    TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize),
                    Brushes.Transparent, Brushes.Transparent, 0);
                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }
            if (bear_S1_42_35_C)
            {
                Draw.Line(this, "BearLine3_" + CurrentBar + "_" + s, false, s, High[s], 0, High[0], Brushes.DeepPink, DashStyleHelper.Solid, 3);
                Draw.TextFixed(this, "oceancurrent",
                    PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",
                    TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize),
                    Brushes.Transparent, Brushes.Transparent, 0);
                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }
        }

		#region Exit Alert — helpers (ModeGate, etc.)
		// --- compute effective gate based on current mode (uses ModeGate chart-multiplier) ---
		private double CurrentEnterGate()
		{
			// Mode gate softened by 5%. Example: Sport on a 300-volume chart gives 0.10 × 0.95 =
			// 0.095.
			TradingMode mode = (SelectedMode == TradingMode.Autopilot) ? autopilotSelectedMode : SelectedMode;
			return ModeGate(mode) * 0.95;  // 5% softer so we fire as the wave is happening, not after
		}

		/// <summary>
		/// Base gate per mode, scaled on volume charts by sqrt(300/P) with a floor of 0.005.
		/// Example: Track 0.15 on 500-volume gives 0.15 × 0.775 ≈ 0.116, and Eco 0.03 on
		/// 1200-volume gives 0.03 × 0.5 = 0.015. Other chart types keep the base value.
		/// </summary>
		private double ModeGate(TradingMode m)
		{
			double baseGate;
			switch (m)
			{
				case TradingMode.Eco:     baseGate = 0.03; break;
				case TradingMode.Comfort: baseGate = 0.06; break;
				case TradingMode.Sport:   baseGate = 0.10; break;
				case TradingMode.Track:   baseGate = 0.15; break;
				default:                   baseGate = 0.08; break; // Manual
			}

			// Chart-aware gate (Volume scaled; others unchanged)
			double gate = baseGate;  // Default: no scaling

			// Falls back to the unscaled base when the series in progress cannot be read.
			if (BarsArray != null && BarsInProgress < BarsArray.Length && BarsArray[BarsInProgress] != null)
			{
				var bp = BarsArray[BarsInProgress].BarsPeriod;

				if (bp.BarsPeriodType == BarsPeriodType.Volume)
				{
					// Volume charts: square-root scaling based on Value (e.g., 500-volume BIP)
					int P = Math.Max(1, bp.Value);

					// CENTERED: keep 300 as the baseline.
					// G(P) = baseGate * sqrt(300 / P)
					const int G = 300;
					double scale = Math.Sqrt(G / (double)P);
					gate = Math.Max(0.005, baseGate * scale);
				}
				else
				{
					// Time-based, Range, Tick, etc.: no scaling
					gate = baseGate;
				}
			}

			return gate;
		}
		
		/// <summary>
		/// Same gate as ModeGate, but for an explicit series index instead of the series in
		/// progress. An invalid index returns the unscaled base.
		/// </summary>
		private double ModeGateForBip(TradingMode m, int bip)
		{
			double baseGate;
			switch (m)
			{
				case TradingMode.Eco:     baseGate = 0.03; break;
				case TradingMode.Comfort: baseGate = 0.06; break;
				case TradingMode.Sport:   baseGate = 0.10; break;
				case TradingMode.Track:   baseGate = 0.15; break;
				default:                   baseGate = 0.08; break; // “Manual” visual mode
			}

			if (bip >= 0 && BarsArray != null && bip < BarsArray.Length && BarsArray[bip] != null)
			{
				var bp = BarsArray[bip].BarsPeriod;
				if (bp.BarsPeriodType == BarsPeriodType.Volume)
				{
					int P = Math.Max(1, bp.Value);
					const int G = 300;                       // 300 is the reference
					double scale = Math.Sqrt(G / (double)P);
					return Math.Max(0.005, baseGate * scale);
				}
			}
			return baseGate; // other charts: unchanged
		}
		#endregion
		
		#region TS Engine Intelligence
		/// <summary>
		/// Swing-breakout gate that sets canTradeLong/canTradeShort. A bar intends up when Close is
		/// above the 35 line, the 9 Trend is positive and Close clears the last swing high by the
		/// tick cushion; down mirrors this. Consecutive intent bars build _owPersistOk, and when it
		/// reaches the hold setting with the cooldown passed, the trend flips. Once set, _owTrend
		/// is only ever +1 or -1, so from then on exactly one gate is true.
		/// </summary>
		private void UpdateAutoTrendGate()
		{
			// Seeding and then updating the swings must come before the breakout test, which reads
			// _swingHigh/_swingLow.
			SeedSwingsIfNaN();
			UpdateSwings();
			// Incremented before the flip test, so with cooldown 2 a new flip is allowed two bars
			// after the last one.
			_owSinceFlip++;

			bool regimeUpNow   = (Close[0] > AuSuperSmootherFilter35.SuperSmoother[0]
			                   && AuSuperSmootherFilter9.Trend[0] > 0);
			bool regimeDownNow = (Close[0] < AuSuperSmootherFilter35.SuperSmoother[0]
			                   && AuSuperSmootherFilter9.Trend[0] < 0);

			bool breakUp = (!double.IsNaN(_swingHigh) && Close[0] > _swingHigh + _owTickTolEff*TickSize);
			bool breakDn = (!double.IsNaN(_swingLow)  && Close[0] < _swingLow  - _owTickTolEff*TickSize);

			bool intendUp =  regimeUpNow &&  breakUp;
			bool intendDn =  regimeDownNow && breakDn;

			// Persistence ONLY (no extra quality layer → fewer whipsaws in chop)
			if      ( intendUp) _owPersistOk = Math.Max(0, _owPersistOk) + 1;
			else if (intendDn)  _owPersistOk = Math.Min(0, _owPersistOk) - 1;
			else                _owPersistOk = 0;

			// Example with hold 2: two up-intent bars make the counter 1 and then 2, giving dir =
			// 1 on the second. A bar with neither intent in between resets it to 0, and a down bar
			// after up bars restarts it at -1.
			int dir = 0;
			if (_owPersistOk >= _owPersistEff) dir =  1;
			if (_owPersistOk <= -_owPersistEff) dir = -1;

			// Cooldown: enforce after any flip, including false-flip recovery
			if (dir != 0 && dir != _owTrend && _owSinceFlip >= _owCooldownEff)
			{
				// Clearing the counter makes the next flip build persistence from scratch.
				_owTrend = dir; _owSinceFlip = 0; _owPersistOk = 0;
				// After an up flip the swing low moves to this bar's low, so a reversal must break
				// below the flip bar rather than an older, lower swing. A down flip does the same
				// with the high.
				if (_owTrend ==  1) { _swingLow  = Low[0];  _swingLowBar  = CurrentBar; }
				if (_owTrend == -1) { _swingHigh = High[0]; _swingHighBar = CurrentBar; }
			}

			// Set every bar from the stored trend, not only on flips. Before the first flip both
			// are false.
			canTradeLong  = (_owTrend == 1);
			canTradeShort = (_owTrend == -1);
		}
		#endregion

		// ---------------------------------------
		// Momentum Validation Gate
		// ---------------------------------------
		private bool IsBullSROkay()
		{
			// Always passes; kept as a hook for long entries.
			return true;
		}

		private bool IsBearSROkay()
		{
			// Symmetric gate for short entries.
			return true;
		}
		#region Static Chart - Sniper Scope
		/// <summary>
		/// Draws a ring with a 6-tick radius around the bar's low (bull) or high (bear), from one
		/// bar back to one bar ahead, plus four short marks. Every tag includes CurrentBar, so each
		/// confirmed bar keeps its own scope, and DrawScopeIfNeeded limits it to one per side per
		/// bar.
		/// </summary>
		private void DrawSniperScope(bool bullish)
		{
			// ---- anchor a hair beyond the current bar
			double anchor = bullish ? Low[0] : High[0];

			// ---- modest palette: muted, dark-stroked, grid-friendly
			var stroke = bullish ? Brushes.DarkGreen : Brushes.DarkRed;

			// ---- sizing: small + clean (scales to 1m+)
			int    left  = 1;                 // bars spanned
			// Example with TickSize 0.25: the radius is 1.5 points, the vertical marks are 0.4 of
			// that (0.6), and the side marks span ±0.09 around the anchor.
			double r     = 6 * TickSize;      // ring radius in ticks

			// ---- ring (tags update the same gen every bar)
			Draw.Ellipse(this, "ScopeRing_" + (bullish ? "B" : "S") + "_" + CurrentBar,
				false,                 // isAutoScale
				left,  anchor + r,     // payload 1: TL
				-left, anchor - r,     // payload 2: BR
				stroke, Brushes.Transparent,
				2);                    // areaOpacity

			// ---- micro crosshair (short segments, no full-width clutter)
			double cross = r * 0.40;

			// The top mark runs inward from the top of the ring and the next one mirrors it from
			// the bottom. The W and E marks are short vertical strokes one bar ahead (-1) and one
			// bar back (1).
			Draw.Line(this, "ScopeN_" + (bullish ? "B" : "S") + "_" + CurrentBar,
				false, 0, anchor + r, 0, anchor + r - cross, stroke, DashStyleHelper.Solid, 3);

			Draw.Line(this, "ScopeS_" + (bullish ? "B" : "S") + "_" + CurrentBar,
				false, 0, anchor - r, 0, anchor - r + cross, stroke, DashStyleHelper.Solid, 3);

			Draw.Line(this, "ScopeW_" + (bullish ? "B" : "S") + "_" + CurrentBar,
				false, -1, anchor - cross * 0.15, -1, anchor + cross * 0.15, stroke, DashStyleHelper.Solid, 3);

			Draw.Line(this, "ScopeE_" + (bullish ? "B" : "S") + "_" + CurrentBar,
				false,  1, anchor - cross * 0.15,  1, anchor + cross * 0.15, stroke, DashStyleHelper.Solid, 3);
		}
		#endregion
 
		// === NR7 volatility confirmation ===
		private bool IsNR7()
		{
			// True only when the current range is strictly smaller than each of the previous six
			// ranges. A tie with any of them returns false.
			if (CurrentBar < 7) return false;
			double r0 = High[0] - Low[0];
			for (int i = 1; i <= 6; i++)
			if ((High[i] - Low[i]) <= r0) return false;
			return true;
		}

		/// <summary>
		/// Keeps _trendDir, _trendBars and _sinceFlip in step with the gate edges found earlier on
		/// this bar, so it must run after bullScopeFlip/bearScopeFlip are set.
		/// </summary>
		private void UpdateTrendStateFromFlips()
		{
			// Rising edges were computed during this bar: 
			// - TL/SR flipped to bull while we were short => bullScopeFlip
			// - TL/SR flipped to bear while we were long  => bearScopeFlip
			if (bullScopeFlip)
			{
				_trendDir  = +1;
				_sinceFlip =  0;
				_trendBars = 0;
				return;
			}

			if (bearScopeFlip)
			{
				_trendDir  = -1;
				_sinceFlip =  0;
				_trendBars = 0;
				return;
			}

			// No new TL/SR edge this bar, but we were in a trend previously → age it
			if (_trendDir != 0)
			{
				_sinceFlip++;
				_trendBars++;   // age in a valid trend regardless of _sinceFlip semantics
				return;
			}

			// We were flat and still flat → just age the "since flip" counter
			_sinceFlip++;
		}
		/// <summary>
		/// True when a bear event is still within the lookback, or when the trend turned down on
		/// this very bar.
		/// </summary>
		private bool OppFlipAgainstBull()
		{
			// "Opposite TL/SR flip UP is against an established bear trend"
			return BearDivStillActive() || ((_trendDir == -1) && (_sinceFlip == 0));
		}
		private bool OppFlipAgainstBear()
		{
			// "Opposite TL/SR flip DOWN is against an established bull trend"
			return BullDivStillActive() || ((_trendDir == +1) && (_sinceFlip == 0));
		}

        // --- TrendUp/TrendDn anticipation (use real TL values) ---
        private bool TrendUpAnticipated()
        {
            // Choppiness of 72 or more, or a 1-minute ADX under 16, rules out anticipation before
            // the direction test runs.
            if (choppiness >= 72d) return false;
            if (adx1m != null && adx1m[0] < 16) return false; // runtime already initialized
            return (Close[0] > AuSuperSmootherFilter35.SuperSmoother[0]
                 && AuSuperSmootherFilter9.Trend[0] > 0
                 && _normEma >  CurrentEnterGate() * 0.85);
        }

        private bool TrendDnAnticipated()
        {
            if (choppiness >= 72d) return false;
            if (adx1m != null && adx1m[0] < 16) return false;
            return (Close[0] < AuSuperSmootherFilter35.SuperSmoother[0]
                 && AuSuperSmootherFilter9.Trend[0] < 0
                 && _normEma < -CurrentEnterGate() * 0.85);
        }

        // Materialize entry at the moment all gates are met
        private bool BullConfirmNow()
        {
            // The option and the pending wait are checked first. The event stamps and validations
            // are then refreshed for this bar before the window test.
            if (!EnableDotCrossStrategy) return false;     // block when Dot & Cross is OFF
            if (!isWaitingBull) return false;

            // Ensure validations are up-to-date for THIS bar
            UpdateDotCrossEvents();
            // Calling these again on the same bar rewrites the same stamps, so repeated confirm
            // calls within one bar see identical state.
            UpdateDotCrossValidations();

            int win = FirstCandleMaxDistance;
            int trigger = -1;

            // Accepts a validation bar 0 to FirstCandleMaxDistance bars old. Example: with window
            // 1 and a validation on bar 480, bars 480 and 481 pass and bar 482 does not. When both
            // S1 and S2 qualify the earlier one is kept, but only whether any qualifies matters.
            if (bullValidationBar_S1 >= 0 && (CurrentBar - bullValidationBar_S1) >= 0 && (CurrentBar - bullValidationBar_S1) <= win)
                trigger = (trigger < 0) ? bullValidationBar_S1 : Math.Min(trigger, bullValidationBar_S1);

            if (bullValidationBar_S2 >= 0 && (CurrentBar - bullValidationBar_S2) >= 0 && (CurrentBar - bullValidationBar_S2) <= win)
                trigger = (trigger < 0) ? bullValidationBar_S2 : Math.Min(trigger, bullValidationBar_S2);

            // With no validation in range there is no entry this bar, and the wait stays pending.
            if (trigger < 0) return false;

            // Trend Strength gate
            if (UseTSFilter && _bullPct < MinBullPctForLong) return false;

            // LongFiltersOK repeats the Trend Strength test above and adds the canTradeLong gate.
            return LongFiltersOK(); // canTradeLong + TS
        }

        /// <summary>
        /// Mirror of BullConfirmNow using the bear stamps, _bearPct and ShortFiltersOK.
        /// </summary>
        private bool BearConfirmNow()
        {
            if (!EnableDotCrossStrategy) return false;     // block when Dot & Cross is OFF
            if (!isWaitingBear) return false;

            UpdateDotCrossEvents();
            UpdateDotCrossValidations();

            int win = FirstCandleMaxDistance;
            int trigger = -1;

            if (bearValidationBar_S1 >= 0 && (CurrentBar - bearValidationBar_S1) >= 0 && (CurrentBar - bearValidationBar_S1) <= win)
                trigger = (trigger < 0) ? bearValidationBar_S1 : Math.Min(trigger, bearValidationBar_S1);

            if (bearValidationBar_S2 >= 0 && (CurrentBar - bearValidationBar_S2) >= 0 && (CurrentBar - bearValidationBar_S2) <= win)
                trigger = (trigger < 0) ? bearValidationBar_S2 : Math.Min(trigger, bearValidationBar_S2);

            if (trigger < 0) return false;

            if (UseTSFilter && _bearPct < MinBearPctForShort) return false;

            return ShortFiltersOK(); // canTradeShort + TS
        }

        // ---------------- Limit-at-pullback helpers ----------------
        private double LongLimitPrice()
        {
            // Debounced, directional limit: use SS9 and mid-range to set a better bid that
            // prevents same-bar adverse airpockets while staying inside the current range.
			double ss9   = AuSuperSmootherFilter9.SuperSmoother[0];
			// Example: High 101, Low 99 (mid 100), SS9 100.5, Close 100.25, PullbackTicks 2 and
			// tick 0.25. max(100.5, 100) = 100.5, capped at Close gives 100.25, and minus 0.5
			// gives 99.75.
			double mid   = (High[0] + Low[0]) / 2.0;
			double px    = Math.Min(Math.Max(ss9, mid), Close[0]);   // don't exceed the bar
			return px - PullbackTicks * TickSize;
        }

        private double ShortLimitPrice()
        {
			double ss9   = AuSuperSmootherFilter9.SuperSmoother[0];
			double mid   = (High[0] + Low[0]) / 2.0;
			// Mirror for shorts: the lower of SS9 and mid, raised to at least Close, plus the
			// pullback ticks.
			double px    = Math.Max(Math.Min(ss9, mid), Close[0]);   // don't go below the bar
			return px + PullbackTicks * TickSize;
        }
        #region Auto Momentum Wave Trend (OW) Support Methods
		// ---------------- Support-only helpers ----------------
		private void SeedSwingsIfNaN()
		{
			// Seeds both swings from the first bar the gate sees, so the breakout tests have a
			// level before any pivot forms.
			if (double.IsNaN(_swingHigh)) { _swingHigh = High[0]; _swingHighBar = CurrentBar; }
			if (double.IsNaN(_swingLow))  { _swingLow  = Low[0];  _swingLowBar  = CurrentBar; }
		}

		/// <summary>
		/// Strictly rising (or falling) over the last three values. Any flat step fails both tests.
		/// </summary>
		private bool SlopeUp(ISeries<double> s)   { return (s[0] > s[1] && s[1] > s[2]); }
		private bool SlopeDown(ISeries<double> s) { return (s[0] < s[1] && s[1] < s[2]); }

		// Share of the two-bar span covered by both bars (0..1)
		private double OverlapRatio(int barsAgo = 0)
		{
			// Example: bar 0 has High 10 and Low 8, bar 1 has High 11 and Low 9, so the overlap is
			// 1, the span 3 and the ratio ≈ 0.33. Bars that do not touch give 0, and a span of one
			// tick or less returns 0 rather than dividing by it.
			double h0 = High[barsAgo],     l0 = Low[barsAgo];
			double h1 = High[barsAgo + 1], l1 = Low[barsAgo + 1];
			double overlap = Math.Max(0.0, Math.Min(h0, h1) - Math.Max(l0, l1));
			double span    = Math.Max(h0, h1) - Math.Min(l0, l1);
			return (span <= TickSize) ? 0.0 : overlap / span;
		}

		/// <summary>
		/// Compression means ATR(3) is under 0.6 of ATR(14) or the last two bars overlap by more
		/// than 60%. UpdateMicroTrend then keeps the previous micro direction.
		/// </summary>
		private bool IsCompression()
		{
			return (atr3[0] < CompressATRFac * atr14[0] || OverlapRatio(0) > OverlapMax);
		}

		/// <summary>
		/// Close within 0.25 ATR(14) below lastSwingHigh (or above lastSwingLow) counts as near a
		/// break of structure.
		/// </summary>
		private bool NearBOSUp()   { return Close[0] >= lastSwingHigh - BosTolATR * atr14[0]; }
		private bool NearBOSDown() { return Close[0] <= lastSwingLow  + BosTolATR * atr14[0]; }

		private int FindNearestDot(Trend dir, int lookback)
		{
			return -1;
		}

		private void BackfillMicro(int fromBarsAgo, int toBarsAgo, Trend dir)
		{
			for (int i = toBarsAgo; i <= fromBarsAgo; i++)
				SetMicroState(i, dir);
		}

		private void SetMicroState(int barsAgo, Trend dir) { }
		private void SetWaveState(int barsAgo, Trend dir)  { }

		/// <summary>
		/// The wave trend turns up only when Close is above lastSwingHigh and LinReg(34) rose over
		/// three bars; down mirrors this. Otherwise the previous direction is kept.
		/// </summary>
		private void UpdateWaveTrend()
		{
			wavePrev = waveTrend;
			bool up = SlopeUp(lrWaveInd);
			bool dn = SlopeDown(lrWaveInd);

			if (Close[0] > lastSwingHigh && up)      waveTrend = Trend.Up;
			else if (Close[0] < lastSwingLow && dn)  waveTrend = Trend.Down;
			else if (waveTrend == Trend.None)        waveTrend = wavePrev;

			SetWaveState(0, waveTrend);
		}

		private void UpdateMicroTrend()
		{
			microPrev = microTrend;
			suppressAnchors = IsCompression();

			// The candidate comes from a strict three-bar slope of LinReg(10). A flat or mixed
			// slope leaves it at None.
			Trend cand = Trend.None;
			if (SlopeUp(lrMicroInd))   cand = Trend.Up;
			if (SlopeDown(lrMicroInd)) cand = Trend.Down;

			// During compression the candidate is ignored and the micro trend holds.
			if (!suppressAnchors && cand != Trend.None) microTrend = cand;
			else if (microTrend == Trend.None)          microTrend = microPrev;

			// Streaks grow on every bar the micro trend holds, even when it did not change, and
			// reset the opposite streak.
			if (microTrend == Trend.Up)   { consecUp++; consecDn = 0; }
			if (microTrend == Trend.Down) { consecDn++; consecUp = 0; }

			SetMicroState(0, microTrend);
		}

		/// <summary>
		/// Seeds a pending up flip at this bar and forces the micro trend up. MaybeClearPending
		/// ends the pending state after 15 bars or on a break of the swing high.
		/// </summary>
		private void OnBullishDivergence()
		{
			pendingFlip = Trend.Up;
			seedBar     = CurrentBar;
			microTrend  = Trend.Up;
			BackfillFromDot(Trend.Up);
		}

		private void OnBearishDivergence()
		{
			pendingFlip = Trend.Down;
			seedBar     = CurrentBar;
			microTrend  = Trend.Down;
			BackfillFromDot(Trend.Down);
		}

		private void BackfillFromDot(Trend dir)
		{
			int dotBarsAgo = FindNearestDot(dir, LookbackDot);
			if (dotBarsAgo >= 0)
				BackfillMicro(dotBarsAgo, 0, dir);
		}

		private void MaybeClearPending()
		{
			// A pending flip clears when price breaks the matching swing, or more than 15 bars
			// after it was seeded.
			if (pendingFlip == Trend.Up   && Close[0] > lastSwingHigh) pendingFlip = Trend.None;
			if (pendingFlip == Trend.Down && Close[0] < lastSwingLow)  pendingFlip = Trend.None;
			if (seedBar > -1 && CurrentBar - seedBar > 15)             pendingFlip = Trend.None;
		}

		/// <summary>
		/// Long alignment needs all of these: wave and micro both up (or a pending up flip near the
		/// swing high), a rising three-bar LinReg(10), ADX above AdxFloor, Close at or above
		/// EMA(55) unless an up flip is pending, and an up streak of at least MinRun bars.
		/// </summary>
		private bool SideAlignedLong()
		{
			bool waveUp   = (waveTrend == Trend.Up);
			bool microUp  = (microTrend == Trend.Up);
			bool earlyUp  = (pendingFlip == Trend.Up && NearBOSUp());
			bool sideOk   = (waveUp && microUp) || earlyUp;
			bool slopeOk  = (lrMicroInd[0] > lrMicroInd[1] && lrMicroInd[1] > lrMicroInd[2]);
			bool adxOk    = (adx[0] > AdxFloor);
			bool emaOk    = (Close[0] >= ema55[0] || pendingFlip == Trend.Up);
			return sideOk && slopeOk && adxOk && emaOk && consecUp >= MinRun;
		}

		private bool SideAlignedShort()
		{
			bool waveDn   = (waveTrend == Trend.Down);
			bool microDn  = (microTrend == Trend.Down);
			bool earlyDn  = (pendingFlip == Trend.Down && NearBOSDown());
			bool sideOk   = (waveDn && microDn) || earlyDn;
			bool slopeOk  = (lrMicroInd[0] < lrMicroInd[1] && lrMicroInd[1] < lrMicroInd[2]);
			bool adxOk    = (adx[0] > AdxFloor);
			bool emaOk    = (Close[0] <= ema55[0] || pendingFlip == Trend.Down);
			return sideOk && slopeOk && adxOk && emaOk && consecDn >= MinRun;
		}

		/// <summary>
		/// With Cooldown 7, a stamp at bar 300 allows the next stamp at bar 307.
		/// </summary>
		private bool CooldownLongOK()  { return (CurrentBar - lastLongBar)  >= Cooldown; }
		private bool CooldownShortOK() { return (CurrentBar - lastShortBar) >= Cooldown; }

		private bool IsPivotHigh(int len = OW_PIV_LEN)
		{
			// Needs len+2 bars so that High[len+1] exists. With len 1, High[1] must be above both
			// High[0] and High[2].
			if (CurrentBar < len + 2) return false;
			return (High[len] > High[len - 1] && High[len] > High[len + 1]);
		}

		private bool IsPivotLow(int len = OW_PIV_LEN)
		{
			if (CurrentBar < len + 2) return false;
			return (Low[len] < Low[len - 1] && Low[len] < Low[len + 1]);
		}

		private void UpdateSwings()
		{
			// Pivots are found one bar late, so the stored bar index is the pivot bar (CurrentBar
			// − 1), not the bar that confirmed it.
			if (IsPivotHigh(OW_PIV_LEN)) { _swingHigh = High[OW_PIV_LEN]; _swingHighBar = CurrentBar - OW_PIV_LEN; }
			if (IsPivotLow(OW_PIV_LEN))  { _swingLow  = Low[OW_PIV_LEN];  _swingLowBar  = CurrentBar - OW_PIV_LEN; }
		}

		/// <summary>
		/// Quality check that combines expanding ATR, an overlap of at most 0.55, ADX of at least
		/// 16 (20 is used when ADX is missing) and choppiness under 72.
		/// </summary>
		private bool CleanTape()
		{
			// ATR_fast vs ATR_slow, bounded overlap, and ADX floor as a light quality layer
			bool atrUp = (atr3[0] >= OW_ATR_RATIO * atr14[0]);

			double overlap = OverlapRatio(0);
			bool lowOverlap = (overlap <= OW_OVERLAP_MAX);

			bool adxOk = ((adx != null ? adx[0] : 20) >= OW_ADX_MIN);

			// Also respect the choppiness gate
			bool notChoppy = (choppiness < 72.0);

			return (atrUp && lowOverlap && adxOk && notChoppy);
		}

		/// <summary>
		/// Same regime test the gate uses for intent, without the swing break.
		/// </summary>
		private bool RegimeUp()      { return (Close[0] > AuSuperSmootherFilter35.SuperSmoother[0] && AuSuperSmootherFilter9.Trend[0] > 0); }
		private bool RegimeDown()    { return (Close[0] < AuSuperSmootherFilter35.SuperSmoother[0] && AuSuperSmootherFilter9.Trend[0] < 0); }

		/// <summary>
		/// Same breakout test as inside UpdateAutoTrendGate. It returns false until the swing is
		/// seeded.
		/// </summary>
		private bool BrokeAboveSwing() { if (double.IsNaN(_swingHigh)) return false; return (Close[0] > _swingHigh + _owTickTolEff*TickSize); }
		private bool BrokeBelowSwing() { if (double.IsNaN(_swingLow))  return false; return (Close[0] < _swingLow  - _owTickTolEff*TickSize); }

		#endregion
		#region Animation - Alert Scoping and Dots

        #region Scope gating (one-time per confirm bar)
		/// <summary>
		/// All confirm paths call this, so a bar that passes several of them still gets one scope
		/// per side.
		/// </summary>
		private void DrawScopeIfNeeded(bool bull)
		{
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

		/// <summary>
		/// Wraps BullConfirmNow and draws the scope only when it passes.
		/// </summary>
		private bool BullConfirmAndScope()
		{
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
        #endregion

        #region Scoring + Dynamic Threshold + Awareness
		/// <summary>
		/// Score: a dot and a cross on this bar add 1 each, a gate bull edge 0.6, a bull regime
		/// 0.4, ADX above 18 0.3, choppiness under 60 0.2, and a bull alignment within 2 bars 0.2,
		/// for a maximum of 3.7. Example: dot, cross and regime give 2.4, above the 2.2 base
		/// threshold.
		/// </summary>
		private double LongEntryScore()
		{
			double s = 0.0;
			bool dotNow   = Dot35At(0);
			bool crossNow = CrossSS9At(0);

			if (dotNow)   s += 1.0; // keep core quality at 1
			if (crossNow) s += 1.0;

			if (bullScopeFlip)    s += 0.6;
			if (RegimeUp())       s += 0.4;
			if (adx != null && adx[0] > 18.0) s += 0.3;
			if (choppiness < 60.0)            s += 0.2;
			if ((CurrentBar - _lastBullAlignBar) <= 2)  s += 0.2; // fresh confluence

			return s;
		}

		private double ShortEntryScore()
		{
			double s = 0.0;
			bool dotNow   = Dot35BearAt(0);
			bool crossNow = CrossSS9DownAt(0);

			if (dotNow)   s += 1.0; // core quality
			if (crossNow) s += 1.0;

			if (bearScopeFlip)    s += 0.6;
			if (RegimeDown())     s += 0.4;
			if (adx != null && adx[0] > 18.0) s += 0.3;
			if (choppiness < 60.0)            s += 0.2;
			if ((CurrentBar - _lastBearAlignBar) <= 2)  s += 0.2; // fresh confluence

			return s;
		}

		/// <summary>
		/// Starts from EntryScoreThreshold, adds 0.4 when choppiness is above 65 or ADX is under
		/// 16, and subtracts 0.2 when the bias is bullish and the long gate is open, with a floor
		/// of 1.6. Example: 2.2 in chop with a bull bias gives 2.4.
		/// </summary>
		private double DynLongThreshold()
		{
			double thr = EntryScoreThreshold; // default 2.2–2.5
			if (choppiness > 65 || (adx != null && adx[0] < 16))
				thr += 0.4; // pickier in chop/chaos

			// bias awareness: small discount only for the side with stronger bias
			if (_mBias == +1 && canTradeLong) thr -= 0.2;

			return Math.Max(1.6, thr);
		}

		/// <summary>
		/// Short mirror of DynLongThreshold, using the bear bias and the short gate.
		/// </summary>
		private double DynShortThreshold()
		{
			double thr = EntryScoreThreshold;
			if (choppiness > 65 || (adx != null && adx[0] < 16))
				thr += 0.4;

			if (_mBias == -1 && canTradeShort) thr -= 0.2;

			return Math.Max(1.6, thr);
		}		
		#endregion Scoring + Dynamic Threshold + Awareness
		#endregion

		#region Identifying TL/SR
		// === data-one support at S/R walls ===
		private void RunSRDetector()
		{
			// Works on the 1-minute series (index 1) and needs 120 of its bars. The scan then
			// looks back up to 100 bars.
			if (CurrentBars[1] < 120) return;
			int maxLookback = Math.Min(100, CurrentBars[1] - 1);

			if (maxLookback < OW_RANGE_LOOK)
				return;
			bool supFound = false;
			bool resFound = false;

			// Support zones
			for (int i = 3; i <= 50; i++)
			{
				// The level and its touches do not depend on i. A support is therefore found
				// exactly when at least three 1-minute bars have a low within one tick of the
				// lowest low and a close above it, and the label goes on the third such bar
				// counted from the newest.
				int lowestIdx = LowestBar(Lows[1], maxLookback + 1);
				double level = Lows[1][lowestIdx];
				int c = 0;

				for (int k = 0; k <= maxLookback; k++)
				{
					if (Math.Abs(Lows[1][k] - level) <= TickSize && Closes[1][k] > level)
					{
						c++;
						if (c == i)
						{
							supFound = true;
							// The primary bar that holds the 1m bar k bars ago.
							int labelBarIndex = CurrentBar - BarsArray[0].GetBar(Times[1][k]);
							Draw.Text(this, "Sup" + i + "_" + CurrentBar, "", labelBarIndex, level - 5 * TickSize, Brushes.LimeGreen);
							// The zone is a ±2-tick band from that bar to 32 bars into the future.
							// Tags include i and CurrentBar, so each processed bar adds its own
							// zone.
							Draw.Rectangle(this, "SupZone" + i + "_" + CurrentBar,false, labelBarIndex, level - 2 * TickSize, -32, level + 2 * TickSize, Brushes.DarkGreen, Brushes.Transparent, 20);
							Draw.TextFixed(this, "MainAlert",  PadTop(4) + "01: Support Zone Detected \nExpect a Bounce or Buying Pressure Incoming \n",TextPosition.TopLeft, Brushes.DeepSkyBlue, new SimpleFont("Arial", UiFontSize), Brushes.Transparent, Brushes.Transparent, 0);
							break;
						}
					}
				}
				if (supFound)
					break;
			}

			// Resistance zones
			if (!supFound)
			{
				// Resistance is checked only when no support was found this bar: at least three
				// highs within a tick of the highest high that closed below it.
				for (int i = 3; i <= 50; i++)
				{
					int highestIdx = HighestBar(Highs[1], maxLookback + 1);
					double level = Highs[1][highestIdx];
					int c = 0;

					for (int k = 0; k <= maxLookback; k++)
					{
						if (Math.Abs(Highs[1][k] - level) <= TickSize && Closes[1][k] < level)
						{
							c++;
							if (c == i)
							{
								resFound = true;
								int labelBarIndex = CurrentBar - BarsArray[0].GetBar(Times[1][k]);
								Draw.Text(this, "Res" + i + "_" + CurrentBar,"", labelBarIndex, level + 5 * TickSize, Brushes.Pink);
								Draw.Rectangle(this, "ResZone" + i + "_" + CurrentBar, false, labelBarIndex, level + 2 * TickSize, -32, level - 2 * TickSize, Brushes.DarkRed, Brushes.Transparent, 20);
								Draw.TextFixed(this, "MainAlert", PadTop(4) + "01: Resistance Zone Detected \nExpect a Pullback or Selling Pressure Incoming \n",TextPosition.TopLeft, Brushes.DeepPink, new SimpleFont("Arial", UiFontSize), Brushes.Transparent, Brushes.Transparent, 0);
								break;
							}
						}
					}
					if (resFound)
						break;
				}
			}
		}
		#endregion
		#region Pull - Validation Logic
		// --- Update: remember the most recent events inside the window
		private void UpdateDotCrossEvents()
		{
			// Call this every bar (anywhere in the class) to track "any-time-in-window" events
			if (Dot35At(0))  lastBullDotBar   = CurrentBar;
			// Stamps use CurrentBar, so only the latest occurrence of each event is kept. Repeated
			// calls on the same bar write the same values.
			if (Dot35BearAt(0)) lastBearDotBar   = CurrentBar;

			if (CrossSS9At(0))      lastBullCrossBar = CurrentBar;
			if (CrossSS9DownAt(0))  lastBearCrossBar = CurrentBar;
		}

		// --- Update: validations now driven by events instead of bar-equality
		private void UpdateDotCrossValidations()
		{
			// Only run when the toggle is ON
			if (!EnableDotCrossStrategy)
			{
				// With the option off, all validation stamps are cleared, so turning it back on
				// starts clean.
				bullValidationBar_S1 = bullValidationBar_S2 = -1;
				bearValidationBar_S1 = bearValidationBar_S2 = -1;
				return;
			}

			// Long side: anchor must be after the most recent bull divergence
			if (isWaitingBull && lastBullDivBar >= 0)
			{
				// The dot and the cross must both be on or after the arm bar. Example: armed at
				// 500, cross at 502, dot at 503 and AlignWindowBars 1 give diff 1, so both
				// validations become 503.
				bool dotAfterDiv   = (lastBullDotBar   >= lastBullDivBar);
				bool crossAfterDiv = (lastBullCrossBar >= lastBullDivBar);

								if (dotAfterDiv && crossAfterDiv)
				{
					// S1: aligned window, Dot may follow Cross by ≤ AlignWindowBars
					// diff >= 0 → Dot on or after Cross
					int diffL = lastBullDotBar - lastBullCrossBar;
					// diff is at least 0 here, so the later of the two events is the dot bar and
					// S1 and S2 get the same value. A dot before the cross (negative diff) sets
					// neither.
					if (diffL <= AlignWindowBars && diffL >= 0)
						bullValidationBar_S1 = Math.Max(lastBullDotBar, lastBullCrossBar);

					// S2: Dot slips up to AlignWindowBars AFTER Cross (never before)
					if (diffL >= 0 && diffL <= AlignWindowBars)
						bullValidationBar_S2 = lastBullDotBar;
				}
			}

			// Short side: mirrored
			if (isWaitingBear && lastBearDivBar >= 0)
			{
				// Mirror on the bear stamps and the bear arm bar.
				bool dotAfterDiv   = (lastBearDotBar   >= lastBearDivBar);
				bool crossAfterDiv = (lastBearCrossBar >= lastBearDivBar);

								if (dotAfterDiv && crossAfterDiv)
				{
					// S1: aligned window, Dot may follow Cross by ≤ AlignWindowBars
					int diffS = lastBearDotBar - lastBearCrossBar;
					if (diffS <= AlignWindowBars && diffS >= 0)
						bearValidationBar_S1 = Math.Max(lastBearDotBar, lastBearCrossBar);

					// S2: Dot slips up to AlignWindowBars AFTER Cross (never before)
					if (diffS >= 0 && diffS <= AlignWindowBars)
						bearValidationBar_S2 = lastBearDotBar;
				}
			}
		}
		#region Pull Back - Dot & Flip
		// ===================== After-divergence-only Dot flip =====================
		// ---- Utility: opposite dot on the previous bar, new dot now
		private bool RedThenGreenDotNow()
		{
			// A one-bar dip: a bear dot on the previous bar and a bull dot now means Close went
			// above, then below, then back to at or above the 35 line over three bars.
			if (CurrentBar < 1) return false;
			return (Dot35BearAt(1) && Dot35At(0));
		}

		private bool GreenThenRedDotNow()
		{
			if (CurrentBar < 1) return false;
			return (Dot35At(1) && Dot35BearAt(0));
		}

		// ===================== After-divergence-only Dot flip (S3) =====================

		private bool S3_RedThenGreenDotNow() { return (CurrentBar >= 1 && Dot35BearAt(1) && Dot35At(0)); }
		/// <summary>
		/// Same tests as RedThenGreenDotNow/GreenThenRedDotNow. The wait-window block in the scan
		/// calls these, with gap 0 only.
		/// </summary>
		private bool S3_GreenThenRedDotNow() { return (CurrentBar >= 1 && Dot35At(1) && Dot35BearAt(0)); }

		/// <summary>
		/// Shared bull entry drawing for the dot-flip and validation-as-entry paths: optional LIMIT
		/// label, scope, message, sound, target label and lines, BUY label and stop lines. It
		/// changes no wait state; callers clear their own flags.
		/// </summary>
		private void DoBullEntryActions()
		{
			if (UseLimitPullbackEntry)
			{
				double lim = LongLimitPrice();
				// The label sits 3 ticks above the limit price.
				Draw.Text(this, "BullLimit_" + CurrentBar, string.Format("LIMIT @ {0:0.00}", lim), 0, lim + 3*TickSize, Brushes.Lime);
			}
			DrawScopeIfNeeded(true);
			Draw.TextFixed(this, "RnS",
				PadTop(14) + "✅ Entry Confirmed — Surf the Momentum!",
				TextPosition.TopLeft, Brushes.Green, new SimpleFont("Arial", UiFontSize),
				Brushes.Transparent, Brushes.Transparent, 0);

			PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");

			// Tags start with the bar number, so each entry bar keeps its own set. They also match
			// the inline confirmation tags in the scan, so a second entry drawing on the same bar
			// replaces the first.
			Draw.Text(this,  "" + CurrentBars[0] + " Text_211221281509",
				@"               Target",
				0,
				Close[0] +  Convert.ToInt32((StopLoss*StopLoss_To_Profit_Target_Ratio) + 2)*TickSize,
				Brushes.Blue);

			// Target line at Close plus the target ticks, from the current bar to 14 bars ahead,
			// drawn red and solid under a white dash. Example: StopLoss 50, ratio 1 and tick 0.25
			// put the line at Close + 12.5 and the label 2 ticks higher at Close + 13.
			Draw.Line(this,"" + CurrentBars[0] + " Line_211221281509",
				false, 0, Close[0] +  Convert.ToInt32((StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize, -14, Close[0] + Convert.ToInt32((StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize,
				Brushes.Red, DashStyleHelper.Solid, 4);              
			Draw.Line(this, "" + CurrentBars[0] + " Line_211331281509",
				false, 0, Close[0] +  Convert.ToInt32((StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize, -14, Close[0] + Convert.ToInt32((StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize,
				Brushes.White, DashStyleHelper.Dash, 2);

			// BUY label 14 ticks below the bar's low.
			Draw.Text(this,  "" + CurrentBars[0] + " Text_211441281509",
				@"BUY",
				0,
				Low[0]- 14*TickSize,
				Brushes.Yellow);

			// Stop line at Close minus StopLoss ticks, from 4 bars back to 4 bars ahead. With 50
			// ticks at 0.25 it is 12.5 points below Close.
			Draw.Line(this,"" + CurrentBars[0] + " Line_22242441281509",
				false, 4, Close[0] - StopLoss*TickSize, -4, Close[0] - StopLoss*TickSize,
				Brushes.Yellow, DashStyleHelper.Solid, 4);              
			Draw.Line(this,  "" + CurrentBars[0] + " Line_22092423421281509",
				false, 4, Close[0] - StopLoss*TickSize, -4, Close[0] - StopLoss*TickSize,
				Brushes.Red, DashStyleHelper.Dash, 2);
		}

		/// <summary>
		/// Bear mirror: target below Close, stop above it, SELL label 14 ticks above the high, and
		/// limit label 3 ticks below the limit price.
		/// </summary>
		private void DoBearEntryActions()
		{
			if (UseLimitPullbackEntry)
			{
				double lim = ShortLimitPrice();
				Draw.Text(this, "BearLimit_" + CurrentBar, string.Format("LIMIT @ {0:0.00}", lim), 0, lim - 3*TickSize, Brushes.DeepPink);
			}
			DrawScopeIfNeeded(false);
			Draw.TextFixed(this, "RnS",
				PadTop(14) + "✅ Entry Confirmed — Surf the Momentum!",
				TextPosition.TopLeft, Brushes.Red, new SimpleFont("Arial", UiFontSize),
				Brushes.Transparent, Brushes.Transparent, 0);

			PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");

			// Convert.ToInt32(−StopLoss × ratio − 2) puts the label 2 ticks beyond the target,
			// below Close. With 50 and 1 that is Close − 52 ticks.
			Draw.Text(this, "" + CurrentBars[0] + " Text_2211235422291509",
				@"               Target",
				0,
				Close[0] + Convert.ToInt32((-StopLoss * StopLoss_To_Profit_Target_Ratio) - 2)*TickSize,
				Brushes.Blue);

			Draw.Line(this, "" + CurrentBars[0] + " Line_2222235422291509",
				false, 0, Close[0] + Convert.ToInt32((-StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize, -14, Close[0] + Convert.ToInt32((-StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize,
				Brushes.Green, DashStyleHelper.Solid, 4);              
			Draw.Line(this, "" + CurrentBars[0] + " Line_2233235422291509",
				false, 0, Close[0] + Convert.ToInt32((-StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize, -14, Close[0] + Convert.ToInt32((-StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize,
				Brushes.White, DashStyleHelper.Dash, 2);

			Draw.Text(this, "" + CurrentBars[0] + " Text_2244235422291509",
				@"SELL",
				0,
				High[0] + 14*TickSize,
				Brushes.Yellow);

			Draw.Line(this, "" + CurrentBars[0] + " Line_2223424235422291509",
				false, 4, Close[0] + StopLoss*TickSize, -4, Close[0] + StopLoss*TickSize,
				Brushes.Yellow, DashStyleHelper.Solid, 4);              
			Draw.Line(this, "" + CurrentBars[0] + " Line_20924243235222491509",
				false, 4, Close[0] + StopLoss*TickSize, -4, Close[0] + StopLoss*TickSize,
				Brushes.Red, DashStyleHelper.Dash, 2);
		}

		/// <summary>
		/// The opposite (bear) dot must be exactly k+1 bars ago and the bull dot now; bars in
		/// between are not checked. Example: k = 3 looks for a bear dot 4 bars back.
		/// </summary>
		private bool S3_BullFlipWithGap(int k)
		{
			int p = k + 1;
			if (CurrentBar < p) return false;

			// Opposite (red) dot k+1 bars ago, green dot now
			return (Dot35BearAt(p) && Dot35At(0));
		}

		private bool S3_BearFlipWithGap(int k)
		{
			int p = k + 1;
			if (CurrentBar < p) return false;

			// Opposite (green) dot k+1 bars ago, red dot now
			return (Dot35At(p) && Dot35BearAt(0));
		}
		#endregion Pull Back - Dot & Flip
		
		#endregion Pull - Validation Logic
        #region Helpers
		/// <summary>
		/// canTradeLong is required first. The Trend Strength minimum applies only when UseTSFilter
		/// is on.
		/// </summary>
		private bool LongFiltersOK()
		{
			if (!canTradeLong) return false;

			if (UseTSFilter)
			{
				if (_bullPct < MinBullPctForLong) return false;
			}
			return true;
		}
		/// <summary>
		/// Short mirror: canTradeShort first, then the bear percentage against its minimum when the
		/// filter is on.
		/// </summary>
		private bool ShortFiltersOK()
		{
			if (!canTradeShort) return false;

			if (UseTSFilter)
			{
				if (_bearPct < MinBearPctForShort) return false;
			}
			return true;
		}

		/// <summary>
		/// The momentum leg is the current long gate. The TS leg passes automatically when
		/// UseTSFilter is off.
		/// </summary>
		private bool ValidationGateLongSatisfiedNow()
		{
			// Momentum leg
			bool momentumLeg = canTradeLong;

			// TS leg = the Trend Strength gate
			bool tsLeg = (!UseTSFilter || !(_bullPct < MinBullPctForLong));

			switch (ValidationModeSelection)
			{
				case ValidationMode.Momentum:      return momentumLeg;
				case ValidationMode.TrendStrength: return tsLeg;
				case ValidationMode.Both:          return (momentumLeg && tsLeg);
				default:                           return (momentumLeg && tsLeg);
			}
		}

		private bool ValidationGateShortSatisfiedNow()
		{
			bool momentumLeg = canTradeShort;
			bool tsLeg = (!UseTSFilter || !(_bearPct < MinBearPctForShort));

			switch (ValidationModeSelection)
			{
				case ValidationMode.Momentum:      return momentumLeg;
				case ValidationMode.TrendStrength: return tsLeg;
				case ValidationMode.Both:          return (momentumLeg && tsLeg);
				default:                           return (momentumLeg && tsLeg);
			}
		}
		// === Wait-Window Utility (dynamic start for both S1 and S2) ===

		// Returns true if current bar is still within the allowed wait window
		private bool WithinWaitWindow(bool bullSide)
		{
			// Counts from the arm bar, inclusive: a wait of 12 with an arm at bar 500 allows bars
			// 500 to 512. With no arm yet (-1) the window stays closed.
			int wait = EffectiveWaitBars();  // MaxWaitBars (0..20)

			// Each strategy starts its own clock:
			int armStart = bullSide ? lastBullDivBar : lastBearDivBar;

			// If divergence not armed yet → locked
			if (armStart < 0)
				return false;

			return (CurrentBar - armStart) <= wait;
		}

		// Simple top padding for visual lines
		private static string PadTop(int lines)
		{
			// Leading newlines move each TextFixed message to its own row in the top-left stack: 4
			// for support and resistance, 8 for event messages, 12 for trend state, and 14 for
			// entry, wait and exit messages.
			return new string('\n', Math.Max(0, lines));
		}
		#endregion

		protected override void OnStateChange()
		{
			if (State == State.SetDefaults)
			{
				Name = "DrametroPro";
				Description = @"Regime-adaptive signal engine that detects divergence across multiple lookbacks, arms a bar-limited confirmation window and expires cleanly if not confirmed. Auto-tunes by market regime (or fixed mode) and provides clear pre-signal and confirm/expire prompts for discretionary or automated execution.";
		
				// OnBarUpdate runs once per closed bar, so every stamp and counter in the class
				// advances one step per bar.
				Calculate = Calculate.OnBarClose;
				IsOverlay = true;
				DisplayInDataBox = true;
				DrawOnPricePanel = true;
				DrawHorizontalGridLines = true;
				DrawVerticalGridLines = true;
				PaintPriceMarkers = true;
				ScaleJustification = NinjaTrader.Gui.Chart.ScaleJustification.Right;
        		IsSuspendedWhileInactive = true;
				#region Suggested Values in Bins
				// Default stop of 50 ticks with a 1:1 target.
				StopLoss = 50;
				StopLoss_To_Profit_Target_Ratio = 1;
				// Validation defaults: the gate requires both legs, validation-as-entry is on, and
				// only the Trend Strength option is selected.
				ValidationModeSelection = ValidationMode.Both;
				EnableValidationAsEntry = true;
				UseValAsEntry_Opt1_CanTradeOnly = false;
				UseValAsEntry_Opt2_TrendStrengthOnly = true;
				UseValAsEntry_Opt3_Both_LastLegWins = false;

				#endregion
			}
			else if (State == State.Configure)
			{
				// The order sets the series indexes used everywhere: 1 = 1-minute, 2 = 300-volume,
				// 3 = 400-volume, 4 = 500-volume. Adding a series before these would shift every
				// index.
				AddDataSeries(BarsPeriodType.Minute, 1);   // BIP 1: Market Timing Reference Chart (1m)
				AddDataSeries(BarsPeriodType.Volume, 300); // BIP 2: Shorter Time Frame Reference Chart
				AddDataSeries(BarsPeriodType.Volume, 400); // BIP 3: Shorter Time Frame Reference Chart
				AddDataSeries(BarsPeriodType.Volume, 500); // BIP 4: Shorter Time Frame Reference Chart
			}
			else if (State == State.DataLoaded)
			{
				// Stochastics(input, D 7, K 14/28/42, smoothing 2) for each of the four series.
				// The event tests read them group by group.
				Stochastics1		 = Stochastics(Close, 7, 14, 2);
				Stochastics2		 = Stochastics(Close, 7, 28, 2);
				Stochastics3		 = Stochastics(Close, 7, 42, 2);
				Stochastics300_1		= Stochastics(Closes[2], 7, 14, 2);
				Stochastics300_2		= Stochastics(Closes[2], 7, 28, 2);
				Stochastics300_3		= Stochastics(Closes[2], 7, 42, 2);
				Stochastics400_1		= Stochastics(Closes[3], 7, 14, 2);
				Stochastics400_2		= Stochastics(Closes[3], 7, 28, 2);
				Stochastics400_3		= Stochastics(Closes[3], 7, 42, 2);
				Stochastics500_1		= Stochastics(Closes[4], 7, 14, 2);
				Stochastics500_2		= Stochastics(Closes[4], 7, 28, 2);
				Stochastics500_3		= Stochastics(Closes[4], 7, 42, 2);
				// RSI(14, 3) and MACD(12, 26, 9) for each volume series, used by the mode scoring.
				rsiIndicator300		= RSI(Closes[2], 14, 3);
				macdIndicator300	  = MACD(Closes[2], 12, 26, 9);
				rsiIndicator400		= RSI(Closes[3], 14, 3);
				macdIndicator400	  = MACD(Closes[3], 12, 26, 9);
				rsiIndicator500		= RSI(Closes[4], 14, 3);
				macdIndicator500	  = MACD(Closes[4], 12, 26, 9);
				// The 9 and 35 filters on the primary Close. The dot, cross, regime and gauge
				// tests all read these two.
				AuSuperSmootherFilter9 = AuSuperSmootherFilter(Close, 2, 9);
				AuSuperSmootherFilter35 = AuSuperSmootherFilter(Close, 2, 35);

				// Lin-reg avg init
				lrByBip              = new LinReg[BarsArray.Length];
				lrActivePeriodByBip  = new int[BarsArray.Length];
				for (int i = 0; i < lrActivePeriodByBip.Length; i++) lrActivePeriodByBip[i] = -1;

				// EMA buffers per-series (initialized zero)
				trendEmaByBip = new double[BarsArray.Length];
				for (int i = 0; i < trendEmaByBip.Length; i++) trendEmaByBip[i] = 0.0;

				// Init series
				lrWaveInd = LinReg(Close, WaveLen);
				// LinReg(34) drives the wave trend and LinReg(10) the micro trend, taken from
				// WaveLen and MicroLen.
				lrMicroInd = LinReg(Close, MicroLen);
				atr14 = ATR(14);
				atr3 = ATR(3);
				ema55 = EMA(55);
				adx = ADX(14);

				// 1m context for Adaptive TS (needed in both Auto and Manual paths)
				if (BarsArray.Length > 1 && BarsArray[1] != null)
				{
					// 1-minute ADX and EMAs, created only when the 1-minute series exists. Readers
					// therefore check adx1m for null.
					adx1m  = ADX(Closes[1], 14);
					ema1m50 = EMA(Closes[1], 50);
					ema1m200 = EMA(Closes[1], 200);
				}
				// Init Scanner font once per load
				_scanFont = new SimpleFont("Consolas", UiFontSize) { Bold = true }; // taller per-row presence
			}
		}

		protected override void OnBarUpdate()
		{
			// Only the primary series drives the logic; the secondary series are read by index
			// from here.
			if (BarsInProgress != 0) return;
			// All five series need 100 bars before any step runs. Returning here also skips saving
			// prevCanLong/prevCanShort, which keep their last values.
			if (CurrentBars[0] < 100 || CurrentBars[1] < 100 || CurrentBars[2] < 100 || CurrentBars[3] < 100 || CurrentBars[4] < 100) return;

			// ---------------- Momentum Wave Trend (AUTO) resolver ----------------
			if (UseAutoOW)
			{
				// Volatility proxy = ATR relative to venue-normalized ticks
				double atr = (atr14 != null && CurrentBar > OW_RANGE_LOOK) ? atr14[0] : (High[0]-Low[0]);
				// Cushion = 0.15 × ATR in ticks, clamped to 2..6 and rounded with halves to even.
				// Example at tick 0.25: ATR 3.0 is 12 ticks → 1.8 → 2; ATR 7.5 is 30 ticks → 4.5 →
				// 4; ATR 15 is 60 ticks → 9 → 6.
				double atrTicks = Math.Round(Math.Max(2.0, Math.Min(6.0, 0.15 * (atr / TickSize))));
				// 2..6 ticks scaled by venue; keeps A+B+C consistent

				// Trend quality proxy
				double fast = (atr3 != null && CurrentBar > 5) ? atr3[0] : (High[0]-Low[0]);
				// Two bars of hold when ATR(3) is at least 0.70 × ATR(14), meaning the range is
				// expanding, and three otherwise.
				int persistNeeded =
					(fast >= OW_ATR_RATIO * atr) ? 2 : 3;

				// Cooldown from ADX + chop gate
				int cooldownNeeded =
					((adx != null && CurrentBar > OW_RANGE_LOOK ? adx[0] : 20) >= 22 && choppiness <= 55)
						? 2 : 4;

				// Assign resolved values
				_owTickTolEff = atrTicks;
				// Cooldown is 2 bars when ADX(14) is at least 22 and choppiness is at most 55, and
				// 4 otherwise. Choppiness here is still the last bar's value, because the mode
				// update runs after this block.
				_owPersistEff = persistNeeded;
				_owCooldownEff = cooldownNeeded;
			}
			else // MANUAL: use sliders exactly as set by the trader
			{
				// The manual sliders are copied unchanged.
				_owTickTolEff  = ManualBreakoutCushionTicks;
				_owPersistEff  = ManualHoldBarsAfterBreakout;
				_owCooldownEff = ManualCooldownBarsAfterFlip;
			}
			
			// Order matters: support/resistance scan, then mode scoring, then the gate. The gauge,
			// messages and entries below all read the gate and the mode resolved here.
			RunSRDetector();
			UpdateAutoTradingMode();
			
			UpdateAutoTrendGate();
			
			{
				// ------------- GAUGE ANIMATION -------------
				#region Trend Strength Gauge
				if (CurrentBar < 202)
				{
					// Bars before 202 show an empty gauge and return. No event scan, entry or exit
					// alert runs, and prevCanLong/prevCanShort are not saved until bar 202.
					// LinReg(200) is read one bar back below.
					_scanPct = 0; _scanDir = 0;
					Draw.TextFixed(this, _scanTag, "Trend Strength\nBULL  0% [                    ]\nBEAR  0% [                    ]", TextPosition.TopLeft, Brushes.White, _scanFont, Brushes.Black, Brushes.DimGray, 70);
					return;
				}
				else
				{
				int bullVotes = 0, bearVotes = 0;
				// Five votes: slopes of LinReg 200/100/50, close against SS35, and the SS9 Trend
				// sign. A flat slope gives neither side a vote, so bullVotes + bearVotes can be
				// below 5.
				double slope200 = (LinReg(200)[0] - LinReg(200)[1]);
				// Each slope is the one-bar difference of LinReg over 200, 100 or 50 primary bars.
				double slope100 = (LinReg(100)[0] - LinReg(100)[1]);
				double slope50 = (LinReg(50)[0] - LinReg(50)[1]);
				if (slope200 > 0) bullVotes++; else if (slope200 < 0) bearVotes++;
				if (slope100 > 0) bullVotes++; else if (slope100 < 0) bearVotes++;
				if (slope50 > 0) bullVotes++; else if (slope50 < 0) bearVotes++;
				// Close exactly on the 35 line votes bull, and a non-positive Trend votes bear, so
				// these two always cast one vote each.
				if (Close[0] >= AuSuperSmootherFilter35.SuperSmoother[0]) bullVotes++; else bearVotes++;
				if (AuSuperSmootherFilter9.Trend[0] > 0) bullVotes++; else bearVotes++;
				// Votes of the leading side. On a tie, either count gives the same value.
				int leadVotes = bullVotes >= bearVotes ? bullVotes : bearVotes;
				// Scale 5 votes → 100 integer steps (20,40,60,80,100)
				_scanPct = (int)Math.Round(leadVotes * 100.0 / 5.0);
				// Example: LinReg 200 and 100 rising, 50 falling, Close above SS35 and Trend not
				// positive give bull 3 and bear 2. That makes _scanPct 60, the direction +1 and
				// the tile green.
				_scanDir = (bullVotes > bearVotes) ? +1 : ((bearVotes > bullVotes) ? -1 : 0);

				// ---- Stash current → previous (for next-bar comparison) ----
				int prevBull = _bullPct;
				int prevBear = _bearPct;

				// ---- Compute raw current Bull/Bear percentages off the 5 votes ----
				int bullRaw   = (int)Math.Round(bullVotes * 100.0 / 5.0);
				// The bull and bear percentages need not add up to 100 when a slope is flat. With
				// all five votes cast, 3 bull votes give 60 and 40.
				int bearRaw   = (int)Math.Round(bearVotes * 100.0 / 5.0);

				// State update (keep previous value for next bar compare)
				_bullPct = bullRaw; _bearPct = bearRaw;
				// The previous values kept here feed the rising-through tests in
				// validation-as-entry and in the exit alerts later on this bar.
				_prevBullPct = prevBull; _prevBearPct = prevBear;

				// ---------------- Console text ----------------
				int cells = 20;
				Func<int,string> Box = pct =>
				{
					// Example: 60% fills round(0.6 × 20) = 12 cells and pads the other 8 with
					// dots.
					int filled = (int)Math.Round(pct / 100.0 * cells);
					return new string('■', filled).PadRight(cells, '·');
				};


				// ---------- Choose the tile color ----------
				SolidColorBrush bg =
					(_scanDir > 0) ? Brushes.DarkGreen :
					(_scanDir < 0) ? Brushes.Firebrick :
										Brushes.DimGray;

				// ---------- Console with Bull | Bear ----------
				string line1 = "Trend Strength\n"
				             + $"BULL {bullRaw,3}% [{Box(bullRaw)}]\n"
				             + $"BEAR {bearRaw,3}% [{Box(bearRaw)}]";
				// Same tag as the warm-up gauge, so this replaces it in place.
				Draw.TextFixed(this, _scanTag, line1, TextPosition.TopLeft, Brushes.White, _scanFont, Brushes.Black, bg, 50);
				}

				#endregion
			}
			#region Trend Timing
			// Compute wave, micro, and strategy logic (Bar-based)
			UpdateWaveTrend();
			// The micro trend updates after the wave trend, then pending flips expire, and then
			// come the alignment stamps that use both.
			UpdateMicroTrend();
			MaybeClearPending();
			// This only stamps lastLongBar and clears a pending up flip; nothing here draws or
			// arms.
			if (SideAlignedLong() && CooldownLongOK())
			{
				lastLongBar = CurrentBar;
				if (pendingFlip == Trend.Up) pendingFlip = Trend.None;
			}
			if (SideAlignedShort() && CooldownShortOK())
			{
				lastShortBar = CurrentBar;
				if (pendingFlip == Trend.Down) pendingFlip = Trend.None;
			}
			#endregion
			#region Signals and Message Updates

			// ---------------- Token timing (Bar-based) ----------------

					// Detect TL/SR flips flag (edge flags only)
			bullScopeFlip = false;
			// The edges compare the previous bar's saved gate with this bar's. A bull edge is the
			// bar the trend flipped from down to up, so the very first flip from no trend produces
			// no edge.
			bearScopeFlip = false;

			if (CurrentBar > 1)
			{
				// Rising edges (TL/SR): we were short and now we're long, or vice versa
				if (prevCanShort && canTradeLong)
				{
					bullScopeFlip = true;
				}

				if (prevCanLong && canTradeShort)
				{
					bearScopeFlip = true;
				}
			}

			// Must follow the edge detection above, because it reads those flags.
			UpdateTrendStateFromFlips();			
			// === Auto Mode re-eval every bar ===
			if (SelectedMode != TradingMode.Autopilot)
			{
				// Re-applies a fixed mode every bar, including bars where the scoring returned
				// early.
				autopilotSelectedMode = SelectedMode;
			}

			// ---- On-chart MODE label (TEXT BIP / Bars[0]) ----
			RemoveDrawObject(modeTextTag);
			// The label shows the resolved mode, which equals SelectedMode unless Autopilot is
			// chosen.
			Draw.TextFixed(
				this,
				modeTextTag,
				"MODE: " + autopilotSelectedMode.ToString().ToUpper(),
				TextPosition.Center,                    // middle-center of TEXT BIP
				Brushes.Yellow,                         // text color
				new SimpleFont("Arial", UiFontSize),    // SimpleFont is the NT8 way
				Brushes.Black,                          // outline
				Brushes.Black,                          // background fill
				30                                      // opacity (0..100)
			);			
			
			// Stamps this bar's dots and crosses before the dot-flip block and the event scan read
			// them.
			UpdateDotCrossEvents();
			#region Trend Stream - Dots & SuperSmoother Helper
			// ==== TEXT chart overlays: Dot & Cross markers on Bars[0] ====
			if (Bars.Count >= 1) // TEXT data exists
			{
				// Bull marker: Close crosses above 35 SuperSmoother on Text chart
				if (CrossAbove(Close, AuSuperSmootherFilter35.SuperSmoother, 1))
				{
					// tag with CurrentBar so repeats on the same bar won't collide
					Draw.Dot(this, "Dot_35Bull_" + CurrentBar, false, 0, Low[0], Brushes.Green);
				}

				// Bear marker: Close crosses below 35 SuperSmoother on Text chart
				if (CrossBelow(Close, AuSuperSmootherFilter35.SuperSmoother, 1))
				{
					// These markers use CrossAbove/CrossBelow, while Dot35At/Dot35BearAt treat
					// Close equal to the line differently. The markers and the dot stamps can
					// therefore disagree on bars where Close equals the line.
					Draw.Dot(this, "Dot_35Bear_" + CurrentBar, false, 0, High[0], Brushes.Red);
				}
			}

			// SS9 cross markers (Cross)
			if (Bars.Count >= 1) // TEXT data exists
			{
				// Bull SS9 cross:
				if (CrossAbove(AuSuperSmootherFilter9.Trend, 0, 1))
				{
					// The big rectangle has zero height, so it draws a horizontal mark at the low
					// from 4 bars back to 4 bars ahead. The small one is a ±4-tick box on the
					// current bar.
					Draw.Rectangle(this, "Rect_SS9BullBig_" + CurrentBar, false,4,Low[0], -4,Low[0], Brushes.DarkGreen,   Brushes.DarkGreen,   1);
					Draw.Rectangle(this, "Rect_SS9BullSmall_" + CurrentBar,		false, 0,  Low[0] + 4*TickSize,0,  Low[0] - 4*TickSize,   Brushes.DarkGreen,  Brushes.DarkGreen,    1);
				}

				// Bear SS9 cross:
				if (CrossBelow(AuSuperSmootherFilter9.Trend, 0, 1))
				{
					Draw.Rectangle(this, "Rect_SS9BearBig_" + CurrentBar, false, 4, High[0], -4, High[0], Brushes.DarkRed,   Brushes.DarkRed,   1);
					Draw.Rectangle(this, "Rect_SS9BearSmall_" + CurrentBar,		false, 0, High[0] + 4*TickSize, 0, High[0] - 4*TickSize,   Brushes.DarkRed,   Brushes.DarkRed,    1);
				}
			}
			#endregion Trend Stream - Dots & SuperSmoother Helper
			#region Enter - DotFlip S3

			// ===================== After-divergence-only Dot flip — WAIT WINDOW =====================
			// S3: allow up to MaxWaitBars after the S3 arm bar
			if (EnableDotFlipS3)
			{
				// gap window (bars) for the Dot side only
				int gapMin = Math.Max(0, Math.Min(S3MinGapBars, S3MaxGapBars)); // min bars required between the opposite dot and the current dot
				// Example: Min 5 and Max 3 give a scan of 3..3, while Min 0 and Max 12 check
				// opposite dots 1 to 13 bars back. gapMax is never below gapMin, so the loop runs
				// at least once.
				int gapMax = Math.Max(gapMin, S3MaxGapBars);                    // still respect UI max

				// Use the same Wait Window length as S1/S2
				int effectiveWaitBars = EffectiveWaitBars();

				// --- Bull legs (Dot only) ---
				if (s3BullWaiting && !s3BullFired)
				{
					// The dot-flip window counts inclusively from s3BullArmBar. Once past it, the
					// wait expires without a message.
					if ((CurrentBar - s3BullArmBar) <= effectiveWaitBars)
					{
						bool s3BullFiredNow = false;
						// Stops at the first gap that shows a flip; which gap matched is not kept.
						for (int s = gapMin; s <= gapMax; s++)
						{
												if (S3_BullFlipWithGap(s))
							{
								s3BullFiredNow = true;
								break;
							}
						}
						if (s3BullFiredNow)
						{
							// Both branches require canTradeLong, since LongFiltersOK includes it.
							// A flip blocked here leaves the wait open, so a later flip inside the
							// window can still fire.
							if (UseTSFilter ? LongFiltersOK() : canTradeLong)
							{
								// Only the dot-flip flags change here; the Dot & Cross wait flag
								// isWaitingBull keeps its value and processing continues.
								s3BullFired = true;       // consume once
								s3BullWaiting = false;
								DoBullEntryActions();     // emits [DotFlip] Dot ✓ + arrow/scope
							}
						}
					}
					else
					{
						s3BullWaiting = false; // expire if window closed with no flip
					}
				}

				// --- Bear legs (Dot only) ---
				if (s3BearWaiting && !s3BearFired)
				{
					// Mirror of the bull block, using the bear arm bar and ShortFiltersOK.
					if ((CurrentBar - s3BearArmBar) <= effectiveWaitBars)
					{
						bool s3BearFiredNow = false;
						for (int s = gapMin; s <= gapMax; s++)
						{
					if (S3_BearFlipWithGap(s))

							{
								s3BearFiredNow = true;
								break;
							}
						}
						if (s3BearFiredNow)
						{
							if (UseTSFilter ? ShortFiltersOK() : canTradeShort)
							{
								s3BearFired = true;       // consume once
								s3BearWaiting = false;
								DoBearEntryActions();     // emits [DotFlip] Dot ✓ + arrow/scope
							}
						}
					}
					else
					{
						s3BearWaiting = false; // expire if window closed with no flip
					}
				}
			}
			#endregion
			#region Trend State Message

			// At most one of these blocks runs, because the gate is either up or down. Before the
			// first flip neither runs, and the bars keep their default colours.
			if (canTradeLong)
			{
				// Bull Market Message
				Draw.TextFixed(this, "wave",
					PadTop(12) + "03: Bullish Pressure Leading the Move\n",
					TextPosition.TopLeft, Brushes.DeepSkyBlue, new SimpleFont("Arial", UiFontSize),
					Brushes.Transparent, Brushes.Transparent, 0);

				// BarBrush and CandleOutlineBrush colour only the current primary bar.
				BarBrush = Brushes.Lime;
				CandleOutlineBrush = Brushes.DarkGreen;
			}
			if (canTradeShort)
			{
				// Bear Market Message
				Draw.TextFixed(this, "wave",
					PadTop(12) + "03: Bearish Pressure Dominant\n",
					TextPosition.TopLeft, Brushes.DeepPink, new SimpleFont("Arial", UiFontSize),
					Brushes.Transparent, Brushes.Transparent, 0);

				BarBrush = Brushes.Crimson;
				CandleOutlineBrush = Brushes.DarkRed;
			}
			#endregion
			// ----------- MAIN LOOP -----------
			// Start: read from resolved mode strategy
			int start = GetDivergenceStartByMode();     // Regime-aware

			// End: read from resolved mode strategy
			int end = GetDivergenceLookbackByMode();    // Regime-true context

			// Scans bars ago from the mode's start to its end, inclusive. For every mode and bar
			// size the start stays below the end, so the range is never empty.
			for (int i = start; i <= end; i++)
			{
				if (i >= start)
				{
					// ALWAYS run detection first
					if (BullDivAt(i)) DrawBullDivLinesAt(i);
					// Every group is tested at each i and draws, with a sound, whenever it
					// matches, before any arming happens.
					if (BearDivAt(i)) DrawBearDivLinesAt(i);
				if (BullDivAt300(i)) DrawBullDivLinesAt300(i);
				if (BearDivAt300(i)) DrawBearDivLinesAt300(i);
				if (BullDivAt400(i)) DrawBullDivLinesAt400(i);
				if (BearDivAt400(i)) DrawBearDivLinesAt400(i);
				if (BullDivAt500(i)) DrawBullDivLinesAt500(i);
				if (BearDivAt500(i)) DrawBearDivLinesAt500(i);

					// Runs the same tests again to decide arming; an event in any of the four
					// series groups counts.
					bool inBull = BullDivAt(i) ||
						BullDivAt300(i) ||
						BullDivAt400(i) ||
						BullDivAt500(i);

					bool inBear = BearDivAt(i) ||
						BearDivAt300(i) ||
						BearDivAt400(i) ||
						BearDivAt500(i);

				// Track the most recent divergence seen, regardless of whether we are inWaitingBull/Bear
				if (inBull) lastBullDivSeenBar = CurrentBar;
				// The seen bars update even when arming is refused below.
				if (inBear) lastBearDivSeenBar = CurrentBar;

				// ---------------- ARMING (each event arms); confirmation remains one-shot per arm ----------------
				// Bull event message line

				if (inBull)
				{
					// Always (re)seed the bull divergence event from the active divergence bar
										if (!ArmBullFromSignalBarsAgo(i)) break;
					// Bull divergence event message line
					lastBullSignalBarChecked = CurrentBar;

				// One-time signal: at the first confirmation bar, draw ALL text + side effects, then mute
				if (EnableDotCrossStrategy && BullConfirmNow() && IsBullSROkay() && Close[0] >= AuSuperSmootherFilter35.SuperSmoother[0])
				{
					// A bull entry confirmed on the arming bar clears both waits, saves the gate
					// for the next bar and returns. The rest of the scan, validation-as-entry and
					// the exit alerts are skipped for this bar.
					isWaitingBull = false;
                                        isWaitingBear = false;
					if (UseLimitPullbackEntry)
					{
						double lim = LongLimitPrice();
						Draw.Text(this, "BullLimit_" + CurrentBar, string.Format("LIMIT @ {0:0.00}", lim), 0, lim + 3*TickSize, Brushes.Lime);
					}
					DrawScopeIfNeeded(true);
					Draw.TextFixed(this, "RnS",
						PadTop(14) + "✅ Bull Entry Confirmed — Buy Now!",
						TextPosition.TopLeft, Brushes.Green, new SimpleFont("Arial", UiFontSize),
						Brushes.Transparent, Brushes.Transparent, 0);
		
					PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
		
					Draw.Text(this,  "" + CurrentBars[0] + " Text_211221281509",
						@"               Target",
						0,
						Close[0] +  Convert.ToInt32((StopLoss*StopLoss_To_Profit_Target_Ratio) + 2)*TickSize,
						Brushes.Blue);
		
					Draw.Line(this,"" + CurrentBars[0] + " Line_211221281509",
						false, 0, Close[0] +  Convert.ToInt32((StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize, -14, Close[0] + Convert.ToInt32((StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize,
						Brushes.Red, DashStyleHelper.Solid, 4);              
					Draw.Line(this, "" + CurrentBars[0] + " Line_211331281509",
						false, 0, Close[0] +  Convert.ToInt32((StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize, -14, Close[0] + Convert.ToInt32((StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize,
						Brushes.White, DashStyleHelper.Dash, 2);
		
					Draw.Text(this,  "" + CurrentBars[0] + " Text_211441281509",
						@"BUY",
						0,
						Low[0]- 14*TickSize,
						Brushes.Yellow);
		
					Draw.Line(this,"" + CurrentBars[0] + " Line_22242441281509",
						false, 4, Close[0] - StopLoss*TickSize, -4, Close[0] - StopLoss*TickSize,
						Brushes.Yellow, DashStyleHelper.Solid, 4);              
					Draw.Line(this,  "" + CurrentBars[0] + " Line_22092423421281509",
						false, 4, Close[0] - StopLoss*TickSize, -4, Close[0] - StopLoss*TickSize,
						Brushes.Red, DashStyleHelper.Dash, 2);
		
					prevCanLong = canTradeLong; prevCanShort = canTradeShort;
					return;
		
		
				}
				else
				{
					// Armed but not yet confirmed: the forming message is shown and the scan
					// stops, so no later i and no wait-window check after this point runs on this
					// bar.
					Draw.TextFixed(this, "RnS",
						PadTop(14) + "Bull Surge Forming — Buyers Stepping In Strong!",
						TextPosition.TopLeft, Brushes.LightBlue, new SimpleFont("Arial", UiFontSize),
						Brushes.Transparent, Brushes.Transparent, 0);
					break;
				}
			}
		
					// Bear divergence event message line (mirror)
					if (inBear)
					{
						// Always (re)seed the bear divergence event from the active divergence bar
										if (!ArmBearFromSignalBarsAgo(i)) break;
						// Reached only when this i had no bull event. A refused arm stops the
						// scan, just as on the bull side.
						lastBearSignalBarChecked = CurrentBar;

					// Same one-bar confirmation as the bull side, but requiring Close at or below
					// the 35 line.
					if (EnableDotCrossStrategy && BearConfirmNow() && IsBearSROkay() && Close[0] <= AuSuperSmootherFilter35.SuperSmoother[0])
					{
						isWaitingBear = false;
                        isWaitingBull = false;
						if (UseLimitPullbackEntry)
						{
							double lim = ShortLimitPrice();
							Draw.Text(this, "BearLimit_" + CurrentBar, string.Format("LIMIT @ {0:0.00}", lim), 0, lim - 3*TickSize, Brushes.DeepPink);
						}
						DrawScopeIfNeeded(false);
						Draw.TextFixed(this, "RnS",
							PadTop(14) + "✅ Bear Entry Confirmed — Sell Now!",
							TextPosition.TopLeft, Brushes.Red, new SimpleFont("Arial", UiFontSize),
							Brushes.Transparent, Brushes.Transparent, 0);
		
						PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
		
						Draw.Text(this, "" + CurrentBars[0] + " Text_2211235422291509",
							@"               Target",
							0,
							Close[0] + Convert.ToInt32((-StopLoss * StopLoss_To_Profit_Target_Ratio) - 2)*TickSize,
							Brushes.Blue);
		
						Draw.Line(this, "" + CurrentBars[0] + " Line_2222235422291509",
							false, 0, Close[0] + Convert.ToInt32((-StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize, -14, Close[0] + Convert.ToInt32((-StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize,
							Brushes.Green, DashStyleHelper.Solid, 4);              
						Draw.Line(this, "" + CurrentBars[0] + " Line_2233235422291509",
							false, 0, Close[0] + Convert.ToInt32((-StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize, -14, Close[0] + Convert.ToInt32((-StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize,
							Brushes.White, DashStyleHelper.Dash, 2);
		
						Draw.Text(this, "" + CurrentBars[0] + " Text_2244235422291509",
							@"SELL",
							0,
							High[0] + 14*TickSize,
							Brushes.Yellow);
		
						Draw.Line(this, "" + CurrentBars[0] + " Line_2223424235422291509",
							false, 4, Close[0] + StopLoss*TickSize, -4, Close[0] + StopLoss*TickSize,
							Brushes.Yellow, DashStyleHelper.Solid, 4);              
						Draw.Line(this, "" + CurrentBars[0] + " Line_20924243235222491509",
							false, 4, Close[0] + StopLoss*TickSize, -4, Close[0] + StopLoss*TickSize,
							Brushes.Red, DashStyleHelper.Dash, 2);
		
						prevCanLong = canTradeLong; prevCanShort = canTradeShort;
						return;
					}
					else
					{
						Draw.TextFixed(this, "RnS",
							PadTop(14) + "Bear Surge Forming — Sellers Stepping In Strong!",
							TextPosition.TopLeft, Brushes.LightPink, new SimpleFont("Arial", UiFontSize),
							Brushes.Transparent, Brushes.Transparent, 0);
						break;
					}
				}
			
				// ---------------- GUARDED BLOCKY CONFIRMATIONS WITH WAIT WINDOW ----------------
				// These enforce ordering: confirmation must occur AFTER lastDivBar AND within WaitBars
		
				// --- WAIT WINDOW evaluation (enforced deterministically)
				int effectiveWaitBars = EffectiveWaitBars();

				// === BULL SIDE ===
				if (isWaitingBull)
				{
					// Bars since arming. The wait-window checks below run at every i reached
					// without an event, with the same result each time.
					int barsSinceBull = CurrentBar - lastBullDivBar;
		
															// (Bull) Dot-flip within wait window
					if (EnableDotFlipS3 && !s3BullFiredThisArm && barsSinceBull <= EffectiveWaitBars())
					{
						// Dot flip with gap 0 inside the Dot & Cross wait. It is limited by
						// s3BullFiredThisArm, which only the arm methods reset.
						if ( (UseTSFilter ? LongFiltersOK() : canTradeLong) && S3_RedThenGreenDotNow() )
						{
							s3BullFiredThisArm = true;
							isWaitingBull = false;
                                                        isWaitingBear = false;
							// Both waits are cleared before drawing. Saving the gate before the
							// return keeps the next bar's edge tests correct.
							DoBullEntryActions();
							prevCanLong = canTradeLong; prevCanShort = canTradeShort;
							return;
						}
					}
				

					// Inline confirmation: Dot & Cross validated + close above SS35
					if (EnableDotCrossStrategy && BullConfirmNow() && Close[0] >= AuSuperSmootherFilter35.SuperSmoother[0])
					{
						// Same drawing set and tags as the arming-bar confirmation, so a repeat on
						// the same bar replaces the drawings rather than adding more.
						isWaitingBull = false;
                        isWaitingBear = false;
						if (UseLimitPullbackEntry)
						{
							double lim = LongLimitPrice();
							Draw.Text(this, "BullLimit_" + CurrentBar, string.Format("LIMIT @ {0:0.00}", lim), 0, lim + 3*TickSize, Brushes.Lime);
						}
						DrawScopeIfNeeded(true);
						Draw.TextFixed(this, "RnS",
							PadTop(14) + "✅ Bull Entry Confirmed — Buy Now!",
							TextPosition.TopLeft, Brushes.Green, new SimpleFont("Arial", UiFontSize),
							Brushes.Transparent, Brushes.Transparent, 0);

						PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
		
						Draw.Text(this,  "" + CurrentBars[0] + " Text_211221281509",
							@"               Target",
							0,
							Close[0] +  Convert.ToInt32((StopLoss*StopLoss_To_Profit_Target_Ratio) + 2)*TickSize,
							Brushes.Blue);
		
						Draw.Line(this,"" + CurrentBars[0] + " Line_211221281509",
							false, 0, Close[0] +  Convert.ToInt32((StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize, -14, Close[0] + Convert.ToInt32((StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize,
							Brushes.Red, DashStyleHelper.Solid, 4);              
						Draw.Line(this, "" + CurrentBars[0] + " Line_211331281509",
							false, 0, Close[0] +  Convert.ToInt32((StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize, -14, Close[0] + Convert.ToInt32((StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize,
							Brushes.White, DashStyleHelper.Dash, 2);
		
						Draw.Text(this,  "" + CurrentBars[0] + " Text_211441281509",
							@"BUY",
							0,
							Low[0]- 14*TickSize,
							Brushes.Yellow);
		
						Draw.Line(this,"" + CurrentBars[0] + " Line_22242441281509",
							false, 4, Close[0] - StopLoss*TickSize, -4, Close[0] - StopLoss*TickSize,
							Brushes.Yellow, DashStyleHelper.Solid, 4);              
						Draw.Line(this,  "" + CurrentBars[0] + " Line_22092423421281509",
							false, 4, Close[0] - StopLoss*TickSize, -4, Close[0] - StopLoss*TickSize,
							Brushes.Red, DashStyleHelper.Dash, 2);
		
						prevCanLong = canTradeLong; prevCanShort = canTradeShort;
						return;
					}
		
					// TIMEOUT: if we exceeded the wait window, allow the actual divergence check to run again on this side
					if (barsSinceBull >= effectiveWaitBars)
					{
						// This test uses >= while the checks above use <=, so on the last bar of
						// the window the entries are tried first and then the wait ends. Example:
						// wait 12 and armed at 500, bar 512 can still confirm and then times out.
						// With wait 0 the dot flip here never qualifies, and the wait times out on
						// the first bar after arming.
						isWaitingBull = false;
		
						// IMPORTANT: Do NOT reset lastBullDivBar to CurrentBar here.
						// Let the actual divergence arriving from the detection code naturally reseed it.
		
						// Show a light informational message.
						Draw.TextFixed(this, "RnS",
							PadTop(14) + "⚠\uFE0F Bull Wave Faded — Awaiting the Next Set...",
							TextPosition.TopLeft, Brushes.DeepSkyBlue, new SimpleFont("Arial", UiFontSize),
							Brushes.Transparent, Brushes.Transparent, 0);
		
						// Note: we intentionally do NOT `break;` here so that divergence detection may run this iteration
						// and immediately re-arm a fresh wait window when a new divergence is found.
					}
				}
		
				// === BEAR SIDE (mirror of BULL) ===
				if (isWaitingBear)
				{
					// Bear mirror, counted from lastBearDivBar.
					int barsSinceBear = CurrentBar - lastBearDivBar;

					// (Bear) Dot-flip within wait window
					if (EnableDotFlipS3 && !s3BearFiredThisArm && barsSinceBear <= EffectiveWaitBars())
					{
						// Gap-0 bear flip, the opposite of S3_RedThenGreenDotNow.
						if ( (UseTSFilter ? ShortFiltersOK() : canTradeShort) && S3_GreenThenRedDotNow() )
						{
							s3BearFiredThisArm = true;
							isWaitingBear = false;
							isWaitingBull = false;
							DoBearEntryActions();
							prevCanLong = canTradeLong; prevCanShort = canTradeShort;
							return;
						}
					}
					

					if (EnableDotCrossStrategy && BearConfirmNow() && Close[0] <= AuSuperSmootherFilter35.SuperSmoother[0])
					{
						isWaitingBear = false;
                        isWaitingBull = false;
						if (UseLimitPullbackEntry)
						{
							double lim = ShortLimitPrice();
							Draw.Text(this, "BearLimit_" + CurrentBar, string.Format("LIMIT @ {0:0.00}", lim), 0, lim - 3*TickSize, Brushes.DeepPink);
						}
						DrawScopeIfNeeded(false);
						Draw.TextFixed(this, "RnS",
							PadTop(14) + "✅ Bear Entry Confirmed — Sell Now!",
							TextPosition.TopLeft, Brushes.Red, new SimpleFont("Arial", UiFontSize),
							Brushes.Transparent, Brushes.Transparent, 0);

						PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
		
						Draw.Text(this, "" + CurrentBars[0] + " Text_2211235422291509",
							@"               Target",
							0,
							Close[0] + Convert.ToInt32((-StopLoss * StopLoss_To_Profit_Target_Ratio) - 2)*TickSize,
							Brushes.Blue);
		
						Draw.Line(this, "" + CurrentBars[0] + " Line_2222235422291509",
							false, 0, Close[0] + Convert.ToInt32((-StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize, -14, Close[0] + Convert.ToInt32((-StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize,
							Brushes.Green, DashStyleHelper.Solid, 4);              
						Draw.Line(this, "" + CurrentBars[0] + " Line_2233235422291509",
							false, 0, Close[0] + Convert.ToInt32((-StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize, -14, Close[0] + Convert.ToInt32((-StopLoss * StopLoss_To_Profit_Target_Ratio))*TickSize,
							Brushes.White, DashStyleHelper.Dash, 2);
		
						Draw.Text(this, "" + CurrentBars[0] + " Text_2244235422291509",
							@"SELL",
							0,
							High[0] + 14*TickSize,
							Brushes.Yellow);
		
						Draw.Line(this, "" + CurrentBars[0] + " Line_2223424235422291509",
							false, 4, Close[0] + StopLoss*TickSize, -4, Close[0] + StopLoss*TickSize,
							Brushes.Yellow, DashStyleHelper.Solid, 4);              
						Draw.Line(this, "" + CurrentBars[0] + " Line_20924243235222491509",
							false, 4, Close[0] + StopLoss*TickSize, -4, Close[0] + StopLoss*TickSize,
							Brushes.Red, DashStyleHelper.Dash, 2);
		
						prevCanLong = canTradeLong; prevCanShort = canTradeShort;
						return;
					}
		
					// TIMEOUT: mirrored for bear side
					if (barsSinceBear >= effectiveWaitBars)
					{
						isWaitingBear = false;
		
						// IMPORTANT: Do NOT reset lastBearDivBar to CurrentBar here either.
						// Allow the actual divergence detection to reseed lastBearDivBar
						// from a later qualifying divergence bar.
		
						Draw.TextFixed(this, "RnS",
							PadTop(14) + "⚠\uFE0F Bear Wave Faded — Awaiting the Next Set...",
							TextPosition.TopLeft, Brushes.DeepPink, new SimpleFont("Arial", UiFontSize),
							Brushes.Transparent, Brushes.Transparent, 0);
					}
				}
				}
			}
			#endregion Signals and Message Updates
			#region Validation as an Entry
			// ================================
			// DUAL-FIRE VALIDATION STRATEGY #3 (one-shot per arm)
			// Validation flips become the actual entry when the divergence is still armed.
			//   • momentum flip: canTradeLong / canTradeShort rising edge
			//   • TS flip: Trend Strength crossing its minimum (UseTSFilter)
			// ================================
			if (EnableValidationAsEntry)
			{
				// ---------- BULL SIDE ----------
				bool armedBull  = isWaitingBull;
				// Uses the same inclusive window as the other wait paths, measured from the Dot &
				// Cross arm bar.
				bool inWaitBull = WithinWaitWindow(true);

				// Pre-state rising edges on THIS bar
				bool momentumFlipBullPre = (CurrentBar > 1 && !prevCanLong  &&  canTradeLong);
				// The momentum leg is the gate's rising edge against the saved previous value. The
				// TS leg is a rise through the minimum: with 80, the previous bar was 60 or less
				// and this bar is 80 or more. With UseTSFilter off the TS leg never fires.
				bool tsFlipBullPre       = (UseTSFilter && _prevBullPct < MinBullPctForLong && !(_bullPct < MinBullPctForLong));

				// mark the correct leg right away
				if (armedBull && inWaitBull)
				{
					// Option 1 or 3 records the momentum leg, and Option 2 or 3 records the TS
					// leg. Legs are recorded only while armed and inside the window.
					if ((UseValAsEntry_Opt1_CanTradeOnly || UseValAsEntry_Opt3_Both_LastLegWins) && momentumFlipBullPre)   bullLegA_MomentumValidated = true;
					if ((UseValAsEntry_Opt2_TrendStrengthOnly || UseValAsEntry_Opt3_Both_LastLegWins)  && tsFlipBullPre)         bullLegB_TsValidated  = true;

					// Decide firing STRICTLY by the selected option
					bool entryOkNowBull;
					// Option 3 fires on whichever leg arrives second. The first leg is remembered
					// in the *Validated flags, which Option 3 sets for both legs.
					if (UseValAsEntry_Opt3_Both_LastLegWins)
					{
						// Example: the gate flips long on bar 505 (leg A set), and Trend Strength
						// crosses its minimum on bar 507 with A already set, so the entry fires on
						// 507. Both legs on the same bar also fire, because leg B is recorded
						// above before this test.
						entryOkNowBull = (momentumFlipBullPre && bullLegB_TsValidated)
						              || (tsFlipBullPre       && bullLegA_MomentumValidated);
					}
					else
					{
						// Without Option 3, either enabled single leg fires on the bar its own
						// edge occurs.
						entryOkNowBull = (UseValAsEntry_Opt1_CanTradeOnly && momentumFlipBullPre)
						              || (UseValAsEntry_Opt2_TrendStrengthOnly  && tsFlipBullPre);
					}

					// The entry also needs the validation-mode gate and Close at or above the 35
					// line. A failed check leaves the wait and any recorded legs for later bars.
					if (entryOkNowBull && ValidationGateLongSatisfiedNow() && Close[0] >= AuSuperSmootherFilter35.SuperSmoother[0])
					{
						DoBullEntryActions();
						// This path clears only its own side and does not return, so the bear side
						// and the exit alerts still run on this bar.
						isWaitingBull = false;                  // close this event → one-shot per arm
						bullLegA_MomentumValidated = bullLegB_TsValidated = false;
						bullValSeedBar = -1;
					}
				}

				// ---------- BEAR SIDE (mirrored) ----------
				bool armedBear  = isWaitingBear;
				bool inWaitBear = WithinWaitWindow(false);

				bool momentumFlipBearPre = (CurrentBar > 1 && !prevCanShort && canTradeShort);
				bool tsFlipBearPre       = (UseTSFilter && _prevBearPct < MinBearPctForShort && !(_bearPct < MinBearPctForShort));

				if (armedBear && inWaitBear)
				{
					if ((UseValAsEntry_Opt1_CanTradeOnly || UseValAsEntry_Opt3_Both_LastLegWins) && momentumFlipBearPre)  bearLegA_MomentumValidated = true;
					if ((UseValAsEntry_Opt2_TrendStrengthOnly || UseValAsEntry_Opt3_Both_LastLegWins)  && tsFlipBearPre)        bearLegB_TsValidated  = true;

					bool entryOkNowBear;
					if (UseValAsEntry_Opt3_Both_LastLegWins)
					{
						entryOkNowBear = (momentumFlipBearPre && bearLegB_TsValidated)
						              || (tsFlipBearPre       && bearLegA_MomentumValidated);
					}
					else
					{
						entryOkNowBear = (UseValAsEntry_Opt1_CanTradeOnly && momentumFlipBearPre)
						              || (UseValAsEntry_Opt2_TrendStrengthOnly  && tsFlipBearPre);
					}

					// Mirror of the bull test, with Close at or below the 35 line.
					if (entryOkNowBear && ValidationGateShortSatisfiedNow() && Close[0] <= AuSuperSmootherFilter35.SuperSmoother[0])
					{
						DoBearEntryActions();
						isWaitingBear = false;
						bearLegA_MomentumValidated = bearLegB_TsValidated = false;
						bearValSeedBar = -1;
					}
				}
			}
			#endregion Validation as an Entry
			#region Exit Alert
			// ---------- Exit/Flatten Alerts (on Text BIP) ----------
			if (EnableExitAlerts && CurrentBar > 0)
			{
				// Exit LONG (Bear % rising through the threshold)
				if ( _prevBearPct < ExitThreshold && !( _bearPct < ExitThreshold ) && CurrentBar >= _lastExitLongBar + ExitCooldownBars)
				{
					// Fires when the bear percentage rises from below ExitThreshold to at least
					// that value and ExitCooldownBars have passed since the last long-exit alert.
					// Example: threshold 80, cooldown 3 and an alert at bar 600 mean the next can
					// come at bar 603 or later.
					Draw.TextFixed(this, "RnS", PadTop(14) + "04: Exit Longs", TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize), Brushes.Transparent, Brushes.Transparent, 0);
					PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
					_lastExitLongBar = CurrentBar;
				}

				// Exit SHORT (Bull % rising through the threshold)
				if ( _prevBullPct < ExitThreshold && !( _bullPct < ExitThreshold ) && CurrentBar >= _lastExitShortBar + ExitCooldownBars)
				{
					// Mirror for shorts on the bull percentage. Both alerts use the entry message
					// tag, so an exit alert replaces the last entry or wait message.
					Draw.TextFixed(this, "RnS", PadTop(14) + "04: Exit Shorts", TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize), Brushes.Transparent, Brushes.Transparent, 0);
					PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
					_lastExitShortBar = CurrentBar;
				}
			}
			// Must stay the last step so the next bar sees this bar's gate. Each earlier return on
			// this bar does the same first.
			prevCanLong  = canTradeLong;
			prevCanShort = canTradeShort;
			#endregion
		}
		
 		/// <summary>
 		/// Builds a brush and freezes it. A frozen WPF brush is read-only and can be shared across
 		/// threads.
 		/// </summary>
 		private Brush MakeBrush(byte a, byte r, byte g, byte b) {
            var br = new SolidColorBrush(Color.FromArgb(a, r, g, b));
            br.Freeze();
            return br;
        }
	}
}
