/*
 * Runs a NinjaTrader strategy that scans the primary chart and three volume series (300, 400 and
 * 500 volume) for stochastic turns out of oversold or overbought. It arms a waiting state for the
 * newest such signal and enters with a limit order once a confirmation arrives inside a
 * bar-limited window. OnBarUpdate does all the work on primary bars: it retunes a swing-breakout
 * trend gate, picks the autopilot mode from scores of the volume series, updates a five-vote
 * trend-strength gauge, then runs the pullback (S3), breakout (dot and cross) and
 * validation-as-entry paths, any of which can request an entry. The trend gate writes canTradeLong
 * and canTradeShort, which every entry path reads, and the mode sets the scan window and gates.
 * Working limits are counted, chased and timed out once per bar, and OnOrderUpdate clears tracking
 * and can resubmit a timed-out order as a marketable limit.
 */
#region Using declarations
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
using NinjaTrader.NinjaScript.Indicators;
using NinjaTrader.NinjaScript.Strategies;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Control = System.Windows.Controls.Control;
using DashStyleHelper = NinjaTrader.Gui.DashStyleHelper;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Orientation = System.Windows.Controls.Orientation;
using Size = System.Windows.Size;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using StackPanel = System.Windows.Controls.StackPanel;
using TextBlock = System.Windows.Controls.TextBlock;
using TextBox = System.Windows.Controls.TextBox;
using VerticalAlignment = System.Windows.VerticalAlignment;
#endregion

#region Auto‑Pilot (Mode‑less):Wave‑engine
namespace NinjaTrader.NinjaScript.Strategies
{
    /// <summary>
    /// All strategy state lives in instance fields. Because
    /// IsInstantiatedOnEachOptimizationIteration is set in SetDefaults, each optimizer pass gets a
    /// new instance and starts again from the field initializers below.
    /// </summary>
    public class DrametroBotOptimizer : Strategy
    {
        /// <summary>
        /// Runs the platform's vendor license check when the strategy object is constructed, before
        /// any state change reaches OnStateChange.
        /// </summary>
        public DrametroBotOptimizer()
        {
            VendorLicense("ExampleVendor", "DrametroBotOptimizer", "www.vendor.example", "sales@vendor.example", null);
        }

        #region OW_fields
        /// <summary>
        /// Three-way direction shared by the wave trend, the micro trend and the pending early
        /// flip. None is the starting value and means no direction has been chosen yet.
        /// </summary>
        private enum Trend
        {
            Up,
            Down,
            None
        }

        /// <summary>
        /// Fixed tuning for the wave and micro trend logic. WaveLen and MicroLen are the LinReg
        /// periods built in DataLoaded, MinRun is the run of consecutive micro-up or micro-down
        /// bars SideAligned needs, and Cooldown is the smallest bar gap between two aligned marks
        /// on one side.
        /// </summary>
        private int WaveLen = 34;
        private int MicroLen = 10;
        private int MinRun = 3;
        private int Cooldown = 7;
        /// <summary>
        /// BosTolATR is the share of ATR(14) by which the close may sit short of the last pivot and
        /// still count as near a break in NearBOSUp and NearBOSDown.
        /// </summary>
        private double BosTolATR = 0.25;
        private double EarlyTolATR = 0.50;
        /// <summary>
        /// CompressATRFac and OverlapMax define compression for IsCompression: fast ATR below 0.6
        /// of slow ATR, or two adjacent bars overlapping by more than 60 percent of their joint
        /// range. AdxFloor is the ADX level SideAligned needs.
        /// </summary>
        private double CompressATRFac = 0.6;
        private double OverlapMax = 0.60;
        private double AdxFloor = 18.0;
        private int LookbackDot = 7;

        /// <summary>
        /// Current and previous wave and micro directions. The Prev copies are taken at the start
        /// of each Update call, before the new value is chosen, so they hold last bar's value
        /// during the rest of that bar.
        /// </summary>
        private Trend waveTrend = Trend.None, microTrend = Trend.None;
        private Trend wavePrev = Trend.None, microPrev = Trend.None;
        /// <summary>
        /// pendingFlip lets SideAligned pass before the wave and micro trends agree. seedBar is the
        /// bar it was set, and MaybeClearPending drops it once more than 15 bars have passed since
        /// then.
        /// </summary>
        private Trend pendingFlip = Trend.None;
        private int seedBar = -1;
        /// <summary>
        /// These start far in the past so the first aligned bar on each side is never held back by
        /// the Cooldown check.
        /// </summary>
        private int lastLongBar = -1000, lastShortBar = -1000;
        #endregion

        #region ModeGate
        /// <summary>
        /// Returns the entry gate for a mode: a fixed base per mode, scaled on volume bars by the
        /// square root of 300 over the bar volume and floored at 0.005. Example: Sport (0.100) on
        /// 1200-volume bars gives sqrt(300/1200) = 0.5 and a gate of 0.05; on 75-volume bars the
        /// scale is 2 and the gate 0.2. Any other bar type gets the base unchanged.
        /// </summary>
        private double ModeGate(TradingBotOptimizerMode m)
        {
            double baseGate;
            switch (m)
            {
                case TradingBotOptimizerMode.Eco:     baseGate = 0.030; break;
                case TradingBotOptimizerMode.Comfort: baseGate = 0.060; break;
                case TradingBotOptimizerMode.Sport:   baseGate = 0.100; break;
                case TradingBotOptimizerMode.Track:   baseGate = 0.150; break;
                default:                              baseGate = 0.080; break;
            }

            double gate = baseGate;
            // The bounds check keeps the lookup inside BarsArray; when BarsInProgress has no
            // matching series the unscaled base is returned.
            if (BarsArray != null &&
                BarsInProgress < BarsArray.Length &&
                BarsArray[BarsInProgress] != null)
            {
                var p = BarsArray[BarsInProgress].BarsPeriod;
                if (p.BarsPeriodType == BarsPeriodType.Volume)
                {
                    // Math.Max keeps the divisor at 1 or more, so a zero or negative bar value
                    // cannot divide by zero in the scale.
                    int barVolume = Math.Max(1, p.Value);
                    const int anchorVolume = 300;
                    double scale = Math.Sqrt((double)anchorVolume / barVolume);
                    gate = Math.Max(0.005, baseGate * scale);
                }
            }
            return gate;
        }

        /// <summary>
        /// Same table and volume scaling as ModeGate, but for an explicitly given series index. A
        /// negative or out-of-range index, a missing series or a non-volume series returns the base
        /// gate.
        /// </summary>
        private double ModeGateForBip(TradingBotOptimizerMode m, int bip)
        {
            double baseGate;
            switch (m)
            {
                case TradingBotOptimizerMode.Eco:     baseGate = 0.030; break;
                case TradingBotOptimizerMode.Comfort: baseGate = 0.060; break;
                case TradingBotOptimizerMode.Sport:   baseGate = 0.100; break;
                case TradingBotOptimizerMode.Track:   baseGate = 0.150; break;
                default:                              baseGate = 0.080; break;
            }

            if (bip >= 0 && BarsArray != null && bip < BarsArray.Length && BarsArray[bip] != null &&
                BarsArray[bip].BarsPeriod.BarsPeriodType == BarsPeriodType.Volume)
            {
                int barVolume = Math.Max(1, BarsArray[bip].BarsPeriod.Value);
                const int anchorVolume = 300;
                double scale = Math.Sqrt((double)anchorVolume / barVolume);
                return Math.Max(0.005, baseGate * scale);
            }
            return baseGate;
        }

        #endregion

        #region AutoTrend
        /// <summary>
        /// Runs once per primary bar and sets canTradeLong and canTradeShort from a swing-breakout
        /// trend state. A side counts for a bar when the regime agrees (close against SS35 and the
        /// SS9 trend sign) and the close breaks the tracked swing by the tick cushion. A run of
        /// such bars proposes a flip, which is taken only after the cooldown since the last flip
        /// has passed.
        /// </summary>
        private void UpdateAutoTrendGate()
        {
            // Seeding first keeps the break tests from reading NaN on the first call; UpdateSwings
            // then replaces the levels with any pivot confirmed on this bar.
            SeedSwingsIfNaN();
            UpdateSwings();
            // Counts bars since the last flip. It starts at 9999, so the very first flip is not
            // held back by the cooldown.
            _owSinceFlip++;

            bool regimeUp = (Close[0] > AuSuperSmootherFilter35.SuperSmoother[0] && AuSuperSmootherFilter9.Trend[0] > 0);
            bool regimeDn = (Close[0] < AuSuperSmootherFilter35.SuperSmoother[0] && AuSuperSmootherFilter9.Trend[0] < 0);

            // The cushion is _owTickTolEff ticks beyond the swing. Example: swing high 100.00,
            // cushion 3, tick 0.25: the close must exceed 100.75.
            bool breakUp = !double.IsNaN(_swingHigh) && Close[0] > _swingHigh + _owTickTolEff * TickSize;
            bool breakDn = !double.IsNaN(_swingLow) && Close[0] < _swingLow - _owTickTolEff * TickSize;

            bool wantUp = regimeUp && breakUp;
            bool wantDn = regimeDn && breakDn;

            // _owPersistOk is a signed run length: it grows positive over consecutive up bars,
            // negative over consecutive down bars, and resets to 0 on a neutral bar. A change of
            // side restarts at one, so +3 followed by a down bar gives -1.
            if (wantUp) _owPersistOk = Math.Max(0, _owPersistOk) + 1;
            else if (wantDn) _owPersistOk = Math.Min(0, _owPersistOk) - 1;
            else _owPersistOk = 0;

            // A flip is proposed once the run reaches _owPersistEff bars. Example: with a hold of
            // 2, two up bars in a row take the count to 2 and propose +1.
            int proposed = 0;
            if (_owPersistOk >= _owPersistEff) proposed = 1;
            if (_owPersistOk <= -_owPersistEff) proposed = -1;

            // A proposal equal to the current trend changes nothing. On a real flip the run and
            // the since-flip counter restart, so the next flip needs both a fresh run and a full
            // cooldown.
            if (proposed != 0 && proposed != _owTrend && _owSinceFlip >= _owCooldownEff)
            {
                _owTrend = proposed;
                _owSinceFlip = 0;
                _owPersistOk = 0;

                // After flipping up, the swing low moves to this bar's low, so a later down flip
                // has to break below it; flipping down moves the swing high the same way.
                if (_owTrend == 1)
                {
                    _swingLow = Low[0];
                    _swingLowBar = CurrentBar;
                }

                if (_owTrend == -1)
                {
                    _swingHigh = High[0];
                    _swingHighBar = CurrentBar;
                }
            }

            // After it first leaves 0, _owTrend is only ever assigned +1 or -1, so from the first
            // flip on exactly one of the two flags is true on every bar. Before the first flip
            // both are false.
            canTradeLong = (_owTrend == 1);
            canTradeShort = (_owTrend == -1);
        }

        /// <summary>
        /// State of the swing-breakout gate. The swing levels start as NaN and are seeded on the
        /// first call. The three Eff values are rewritten at the top of every OnBarUpdate, from
        /// auto-tuning or from the manual properties, before UpdateAutoTrendGate reads them.
        /// </summary>
        private int _owSinceFlip = 9999;
        private double _swingHigh = double.NaN;
        private double _swingLow = double.NaN;
        private int _swingHighBar = -1;
        private int _swingLowBar = -1;
        private double _owTickTolEff = 2.0;
        private int _owCooldownEff = 1;
        private int _owPersistEff = 1;


        #endregion

        #region AutoTrend_setup

        /// <summary>
        /// Maintains _trendDir, _sinceFlip and _trendBars from the scope-flip flags OnBarUpdate
        /// sets just before this call. A flip bar leaves _sinceFlip at 0, so _sinceFlip == 0 means
        /// a flip happened on this very bar. While no direction exists yet, only _sinceFlip counts
        /// up.
        /// </summary>
        private void UpdateTrendStateFromFlips()
        {
            if (bullScopeFlip) { _trendDir = 1; _sinceFlip = 0; _trendBars = 0; }
            else if (bearScopeFlip) { _trendDir = -1; _sinceFlip = 0; _trendBars = 0; }
            else
            {
                if (_trendDir != 0) { _sinceFlip++; _trendBars++; }
                else _sinceFlip++;
            }
        }
        #endregion

        #region EntryConfirmationGates_UseTrendAndFilters
        /// <summary>
        /// True when a bear signal was seen within the mode's lookback, or the trend turned down on
        /// this bar. OppFlipAgainstBear mirrors it for the bull side.
        /// </summary>
        private bool OppFlipAgainstBull()
        {
            return BearDivStillActive() || (_trendDir == -1 && _sinceFlip == 0);
        }

        private bool OppFlipAgainstBear()
        {
            return BullDivStillActive() || (_trendDir == 1 && _sinceFlip == 0);
        }

        #endregion

        #region Entry_Gates

        /// <summary>
        /// Uses the autopilot's chosen mode when Autopilot is selected and the fixed mode
        /// otherwise, and takes 95 percent of that mode's gate. Example: Sport on a non-volume
        /// chart gives 0.100 × 0.95 = 0.095.
        /// </summary>
        private double CurrentEnterGate()
        {
            var m = (SelectedMode == TradingBotOptimizerMode.Autopilot) ? autopilotSelectedMode : SelectedMode;
            return ModeGate(m) * 0.95;
        }

        /// <summary>
        /// Rejects choppy tape (index 72 or more) or weak trend (ADX on the 1-minute series below
        /// 16). It then needs the close above SS35, a positive SS9 trend and _normEma above 85
        /// percent of the enter gate. Example for Sport on a non-volume chart: 0.095 × 0.85 =
        /// 0.08075.
        /// </summary>
        private bool TrendUpAnticipated()
        {
            if (choppiness >= 72.0) return false;
            if (adx1m != null && adx1m[0] < 16.0) return false;

            return (Close[0] > AuSuperSmootherFilter35.SuperSmoother[0]
                    && AuSuperSmootherFilter9.Trend[0] > 0
                    && _normEma > CurrentEnterGate() * 0.85);
        }

        /// <summary>
        /// Mirror of TrendUpAnticipated: the close below SS35, a negative SS9 trend and _normEma
        /// below the negative of the same threshold.
        /// </summary>
        private bool TrendDnAnticipated()
        {
            if (choppiness >= 72.0) return false;
            if (adx1m != null && adx1m[0] < 16.0) return false;

            return (Close[0] < AuSuperSmootherFilter35.SuperSmoother[0]
                    && AuSuperSmootherFilter9.Trend[0] < 0
                    && _normEma < -CurrentEnterGate() * 0.85);
        }

        /// <summary>
        /// Confirms a long only while a bull signal is armed (isWaitingBull). It refreshes the dot
        /// and cross stamps and the S1/S2 validation bars, then needs a validation no older than
        /// FirstCandleMaxDistance bars. Example: with the default 1, a validation on bar 499 passes
        /// on bar 500 and fails on bar 501. The trend-strength check and LongFiltersOK, which also
        /// needs canTradeLong, must then pass.
        /// </summary>
        private bool BullConfirmNow()
        {
            if (!EnableDotCrossStrategy)
                return false;

            if (!isWaitingBull)
                return false;

            UpdateDotCrossEvents();
            UpdateDotCrossValidations();

            int maxBarsAway = FirstCandleMaxDistance;
            int candidateBar = -1;

            // Only validations 0..maxBarsAway bars old count; a negative age would mean a future
            // bar. candidateBar keeps the older of the two qualifying validations, but only its
            // presence is used.
            if (bullValidationBar_S1 >= 0 && (CurrentBar - bullValidationBar_S1) >= 0 && (CurrentBar - bullValidationBar_S1) <= maxBarsAway)
                candidateBar = (candidateBar < 0) ? bullValidationBar_S1 : Math.Min(candidateBar, bullValidationBar_S1);

            if (bullValidationBar_S2 >= 0 && (CurrentBar - bullValidationBar_S2) >= 0 && (CurrentBar - bullValidationBar_S2) <= maxBarsAway)
                candidateBar = (candidateBar < 0) ? bullValidationBar_S2 : Math.Min(candidateBar, bullValidationBar_S2);

            if (candidateBar < 0)
              return false;

            if (UseTSFilter && (_bullPct < MinBullPctForLong))
              return false;

            if (LongFiltersOK() == false) return false;

            return true;
        }

        /// <summary>
        /// Mirror of BullConfirmNow for shorts, using the bear validation bars, _bearPct and
        /// ShortFiltersOK.
        /// </summary>
        private bool BearConfirmNow()
        {
            if (!EnableDotCrossStrategy)
                return false;

            if (!isWaitingBear)
                return false;

            UpdateDotCrossEvents();
            UpdateDotCrossValidations();

            int maxBarsAway = FirstCandleMaxDistance;
            int candidateBar = -1;

            if (bearValidationBar_S1 >= 0 && (CurrentBar - bearValidationBar_S1) >= 0 && (CurrentBar - bearValidationBar_S1) <= maxBarsAway)
                candidateBar = (candidateBar < 0) ? bearValidationBar_S1 : Math.Min(candidateBar, bearValidationBar_S1);

            if (bearValidationBar_S2 >= 0 && (CurrentBar - bearValidationBar_S2) >= 0 && (CurrentBar - bearValidationBar_S2) <= maxBarsAway)
                candidateBar = (candidateBar < 0) ? bearValidationBar_S2 : Math.Min(candidateBar, bearValidationBar_S2);

            if (candidateBar < 0)
               return false;

            if (UseTSFilter && (_bearPct < MinBearPctForShort))
               return false;

            if (ShortFiltersOK() == false) return false;

            return true;
        }

        /// <summary>
        /// Takes the higher of SS9 and the bar midpoint, caps it at the close, then steps
        /// PullbackTicks lower, so the long limit never sits above the close. Example: SS9 100.50,
        /// midpoint 100.25, close 100.75, two ticks of 0.25: max 100.50, capped 100.50, limit
        /// 100.00.
        /// </summary>
        private double LongLimitPrice()
        {
            double basePrice = Math.Min(Math.Max(AuSuperSmootherFilter9.SuperSmoother[0], (High[0] + Low[0]) / 2.0), Close[0]);
            return basePrice - PullbackTicks * TickSize;
        }

        /// <summary>
        /// Mirror for shorts: the lower of SS9 and the midpoint, raised to at least the close, then
        /// PullbackTicks higher, so the short limit never sits below the close.
        /// </summary>
        private double ShortLimitPrice()
        {
            double basePrice = Math.Max(Math.Min(AuSuperSmootherFilter9.SuperSmoother[0], (High[0] + Low[0]) / 2.0), Close[0]);
            return basePrice + PullbackTicks * TickSize;
        }
        #endregion

        #region Wave_Micro_Trend

        #region OW_funcs
        /// <summary>
        /// Gives each swing level the current bar's extreme only while it is still NaN; once set,
        /// later calls leave it alone.
        /// </summary>
        private void SeedSwingsIfNaN()
        {
            if (double.IsNaN(_swingHigh)) { _swingHigh = High[0]; _swingHighBar = CurrentBar; }
            if (double.IsNaN(_swingLow)) { _swingLow = Low[0]; _swingLowBar = CurrentBar; }
        }

        /// <summary>
        /// Strictly monotone over three bars, s[0] &gt; s[1] &gt; s[2] and the reverse; two equal
        /// values fail both tests.
        /// </summary>
        private bool SlopeUp(ISeries<double> s) { return s[0] > s[1] && s[1] > s[2]; }
        private bool SlopeDown(ISeries<double> s) { return s[0] < s[1] && s[1] < s[2]; }

        /// <summary>
        /// Shared part of two adjacent bars' ranges over their combined range. Example: bar 0 spans
        /// 10 to 12 and bar 1 spans 11 to 13, so an overlap of 1 over a range of 3 gives 0.33.
        /// Disjoint bars give 0, and a combined range of one tick or less returns 0 instead of
        /// dividing.
        /// </summary>
        private double OverlapRatio(int barsAgo = 0)
        {
            double h1 = High[barsAgo], l1 = Low[barsAgo];
            double h2 = High[barsAgo + 1], l2 = Low[barsAgo + 1];
            double overlap = Math.Max(0.0, Math.Min(h1, h2) - Math.Max(l1, l2));
            double range = Math.Max(h1, h2) - Math.Min(l1, l2);
            return (range > TickSize) ? (overlap / range) : 0.0;
        }

        /// <summary>
        /// Either test alone marks compression; UpdateMicroTrend uses it to hold the micro trend
        /// rather than follow the slope.
        /// </summary>
        private bool IsCompression()
        {
            bool tightByATR = (atr3[0] < CompressATRFac * atr14[0]);
            bool tightByOverlap = (OverlapRatio(0) > OverlapMax);
            return tightByATR || tightByOverlap;
        }

        /// <summary>
        /// True at or above the last pivot high less a quarter of ATR(14), and so also once price
        /// is already past it. NearBOSDown mirrors with the pivot low.
        /// </summary>
        private bool NearBOSUp() { return Close[0] >= lastSwingHigh - (BosTolATR * atr14[0]); }
        private bool NearBOSDown() { return Close[0] <= lastSwingLow + (BosTolATR * atr14[0]); }

        private int FindNearestDot(Trend dir, int lookback)
        {
            return -1;
        }

        /// <summary>
        /// Applies dir to every bar age from toBarsAgo up to fromBarsAgo inclusive; when toBarsAgo
        /// is larger than fromBarsAgo the loop does not run.
        /// </summary>
        private void BackfillMicro(int fromBarsAgo, int toBarsAgo, Trend dir)
        {
            for (int age = toBarsAgo; age <= fromBarsAgo; age++) SetMicroState(age, dir);
        }

        private void SetMicroState(int barsAgo, Trend dir)
        {
        }

        private void SetWaveState(int barsAgo, Trend dir)
        {
        }

        /// <summary>
        /// The wave turns up only when the close is above the last confirmed pivot high and the
        /// 34-period LinReg has risen over three bars; down mirrors with the pivot low. Otherwise
        /// the wave keeps its value from the last bar.
        /// </summary>
        private void UpdateWaveTrend()
        {
            wavePrev = waveTrend;
            bool up = SlopeUp(lrWaveInd);
            bool dn = SlopeDown(lrWaveInd);

            if (Close[0] > lastSwingHigh && up) waveTrend = Trend.Up;
            else if (Close[0] < lastSwingLow && dn) waveTrend = Trend.Down;
            else if (waveTrend == Trend.None) waveTrend = wavePrev;

            SetWaveState(0, waveTrend);
        }

        /// <summary>
        /// Takes the direction of a three-bar slope in the 10-period LinReg, but only outside
        /// compression; in compression, or with no clear slope, the micro trend holds. consecUp and
        /// consecDn count consecutive bars in each state and reset each other, and SideAligned
        /// compares them with MinRun.
        /// </summary>
        private void UpdateMicroTrend()
        {
            microPrev = microTrend;
            suppressAnchors = IsCompression();

            Trend raw = Trend.None;
            if (SlopeUp(lrMicroInd)) raw = Trend.Up;
            if (SlopeDown(lrMicroInd)) raw = Trend.Down;

            if (!suppressAnchors && raw != Trend.None) microTrend = raw;
            else if (microTrend == Trend.None) microTrend = microPrev;

            if (microTrend == Trend.Up) { consecUp++; consecDn = 0; }
            if (microTrend == Trend.Down) { consecDn++; consecUp = 0; }

            SetMicroState(0, microTrend);
        }

        /// <summary>
        /// Marks an early up flip from this bar, forces the micro trend up and backfills from the
        /// nearest dot; MaybeClearPending later ends the flip by break or by age.
        /// </summary>
        private void OnBullishDivergence()
        {
            pendingFlip = Trend.Up;
            seedBar = CurrentBar;
            microTrend = Trend.Up;
            BackfillFromDot(Trend.Up);
        }

        private void OnBearishDivergence()
        {
            pendingFlip = Trend.Down;
            seedBar = CurrentBar;
            microTrend = Trend.Down;
            BackfillFromDot(Trend.Down);
        }

        private void BackfillFromDot(Trend dir)
        {
            int age = FindNearestDot(dir, LookbackDot);
            if (age >= 0) BackfillMicro(age, 0, dir);
        }

        /// <summary>
        /// An up flip ends once the close clears the last pivot high, a down flip once it drops
        /// below the pivot low, and either ends when more than 15 bars have passed since seedBar.
        /// </summary>
        private void MaybeClearPending()
        {
            if (pendingFlip == Trend.Up && Close[0] > lastSwingHigh) pendingFlip = Trend.None;
            if (pendingFlip == Trend.Down && Close[0] < lastSwingLow) pendingFlip = Trend.None;
            if (seedBar > -1 && CurrentBar - seedBar > 15) pendingFlip = Trend.None;
        }

        /// <summary>
        /// Needs the wave and micro trends both up, or a pending up flip near the break. It also
        /// needs a micro LinReg rising over three bars, ADX above 18, the close at or above EMA(55)
        /// (waived while an up flip is pending) and at least MinRun consecutive micro-up bars.
        /// </summary>
        private bool SideAlignedLong()
        {
            bool waveOk = waveTrend == Trend.Up;
            bool microOk = microTrend == Trend.Up;
            bool earlyFlip = pendingFlip == Trend.Up && NearBOSUp();
            bool regimeOk = (waveOk && microOk) || earlyFlip;

            bool slopeMicro = lrMicroInd[0] > lrMicroInd[1] && lrMicroInd[1] > lrMicroInd[2];
            bool adxOk = adx[0] > AdxFloor;
            bool emaOk = (Close[0] >= ema55[0]) || (pendingFlip == Trend.Up);
            bool notCompressedPunch = !(consecUp < MinRun);

            return regimeOk && slopeMicro && adxOk && emaOk && notCompressedPunch;
        }

        /// <summary>
        /// Mirror of SideAlignedLong for shorts: trends down or a pending down flip near the pivot
        /// low, a falling micro LinReg, and the close at or below EMA(55) unless a down flip is
        /// pending.
        /// </summary>
        private bool SideAlignedShort()
        {
            bool waveOk = waveTrend == Trend.Down;
            bool microOk = microTrend == Trend.Down;
            bool earlyFlip = pendingFlip == Trend.Down && NearBOSDown();
            bool regimeOk = (waveOk && microOk) || earlyFlip;

            bool slopeMicro = lrMicroInd[0] < lrMicroInd[1] && lrMicroInd[1] < lrMicroInd[2];
            bool adxOk = adx[0] > AdxFloor;
            bool emaOk = (Close[0] <= ema55[0]) || (pendingFlip == Trend.Down);
            bool notCompressedPunch = !(consecDn < MinRun);

            return regimeOk && slopeMicro && adxOk && emaOk && notCompressedPunch;
        }

        /// <summary>
        /// Example: with Cooldown 7, a mark on bar 500 allows the next one on the same side from
        /// bar 507.
        /// </summary>
        private bool CooldownLongOK() { return (CurrentBar - lastLongBar) >= Cooldown; }
        private bool CooldownShortOK() { return (CurrentBar - lastShortBar) >= Cooldown; }
        #endregion

        #endregion

        #region Swings_And_Regime

        #region OW_pivots
        /// <summary>
        /// With len 1, bar 1 is a pivot high when its high is strictly above both bar 0 and bar 2,
        /// so a pivot is known one bar after it forms and equal highs do not count. The CurrentBar
        /// guard keeps High[len + 1] inside the loaded bars.
        /// </summary>
        private bool IsPivotHigh(int len = OW_PIV_LEN)
        {
            if (CurrentBar < len + 2) return false;
            return High[len] > High[len - 1] && High[len] > High[len + 1];
        }

        private bool IsPivotLow(int len = OW_PIV_LEN)
        {
            if (CurrentBar < len + 2) return false;
            return Low[len] < Low[len - 1] && Low[len] < Low[len + 1];
        }

        private void UpdateSwings()
        {
            // A confirmed pivot replaces the swing level at once. The level also moves on a trend
            // flip (UpdateAutoTrendGate), so there are two writers. The wave trend reads the
            // pivots alone, as lastSwingHigh and lastSwingLow.
            if (IsPivotHigh(OW_PIV_LEN)) { _swingHigh = lastSwingHigh = High[OW_PIV_LEN]; _swingHighBar = CurrentBar - OW_PIV_LEN; }
            if (IsPivotLow(OW_PIV_LEN)) { _swingLow = lastSwingLow = Low[OW_PIV_LEN]; _swingLowBar = CurrentBar - OW_PIV_LEN; }
        }

        /// <summary>
        /// All four must hold: fast ATR at least 0.7 of slow ATR, two-bar overlap at most 0.55, ADX
        /// at least 16 (20 assumed when ADX is missing) and choppiness below 72.
        /// </summary>
        private bool CleanTape()
        {
            bool atrOk = atr3[0] >= OW_ATR_RATIO * atr14[0];
            bool overlapOk = OverlapRatio(0) <= OW_OVERLAP_MAX;
            bool adxOk = (adx != null ? adx[0] : 20.0) >= OW_ADX_MIN;
            return atrOk && overlapOk && adxOk && choppiness < 72.0;
        }

        /// <summary>
        /// The same regime test that UpdateAutoTrendGate inlines: close above SS35 and a positive
        /// SS9 trend. RegimeDown is the mirror.
        /// </summary>
        private bool RegimeUp()
        {
            return Close[0] > AuSuperSmootherFilter35.SuperSmoother[0] && AuSuperSmootherFilter9.Trend[0] > 0;
        }

        private bool RegimeDown()
        {
            return Close[0] < AuSuperSmootherFilter35.SuperSmoother[0] && AuSuperSmootherFilter9.Trend[0] < 0;
        }

        /// <summary>
        /// The same break test as breakUp in UpdateAutoTrendGate, with the current tick cushion;
        /// false while the swing high is still NaN.
        /// </summary>
        private bool BrokeAboveSwing()
        {
            if (double.IsNaN(_swingHigh)) return false;
            return Close[0] > _swingHigh + _owTickTolEff * TickSize;
        }

        private bool BrokeBelowSwing()
        {
            if (double.IsNaN(_swingLow)) return false;
            return Close[0] < _swingLow - _owTickTolEff * TickSize;
        }
        #endregion
        #endregion

        #region Signal_Engine

        #region Divergence_Window_By_Mode
        // On volume series the scan window is scaled by the bar size relative to a 300-volume anchor;
        // other bar types use the fixed table.
        private int GetDivergenceStartByMode()
        {
            var m = (SelectedMode == TradingBotOptimizerMode.Autopilot) ? autopilotSelectedMode : SelectedMode;
            int baseStart;
            switch (m)
            {
                case TradingBotOptimizerMode.Track:   baseStart = 20; break;
                case TradingBotOptimizerMode.Sport:   baseStart = 15; break;
                case TradingBotOptimizerMode.Comfort: baseStart = 10; break;
                case TradingBotOptimizerMode.Eco:     baseStart = 4; break;
                default:                              baseStart = 10; break;
            }

            bool isVolume = false;
            int barVolume = 300;
            if (BarsInProgress < BarsArray.Length && BarsArray[BarsInProgress] != null)
            {
                var p = BarsArray[BarsInProgress].BarsPeriod;
                isVolume = (p.BarsPeriodType == BarsPeriodType.Volume);
                if (isVolume) barVolume = Math.Max(1, p.Value);
            }

            if (isVolume)
            {
                // Example: Track on 500-volume bars gives sqrt(300/500) ≈ 0.775 and 20 × 0.775 ≈
                // 15.5, which rounds to 15; Eco gives about 3.1, which rounds to 3 and meets the
                // floor of 3. On 75-volume bars the scale is 2 and Track starts at lag 40.
                double scale = Math.Sqrt(300.0 / barVolume);
                Func<int,int> Scaled = v => Math.Max(3, (int)Math.Round(v * scale));
                return Scaled(baseStart);
            }

            switch (m)
            {
                case TradingBotOptimizerMode.Track:   return 20;
                case TradingBotOptimizerMode.Sport:   return 15;
                case TradingBotOptimizerMode.Comfort: return 10;
                case TradingBotOptimizerMode.Eco:     return 4;

                default:                              return 10;
            }
        }

        /// <summary>
        /// Returns the oldest lag the signal scan checks; BullDivStillActive and BearDivStillActive
        /// also use it as the age within which a seen signal counts. On volume bars the table is
        /// scaled like the start and floored at 12. Example: Track on 500-volume bars gives 50 ×
        /// 0.775 ≈ 38.7, so 39; Eco on 1200-volume bars gives 20 × 0.5 = 10, raised to 12.
        /// </summary>
        private int GetDivergenceLookbackByMode()
        {
            var m = (SelectedMode == TradingBotOptimizerMode.Autopilot) ? autopilotSelectedMode : SelectedMode;

            bool isVolume = false;
            int barVolume = 300;
            if (BarsInProgress < BarsArray.Length && BarsArray[BarsInProgress] != null)
            {
                var p = BarsArray[BarsInProgress].BarsPeriod;
                isVolume = (p.BarsPeriodType == BarsPeriodType.Volume);
                if (isVolume) barVolume = Math.Max(1, p.Value);
            }

            if (isVolume)
            {
                double scale = Math.Sqrt(300.0 / barVolume);
                Func<int,int> Scaled = v => Math.Max(12, (int)Math.Round(v * scale));
                switch (m)
                {
                    case TradingBotOptimizerMode.Track:   return Scaled(50);
                    case TradingBotOptimizerMode.Sport:   return Scaled(40);
                    case TradingBotOptimizerMode.Comfort: return Scaled(30);
                    case TradingBotOptimizerMode.Eco:     return Scaled(20);
                    default:                              return Scaled(30);
                }
            }

            switch (m)
            {
                case TradingBotOptimizerMode.Track:   return 50;
                case TradingBotOptimizerMode.Sport:   return 40;
                case TradingBotOptimizerMode.Comfort: return 30;
                case TradingBotOptimizerMode.Eco:     return 20;
                default:                              return 30;
            }
        }

        /// <summary>
        /// Volume bars scale a smaller anchor table (34, 21, 14, 10) by sqrt(300 / volume) with a
        /// floor of 5; other bar types use the fixed periods 50, 34, 21 and 14. Example: Comfort on
        /// 1200-volume bars gives 14 × 0.5 = 7.
        /// </summary>
        private int GetLinRegPeriodByMode()
        {
            var m = (SelectedMode == TradingBotOptimizerMode.Autopilot) ? autopilotSelectedMode : SelectedMode;
            var p = BarsArray[BarsInProgress].BarsPeriod;

            if (p.BarsPeriodType == BarsPeriodType.Volume)
            {
                const int A_TRACK = 34, A_SPORT = 21, A_COMFORT = 14, A_ECO = 10;
                var barVolume = Math.Max(1, p.Value);
                const int anchorVolume = 300;
                double scale = Math.Sqrt((double)anchorVolume / barVolume);
                Func<int, int> Scaled = v => Math.Max(5, (int)Math.Round(v * scale));
                switch (m)
                {
                    case TradingBotOptimizerMode.Track:   return Scaled(A_TRACK);
                    case TradingBotOptimizerMode.Sport:   return Scaled(A_SPORT);
                    case TradingBotOptimizerMode.Comfort: return Scaled(A_COMFORT);
                    case TradingBotOptimizerMode.Eco:     return Scaled(A_ECO);
                    default:                              return Scaled(A_COMFORT);
                }
            }

            switch (m)
            {
                case TradingBotOptimizerMode.Track:   return 50;
                case TradingBotOptimizerMode.Sport:   return 34;
                case TradingBotOptimizerMode.Comfort: return 21;
                case TradingBotOptimizerMode.Eco:     return 14;
                default:                              return 21;
            }
        }
        #endregion

        #region AuSuper9_35_funcs
        /// <summary>
        /// True on the bar the close moves from below SS35 at lag + 1 to at or above it at lag, the
        /// bullish SS35 dot. The guard keeps lag + 1 inside the loaded bars.
        /// </summary>
        private bool Dot35At(int lag)
        {
            if (CurrentBar < lag + 1) return false;
            var ss = AuSuperSmootherFilter35.SuperSmoother;
            return (Close[lag] >= ss[lag] && Close[lag + 1] < ss[lag + 1]);
        }

        /// <summary>
        /// True on the bar SS9's Trend turns positive after being zero or negative on the bar
        /// before.
        /// </summary>
        private bool CrossSS9At(int lag)
        {
            if (CurrentBar < lag + 1) return false;
            var t = AuSuperSmootherFilter9.Trend;
            return (t[lag] > 0 && t[lag + 1] <= 0);
        }

        /// <summary>
        /// Bearish SS35 dot: the close moves from above SS35 at lag + 1 to at or below it at lag.
        /// </summary>
        private bool Dot35BearAt(int lag)
        {
            if (CurrentBar < lag + 1) return false;
            var ss = AuSuperSmootherFilter35.SuperSmoother;
            return (Close[lag] <= ss[lag] && Close[lag + 1] > ss[lag + 1]);
        }

        /// <summary>
        /// True on the bar SS9's Trend turns negative after being zero or positive.
        /// </summary>
        private bool CrossSS9DownAt(int lag)
        {
            if (CurrentBar < lag + 1) return false;
            var t = AuSuperSmootherFilter9.Trend;
            return (t[lag] < 0 && t[lag + 1] >= 0);
        }

        #endregion

        #region Divergence

        #region Divergence_Arming
        /// <summary>
        /// Arms the bull wait for a signal barsAgo bars back, but only when that signal bar is
        /// newer than the last one armed. Example: on bar 500 a lag of 10 arms bar 490; on bar 501
        /// a lag of 11 names bar 490 again and is refused, which makes the scan stop. Arming also
        /// resets the validation-as-entry legs and stamps lastBullDivBar, from which every wait
        /// window counts.
        /// </summary>
        private bool ArmBullFromSignalBarsAgo(int barsAgo)
        {
            var absBar = CurrentBar - barsAgo;
            if (absBar <= bullArmAbsBar)
                return false;

            isWaitingBull = true;
            lastBullDivBar = CurrentBar;
            bullArmAbsBar = absBar;

            // The pullback (S3) track keeps its own divergence marker. It resets its fired flags
            // only for a newer divergence, so one divergence can trigger at most one S3 entry.
            if (EnableDotFlipS3 && absBar > s3BullDivAbs)
            {
                s3BullDivAbs    = absBar;
                s3BullFired     = false;
                s3BullFiredThisArm = false;
                s3BullWaiting   = true;
                s3BullArmBar    = CurrentBar;
            }

            bullLegA_MomentumValidated = bullLegB_TsValidated = false;
            bullValSeedBar = CurrentBar;
            return true;
        }

        /// <summary>
        /// Mirror of ArmBullFromSignalBarsAgo for the bear side, with its own S3 marker and
        /// validation legs.
        /// </summary>
        private bool ArmBearFromSignalBarsAgo(int barsAgo)
        {
            var absBar = CurrentBar - barsAgo;
            if (absBar <= bearArmAbsBar)
                return false;

            isWaitingBear   = true;
            lastBearDivBar  = CurrentBar;
            bearArmAbsBar   = absBar;

            if (EnableDotFlipS3 && absBar > s3BearDivAbs)
            {
                s3BearDivAbs  = absBar;
                s3BearFired   = false;
                s3BearFiredThisArm = false;
                s3BearWaiting = true;
                s3BearArmBar  = CurrentBar;
            }

            bearLegA_MomentumValidated = bearLegB_TsValidated = false;
            bearValSeedBar = CurrentBar;
            return true;
        }

        /// <summary>
        /// A bull signal stays active for the mode's lookback length after the bar it was last
        /// seen. Example: seen on bar 480 with a lookback of 40, it is active through bar 520.
        /// </summary>
        private bool BullDivStillActive()
        {
            int lb = GetDivergenceLookbackByMode();
            return (lastBullDivSeenBar >= 0) && ((CurrentBar - lastBullDivSeenBar) <= lb);
        }

        private bool BearDivStillActive()
        {
            int lb = GetDivergenceLookbackByMode();
            return (lastBearDivSeenBar >= 0) && ((CurrentBar - lastBearDivSeenBar) <= lb);
        }
        #endregion

        #region Divergence_300_volume
        /// <summary>
        /// Tests three stochastics on the 300-volume series, with K periods 14, 28 and 42. Each
        /// passes when K crossed above D at lag s while both sat below 20, and on the latest bar D
        /// is above 20, K has just crossed above 20 and D is still below 50; any one passing is
        /// enough. Only the first two tests depend on s.
        /// </summary>
        private bool BullDivAt300(int s)
        {
            var p = s + 1;
            // s counts bars of the 300-volume series, so that series needs at least s + 1 bars.
            if (CurrentBars[2] < p) return false;

            bool sc1 = Stochastics300_1.K[s] > Stochastics300_1.D[s] && Stochastics300_1.K[p] < Stochastics300_1.D[p];
            bool fc1 = Stochastics300_1.K[s] < 20.0 && Stochastics300_1.D[s] < 20.0;
            bool agree1 = Stochastics300_1.D[0] > 20.0;
            bool entry1 = CrossAbove(Stochastics300_1.K, 20.0, 1);
            bool exit1 = Stochastics300_1.D[0] < 50.0;
            bool B1 = sc1 && fc1 && agree1 && entry1 && exit1;

            bool sc2 = Stochastics300_2.K[s] > Stochastics300_2.D[s] && Stochastics300_2.K[p] < Stochastics300_2.D[p];
            bool fc2 = Stochastics300_2.K[s] < 20.0 && Stochastics300_2.D[s] < 20.0;
            bool agree2 = Stochastics300_2.D[0] > 20.0;
            bool entry2 = CrossAbove(Stochastics300_2.K, 20.0, 1);
            bool exit2 = Stochastics300_2.D[0] < 50.0;
            bool B2 = sc2 && fc2 && agree2 && entry2 && exit2;

            bool sc3 = Stochastics300_3.K[s] > Stochastics300_3.D[s] && Stochastics300_3.K[p] < Stochastics300_3.D[p];
            bool fc3 = Stochastics300_3.K[s] < 20.0 && Stochastics300_3.D[s] < 20.0;
            bool agree3 = Stochastics300_3.D[0] > 20.0;
            bool entry3 = CrossAbove(Stochastics300_3.K, 20.0, 1);
            bool exit3 = Stochastics300_3.D[0] < 50.0;
            bool B3 = sc3 && fc3 && agree3 && entry3 && exit3;

            return B1 || B2 || B3;
        }

        /// <summary>
        /// Mirror for shorts: K crossed below D at lag s while both sat above 80, and on the latest
        /// bar D is below 80, K has just crossed below 80 and D is still above 50.
        /// </summary>
        private bool BearDivAt300(int s)
        {
            int p = s + 1;
            if (CurrentBars[2] < p) return false;

            bool sc1 = Stochastics300_1.K[s] < Stochastics300_1.D[s] && Stochastics300_1.K[p] > Stochastics300_1.D[p];
            bool fc1 = Stochastics300_1.K[s] > 80.0 && Stochastics300_1.D[s] > 80.0;
            bool agree1 = Stochastics300_1.D[0] < 80.0;
            bool entry1 = CrossBelow(Stochastics300_1.K, 80.0, 1);
            bool exit1 = Stochastics300_1.D[0] > 50.0;
            bool S1 = sc1 && fc1 && agree1 && entry1 && exit1;

            bool sc2 = Stochastics300_2.K[s] < Stochastics300_2.D[s] && Stochastics300_2.K[p] > Stochastics300_2.D[p];
            bool fc2 = Stochastics300_2.K[s] > 80.0 && Stochastics300_2.D[s] > 80.0;
            bool agree2 = Stochastics300_2.D[0] < 80.0;
            bool entry2 = CrossBelow(Stochastics300_2.K, 80.0, 1);
            bool exit2 = Stochastics300_2.D[0] > 50.0;
            bool S2 = sc2 && fc2 && agree2 && entry2 && exit2;

            bool sc3 = Stochastics300_3.K[s] < Stochastics300_3.D[s] && Stochastics300_3.K[p] > Stochastics300_3.D[p];
            bool fc3 = Stochastics300_3.K[s] > 80.0 && Stochastics300_3.D[s] > 80.0;
            bool agree3 = Stochastics300_3.D[0] < 80.0;
            bool entry3 = CrossBelow(Stochastics300_3.K, 80.0, 1);
            bool exit3 = Stochastics300_3.D[0] > 50.0;
            bool S3 = sc3 && fc3 && agree3 && entry3 && exit3;
            return S1 || S2 || S3;
        }

        /// <summary>
        /// Recomputes the tests of BullDivAt300 so each passing stochastic gets its own line color
        /// (green, blue, deep sky blue). Each passing one also rewrites the shared top-left message
        /// and plays the alert.
        /// </summary>
        private void DrawBullDivLinesAt300(int s)
        {
            int p = s + 1;
            if (CurrentBars[2] < p) return;

            bool sc1 = Stochastics300_1.K[s] > Stochastics300_1.D[s] && Stochastics300_1.K[p] < Stochastics300_1.D[p];
            bool fc1 = Stochastics300_1.K[s] < 20.0 && Stochastics300_1.D[s] < 20.0;
            bool agree1 = Stochastics300_1.D[0] > 20.0;
            bool entry1 = CrossAbove(Stochastics300_1.K, 20.0, 1);
            bool exit1 = Stochastics300_1.D[0] < 50.0;
            bool B1 = sc1 && fc1 && agree1 && entry1 && exit1;

            bool sc2 = Stochastics300_2.K[s] > Stochastics300_2.D[s] && Stochastics300_2.K[p] < Stochastics300_2.D[p];
            bool fc2 = Stochastics300_2.K[s] < 20.0 && Stochastics300_2.D[s] < 20.0;
            bool agree2 = Stochastics300_2.D[0] > 20.0;
            bool entry2 = CrossAbove(Stochastics300_2.K, 20.0, 1);
            bool exit2 = Stochastics300_2.D[0] < 50.0;
            bool B2 = sc2 && fc2 && agree2 && entry2 && exit2;

            bool sc3 = Stochastics300_3.K[s] > Stochastics300_3.D[s] && Stochastics300_3.K[p] < Stochastics300_3.D[p];
            bool fc3 = Stochastics300_3.K[s] < 20.0 && Stochastics300_3.D[s] < 20.0;
            bool agree3 = Stochastics300_3.D[0] > 20.0;
            bool entry3 = CrossAbove(Stochastics300_3.K, 20.0, 1);
            bool exit3 = Stochastics300_3.D[0] < 50.0;
            bool B3 = sc3 && fc3 && agree3 && entry3 && exit3;

            if (B1)
            {

                // Lows[2][s] is the low of the 300-volume series s bars back, anchored at that
                // bar's time, so it lands right on a primary chart of any bar size.
                Draw.Line(this,  $"BullLine11_{CurrentBar}_{s}",
                        false, Times[2][s], Lows[2][s], Time[0], Low[0], Brushes.Green,   DashStyleHelper.DashDot, 3);

                // The fixed-text tag is shared by every signal drawer, so the newest message
                // replaces the old one; PadTop(8) puts it below the support and resistance alert.
                Draw.TextFixed(
                        this, "oceancurrent",
                         PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",
                        NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Lime, new SimpleFont("Arial", UiFontSize),
                        Brushes.Transparent, Brushes.Transparent, 0);

                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");

            }
            if (B2)
            {

                Draw.Line(this, $"BullLine22_{CurrentBar}_{s}",
                        false, Times[2][s], Lows[2][s], Time[0], Low[0], Brushes.Blue, DashStyleHelper.DashDot, 3);

                Draw.TextFixed(
                        this, "oceancurrent",
                        PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",
                        NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Lime, new SimpleFont("Arial", UiFontSize),
                        Brushes.Transparent, Brushes.Transparent, 0);


                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");

            }

            if (B3)
            {

                Draw.Line(this, $"BullLine33_{CurrentBar}_{s}",
                        false, Times[2][s], Lows[2][s], Time[0], Low[0], Brushes.DeepSkyBlue, DashStyleHelper.DashDot, 3);

                Draw.TextFixed(
                        this, "oceancurrent",
                         PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",
                        NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Lime, new SimpleFont("Arial", UiFontSize),
                        Brushes.Transparent, Brushes.Transparent, 0);

                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");

            }
        }

        /// <summary>
        /// Mirror of DrawBullDivLinesAt300 for bear signals, joining the 300-volume high at lag s
        /// to the current primary high.
        /// </summary>
        private void DrawBearDivLinesAt300(int s)
        {
            int p = s + 1;
            if (CurrentBars[2] < p) return;

            bool sc1 = Stochastics300_1.K[s] < Stochastics300_1.D[s] && Stochastics300_1.K[p] > Stochastics300_1.D[p];
            bool fc1 = Stochastics300_1.K[s] > 80.0 && Stochastics300_1.D[s] > 80.0;
            bool agree1 = Stochastics300_1.D[0] < 80.0;
            bool entry1 = CrossBelow(Stochastics300_1.K, 80.0, 1);
            bool exit1 = Stochastics300_1.D[0] > 50.0;
            bool S1 = sc1 && fc1 && agree1 && entry1 && exit1;

            bool sc2 = Stochastics300_2.K[s] < Stochastics300_2.D[s] && Stochastics300_2.K[p] > Stochastics300_2.D[p];
            bool fc2 = Stochastics300_2.K[s] > 80.0 && Stochastics300_2.D[s] > 80.0;
            bool agree2 = Stochastics300_2.D[0] < 80.0;
            bool entry2 = CrossBelow(Stochastics300_2.K, 80.0, 1);
            bool exit2 = Stochastics300_2.D[0] > 50.0;
            bool S2 = sc2 && fc2 && agree2 && entry2 && exit2;

            bool sc3 = Stochastics300_3.K[s] < Stochastics300_3.D[s] && Stochastics300_3.K[p] > Stochastics300_3.D[p];
            bool fc3 = Stochastics300_3.K[s] > 80.0 && Stochastics300_3.D[s] > 80.0;
            bool agree3 = Stochastics300_3.D[0] < 80.0;
            bool entry3 = CrossBelow(Stochastics300_3.K, 80.0, 1);
            bool exit3 = Stochastics300_3.D[0] > 50.0;
            bool S3 = sc3 && fc3 && agree3 && entry3 && exit3;

            if (S1)
            {

                Draw.Line(this, $"BearLine11_{CurrentBar}_{s}",
                        false, Times[2][s], Highs[2][s], Time[0], High[0], Brushes.Red, DashStyleHelper.DashDot, 3);

                Draw.TextFixed(
                        this, "oceancurrent",
                         PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",
                        NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize),
                        Brushes.Transparent, Brushes.Transparent, 0);


                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }

            if (S2)
            {

                Draw.Line(this, $"BearLine22_{CurrentBar}_{s}",
                        false, Times[2][s], Highs[2][s], Time[0], High[0], Brushes.Yellow, DashStyleHelper.DashDot, 3);

                Draw.TextFixed(
                        this, "oceancurrent",
                         PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",
                        NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize),
                        Brushes.Transparent, Brushes.Transparent, 0);

                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");

            }

            if (S3)
            {

                Draw.Line(this, $"BearLine33_{CurrentBar}_{s}",
                         false, Times[2][s], Highs[2][s], Time[0], High[0], Brushes.DeepPink, DashStyleHelper.DashDot, 3);

                Draw.TextFixed(
                        this, "oceancurrent",
                         PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",
                        NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize),
                        Brushes.Transparent, Brushes.Transparent, 0);

                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }
        }
        #endregion

        #region Divergence_400_volume
        /// <summary>
        /// The same three tests as BullDivAt300, applied to the stochastics on the 400-volume
        /// series (index 3).
        /// </summary>
        private bool BullDivAt400(int s)
        {
            var p = s + 1;
            if (CurrentBars[3] < p) return false;

            bool sc1 = Stochastics400_1.K[s] > Stochastics400_1.D[s] && Stochastics400_1.K[p] < Stochastics400_1.D[p];
            bool fc1 = Stochastics400_1.K[s] < 20.0 && Stochastics400_1.D[s] < 20.0;
            bool agree1 = Stochastics400_1.D[0] > 20.0;
            bool entry1 = CrossAbove(Stochastics400_1.K, 20.0, 1);
            bool exit1 = Stochastics400_1.D[0] < 50.0;
            bool B1 = sc1 && fc1 && agree1 && entry1 && exit1;

            bool sc2 = Stochastics400_2.K[s] > Stochastics400_2.D[s] && Stochastics400_2.K[p] < Stochastics400_2.D[p];
            bool fc2 = Stochastics400_2.K[s] < 20.0 && Stochastics400_2.D[s] < 20.0;
            bool agree2 = Stochastics400_2.D[0] > 20.0;
            bool entry2 = CrossAbove(Stochastics400_2.K, 20.0, 1);
            bool exit2 = Stochastics400_2.D[0] < 50.0;
            bool B2 = sc2 && fc2 && agree2 && entry2 && exit2;

            bool sc3 = Stochastics400_3.K[s] > Stochastics400_3.D[s] && Stochastics400_3.K[p] < Stochastics400_3.D[p];
            bool fc3 = Stochastics400_3.K[s] < 20.0 && Stochastics400_3.D[s] < 20.0;
            bool agree3 = Stochastics400_3.D[0] > 20.0;
            bool entry3 = CrossAbove(Stochastics400_3.K, 20.0, 1);
            bool exit3 = Stochastics400_3.D[0] < 50.0;
            bool B3 = sc3 && fc3 && agree3 && entry3 && exit3;

            return B1 || B2 || B3;
        }

        /// <summary>
        /// The same tests as BearDivAt300, on the 400-volume series.
        /// </summary>
        private bool BearDivAt400(int s)
        {
            int p = s + 1;
            if (CurrentBars[3] < p) return false;

            bool sc1 = Stochastics400_1.K[s] < Stochastics400_1.D[s] && Stochastics400_1.K[p] > Stochastics400_1.D[p];
            bool fc1 = Stochastics400_1.K[s] > 80.0 && Stochastics400_1.D[s] > 80.0;
            bool agree1 = Stochastics400_1.D[0] < 80.0;
            bool entry1 = CrossBelow(Stochastics400_1.K, 80.0, 1);
            bool exit1 = Stochastics400_1.D[0] > 50.0;
            bool S1 = sc1 && fc1 && agree1 && entry1 && exit1;

            bool sc2 = Stochastics400_2.K[s] < Stochastics400_2.D[s] && Stochastics400_2.K[p] > Stochastics400_2.D[p];
            bool fc2 = Stochastics400_2.K[s] > 80.0 && Stochastics400_2.D[s] > 80.0;
            bool agree2 = Stochastics400_2.D[0] < 80.0;
            bool entry2 = CrossBelow(Stochastics400_2.K, 80.0, 1);
            bool exit2 = Stochastics400_2.D[0] > 50.0;
            bool S2 = sc2 && fc2 && agree2 && entry2 && exit2;

            bool sc3 = Stochastics400_3.K[s] < Stochastics400_3.D[s] && Stochastics400_3.K[p] > Stochastics400_3.D[p];
            bool fc3 = Stochastics400_3.K[s] > 80.0 && Stochastics400_3.D[s] > 80.0;
            bool agree3 = Stochastics400_3.D[0] < 80.0;
            bool entry3 = CrossBelow(Stochastics400_3.K, 80.0, 1);
            bool exit3 = Stochastics400_3.D[0] > 50.0;
            bool S3 = sc3 && fc3 && agree3 && entry3 && exit3;

            return S1 || S2 || S3;
        }

        /// <summary>
        /// Draws one line for a 400-volume bull signal whatever stochastic passed, joining that
        /// series' low s bars back to its latest low, with auto-scale on.
        /// </summary>
        private void DrawBullDivLinesAt400(int s)
        {
            Draw.Line(this, $"Bull400_{CurrentBar}_{s}",
                      true, Times[3][s], Lows[3][s], Times[3][0], Lows[3][0], Brushes.Green, DashStyleHelper.DashDotDot, 3);

            Draw.TextFixed(
                        this, "oceancurrent",
                         PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",
                        NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Lime, new SimpleFont("Arial", UiFontSize),
                        Brushes.Transparent, Brushes.Transparent, 0);

            PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
        }

        /// <summary>
        /// Bear counterpart: one line between the 400-volume highs, then the shared message and
        /// alert.
        /// </summary>
        private void DrawBearDivLinesAt400(int s)
        {
            Draw.Line(this, $"Bear400_{CurrentBar}_{s}",
                      true, Times[3][s], Highs[3][s], Times[3][0], Highs[3][0], Brushes.Red, DashStyleHelper.DashDotDot, 3);

            Draw.TextFixed(
                        this, "oceancurrent",
                         PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",
                        NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize),
                        Brushes.Transparent, Brushes.Transparent, 0);


                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
        }
        #endregion

        #region Divergence_500_volume
        /// <summary>
        /// The same three tests as BullDivAt300, on the stochastics of the 500-volume series (index
        /// 4).
        /// </summary>
        private bool BullDivAt500(int s)
        {
            var p = s + 1;
            if (CurrentBars[4] < p) return false;

            bool sc1 = Stochastics500_1.K[s] > Stochastics500_1.D[s] && Stochastics500_1.K[p] < Stochastics500_1.D[p];
            bool fc1 = Stochastics500_1.K[s] < 20.0 && Stochastics500_1.D[s] < 20.0;
            bool agree1 = Stochastics500_1.D[0] > 20.0;
            bool entry1 = CrossAbove(Stochastics500_1.K, 20.0, 1);
            bool exit1 = Stochastics500_1.D[0] < 50.0;
            bool B1 = sc1 && fc1 && agree1 && entry1 && exit1;

            bool sc2 = Stochastics500_2.K[s] > Stochastics500_2.D[s] && Stochastics500_2.K[p] < Stochastics500_2.D[p];
            bool fc2 = Stochastics500_2.K[s] < 20.0 && Stochastics500_2.D[s] < 20.0;
            bool agree2 = Stochastics500_2.D[0] > 20.0;
            bool entry2 = CrossAbove(Stochastics500_2.K, 20.0, 1);
            bool exit2 = Stochastics500_2.D[0] < 50.0;
            bool B2 = sc2 && fc2 && agree2 && entry2 && exit2;

            bool sc3 = Stochastics500_3.K[s] > Stochastics500_3.D[s] && Stochastics500_3.K[p] < Stochastics500_3.D[p];
            bool fc3 = Stochastics500_3.K[s] < 20.0 && Stochastics500_3.D[s] < 20.0;
            bool agree3 = Stochastics500_3.D[0] > 20.0;
            bool entry3 = CrossAbove(Stochastics500_3.K, 20.0, 1);
            bool exit3 = Stochastics500_3.D[0] < 50.0;
            bool B3 = sc3 && fc3 && agree3 && entry3 && exit3;

            return B1 || B2 || B3;
        }

        /// <summary>
        /// The same tests as BearDivAt300, on the 500-volume series.
        /// </summary>
        private bool BearDivAt500(int s)
        {
            int p = s + 1;
            if (CurrentBars[4] < p) return false;

            bool sc1 = Stochastics500_1.K[s] < Stochastics500_1.D[s] && Stochastics500_1.K[p] > Stochastics500_1.D[p];
            bool fc1 = Stochastics500_1.K[s] > 80.0 && Stochastics500_1.D[s] > 80.0;
            bool agree1 = Stochastics500_1.D[0] < 80.0;
            bool entry1 = CrossBelow(Stochastics500_1.K, 80.0, 1);
            bool exit1 = Stochastics500_1.D[0] > 50.0;
            bool S1 = sc1 && fc1 && agree1 && entry1 && exit1;

            bool sc2 = Stochastics500_2.K[s] < Stochastics500_2.D[s] && Stochastics500_2.K[p] > Stochastics500_2.D[p];
            bool fc2 = Stochastics500_2.K[s] > 80.0 && Stochastics500_2.D[s] > 80.0;
            bool agree2 = Stochastics500_2.D[0] < 80.0;
            bool entry2 = CrossBelow(Stochastics500_2.K, 80.0, 1);
            bool exit2 = Stochastics500_2.D[0] > 50.0;
            bool S2 = sc2 && fc2 && agree2 && entry2 && exit2;

            bool sc3 = Stochastics500_3.K[s] < Stochastics500_3.D[s] && Stochastics500_3.K[p] > Stochastics500_3.D[p];
            bool fc3 = Stochastics500_3.K[s] > 80.0 && Stochastics500_3.D[s] > 80.0;
            bool agree3 = Stochastics500_3.D[0] < 80.0;
            bool entry3 = CrossBelow(Stochastics500_3.K, 80.0, 1);
            bool exit3 = Stochastics500_3.D[0] > 50.0;
            bool S3 = sc3 && fc3 && agree3 && entry3 && exit3;

            return S1 || S2 || S3;
        }

        /// <summary>
        /// One solid line between the 500-volume lows at lag s and now, with the shared message and
        /// alert.
        /// </summary>
        private void DrawBullDivLinesAt500(int s)
        {
            Draw.Line(this, $"Bull500_{CurrentBar}_{s}",
                      true, Times[4][s], Lows[4][s], Times[4][0], Lows[4][0], Brushes.Green, DashStyleHelper.Solid, 3);

            Draw.TextFixed(
                        this, "oceancurrent",
                         PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",
                        NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Lime, new SimpleFont("Arial", UiFontSize),
                        Brushes.Transparent, Brushes.Transparent, 0);

            PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
        }

        /// <summary>
        /// Bear counterpart: one solid line between the 500-volume highs.
        /// </summary>
        private void DrawBearDivLinesAt500(int s)
        {
            Draw.Line(this, $"Bear500_{CurrentBar}_{s}",
                      true, Times[4][s], Highs[4][s], Times[4][0], Highs[4][0], Brushes.Red, DashStyleHelper.Solid, 3);

            Draw.TextFixed(
                        this, "oceancurrent",
                         PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",
                        NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize),
                        Brushes.Transparent, Brushes.Transparent, 0);

            PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
        }
        #endregion

        #region Divergence_primary_series
        /// <summary>
        /// The same three stochastic tests on the primary series, where s counts primary bars and
        /// the guard uses CurrentBar.
        /// </summary>
        private bool BullDivAt(int s)
        {
            var p = s + 1;
            if (CurrentBar < p) return false;

            bool sc1 = Stochastics1.K[s] > Stochastics1.D[s] && Stochastics1.K[p] < Stochastics1.D[p];
            bool fc1 = Stochastics1.K[s] < 20.0 && Stochastics1.D[s] < 20.0;
            bool agree1 = Stochastics1.D[0] > 20.0;
            bool entry1 = CrossAbove(Stochastics1.K, 20.0, 1);
            bool exit1 = Stochastics1.D[0] < 50.0;
            bool B1 = sc1 && fc1 && agree1 && entry1 && exit1;

            bool sc2 = Stochastics2.K[s] > Stochastics2.D[s] && Stochastics2.K[p] < Stochastics2.D[p];
            bool fc2 = Stochastics2.K[s] < 20.0 && Stochastics2.D[s] < 20.0;
            bool agree2 = Stochastics2.D[0] > 20.0;
            bool entry2 = CrossAbove(Stochastics2.K, 20.0, 1);
            bool exit2 = Stochastics2.D[0] < 50.0;
            bool B2 = sc2 && fc2 && agree2 && entry2 && exit2;

            bool sc3 = Stochastics3.K[s] > Stochastics3.D[s] && Stochastics3.K[p] < Stochastics3.D[p];
            bool fc3 = Stochastics3.K[s] < 20.0 && Stochastics3.D[s] < 20.0;
            bool agree3 = Stochastics3.D[0] > 20.0;
            bool entry3 = CrossAbove(Stochastics3.K, 20.0, 1);
            bool exit3 = Stochastics3.D[0] < 50.0;
            bool B3 = sc3 && fc3 && agree3 && entry3 && exit3;

            return B1 || B2 || B3;
        }

        /// <summary>
        /// Primary-series mirror of BullDivAt for shorts.
        /// </summary>
        private bool BearDivAt(int s)
        {
            int p = s + 1;
            if (CurrentBar < p) return false;

            bool sc1 = Stochastics1.K[s] < Stochastics1.D[s] && Stochastics1.K[p] > Stochastics1.D[p];
            bool fc1 = Stochastics1.K[s] > 80.0 && Stochastics1.D[s] > 80.0;
            bool agree1 = Stochastics1.D[0] < 80.0;
            bool entry1 = CrossBelow(Stochastics1.K, 80.0, 1);
            bool exit1 = Stochastics1.D[0] > 50.0;
            bool S1 = sc1 && fc1 && agree1 && entry1 && exit1;

            bool sc2 = Stochastics2.K[s] < Stochastics2.D[s] && Stochastics2.K[p] > Stochastics2.D[p];
            bool fc2 = Stochastics2.K[s] > 80.0 && Stochastics2.D[s] > 80.0;
            bool agree2 = Stochastics2.D[0] < 80.0;
            bool entry2 = CrossBelow(Stochastics2.K, 80.0, 1);
            bool exit2 = Stochastics2.D[0] > 50.0;
            bool S2 = sc2 && fc2 && agree2 && entry2 && exit2;

            bool sc3 = Stochastics3.K[s] < Stochastics3.D[s] && Stochastics3.K[p] > Stochastics3.D[p];
            bool fc3 = Stochastics3.K[s] > 80.0 && Stochastics3.D[s] > 80.0;
            bool agree3 = Stochastics3.D[0] < 80.0;
            bool entry3 = CrossBelow(Stochastics3.K, 80.0, 1);
            bool exit3 = Stochastics3.D[0] > 50.0;
            bool S3 = sc3 && fc3 && agree3 && entry3 && exit3;

            return S1 || S2 || S3;
        }

        /// <summary>
        /// Unlike the volume-series drawers, these lines are placed by bars-ago on the primary
        /// chart, from bar s to the current bar.
        /// </summary>
        private void DrawBullDivLinesAt(int s)
        {
            var p = s + 1;
            if (CurrentBar < p) return;

            bool sc1 = Stochastics1.K[s] > Stochastics1.D[s] && Stochastics1.K[p] < Stochastics1.D[p];
            bool fc1 = Stochastics1.K[s] < 20.0 && Stochastics1.D[s] < 20.0;
            bool agree1 = Stochastics1.D[0] > 20.0;
            bool entry1 = CrossAbove(Stochastics1.K, 20.0, 1);
            bool exit1 = Stochastics1.D[0] < 50.0;
            bool B1 = sc1 && fc1 && agree1 && entry1 && exit1;

            bool sc2 = Stochastics2.K[s] > Stochastics2.D[s] && Stochastics2.K[p] < Stochastics2.D[p];
            bool fc2 = Stochastics2.K[s] < 20.0 && Stochastics2.D[s] < 20.0;
            bool agree2 = Stochastics2.D[0] > 20.0;
            bool entry2 = CrossAbove(Stochastics2.K, 20.0, 1);
            bool exit2 = Stochastics2.D[0] < 50.0;
            bool B2 = sc2 && fc2 && agree2 && entry2 && exit2;

            bool sc3 = Stochastics3.K[s] > Stochastics3.D[s] && Stochastics3.K[p] < Stochastics3.D[p];
            bool fc3 = Stochastics3.K[s] < 20.0 && Stochastics3.D[s] < 20.0;
            bool agree3 = Stochastics3.D[0] > 20.0;
            bool entry3 = CrossAbove(Stochastics3.K, 20.0, 1);
            bool exit3 = Stochastics3.D[0] < 50.0;
            bool B3 = sc3 && fc3 && agree3 && entry3 && exit3;

            if (B1)
            {
                Draw.Line(this, $"BullLine1_{CurrentBar}_{s}",
                      false, s, Low[s], 0, Low[0], Brushes.Green, DashStyleHelper.Dash, 3);

                Draw.TextFixed(
                            this, "oceancurrent",
                             PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",
                            NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Lime, new SimpleFont("Arial", UiFontSize),
                            Brushes.Transparent, Brushes.Transparent, 0);

                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }

            if (B2)
            {
                Draw.Line(this, $"BullLine2_{CurrentBar}_{s}",
                      false, s, Low[s], 0, Low[0], Brushes.Blue, DashStyleHelper.Dash, 3);

                Draw.TextFixed(
                            this, "oceancurrent",
                             PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",
                            NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Lime, new SimpleFont("Arial", UiFontSize),
                            Brushes.Transparent, Brushes.Transparent, 0);

                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }

            if (B3)
            {
                Draw.Line(this, $"BullLine3_{CurrentBar}_{s}",
                      false, s, Low[s], 0, Low[0], Brushes.DeepSkyBlue, DashStyleHelper.Dash, 3);

                Draw.TextFixed(
                            this, "oceancurrent",
                             PadTop(8) + "02: Buyers Gaining Ground\nMay Take Control\n",
                            NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Lime, new SimpleFont("Arial", UiFontSize),
                            Brushes.Transparent, Brushes.Transparent, 0);

                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }
        }

        /// <summary>
        /// Primary-series bear drawer: one line per passing stochastic between the highs at lag s
        /// and now.
        /// </summary>
        private void DrawBearDivLinesAt(int s)
        {
            var p = s + 1;
            if (CurrentBar < p) return;

            bool sc1 = Stochastics1.K[s] < Stochastics1.D[s] && Stochastics1.K[p] > Stochastics1.D[p];
            bool fc1 = Stochastics1.K[s] > 80.0 && Stochastics1.D[s] > 80.0;
            bool agree1 = Stochastics1.D[0] < 80.0;
            bool entry1 = CrossBelow(Stochastics1.K, 80.0, 1);
            bool exit1 = Stochastics1.D[0] > 50.0;
            bool S1 = sc1 && fc1 && agree1 && entry1 && exit1;

            bool sc2 = Stochastics2.K[s] < Stochastics2.D[s] && Stochastics2.K[p] > Stochastics2.D[p];
            bool fc2 = Stochastics2.K[s] > 80.0 && Stochastics2.D[s] > 80.0;
            bool agree2 = Stochastics2.D[0] < 80.0;
            bool entry2 = CrossBelow(Stochastics2.K, 80.0, 1);
            bool exit2 = Stochastics2.D[0] > 50.0;
            bool S2 = sc2 && fc2 && agree2 && entry2 && exit2;

            bool sc3 = Stochastics3.K[s] < Stochastics3.D[s] && Stochastics3.K[p] > Stochastics3.D[p];
            bool fc3 = Stochastics3.K[s] > 80.0 && Stochastics3.D[s] > 80.0;
            bool agree3 = Stochastics3.D[0] < 80.0;
            bool entry3 = CrossBelow(Stochastics3.K, 80.0, 1);
            bool exit3 = Stochastics3.D[0] > 50.0;
            bool S3 = sc3 && fc3 && agree3 && entry3 && exit3;

            if (S1)
            {
                Draw.Line(this, $"BearLine1_{CurrentBar}_{s}",
                      false, s, High[s], 0, High[0], Brushes.Red, DashStyleHelper.Dash, 3);

                Draw.TextFixed(
                            this, "oceancurrent",
                             PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",
                            NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize),
                            Brushes.Transparent, Brushes.Transparent, 0);

                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }

            if (S2)
            {
                Draw.Line(this, $"BearLine2_{CurrentBar}_{s}",
                      false, s, High[s], 0, High[0], Brushes.Yellow, DashStyleHelper.Dash, 3);

                Draw.TextFixed(
                            this, "oceancurrent",
                             PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",
                            NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize),
                            Brushes.Transparent, Brushes.Transparent, 0);

                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }

            if (S3)
            {
                Draw.Line(this, $"BearLine3_{CurrentBar}_{s}",
                      false, s, High[s], 0, High[0], Brushes.DeepPink, DashStyleHelper.Dash, 3);

                Draw.TextFixed(
                            this, "oceancurrent",
                             PadTop(8) + "02: Sellers Gaining Ground\nMay Take Control\n",
                            NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize),
                            Brushes.Transparent, Brushes.Transparent, 0);

                PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
            }
        }
        #endregion

        #endregion

        #region SR_Gates_And_Sniper_Scope

        /// <summary>
        /// Returns true for every bar, so the support and resistance checks in the breakout path
        /// never block an entry.
        /// </summary>
        private bool IsBullSROkay() {return true; }

        private bool IsBearSROkay() {return true;}

        /// <summary>
        /// Draws a ring of six ticks radius around the bar's low (long) or high (short), spanning
        /// one bar either side, plus four short dashes as a crosshair; the north and south dashes
        /// are 40 percent of the radius. Tags carry the side and bar, so each side has at most one
        /// scope per bar.
        /// </summary>
        private void DrawSniperScope(bool bullish)
        {
            double price = bullish ? Low[0] : High[0];

            SolidColorBrush brush = bullish ? Brushes.DarkGreen : Brushes.DarkRed;

            int   barsAroundCenter = 1;
            double radius = 6.0 * TickSize;

            Draw.Ellipse(this, $"ScopeRing_{(bullish ? "B" : "S")}_{CurrentBar}",
                         false, barsAroundCenter, price + radius, -barsAroundCenter, price - radius, brush, Brushes.Transparent, 2);

            double crossLen = radius * 0.4;

            Draw.Line(this, $"ScopeN_{(bullish ? "B" : "S")}_{CurrentBar}",
                      false, 0, price + radius, 0, price + radius - crossLen,
                      brush, DashStyleHelper.Dash, 3);

            Draw.Line(this, $"ScopeS_{(bullish ? "B" : "S")}_{CurrentBar}",
                      false, 0, price - radius, 0, price - radius + crossLen,
                      brush, DashStyleHelper.Dash, 3);

            Draw.Line(this, $"ScopeW_{(bullish ? "B" : "S")}_{CurrentBar}",
                      false, -1, price - crossLen * 0.15, -1, price + crossLen * 0.15,
                      brush, DashStyleHelper.Dash, 3);

            Draw.Line(this, $"ScopeE_{(bullish ? "B" : "S")}_{CurrentBar}",
                      false, 1, price - crossLen * 0.15, 1, price + crossLen * 0.15,
                      brush, DashStyleHelper.Dash, 3);
        }

        /// <summary>
        /// True when this bar's range is strictly smaller than each of the previous six; a tie with
        /// any of them fails. Needs at least seven bars.
        /// </summary>
        private bool IsNR7()
        {
            if (CurrentBar < 7) return false;
            double r0 = High[0] - Low[0];
            for (int i = 1; i <= 6; i++)
                if (High[i] - Low[i] <= r0) return false;
            return true;
        }

        /// <summary>
        /// Remembers the last bar drawn on each side, so several confirmations on one bar draw one
        /// scope.
        /// </summary>
        private void DrawScopeIfNeeded(bool bull)
        {
            if (bull)
            {
                if (_lastScopeBullBar == CurrentBar) return;
                DrawSniperScope(true);
                _lastScopeBullBar = CurrentBar;
                return;
            }

            if (_lastScopeBearBar == CurrentBar) return;
            DrawSniperScope(false);
            _lastScopeBearBar = CurrentBar;
        }

        /// <summary>
        /// Confirms and, on success, draws the bull scope in the same call; BearConfirmAndScope is
        /// the mirror.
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

        #region Entry_Scoring
        /// <summary>
        /// Adds weights for this bar's SS35 dot and SS9 cross (1.0 each), a scope flip (0.6), the
        /// up regime (0.4), ADX above 18 (0.3), choppiness below 60 (0.2) and an alignment within
        /// two bars (0.2); the most it can reach is 3.7. Example: dot, cross and regime give 2.4,
        /// above the default threshold of 2.2.
        /// </summary>
        private double LongEntryScore()
        {
            double score = 0.0;
            if (Dot35At(0)) score += 1.0;
            if (CrossSS9At(0)) score += 1.0;
            if (bullScopeFlip) score += 0.6;
            if (RegimeUp()) score += 0.4;
            if (adx != null && adx[0] > 18.0) score += 0.3;
            if (choppiness < 60.0) score += 0.2;
            if (CurrentBar - _lastBullAlignBar <= 2) score += 0.2;
            return score;
        }

        /// <summary>
        /// Mirror of LongEntryScore for shorts, with the same weights and the same 3.7 ceiling.
        /// </summary>
        private double ShortEntryScore()
        {
            double score = 0.0;
            if (Dot35BearAt(0)) score += 1.0;
            if (CrossSS9DownAt(0)) score += 1.0;
            if (bearScopeFlip) score += 0.6;
            if (RegimeDown()) score += 0.4;
            if (adx != null && adx[0] > 18.0) score += 0.3;
            if (choppiness < 60.0) score += 0.2;
            if (CurrentBar - _lastBearAlignBar <= 2) score += 0.2;
            return score;
        }

        /// <summary>
        /// Starts at EntryScoreThreshold, adds 0.4 in choppy or weak-ADX tape, takes 0.2 off when
        /// the mode bias and the trend gate both favor longs, and never returns less than 1.6.
        /// Example: 2.2 + 0.4 = 2.6 in chop; 2.2 − 0.2 = 2.0 with long bias.
        /// </summary>
        private double DynLongThreshold()
        {
            double threshold = EntryScoreThreshold;
            if (choppiness > 65.0 || (adx != null && adx[0] < 16.0)) threshold += 0.4;
            if (_mBias == 1 && canTradeLong) threshold -= 0.2;
            return Math.Max(1.6, threshold);
        }

        /// <summary>
        /// Mirror of DynLongThreshold; the 0.2 relief needs a short bias and canTradeShort.
        /// </summary>
        private double DynShortThreshold()
        {
            double threshold = EntryScoreThreshold;
            if (choppiness > 65.0 || (adx != null && adx[0] < 16.0)) threshold += 0.4;
            if (_mBias == -1 && canTradeShort) threshold -= 0.2;
            return Math.Max(1.6, threshold);
        }
        #endregion

        #region Autopilot_Fields

        private TrendPhase _phase = TrendPhase.Flat;

        private int _persistUp = 0, _persistDn = 0;

        /// <summary>
        /// Snapshot from the median volume series in the mode update: its MACD diff and regression
        /// slope, and a bias of +1, -1 or 0 voted from slope, RSI and MACD.
        /// </summary>
        private double _mMacd;
        private double _mSlope;
        private int _mBias;

        private double _normEma;
        private bool reentryActiveBull;
        private bool reentryActiveBear;
     #endregion

        #region Entries_And_Lifecycle

        #region Dot_Cross_And_Entry_Actions

        /// <summary>
        /// Stamps the current bar on each kind of event seen on it; the stamps only move forward
        /// and keep their value on other bars. Calling it several times on one bar gives the same
        /// result.
        /// </summary>
        private void UpdateDotCrossEvents()
        {
            if (Dot35At(0)) lastBullDotBar = CurrentBar;
            if (Dot35BearAt(0)) lastBearDotBar = CurrentBar;
            if (CrossSS9At(0)) lastBullCrossBar = CurrentBar;
            if (CrossSS9DownAt(0)) lastBearCrossBar = CurrentBar;
        }

        /// <summary>
        /// A validation needs a dot and an SS9 cross of the same side, both on or after the arm
        /// bar, with the dot no earlier than the cross and at most AlignWindowBars later. Example:
        /// armed on 500, cross on 501, dot on 502, window 1: both S1 and S2 record 502; a dot on
        /// 503 records nothing. A new arm does not clear stored validations; BullConfirmNow's age
        /// limit decides whether they still count.
        /// </summary>
        private void UpdateDotCrossValidations()
        {
            if (!EnableDotCrossStrategy)
            {
                // With the breakout path off, all four validation bars go back to -1, so no
                // earlier validation can survive into a later confirmation.
                bullValidationBar_S1 = bullValidationBar_S2 = -1;
                bearValidationBar_S1 = bearValidationBar_S2 = -1;
                return;
            }

            if (isWaitingBull && lastBullDivBar >= 0)
            {
                bool dotAfterDiv = (lastBullDotBar >= lastBullDivBar);
                bool crossAfterDiv = (lastBullCrossBar >= lastBullDivBar);

                if (dotAfterDiv && crossAfterDiv)
                {
                    if (Math.Abs(lastBullDotBar - lastBullCrossBar) <= AlignWindowBars && lastBullDotBar >= lastBullCrossBar)
                        bullValidationBar_S1 = Math.Max(lastBullDotBar, lastBullCrossBar);

                    int delta = lastBullDotBar - lastBullCrossBar;
                    if (delta >= 0 && delta <= AlignWindowBars)
                        bullValidationBar_S2 = lastBullDotBar;
                }
            }

            if (isWaitingBear && lastBearDivBar >= 0)
            {
                bool dotAfterDiv = (lastBearDotBar >= lastBearDivBar);
                bool crossAfterDiv = (lastBearCrossBar >= lastBearDivBar);

                if (dotAfterDiv && crossAfterDiv)
                {
                    if (Math.Abs(lastBearDotBar - lastBearCrossBar) <= AlignWindowBars && lastBearDotBar >= lastBearCrossBar)
                        bearValidationBar_S1 = Math.Max(lastBearDotBar, lastBearCrossBar);

                    int delta = lastBearDotBar - lastBearCrossBar;
                    if (delta >= 0 && delta <= AlignWindowBars)
                        bearValidationBar_S2 = lastBearDotBar;
                }
            }
        }

        /// <summary>
        /// True when the previous bar had a bear SS35 dot and this bar a bull one; the S3_ variants
        /// below give the same test.
        /// </summary>
        private bool RedThenGreenDotNow()
        {
        if (CurrentBar < 1) return false;
        return (Dot35BearAt(1) && Dot35At(0));
        }

        /// <summary>
        /// True when the previous bar had a bull SS35 dot and this bar a bear one.
        /// </summary>
        private bool GreenThenRedDotNow()
        {
        if (CurrentBar < 1) return false;
        return (Dot35At(1) && Dot35BearAt(0));
        }

        private bool S3_RedThenGreenDotNow()
        {
            return CurrentBar >= 1 && Dot35BearAt(1) && Dot35At(0);
        }

        private bool S3_GreenThenRedDotNow()
        {
            return CurrentBar >= 1 && Dot35At(1) && Dot35BearAt(0);
        }

        /// <summary>
        /// Draws the chart side of a long entry but places no order; callers pair it with
        /// RequestBuyEntry. Target marks sit StopLoss × ratio ticks above the close (label two
        /// ticks higher) and stop marks StopLoss ticks below. Example: StopLoss 50, ratio 1.0:
        /// target +50 ticks, label +52, stop −50.
        /// </summary>
        private void DoBullEntryActions()
        {
            if (UseLimitPullbackEntry)
            {
                double limitBull = LongLimitPrice();
                Draw.Text(this, $"BullLimit_{CurrentBar}", $"LIMIT @ {limitBull:0.00}", 0, limitBull + 3 * TickSize, Brushes.Lime);
            }
            DrawScopeIfNeeded(true);
            Draw.TextFixed(
             this, "RnS",
             PadTop(14) + "✅ Entry Confirmed — Surf the Momentum!",
             NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Green, new SimpleFont("Arial", UiFontSize),
             Brushes.Transparent, Brushes.Transparent, 0);
            PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");

            // Convert.ToInt32 rounds halves to even, as does the Math.Round used for the real
            // target in DataLoaded, so 62.5 ticks both shows and trades as 62.
            Draw.Text(this, $"{CurrentBars[0]} Text_211221281509", "               Target", 0, Close[0] + Convert.ToInt32(StopLoss * StopLoss_To_Profit_Target_Ratio + 2) * TickSize, Brushes.Blue);
            Draw.Line(this, $"{CurrentBars[0]} Line_211221281509", false, 0, Close[0] + Convert.ToInt32(StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, -14, Close[0] + Convert.ToInt32(StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, Brushes.Red, DashStyleHelper.Dash, 4);
            Draw.Line(this, $"{CurrentBars[0]} Line_211331281509", false, 0, Close[0] + Convert.ToInt32(StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, -14, Close[0] + Convert.ToInt32(StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, Brushes.White, DashStyleHelper.DashDot, 2);
            // Tags begin with the primary bar number, so each entry bar keeps its own marks and a
            // second draw on the same bar replaces them.
            Draw.Text(this, $"{CurrentBars[0]} Text_211441281509", SigBuyLmt, 0, Low[0] - 14 * TickSize, Brushes.Yellow);
            Draw.Line(this, $"{CurrentBars[0]} Line_22242441281509", false, 4, Close[0] - StopLoss * TickSize, -4, Close[0] - StopLoss * TickSize, Brushes.Yellow, DashStyleHelper.Dash, 4);
            Draw.Line(this, $"{CurrentBars[0]} Line_22092423421281509", false, 4, Close[0] - StopLoss * TickSize, -4, Close[0] - StopLoss * TickSize, Brushes.Red, DashStyleHelper.DashDot, 2);
        }

        /// <summary>
        /// Mirror of DoBullEntryActions: target marks below the close through negative tick
        /// offsets, stop marks above, and a SELL label above the high.
        /// </summary>
        private void DoBearEntryActions()
        {
            if (UseLimitPullbackEntry)
            {
                double limitBear = ShortLimitPrice();
                Draw.Text(this, $"BearLimit_{CurrentBar}", $"LIMIT @ {limitBear:0.00}", 0, limitBear - 3 * TickSize, Brushes.DeepPink);
            }
            DrawScopeIfNeeded(false);
            Draw.TextFixed(
             this, "RnS",
             PadTop(14) + "✅ Entry Confirmed — Surf the Momentum!",
             NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Red, new SimpleFont("Arial", UiFontSize),
             Brushes.Transparent, Brushes.Transparent, 0);
            PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");

            Draw.Text(this, $"{CurrentBars[0]} Text_2211235422291509", "               Target", 0, Close[0] + Convert.ToInt32(-StopLoss * StopLoss_To_Profit_Target_Ratio - 2) * TickSize, Brushes.Blue);
            Draw.Line(this, $"{CurrentBars[0]} Line_2222235422291509", false, 0, Close[0] + Convert.ToInt32(-StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, -14, Close[0] + Convert.ToInt32(-StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, Brushes.Green, DashStyleHelper.Dash, 4);
            Draw.Line(this, $"{CurrentBars[0]} Line_2233235422291509", false, 0, Close[0] + Convert.ToInt32(-StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, -14, Close[0] + Convert.ToInt32(-StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, Brushes.White, DashStyleHelper.DashDot, 2);
            Draw.Text(this, $"{CurrentBars[0]} Text_2244235422291509", "SELL", 0, High[0] + 14 * TickSize, Brushes.Yellow);
            Draw.Line(this, $"{CurrentBars[0]} Line_2223424235422291509", false, 4, Close[0] + StopLoss * TickSize, -4, Close[0] + StopLoss * TickSize, Brushes.Yellow, DashStyleHelper.Dash, 4);
            Draw.Line(this, $"{CurrentBars[0]} Line_20924243235222491509", false, 4, Close[0] + StopLoss * TickSize, -4, Close[0] + StopLoss * TickSize, Brushes.Red, DashStyleHelper.DashDot, 2);
        }

        #endregion

        #region Dot_Flip_And_Filters
        #region Dot_Flip_With_Gap

        /// <summary>
        /// True when a bear dot sat k + 1 bars back and a bull dot is on this bar; k counts the
        /// bars between them. Example: k = 0 means the bear dot was on the previous bar. The
        /// helpers guard the deeper index.
        /// </summary>
        private bool S3_BullFlipWithGap(int k)
        {
            int prevBarsAgo = k + 1;
            if (CurrentBar < prevBarsAgo) return false;
            return Dot35BearAt(prevBarsAgo) && Dot35At(0);
        }

        /// <summary>
        /// Mirror for shorts: a bull dot k + 1 bars back and a bear dot on this bar.
        /// </summary>
        private bool S3_BearFlipWithGap(int k)
        {
            int prevBarsAgo = k + 1;
            if (CurrentBar < prevBarsAgo) return false;
            return Dot35At(prevBarsAgo) && Dot35BearAt(0);
        }

        /// <summary>
        /// Needs the trend gate to allow longs and, with the trend-strength filter on, a bull
        /// percent of at least MinBullPctForLong. Example: with the default 80, four of five bull
        /// votes (80) pass and three (60) do not.
        /// </summary>
        private bool LongFiltersOK()
        {
            if (!canTradeLong)
                return false;

            if (UseTSFilter && (_bullPct < MinBullPctForLong))
                return false;

            return true;
        }

        /// <summary>
        /// Mirror of LongFiltersOK, using canTradeShort and the bear percent.
        /// </summary>
        private bool ShortFiltersOK()
        {
            if (!canTradeShort)
                return false;

            if (UseTSFilter && (_bearPct < MinBearPctForShort))
                return false;

            return true;
        }

        #endregion
        #endregion

        #region Validation_Options_1_2_3
        /// <summary>
        /// Picks which legs must hold right now: the trend gate, the trend-strength percent
        /// (counted as met when the filter is off), or both. Any mode not listed falls back to
        /// both.
        /// </summary>
        private bool ValidationGateLongSatisfiedNow()
        {
            bool momentumLeg = canTradeLong;
            bool tsLeg = !UseTSFilter || !(_bullPct < MinBullPctForLong);

            switch (ValidationBotOptimizerModeSelection)
            {
                case ValidationBotOptimizerMode.Momentum: return momentumLeg;
                case ValidationBotOptimizerMode.TrendStrength: return tsLeg;
                case ValidationBotOptimizerMode.Both: return momentumLeg && tsLeg;
                default:                   return momentumLeg && tsLeg;
            }
        }

        /// <summary>
        /// Mirror of the long gate, using canTradeShort and the bear percent.
        /// </summary>
        private bool ValidationGateShortSatisfiedNow()
        {
            bool momentumLeg = canTradeShort;
            bool tsLeg = !UseTSFilter || !(_bearPct < MinBearPctForShort);

            switch (ValidationBotOptimizerModeSelection)
            {
                case ValidationBotOptimizerMode.Momentum: return momentumLeg;
                case ValidationBotOptimizerMode.TrendStrength: return tsLeg;
                case ValidationBotOptimizerMode.Both: return momentumLeg && tsLeg;
                default:                   return momentumLeg && tsLeg;
            }
        }



        /// <summary>
        /// True from the arm bar through MaxWaitBars bars after it, false if the side was never
        /// armed. Example: armed on 500 with 12, bars 500 through 512 are inside.
        /// </summary>
        private bool WithinWaitWindow(bool bullSide)
        {
            int accept = EffectiveWaitBars();

            int divBar = bullSide ? lastBullDivBar : lastBearDivBar;
            if (divBar < 0) return false;
            int bars = CurrentBar - divBar;
            return bars <= accept;
        }

        #endregion

        #region Helpers_Orders_And_Fields

 #region Helpers
  /// <summary>
  /// Returns that many newlines, pushing fixed top-left text down; the messages use 4, 8, 12 and 14
  /// so their rows do not overlap. A negative count gives an empty string.
  /// </summary>
  private static string PadTop(int lines)
        {
            return new string('\n', Math.Max(0, lines));
        }

        /// <summary>
        /// Absolute distance in ticks with halves rounded away from zero; e.g. 0.375 apart with a
        /// 0.25 tick is 1.5 ticks, giving 2.
        /// </summary>
        private int TicksBetween(double a, double b)
        {
            return (int)Math.Round(Math.Abs(a - b) / TickSize, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Freezing makes the WPF brush read-only, so it can be used from the chart's render thread
        /// as well as the strategy's thread.
        /// </summary>
        private Brush MakeBrush(byte a, byte r, byte g, byte b)
        {
            SolidColorBrush brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(a, r, g, b));
            brush.Freeze();
            return brush;
        }

        #endregion

        #region Order_Management

        #region Entry_Requests
        /// <summary>
        /// Submits a long limit only when flat and no tracked buy order is working. The price is
        /// stored as the chase ceiling and the working-bar counter restarts, so
        /// ManagePendingEntries times the order from here.
        /// </summary>
        private void RequestBuyEntry(double limitPrice)
        {
            if (Position.MarketPosition != MarketPosition.Flat)
                return;
            if (buyOrder != null && buyOrder.OrderState == OrderState.Working)
                return;
            // With UseLimitPullbackEntry the limit rests at the pullback price that the chart
            // labels.
            if (UseLimitPullbackEntry)
                limitPrice = RoundToTick(LongLimitPrice());

            lastRequestedBuyPrice = limitPrice;
            buyBarsWorking = 0;
            EnterLongLimit(Contract, limitPrice, SigBuyLmt);
        }

        /// <summary>
        /// Mirror for shorts; the stored price is the floor the chase may not go below.
        /// </summary>
        private void RequestSellEntry(double limitPrice)
        {
            if (Position.MarketPosition != MarketPosition.Flat)
                return;
            if (sellOrder != null && sellOrder.OrderState == OrderState.Working)
                return;
            if (UseLimitPullbackEntry)
                limitPrice = RoundToTick(ShortLimitPrice());

            lastRequestedSellPrice = limitPrice;
            sellBarsWorking = 0;
            EnterShortLimit(Contract, limitPrice, SigSellLmt);
        }
        #endregion

        #region Pending_Entries
        /// <summary>
        /// Runs once per primary bar before any new request on that bar, so an order is first
        /// counted on the bar after it was placed. With PendingOrderMaxBars 1 that first count
        /// reaches the limit and the order is cancelled, a one-bar life. Only orders under the
        /// limit signal names are chased or timed out; a promoted order is left to work.
        /// </summary>
        private void ManagePendingEntries()
        {
            if (buyOrder != null && buyOrder.OrderState == OrderState.Working && buyOrder.Name == SigBuyLmt)
            {
                buyBarsWorking += 1;

                if (IsRealtime && ChaseTicks > 0 && lastChangeBarBuy != CurrentBar)
                {
                    // In realtime the buy limit follows ChaseTicks below the ask, but Math.Min
                    // never lets it rise above the first requested price, and it moves at most
                    // once per bar and only by a full tick. Example: requested 100.00, ask 99.75,
                    // one tick of 0.25: target 99.50, new limit 99.50.
                    double target = GetSafeAskOrClose() - ChaseTicks * TickSize;
                    double move = RoundToTick(Math.Min(lastRequestedBuyPrice, target));
                    if (move > 0 && Math.Abs(move - buyOrder.LimitPrice) >= TickSize)
                    {
                        ChangeOrder(buyOrder, buyOrder.Quantity, move, 0);
                        lastChangeBarBuy = CurrentBar;
                    }
                }
                // The promotion choice is stored before cancelling, because the resubmit happens
                // in OnOrderUpdate once the cancel is reported.
                if (buyBarsWorking >= PendingOrderMaxBars)
                {
                    promoteBuyPending = PromoteToMarketOnTimeout;
                    CancelOrder(buyOrder);
                }
            }

            if (sellOrder != null && sellOrder.OrderState == OrderState.Working && sellOrder.Name == SigSellLmt)
            {
                sellBarsWorking += 1;

                if (IsRealtime && ChaseTicks > 0 && lastChangeBarSell != CurrentBar)
                {
                    // Short side: follows ChaseTicks above the bid, and Math.Max keeps it at or
                    // above the first requested price.
                    double target = GetSafeBidOrClose() + ChaseTicks * TickSize;
                    double move = RoundToTick(Math.Max(lastRequestedSellPrice, target));
                    if (move > 0 && Math.Abs(move - sellOrder.LimitPrice) >= TickSize)
                    {
                        ChangeOrder(sellOrder, sellOrder.Quantity, move, 0);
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
        #endregion

        #region Price_Helpers
        /// <summary>
        /// Live data only, excluding Strategy Analyzer runs, so historical processing never chases
        /// an order.
        /// </summary>
        private bool IsRealtime { get { return State == State.Realtime && !IsInStrategyAnalyzer; } }

        /// <summary>
        /// Snaps a price to the instrument's tick grid; pullback, chase and promotion prices go
        /// through it.
        /// </summary>
        private double RoundToTick(double px)
        {
            return Instrument.MasterInstrument.RoundToTickSize(px);
        }

        /// <summary>
        /// Uses the live bid in realtime and falls back to the bar close when the call throws,
        /// returns NaN or returns zero or less; outside realtime it is the close. GetSafeAskOrClose
        /// does the same with the ask.
        /// </summary>
        private double GetSafeBidOrClose()
        {
            if (State == State.Realtime)
            {
                try { double b = GetCurrentBid(); if (!double.IsNaN(b) && b > 0) return b; }
                catch { }
            }
            return Close[0];
        }

        private double GetSafeAskOrClose()
        {
            if (State == State.Realtime)
            {
                try { double a = GetCurrentAsk(); if (!double.IsNaN(a) && a > 0) return a; }
                catch { }
            }
            return Close[0];
        }
        #endregion

        #region Promotion_Price
        private double GetPromotionLimitPrice(bool isBuy)
         {
            // Use current touch with a hard slippage cap
            double cur = isBuy ? GetSafeAskOrClose() : GetSafeBidOrClose();

            // Max ticks away from the touch we are willing to pay
            int maxTicks = Math.Max(0, MaxPromotionSlippageTicks);

            // Example: ask 100.25 and a cap of 2 ticks of 0.25 give a buy limit of 100.75; a sell
            // from a bid of 100.00 gives 99.50.
            if (isBuy)
                return RoundToTick(cur + maxTicks * TickSize);
            else
                return RoundToTick(cur - maxTicks * TickSize);
        }
        #endregion

        #region Order_Updates
        /// <summary>
        /// Binds buyOrder and sellOrder by signal name on every update, so each field holds the
        /// order of that side that reported last. When the order fills, is cancelled or is
        /// rejected, its tracking is cleared. A cancel after a timeout, while still flat, resubmits
        /// as a marketable limit under the promotion name; the flag is cleared on every terminal
        /// state, so one timeout gives at most one resubmit.
        /// </summary>
        protected override void OnOrderUpdate(Order order,
                                              double limitPrice, double stopPrice,
                                              int quantity, int filled, double averageFillPrice,
                                              OrderState orderState, DateTime time,
                                              ErrorCode error, string nativeError)
        {
            if (order.Name == SigBuyLmt || order.Name == SigBuyMkt) buyOrder = order;
            if (order.Name == SigSellLmt || order.Name == SigSellMkt) sellOrder = order;

            if (order == buyOrder)
            {
               if (orderState == OrderState.Filled || orderState == OrderState.Cancelled || orderState == OrderState.Rejected)
                {
                    bool wasCancelled = (orderState == OrderState.Cancelled);
                    buyOrder = null;
                    buyBarsWorking = 0;
                    lastRequestedBuyPrice = double.NaN;
                    lastChangeBarBuy = -1;

                    // The flat check stops a resubmit when a position was opened before the cancel
                    // was reported.
                    if (wasCancelled && promoteBuyPending && Position.MarketPosition == MarketPosition.Flat)
                    {
                        double pxLimit = GetPromotionLimitPrice(true);
                        EnterLongLimit(Contract, pxLimit, SigBuyMkt);
                    }
                    promoteBuyPending = false;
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

                    if (wasCancelled && promoteSellPending && Position.MarketPosition == MarketPosition.Flat)
                    {
                        double pxLimit = GetPromotionLimitPrice(false);
                        EnterShortLimit(Contract, pxLimit, SigSellMkt);
                    }
                    promoteSellPending = false;
                }
            }
        }
        #endregion

        #endregion

        #region Lifecycle

        /// <summary>
        /// Bar stamps of the last SS35 dot and SS9 cross per side, and the S1/S2 validation bars;
        /// -1 means none yet.
        /// </summary>
        private int lastBullDotBar = -1;
        private int lastBearDotBar = -1;
        private int lastBullCrossBar = -1;
        private int lastBearCrossBar = -1;
        private int bullValidationBar_S1 = -1;
        private int bullValidationBar_S2 = -1;
        private int bearValidationBar_S1 = -1;
        private int bearValidationBar_S2 = -1;

        /// <summary>
        /// Validation-as-entry legs: each records that one leg occurred while armed; arming and
        /// firing reset both.
        /// </summary>
        private bool bullLegA_MomentumValidated;
        private bool bullLegB_TsValidated;
        private bool bearLegA_MomentumValidated;
        private bool bearLegB_TsValidated;

        /// <summary>
        /// Set on timeout when the cancelled limit should be resubmitted after its cancel is
        /// reported.
        /// </summary>
        private bool promoteBuyPending;
        private bool promoteSellPending;

        /// <summary>
        /// These are the entry signal names: DataLoaded keys stops and targets to them, and
        /// OnOrderUpdate and ManagePendingEntries use them to tell limit entries from promoted
        /// ones.
        /// </summary>
        private const string SigBuyLmt = "BUY";
        private const string SigSellLmt = "SELL*";
        private const string SigBuyMkt = "BUY_MKT";
        private const string SigSellMkt = "SELL_MKT";

        private Order buyOrder, sellOrder;                      // track brackets
        private int buyBarsWorking, sellBarsWorking;          //   orders

        /// <summary>
        /// SetDefaults fills property defaults, Configure adds the four extra series, and
        /// DataLoaded attaches stops and targets per signal name and builds every indicator.
        /// </summary>
        protected override void OnStateChange()
        {
           if (State == State.SetDefaults)
            {
                Name = "DrametroBotOptimizer";
                Description = @"Regime-adaptive signal engine that detects divergence across multiple lookbacks, arms a bar-limited confirmation window and expires cleanly if not confirmed. Auto-tunes by market regime (or fixed mode) and provides clear pre-signal and confirm/expire prompts for discretionary or automated execution.";
                Calculate = Calculate.OnBarClose;
                IsOverlay = true;
                BarsRequiredToTrade = 100;
                EntriesPerDirection = 1;
                EntryHandling = EntryHandling.UniqueEntries;
                // The platform flattens positions 30 seconds before the session closes.
                IsExitOnSessionCloseStrategy = true;
                ExitOnSessionCloseSeconds = 30;
                StopTargetHandling = StopTargetHandling.PerEntryExecution;
                Slippage = 0;
                TraceOrders = false;
                // An order error in realtime makes the platform stop the strategy, cancel its
                // orders and close its position.
                RealtimeErrorHandling = RealtimeErrorHandling.StopCancelClose;
                IsInstantiatedOnEachOptimizationIteration = true;
                #region Defaults
                Gross_Profit = 0;
                StopLoss = 50;
                StopLoss_To_Profit_Target_Ratio = 1.0;
                Daily_Max_Loss = -1000;    // Max dollar loss
                Daily_Max_Profit = 1000;   // Max dollar profit
                OkToTrade = true;
                Contract = 1;
                #endregion
                Gross_Profit = 0;
                AutoExit = true;
                // Only the time of day of Start and End is used by the session check; the date
                // part is ignored.
                Start = DateTime.Parse("06:30", System.Globalization.CultureInfo.InvariantCulture);
                End = DateTime.Parse("13:00", System.Globalization.CultureInfo.InvariantCulture);

                ValidationBotOptimizerModeSelection = ValidationBotOptimizerMode.Both;
                EnableValidationAsEntry = false;
                UseValAsEntry_Opt1_CanTradeOnly = false;
                UseValAsEntry_Opt2_TrendStrengthOnly = false;
                UseValAsEntry_Opt3_Both_LastLegWins = false;
            }
            else if (State == State.Configure)
            {
                // The order sets the series indices used everywhere: 1 is 1-minute, 2 is
                // 300-volume, 3 is 400-volume and 4 is 500-volume, matching volBip300 through
                // volBip500.
                AddDataSeries(BarsPeriodType.Minute, 1);
                AddDataSeries(BarsPeriodType.Volume, 300);
                AddDataSeries(BarsPeriodType.Volume, 400);
                AddDataSeries(BarsPeriodType.Volume, 500);

            }
            else if (State == State.DataLoaded)
            {
            // Stops and targets are set once, from the property values, one pair per signal name,
            // so promoted orders get the same bracket as limit entries. Target ticks are StopLoss
            // × ratio rounded; e.g. 50 × 1.5 = 75.
            SetStopLoss(SigBuyLmt, CalculationMode.Ticks, StopLoss, false);
            SetProfitTarget(SigBuyLmt, CalculationMode.Ticks, (int)Math.Round(StopLoss * StopLoss_To_Profit_Target_Ratio));
            SetStopLoss(SigSellLmt, CalculationMode.Ticks, StopLoss, false);
            SetProfitTarget(SigSellLmt, CalculationMode.Ticks, (int)Math.Round(StopLoss * StopLoss_To_Profit_Target_Ratio));

            SetStopLoss(SigBuyMkt, CalculationMode.Ticks, StopLoss, false);
            SetProfitTarget(SigBuyMkt, CalculationMode.Ticks, (int)Math.Round(StopLoss * StopLoss_To_Profit_Target_Ratio));
            SetStopLoss(SigSellMkt, CalculationMode.Ticks, StopLoss, false);
            SetProfitTarget(SigSellMkt, CalculationMode.Ticks, (int)Math.Round(StopLoss * StopLoss_To_Profit_Target_Ratio));

                // Stochastics(input, 7, k, 2) takes D period 7, K periods 14, 28 and 42 and
                // smoothing 2; the same three are built on each volume series.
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

                // RSI and MACD per volume series feed the mode scores and the median snapshot.
                rsiIndicator300 = RSI(Closes[2], 14, 3);
                macdIndicator300 = MACD(Closes[2], 12, 26, 9);

                rsiIndicator400 = RSI(Closes[3], 14, 3);
                macdIndicator400 = MACD(Closes[3], 12, 26, 9);

                rsiIndicator500 = RSI(Closes[4], 14, 3);
                macdIndicator500 = MACD(Closes[4], 12, 26, 9);

                AuSuperSmootherFilter9 = AuSuperSmootherFilter(Close, 2, 9);
                AuSuperSmootherFilter35 = AuSuperSmootherFilter(Close, 2, 35);

                // Per-series arrays are sized to the number of series; the LinReg periods start at
                // -1.
                lrByBip = new LinReg[BarsArray.Length];
                lrActivePeriodByBip = new int[BarsArray.Length];
                for (int i = 0; i < lrActivePeriodByBip.Length; i++) lrActivePeriodByBip[i] = -1;

                trendEmaByBip = new double[BarsArray.Length];
                for (int i = 0; i < trendEmaByBip.Length; i++) trendEmaByBip[i] = 0.0;

                lrWaveInd = LinReg(Close, WaveLen);
                lrMicroInd = LinReg(Close, MicroLen);
                atr14 = ATR(14);
                atr3 = ATR(3);
                ema55 = EMA(55);
                adx = ADX(14);

                // The 1-minute ADX and EMAs are built only when that series exists;
                // TrendUpAnticipated checks adx1m for null.
                if (BarsArray.Length > 1 && BarsArray[1] != null)
                {
                    adx1m = ADX(Closes[1], 14);
                    ema1m50 = EMA(Closes[1], 50);
                    ema1m200 = EMA(Closes[1], 200);
                }

                // A monospaced bold font keeps the gauge's padded percents and cell columns
                // aligned.
                _scanFont = new NinjaTrader.Gui.Tools.SimpleFont("Consolas", UiFontSize) { Bold = true };
            }
        }

        /// <summary>
        /// Only primary-series updates do work here; the other four series drive their own
        /// indicators.
        /// </summary>
        protected override void OnBarUpdate()
        {
            if (BarsInProgress != 0)
                return;

            // Every series needs 100 bars first, since the signal scan indexes all three volume
            // series and the support and resistance detector the 1-minute one.
            if (CurrentBars[0] < 100 || CurrentBars[1] < 100 || CurrentBars[2] < 100 || CurrentBars[3] < 100 || CurrentBars[4] < 100)
                return;

            // Auto-tuning derives the breakout cushion, hold and cooldown for UpdateAutoTrendGate
            // from volatility. Past the warm-up gate the CurrentBar conditions always hold, so ATR
            // and ADX values are used rather than the bar range and 20.
            if (UseAutoOW)
            {
                double atrNow = (atr14 != null && CurrentBar > OW_RANGE_LOOK) ? atr14[0] : High[0] - Low[0];
                double atrFast = (atr3 != null && CurrentBar > 5) ? atr3[0] : High[0] - Low[0];
                double adxNow = (adx != null && CurrentBar > OW_RANGE_LOOK) ? adx[0] : 20.0;

                // Cushion is 15 percent of ATR in ticks, clamped to 2 through 6 and rounded: an
                // ATR of 20 ticks gives 3, 60 ticks gives 6. Hold is 2 bars when fast ATR is at
                // least 0.7 of slow ATR, else 3. Cooldown is 2 in strong, orderly tape (ADX 22 or
                // more, choppiness 55 or less), else 4.
                _owTickTolEff = Math.Round(Math.Max(2.0, Math.Min(6.0, 0.15 * (atrNow / TickSize))));
                _owPersistEff = (atrFast >= OW_ATR_RATIO * atrNow) ? 2 : 3;
                // choppiness here is still the value from the previous bar's mode update, which
                // runs after this block.
                _owCooldownEff = (adxNow >= 22.0 && choppiness <= 55.0) ? 2 : 4;
            }
            else
            {
                // Manual mode passes the three properties straight through.
                _owTickTolEff = ManualBreakoutCushionTicks;
                _owPersistEff = ManualHoldBarsAfterBreakout;
                _owCooldownEff = ManualCooldownBarsAfterFlip;
            }

            // Order matters: the mode update sets choppiness and the autopilot mode before the
            // scan reads them, and the trend gate sets canTradeLong and canTradeShort before any
            // entry path.
            RunSRDetector();
            UpdateAutoTradingBotOptimizerMode();
            UpdateAutoTrendGate();

            #region TrendStrength_Gauge
            // LinReg(200) below needs 200 bars of history, so until bar 202 the gauge shows zeros
            // and the bar ends here.
            if (CurrentBar < 202)
            {
                _scanPct = 0;
                _scanDir = 0;
                Draw.TextFixed(this, _scanTag, "Trend Strength\nBULL  0% [                    ]\nBEAR  0% [                    ]",
                    NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.White, _scanFont, Brushes.Black, Brushes.DimGray, 70);
                return;
            }

            // Five votes: three LinReg slopes (200, 100 and 50 bars), the close against SS35 and
            // the SS9 trend sign. A flat slope votes for neither side, so the totals can sum to
            // less than five.
            int bullVotes = 0, bearVotes = 0;
            double slopeLong = LinReg(Close, 200)[0] - LinReg(Close, 200)[1];
            double slopeMid = LinReg(Close, 100)[0] - LinReg(Close, 100)[1];
            double slopeShort = LinReg(Close, 50)[0] - LinReg(Close, 50)[1];

            if (slopeLong > 0) bullVotes++; else if (slopeLong < 0) bearVotes++;
            if (slopeMid > 0) bullVotes++; else if (slopeMid < 0) bearVotes++;
            if (slopeShort > 0) bullVotes++; else if (slopeShort < 0) bearVotes++;
            if (Close[0] >= AuSuperSmootherFilter35.SuperSmoother[0]) bullVotes++; else bearVotes++;
            if (AuSuperSmootherFilter9.Trend[0] > 0) bullVotes++; else bearVotes++;

            int leadVotes = Math.Max(bullVotes, bearVotes);
            // Each vote is worth 20 percent. Example: 4 bull and 1 bear vote give 80 and 20, with
            // _scanDir +1; two each plus one flat slope give 40, 40 and direction 0.
            _scanPct = (int)Math.Round(leadVotes * 100.0 / 5.0);
            _scanDir = bullVotes > bearVotes ? 1 : (bearVotes > bullVotes ? -1 : 0);

            int bullPct = (int)Math.Round(bullVotes * 100.0 / 5.0);
            int bearPct = (int)Math.Round(bearVotes * 100.0 / 5.0);
            // Last bar's percents are kept for the crossing tests in validation-as-entry and the
            // exit alerts.
            _prevBullPct = _bullPct;
            _prevBearPct = _bearPct;
            _bullPct = bullPct;
            _bearPct = bearPct;

            int cells = 20;
            // Example: 80 percent fills 16 of 20 cells and pads 4 dots; 20 percent fills 4.
            Func<int, string> gaugeBar = pct =>
            {
                // The bar has 20 cells. Example: 80 % → 16 filled cells and 4
                // dots; 20 % → 4 filled.
                int filledCells = (int)Math.Round(pct / 100.0 * cells);
                return new string('■', filledCells).PadRight(cells, '·');
            };
            SolidColorBrush frameBrush = _scanDir > 0 ? Brushes.DarkGreen : (_scanDir < 0 ? Brushes.Firebrick : Brushes.DimGray);
            string gaugeText = "Trend Strength\n"
                + string.Format("BULL {0,3}% [{1}]\n", bullPct, gaugeBar(bullPct))
                + string.Format("BEAR {0,3}% [{1}]", bearPct, gaugeBar(bearPct));
            Draw.TextFixed(this, _scanTag, gaugeText,
                NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.White, _scanFont, Brushes.Black, frameBrush, 50);
            #endregion

            // Wave and micro trends update before the aligned checks that read them.
            UpdateWaveTrend();
            UpdateMicroTrend();
            MaybeClearPending();

            // An aligned long only stamps lastLongBar for the cooldown and consumes a pending up
            // flip; no order is placed here.
            if (SideAlignedLong() && CooldownLongOK())
            {
                lastLongBar = CurrentBar;
                pendingFlip = (pendingFlip == Trend.Up) ? Trend.None : pendingFlip;
            }
            if (SideAlignedShort() && CooldownShortOK())
            {
                lastShortBar = CurrentBar;
                pendingFlip = (pendingFlip == Trend.Down) ? Trend.None : pendingFlip;
            }

            // A scope flip is the bar the trend gate changes side: short allowed last bar and long
            // allowed now, or the reverse. Both reset every bar, so each is true for one bar.
            bullScopeFlip = false;
            bearScopeFlip = false;
            if (CurrentBar > 1)
            {
                if (prevCanShort && canTradeLong) bullScopeFlip = true;
                if (prevCanLong && canTradeShort) bearScopeFlip = true;
            }
            UpdateTrendStateFromFlips();

            // Keeps the shown mode on a fixed choice even on bars where the mode update returned
            // before its own override because no volume series was ready.
            if (SelectedMode != TradingBotOptimizerMode.Autopilot)
                autopilotSelectedMode = SelectedMode;

            RemoveDrawObject(modeTextTag);
            Draw.TextFixed(this, modeTextTag, "MODE: " + autopilotSelectedMode.ToString().ToUpper(),
                NinjaTrader.NinjaScript.DrawingTools.TextPosition.Center, Brushes.Yellow, new SimpleFont("Arial", UiFontSize),
                Brushes.Black, Brushes.Black, 30);

            // Stamped here so dot and cross bars stay current on bars with no armed signal;
            // BullConfirmNow stamps again with the same result.
            UpdateDotCrossEvents();

            // Chart markers: a dot on each close cross of SS35 and a rectangle pair on each zero
            // cross of the SS9 trend, drawn on every bar whatever the trading state.
            if (CurrentBars[0] >= 1)
            {
                if (CrossAbove(Close, AuSuperSmootherFilter35.SuperSmoother, 1))
                    Draw.Dot(this, $"Dot_35Bull_{CurrentBar}", false, 0, Low[0], Brushes.Green);
                if (CrossBelow(Close, AuSuperSmootherFilter35.SuperSmoother, 1))
                    Draw.Dot(this, $"Dot_35Bear_{CurrentBar}", false, 0, High[0], Brushes.Red);
            }

            if (CurrentBars[0] >= 1)
            {
                if (CrossAbove(AuSuperSmootherFilter9.Trend, 0, 1))
                {
                    Draw.Rectangle(this, $"Rect_SS9BullBig_{CurrentBar}", false, 4, Low[0], -4, Low[0], Brushes.DarkGreen, Brushes.DarkGreen, 1);
                    Draw.Rectangle(this, $"Rect_SS9BullSmall_{CurrentBar}", false, 0, Low[0] + 4 * TickSize, 0, Low[0] - 4 * TickSize, Brushes.DarkGreen, Brushes.DarkGreen, 1);
                }
                if (CrossBelow(AuSuperSmootherFilter9.Trend, 0, 1))
                {
                    Draw.Rectangle(this, $"Rect_SS9BearBig_{CurrentBar}", false, 4, High[0], -4, High[0], Brushes.DarkRed, Brushes.DarkRed, 1);
                    Draw.Rectangle(this, $"Rect_SS9BearSmall_{CurrentBar}", false, 0, High[0] + 4 * TickSize, 0, High[0] - 4 * TickSize, Brushes.DarkRed, Brushes.DarkRed, 1);
                }
            }

            // Working entries are counted, chased and promoted once per primary bar, before any
            // new entry is requested.
            ManagePendingEntries();

            // The day's P/L is CumProfit less the baseline taken at the day's rollover. Past either
            // daily limit trading stops until the next day.
            double cumProfit = SystemPerformance.AllTrades.TradesPerformance.Currency.CumProfit;
            // Example: baseline 500 and cumulative −600 give a day of −1100, below the default
            // −1000, so entries stop until the next rollover.
            if (cumProfit - Gross_Profit < Daily_Max_Loss || cumProfit - Gross_Profit > Daily_Max_Profit)
                OkToTrade = false;
            // A bar whose time of day is earlier than the previous bar's starts a new day, e.g.
            // 15:59 then 06:31. This runs after the limit check, so a stop set on the rollover bar
            // is lifted and the baseline moves to the current cumulative profit.
            if (Times[0][0].TimeOfDay < Times[0][1].TimeOfDay)
            {
                OkToTrade = true;
                Gross_Profit = cumProfit;
            }

            // inSession gates every entry path; both ends of the window are inclusive.
            bool inSession = OkToTrade && Times[0][0].TimeOfDay >= Start.TimeOfDay && Times[0][0].TimeOfDay <= End.TimeOfDay;

            #region DotFlip_S3
            if (EnableDotFlipS3)
            {
                // The gap bounds are normalised so min never exceeds max. Example: Min 5 and Max 3
                // give a range of 3 to 3; Min 0 and Max 12 check gaps 0 through 12.
                int minGap = Math.Max(0, Math.Min(S3MinGapBars, S3MaxGapBars));
                int maxGap = Math.Max(minGap, S3MaxGapBars);
                int s3Wait = EffectiveWaitBars();

                // The S3 pullback fires at most once per signal bar: s3BullFired stays set until
                // ArmBullFromSignalBarsAgo sees a newer signal bar. The search accepts an opposite
                // dot at any gap in the range before today's dot.
                if (s3BullWaiting && !s3BullFired)
                {
                    // Inside the window counted from the S3 arm bar; past it the S3 wait just
                    // ends.
                    if (CurrentBar - s3BullArmBar <= s3Wait)
                    {
                        bool flipSeen = false;
                        for (int gap = minGap; gap <= maxGap; gap++)
                        {
                            if (S3_BullFlipWithGap(gap)) { flipSeen = true; break; }
                        }
                        // With the trend-strength filter on, LongFiltersOK also checks
                        // canTradeLong, so the trend gate is required either way.
                        if (flipSeen && (UseTSFilter ? LongFiltersOK() : canTradeLong) && inSession)
                        {
                            s3BullFired = true;
                            s3BullWaiting = false;
                            // The S3 path requests the entry and draws it, and sets no isWaiting
                            // flags. The breakout path below can still confirm the same divergence.
                            RequestBuyEntry(Close[0] + 0 * TickSize);
                            DoBullEntryActions();
                        }
                    }
                    else
                    {
                        s3BullWaiting = false;
                    }
                }

                // Bear mirror of the S3 block, with the bear flip search and ShortFiltersOK.
                if (s3BearWaiting && !s3BearFired)
                {
                    if (CurrentBar - s3BearArmBar <= s3Wait)
                    {
                        bool flipSeen = false;
                        for (int gap = minGap; gap <= maxGap; gap++)
                        {
                            if (S3_BearFlipWithGap(gap)) { flipSeen = true; break; }
                        }
                        if (flipSeen && (UseTSFilter ? ShortFiltersOK() : canTradeShort) && inSession)
                        {
                            s3BearFired = true;
                            s3BearWaiting = false;
                            RequestSellEntry(Close[0] + 0 * TickSize);
                            DoBearEntryActions();
                        }
                    }
                    else
                    {
                        s3BearWaiting = false;
                    }
                }
            }
            #endregion

            // Message and bar colors follow the trend gate; after the first flip one of the two
            // flags is true, so one set applies on each bar.
            if (canTradeLong)
            {
                Draw.TextFixed(this, "wave", PadTop(12) + "03: Bullish Pressure Leading the Move\n",
                    NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.DeepSkyBlue, new SimpleFont("Arial", UiFontSize),
                    Brushes.Transparent, Brushes.Transparent, 0);
                BarBrush = Brushes.Lime;
                CandleOutlineBrush = Brushes.DarkGreen;
            }
            if (canTradeShort)
            {
                Draw.TextFixed(this, "wave", PadTop(12) + "03: Bearish Pressure Dominant\n",
                    NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.DeepPink, new SimpleFont("Arial", UiFontSize),
                    Brushes.Transparent, Brushes.Transparent, 0);
                BarBrush = Brushes.Crimson;
                CandleOutlineBrush = Brushes.DarkRed;
            }

            #region Divergence_Scan
            // Lags run from the mode's start to its lookback. The first lag with any bull or bear
            // signal is armed and handled and the loop then stops, so only the nearest qualifying
            // lag counts on a bar. When one lag has both, the bull side is handled and the bear
            // side is not.
            int divStart = GetDivergenceStartByMode();
            int divEnd = GetDivergenceLookbackByMode();
            for (int lag = divStart; lag <= divEnd; lag++)
            {
                // Each drawer also plays the alert and rewrites the shared signal message.
                if (BullDivAt(lag)) DrawBullDivLinesAt(lag);
                if (BearDivAt(lag)) DrawBearDivLinesAt(lag);
                if (BullDivAt300(lag)) DrawBullDivLinesAt300(lag);
                if (BearDivAt300(lag)) DrawBearDivLinesAt300(lag);
                if (BullDivAt400(lag)) DrawBullDivLinesAt400(lag);
                if (BearDivAt400(lag)) DrawBearDivLinesAt400(lag);
                if (BullDivAt500(lag)) DrawBullDivLinesAt500(lag);
                if (BearDivAt500(lag)) DrawBearDivLinesAt500(lag);

                // anyBull reruns the same tests as the draw calls above, over all four series.
                bool anyBull = BullDivAt(lag) || BullDivAt300(lag) || BullDivAt400(lag) || BullDivAt500(lag);
                bool anyBear = BearDivAt(lag) || BearDivAt300(lag) || BearDivAt400(lag) || BearDivAt500(lag);

                // lastBullDivSeenBar feeds BullDivStillActive whether or not arming succeeds.
                if (anyBull) lastBullDivSeenBar = CurrentBar;
                if (anyBear) lastBearDivSeenBar = CurrentBar;

                if (anyBull)
                {
                    // A refused arm, because that signal bar was already armed, ends the scan for
                    // this bar, so the waiting checks below are skipped too.
                    if (!ArmBullFromSignalBarsAgo(lag))
                        break;

                    lastBullSignalBarChecked = CurrentBar;
                    // Same-bar confirmation: arming and entry happen on one bar when a fresh
                    // validation already exists and the close is at or above SS35.
                    if (EnableDotCrossStrategy && BullConfirmNow() && IsBullSROkay() && inSession && Close[0] >= AuSuperSmootherFilter35.SuperSmoother[0])
                    {
                        // Confirming clears both waits, so neither side can fire later from this
                        // arm.
                        isWaitingBull = false;
                        isWaitingBear = false;
                        if (UseLimitPullbackEntry)
                        {
                            double limitBull = LongLimitPrice();
                            Draw.Text(this, $"BullLimit_{CurrentBar}", $"LIMIT @ {limitBull:0.00}", 0, limitBull + 3 * TickSize, Brushes.Lime);
                        }
                        DrawScopeIfNeeded(true);
                        Draw.TextFixed(this, "RnS", PadTop(14) + "✅ Bull Entry Confirmed — Buy Now!",
                            NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Green, new SimpleFont("Arial", UiFontSize),
                            Brushes.Transparent, Brushes.Transparent, 0);
                        RequestBuyEntry(Close[0] + 0 * TickSize);
                        PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");

                        Draw.Text(this, $"{CurrentBars[0]} Text_211221281509", "               Target", 0, Close[0] + Convert.ToInt32(StopLoss * StopLoss_To_Profit_Target_Ratio + 2) * TickSize, Brushes.Blue);
                        Draw.Line(this, $"{CurrentBars[0]} Line_211221281509", false, 0, Close[0] + Convert.ToInt32(StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, -14, Close[0] + Convert.ToInt32(StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, Brushes.Red, DashStyleHelper.Dash, 4);
                        Draw.Line(this, $"{CurrentBars[0]} Line_211331281509", false, 0, Close[0] + Convert.ToInt32(StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, -14, Close[0] + Convert.ToInt32(StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, Brushes.White, DashStyleHelper.DashDot, 2);
                        Draw.Text(this, $"{CurrentBars[0]} Text_211441281509", SigBuyLmt, 0, Low[0] - 14 * TickSize, Brushes.Yellow);
                        Draw.Line(this, $"{CurrentBars[0]} Line_22242441281509", false, 4, Close[0] - StopLoss * TickSize, -4, Close[0] - StopLoss * TickSize, Brushes.Yellow, DashStyleHelper.Dash, 4);
                        Draw.Line(this, $"{CurrentBars[0]} Line_22092423421281509", false, 4, Close[0] - StopLoss * TickSize, -4, Close[0] - StopLoss * TickSize, Brushes.Red, DashStyleHelper.DashDot, 2);
                        // This return ends OnBarUpdate early. The validation-as-entry block and the
                        // exit alerts do not run on this bar, so the prevCanLong/prevCanShort
                        // update at the bottom is done here.
                        prevCanLong = canTradeLong; prevCanShort = canTradeShort;
                        return;
                    }

                    // Armed but unconfirmed: the message reports the signal and the scan ends;
                    // later bars try to confirm in the waiting block.
                    Draw.TextFixed(this, "RnS", PadTop(14) + "Bull Surge Forming — Buyers Stepping In Strong!",
                        NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.LightBlue, new SimpleFont("Arial", UiFontSize),
                        Brushes.Transparent, Brushes.Transparent, 0);
                    break;
                }

                // Bear counterpart of the arming block, reached only when no bull signal exists at
                // this lag.
                if (anyBear)
                {
                    if (!ArmBearFromSignalBarsAgo(lag))
                        break;

                    lastBearSignalBarChecked = CurrentBar;
                    if (EnableDotCrossStrategy && BearConfirmNow() && IsBearSROkay() && inSession && Close[0] <= AuSuperSmootherFilter35.SuperSmoother[0])
                    {
                        isWaitingBear = false;
                        isWaitingBull = false;
                        if (UseLimitPullbackEntry)
                        {
                            double limitBear = ShortLimitPrice();
                            Draw.Text(this, $"BearLimit_{CurrentBar}", $"LIMIT @ {limitBear:0.00}", 0, limitBear - 3 * TickSize, Brushes.DeepPink);
                        }
                        DrawScopeIfNeeded(false);
                        Draw.TextFixed(this, "RnS", PadTop(14) + "✅ Bear Entry Confirmed — Sell Now!",
                            NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Red, new SimpleFont("Arial", UiFontSize),
                            Brushes.Transparent, Brushes.Transparent, 0);
                        RequestSellEntry(Close[0] + 0 * TickSize);
                        PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");

                        Draw.Text(this, $"{CurrentBars[0]} Text_2211235422291509", "               Target", 0, Close[0] + Convert.ToInt32(-StopLoss * StopLoss_To_Profit_Target_Ratio - 2) * TickSize, Brushes.Blue);
                        Draw.Line(this, $"{CurrentBars[0]} Line_2222235422291509", false, 0, Close[0] + Convert.ToInt32(-StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, -14, Close[0] + Convert.ToInt32(-StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, Brushes.Green, DashStyleHelper.Dash, 4);
                        Draw.Line(this, $"{CurrentBars[0]} Line_2233235422291509", false, 0, Close[0] + Convert.ToInt32(-StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, -14, Close[0] + Convert.ToInt32(-StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, Brushes.White, DashStyleHelper.DashDot, 2);
                        Draw.Text(this, $"{CurrentBars[0]} Text_2244235422291509", "SELL", 0, High[0] + 14 * TickSize, Brushes.Yellow);
                        Draw.Line(this, $"{CurrentBars[0]} Line_2223424235422291509", false, 4, Close[0] + StopLoss * TickSize, -4, Close[0] + StopLoss * TickSize, Brushes.Yellow, DashStyleHelper.Dash, 4);
                        Draw.Line(this, $"{CurrentBars[0]} Line_20924243235222491509", false, 4, Close[0] + StopLoss * TickSize, -4, Close[0] + StopLoss * TickSize, Brushes.Red, DashStyleHelper.DashDot, 2);
                        prevCanLong = canTradeLong; prevCanShort = canTradeShort;
                        return;
                    }

                    Draw.TextFixed(this, "RnS", PadTop(14) + "Bear Surge Forming — Sellers Stepping In Strong!",
                        NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.LightPink, new SimpleFont("Arial", UiFontSize),
                        Brushes.Transparent, Brushes.Transparent, 0);
                    break;
                }

                // Reached only for lags with no signal. The checks below do not depend on lag, so
                // repeating them for each lag gives the same result and the first pass decides.
                int waitBars = EffectiveWaitBars();

                if (isWaitingBull)
                {
                    int barsSinceDiv = CurrentBar - lastBullDivBar;
                    // This is a second pullback path, keyed to s3BullFiredThisArm, which each new
                    // arm clears, so it fires at most once per arm.
                    if (EnableDotFlipS3 && !s3BullFiredThisArm && barsSinceDiv <= EffectiveWaitBars())
                    {
                        // Adjacent-dot pullback: a bear dot on the last bar and a bull dot now,
                        // once per arm.
                        if ((UseTSFilter ? LongFiltersOK() : canTradeLong) && S3_RedThenGreenDotNow() && inSession)
                        {
                            s3BullFiredThisArm = true;
                            isWaitingBull = false;
                            isWaitingBear = false;
                            RequestBuyEntry(Close[0] + 0 * TickSize);
                            DoBullEntryActions();
                            prevCanLong = canTradeLong; prevCanShort = canTradeShort;
                            return;
                        }
                    }

                    // Later-bar breakout confirmation; the same validation, filter, session and
                    // SS35 checks as the same-bar path.
                    if (EnableDotCrossStrategy && BullConfirmNow() && inSession && Close[0] >= AuSuperSmootherFilter35.SuperSmoother[0])
                    {
                        isWaitingBull = false;
                        isWaitingBear = false;
                        if (UseLimitPullbackEntry)
                        {
                            double limitBull = LongLimitPrice();
                            Draw.Text(this, $"BullLimit_{CurrentBar}", $"LIMIT @ {limitBull:0.00}", 0, limitBull + 3 * TickSize, Brushes.Lime);
                        }
                        DrawScopeIfNeeded(true);
                        Draw.TextFixed(this, "RnS", PadTop(14) + "✅ Bull Entry Confirmed — Buy Now!",
                            NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Green, new SimpleFont("Arial", UiFontSize),
                            Brushes.Transparent, Brushes.Transparent, 0);
                        RequestBuyEntry(Close[0] + 0 * TickSize);
                        PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");

                        Draw.Text(this, $"{CurrentBars[0]} Text_211221281509", "               Target", 0, Close[0] + Convert.ToInt32(StopLoss * StopLoss_To_Profit_Target_Ratio + 2) * TickSize, Brushes.Blue);
                        Draw.Line(this, $"{CurrentBars[0]} Line_211221281509", false, 0, Close[0] + Convert.ToInt32(StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, -14, Close[0] + Convert.ToInt32(StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, Brushes.Red, DashStyleHelper.Dash, 4);
                        Draw.Line(this, $"{CurrentBars[0]} Line_211331281509", false, 0, Close[0] + Convert.ToInt32(StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, -14, Close[0] + Convert.ToInt32(StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, Brushes.White, DashStyleHelper.DashDot, 2);
                        Draw.Text(this, $"{CurrentBars[0]} Text_211441281509", SigBuyLmt, 0, Low[0] - 14 * TickSize, Brushes.Yellow);
                        Draw.Line(this, $"{CurrentBars[0]} Line_22242441281509", false, 4, Close[0] - StopLoss * TickSize, -4, Close[0] - StopLoss * TickSize, Brushes.Yellow, DashStyleHelper.Dash, 4);
                        Draw.Line(this, $"{CurrentBars[0]} Line_22092423421281509", false, 4, Close[0] - StopLoss * TickSize, -4, Close[0] - StopLoss * TickSize, Brushes.Red, DashStyleHelper.DashDot, 2);
                        prevCanLong = canTradeLong; prevCanShort = canTradeShort;
                        return;
                    }

                    // The fade is tested after both entry checks, so the last bar of the window
                    // still gets its chance. Example: armed on bar 500 with MaxWaitBars 12, bar
                    // 512 tries to confirm and then fades.
                    if (barsSinceDiv >= waitBars)
                    {
                        isWaitingBull = false;
                        Draw.TextFixed(this, "RnS", PadTop(14) + "⚠\uFE0F Bull Wave Faded — Awaiting the Next Set...",
                            NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.DeepSkyBlue, new SimpleFont("Arial", UiFontSize),
                            Brushes.Transparent, Brushes.Transparent, 0);
                    }
                }

                // Bear mirror of the waiting block: green-then-red dot pullback, breakout
                // confirmation, then fade.
                if (isWaitingBear)
                {
                    int barsSinceDiv = CurrentBar - lastBearDivBar;
                    if (EnableDotFlipS3 && !s3BearFiredThisArm && barsSinceDiv <= EffectiveWaitBars())
                    {
                        if ((UseTSFilter ? ShortFiltersOK() : canTradeShort) && S3_GreenThenRedDotNow() && inSession)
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

                    if (EnableDotCrossStrategy && BearConfirmNow() && inSession && Close[0] <= AuSuperSmootherFilter35.SuperSmoother[0])
                    {
                        isWaitingBear = false;
                        isWaitingBull = false;
                        if (UseLimitPullbackEntry)
                        {
                            double limitBear = ShortLimitPrice();
                            Draw.Text(this, $"BearLimit_{CurrentBar}", $"LIMIT @ {limitBear:0.00}", 0, limitBear - 3 * TickSize, Brushes.DeepPink);
                        }
                        DrawScopeIfNeeded(false);
                        Draw.TextFixed(this, "RnS", PadTop(14) + "✅ Bear Entry Confirmed — Sell Now!",
                            NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Red, new SimpleFont("Arial", UiFontSize),
                            Brushes.Transparent, Brushes.Transparent, 0);
                        RequestSellEntry(Close[0] + 0 * TickSize);
                        PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");

                        Draw.Text(this, $"{CurrentBars[0]} Text_2211235422291509", "               Target", 0, Close[0] + Convert.ToInt32(-StopLoss * StopLoss_To_Profit_Target_Ratio - 2) * TickSize, Brushes.Blue);
                        Draw.Line(this, $"{CurrentBars[0]} Line_2222235422291509", false, 0, Close[0] + Convert.ToInt32(-StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, -14, Close[0] + Convert.ToInt32(-StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, Brushes.Green, DashStyleHelper.Dash, 4);
                        Draw.Line(this, $"{CurrentBars[0]} Line_2233235422291509", false, 0, Close[0] + Convert.ToInt32(-StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, -14, Close[0] + Convert.ToInt32(-StopLoss * StopLoss_To_Profit_Target_Ratio) * TickSize, Brushes.White, DashStyleHelper.DashDot, 2);
                        Draw.Text(this, $"{CurrentBars[0]} Text_2244235422291509", "SELL", 0, High[0] + 14 * TickSize, Brushes.Yellow);
                        Draw.Line(this, $"{CurrentBars[0]} Line_2223424235422291509", false, 4, Close[0] + StopLoss * TickSize, -4, Close[0] + StopLoss * TickSize, Brushes.Yellow, DashStyleHelper.Dash, 4);
                        Draw.Line(this, $"{CurrentBars[0]} Line_20924243235222491509", false, 4, Close[0] + StopLoss * TickSize, -4, Close[0] + StopLoss * TickSize, Brushes.Red, DashStyleHelper.DashDot, 2);
                        prevCanLong = canTradeLong; prevCanShort = canTradeShort;
                        return;
                    }

                    if (barsSinceDiv >= waitBars)
                    {
                        isWaitingBear = false;
                        Draw.TextFixed(this, "RnS", PadTop(14) + "⚠\uFE0F Bear Wave Faded — Awaiting the Next Set...",
                            NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.DeepPink, new SimpleFont("Arial", UiFontSize),
                            Brushes.Transparent, Brushes.Transparent, 0);
                    }
                }
            }
            #endregion

            #region Validation_As_Entry
            // While armed and inside the wait window, a momentum flip (canTradeLong turning on
            // this bar) or a trend-strength cross (bull percent rising to the minimum) can itself
            // become the entry, as the option flags choose.
            if (EnableValidationAsEntry)
            {
                bool bullWaiting = isWaitingBull;
                bool bullInWindow = WithinWaitWindow(true);
                bool bearInWindow = WithinWaitWindow(false);
                bool momFlipLong = CurrentBar > 1 && !prevCanLong && canTradeLong;
                bool momFlipShort = CurrentBar > 1 && !prevCanShort && canTradeShort;
                // A trend-strength cross needs the filter on, last bar below the minimum and this
                // bar at or above it; e.g. 60 then 80 with a minimum of 80.
                bool tsCrossLong = UseTSFilter && _prevBullPct < MinBullPctForLong && !(_bullPct < MinBullPctForLong);
                bool tsCrossShort = UseTSFilter && _prevBearPct < MinBearPctForShort && !(_bearPct < MinBearPctForShort);

                if (bullWaiting && bullInWindow)
                {
                    if ((UseValAsEntry_Opt1_CanTradeOnly || UseValAsEntry_Opt3_Both_LastLegWins) && momFlipLong) bullLegA_MomentumValidated = true;
                    if ((UseValAsEntry_Opt2_TrendStrengthOnly || UseValAsEntry_Opt3_Both_LastLegWins) && tsCrossLong) bullLegB_TsValidated = true;

                    bool fireLong;
                    // Option 3 fires on whichever leg arrives second, using the leg stored from an
                    // earlier bar. Both legs on the same bar also fire.
                    if (UseValAsEntry_Opt3_Both_LastLegWins)
                        fireLong = (momFlipLong && bullLegB_TsValidated) || (tsCrossLong && bullLegA_MomentumValidated);
                    else
                        fireLong = (UseValAsEntry_Opt1_CanTradeOnly && momFlipLong) || (UseValAsEntry_Opt2_TrendStrengthOnly && tsCrossLong);

                    // Even when a leg fires, the validation mode's gate, the session and the SS35
                    // side must all hold on this bar.
                    if (fireLong && ValidationGateLongSatisfiedNow() && inSession && Close[0] >= AuSuperSmootherFilter35.SuperSmoother[0])
                    {
                        RequestBuyEntry(Close[0] + 0 * TickSize);
                        DoBullEntryActions();
                        // Firing ends the wait and resets the legs, so one arm gives at most one
                        // validation entry.
                        isWaitingBull = false;
                        bullLegA_MomentumValidated = bullLegB_TsValidated = false;
                        bullValSeedBar = -1;
                    }
                }

                // Bear mirror of the validation-as-entry block.
                if (isWaitingBear && bearInWindow)
                {
                    if ((UseValAsEntry_Opt1_CanTradeOnly || UseValAsEntry_Opt3_Both_LastLegWins) && momFlipShort) bearLegA_MomentumValidated = true;
                    if ((UseValAsEntry_Opt2_TrendStrengthOnly || UseValAsEntry_Opt3_Both_LastLegWins) && tsCrossShort) bearLegB_TsValidated = true;

                    bool fireShort;
                    if (UseValAsEntry_Opt3_Both_LastLegWins)
                        fireShort = (momFlipShort && bearLegB_TsValidated) || (tsCrossShort && bearLegA_MomentumValidated);
                    else
                        fireShort = (UseValAsEntry_Opt1_CanTradeOnly && momFlipShort) || (UseValAsEntry_Opt2_TrendStrengthOnly && tsCrossShort);

                    if (fireShort && ValidationGateShortSatisfiedNow() && inSession && Close[0] <= AuSuperSmootherFilter35.SuperSmoother[0])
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

            #region Exit_Alerts
            // Exits when the opposite trend-strength percent rises through ExitThreshold: last bar
            // below it, this bar at or above. Example: bear 60 then 80 with threshold 80 closes a
            // long. _lastExitLongBar starts at int.MinValue, and adding a cooldown of 0 to 100
            // stays far below any bar, so the first exit is not delayed.
            if (EnableExitAlerts && CurrentBar > 0)
            {
                if (_prevBearPct < ExitThreshold && !(_bearPct < ExitThreshold)
                    && CurrentBar >= _lastExitLongBar + ExitCooldownBars
                    && Position.MarketPosition == MarketPosition.Long && AutoExit)
                {
                    Draw.TextFixed(this, "RnS", PadTop(14) + "04: Exit Longs",
                        NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize),
                        Brushes.Transparent, Brushes.Transparent, 0);
                    PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
                    _lastExitLongBar = CurrentBar;
                    // An empty from-entry name applies the exit to the position rather than to one
                    // named entry.
                    ExitLong(Contract, "", "");
                }

                if (_prevBullPct < ExitThreshold && !(_bullPct < ExitThreshold)
                    && CurrentBar >= _lastExitShortBar + ExitCooldownBars
                    && Position.MarketPosition == MarketPosition.Short && AutoExit)
                {
                    Draw.TextFixed(this, "RnS", PadTop(14) + "04: Exit Shorts",
                        NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, Brushes.Yellow, new SimpleFont("Arial", UiFontSize),
                        Brushes.Transparent, Brushes.Transparent, 0);
                    PlaySound(@"C:\Program Files\NinjaTrader 8\sounds\12-Gauge-Pump-Action-Shotgun-Close-Gunshot-A-www.fesliyanstudios.com.wav");
                    _lastExitShortBar = CurrentBar;
                    ExitShort(Contract, "", "");
                }
            }
            #endregion

            // Saved last so the next bar's flip and momentum tests compare with this bar; every
            // early return after the scan saves them too.
            prevCanLong = canTradeLong;
            prevCanShort = canTradeShort;
        }

        #region Series_And_Gate_Fields
        /// <summary>
        /// Series indices of the three volume series added in Configure.
        /// </summary>
        private const int volBip300 = 2;
        private const int volBip400 = 3;
        private const int volBip500 = 4;

        private NinjaTrader.NinjaScript.Indicators.LinReg[] lrByBip;
        private int[] lrActivePeriodByBip;

        private bool inTradeBull = false;
        private bool inTradeBear = false;

        /// <summary>
        /// Last bar's trend gate flags, read by the scope flips and the momentum-flip validation.
        /// </summary>
        private bool prevCanLong = false;
        private bool prevCanShort = false;

        /// <summary>
        /// True only on the bar the trend gate changes side; reset every bar.
        /// </summary>
        private bool bullScopeFlip = false;
        private bool bearScopeFlip = false;

        /// <summary>
        /// Bars since the last scope flip; starts high so no flip is seen as recent.
        /// </summary>
        private int _sinceFlip = 9999;
        private double volatility = 0;
        /// <summary>
        /// choppiness is the median volume series' choppiness index, written by the mode update and
        /// read by the anticipation checks, CleanTape, the entry scores and auto-tuning; it starts
        /// at 0.
        /// </summary>
        private double choppiness = 0;
        private double slope14 = 0;
        private bool marketFrozen = false;
        #endregion

        #endregion

        #region Chart_Fields

        #region Gauge_And_Latch_Fields
        #region Gauge_Fields
        /// <summary>
        /// Fixed tag, so each bar's gauge replaces the last.
        /// </summary>
        private const string _scanTag = "TS_GAUGE_TOPRIGHT";
        private NinjaTrader.Gui.Tools.SimpleFont _scanFont;
        /// <summary>
        /// Trend-strength percents (multiples of 20) for this bar and the last.
        /// </summary>
        private int _bullPct = 0;
        private int _bearPct = 0;
        private int _prevBullPct = 0;
        private int _prevBearPct = 0;
        private int _scanPct = 0;
        private int _scanDir = 0;
        private bool tlsBullWaiting = false;
        private bool tlsBearWaiting = false;

        private bool tlsBullLatchedTrend = false;
        private bool tlsBullLatchedTS = false;
        private bool tlsBearLatchedTrend = false;
        private bool tlsBearLatchedTS = false;

        public bool EnableTwinLatchTLS = false;

        #endregion
        #endregion

        public bool ConfirmOnlyOnFlipBar = false;

        public bool AllowPrevCrossDotNow = false;

        public bool EnableOppositeDotAssist = false;
        #endregion

        #region Indicator_Fields
        private Indicators.AuSuperSmootherFilter AuSuperSmootherFilter9, AuSuperSmootherFilter35;

        private Indicators.Stochastics Stochastics1, Stochastics2, Stochastics3;
        private Indicators.Stochastics Stochastics300_1, Stochastics300_2, Stochastics300_3;
        private Indicators.Stochastics Stochastics400_1, Stochastics400_2, Stochastics400_3;
        private Indicators.Stochastics Stochastics500_1, Stochastics500_2, Stochastics500_3;

        private Indicators.RSI rsiIndicator300;
        private Indicators.MACD macdIndicator300;
        private Indicators.RSI rsiIndicator400;
        private Indicators.MACD macdIndicator400;
        private Indicators.RSI rsiIndicator500;
        private Indicators.MACD macdIndicator500;

        /// <summary>
        /// Set by arming and cleared by confirmation, fade or validation entry; the breakout and
        /// adjacent-dot paths run only while set.
        /// </summary>
        private bool isWaitingBull = false;
        private bool isWaitingBear = false;


        /// <summary>
        /// Font size for all chart text, including the gauge font built in DataLoaded.
        /// </summary>
        [NinjaScriptProperty]
        [Range(8, 24)]
        [Display(Name = "Chart UI Font Size", GroupName = "Parameters", Order = 100)]
        public int UiFontSize { get; set; } = 13;    // Chart UI text size (SimpleFont)
        #endregion

        #region Wait_Window
        [NinjaScriptProperty]
        [Range(0, 20)]
        [Display(Name = "MaxWaitBars", GroupName = "01 • Wait Window", Order = 106, Description = "Bars allowed to wait after a divergence for a confirmation.")]
        public int MaxWaitBars { get; set; } = 12;

        /// <summary>
        /// Clamps to 0 or more; the property range already limits it to 0 through 20.
        /// </summary>
        private int EffectiveWaitBars()
        {
            return Math.Max(0, MaxWaitBars);
        }
        #endregion

        private enum TrendPhase { Flat, UpBreakout, UpTrend, DownBreakout, DownTrend }

        #endregion

        #region DrametroBotOptimizer

        #region Entry_Score_Threshold
        /// <summary>
        /// Base value that DynLongThreshold and DynShortThreshold adjust.
        /// </summary>
        public double EntryScoreThreshold = 2.20;
        #endregion

        #region Daily_PnL_And_Gate_Fields
        /// <summary>
        /// Gross_Profit holds cumulative profit at the last day rollover, the baseline for the
        /// daily limits; OkToTrade is cleared past either limit and restored on rollover.
        /// </summary>
        private double Gross_Profit;
        private double Net_Profit;
        private bool OkToTrade;
        private int GO;

        private System.Windows.Controls.Grid uiGrid;
        private System.Windows.Controls.ComboBox modeSelector;
        private System.Windows.Controls.CheckBox autoExitToggle;

        /// <summary>
        /// Written every bar by UpdateAutoTrendGate and read by every entry path.
        /// </summary>
        private bool canTradeLong = false;
        private bool canTradeShort = false;

        /// <summary>
        /// The int.MinValue start lets the first exit on each side through the cooldown.
        /// </summary>
        private int _lastExitLongBar = int.MinValue;
        private int _lastExitShortBar = int.MinValue;

        #endregion

        #region AutoPilot_Filters

        #region AutoPilot_Fields
        private double[] trendEmaByBip;
        private ADX adx1m;
        private EMA ema1m50;
        private EMA ema1m200;

        private double _emaNormGate = 0.0;

        #region Risk_Parameters
        public double StopAtrX = 0.9;
        public double TargetR = 1.2;
        public double BreakEvenAtR = 0.6;
        public double TrailAtrX = 0.6;
        #endregion

        #endregion

        #region OW_field
        /// <summary>
        /// Indicators for the wave and micro trends and the compression and alignment checks, all
        /// built in DataLoaded.
        /// </summary>
        private LinReg lrWaveInd;
        private LinReg lrMicroInd;
        private ATR atr14;
        private ATR atr3;
        private EMA ema55;
        private ADX adx;

        /// <summary>
        /// Last confirmed pivot levels, written only by UpdateSwings; they hold 0 until the first
        /// pivot.
        /// </summary>
        private double lastSwingHigh, lastSwingLow;
        private int consecUp = 0, consecDn = 0;

        private int _trendDir;
        private int _trendBars;

        private int _upOkCnt = 0, _dnOkCnt = 0;
        private int _owTrend = 0;     // -1/0/1
        private int _owPersistOk = 0; // consecutive side confirmations

        /// <summary>
        /// Pivot length of one bar each side; OW_RANGE_LOOK is also the minimum support and
        /// resistance search depth; the rest are CleanTape limits and the auto-tune ATR ratio.
        /// </summary>
        private const int OW_PIV_LEN = 1;
        private const int OW_RANGE_LOOK = 20;
        private const double OW_OVERLAP_MAX = 0.55;
        private const double OW_ATR_RATIO = 0.7;
        private const int OW_ADX_MIN = 16;

        private bool suppressAnchors = false;

        private bool isWaitingBullFlip;
        private bool isWaitingBearFlip;
        /// <summary>
        /// S3 state per side: Waiting while the S3 window is open, Fired once it has entered,
        /// FiredThisArm for the adjacent-dot path inside the waiting block.
        /// </summary>
        private bool s3BullFiredThisArm;
        private bool s3BearFiredThisArm;
        private bool s3BullWaiting;
        private bool s3BearWaiting;
        private bool s3BullFired;
        private bool s3BearFired;
        #endregion

        #endregion

        #region Trend_STATE_variables_fields
        #region dot&cross_flags_fields
        private double _waitEma = -1.0;
        private int _lastBullAlignBar = -100000;
        private int _lastBearAlignBar = -100000;
        #endregion

        #region order_brackets_separation_fields
        /// <summary>
        /// Per-side chase state: the bar of the last price change, allowing one change per bar, and
        /// the first requested price the chase may not pass; NaN when no order is tracked.
        /// </summary>
        private int lastChangeBarBuy = -1;
        private int lastChangeBarSell = -1;
        private double lastRequestedBuyPrice = double.NaN;
        private double lastRequestedSellPrice = double.NaN;
        private double buySignalRefPrice = double.NaN;
        private double sellSignalRefPrice = double.NaN;
        #endregion

        /// <summary>
        /// Last bar a scope was drawn on each side.
        /// </summary>
        private int _lastScopeBullBar = -1;
        private int _lastScopeBearBar = -1;

        #region Arming_Fields

        private int tlsBullArmBar = -1;
        private int tlsBearArmBar = -1;

        /// <summary>
        /// lastBullDivBar is the bar a signal was armed on and anchors every wait window;
        /// bullArmAbsBar is the signal bar itself, which must increase for a new arm.
        /// </summary>
        private int lastBullDivBar = -1;
        private int lastBearDivBar = -1;
        private int lastBullSignalBarChecked = -1;
        private int lastBearSignalBarChecked = -1;

        private int bullArmAbsBar = -1;
        private int bearArmAbsBar = -1;
        #endregion

        #region AutoMode_State_fields
        /// <summary>
        /// Mode used by the gate and scan tables; Sport until the first mode update.
        /// </summary>
        private TradingBotOptimizerMode autopilotSelectedMode = TradingBotOptimizerMode.Sport;
        private int lrActivePeriod = -1;
        private string modeTextTag = "AutoModeDisplay";
        /// <summary>
        /// Bar on which a signal was last seen per side, for the still-active checks.
        /// </summary>
        private int lastBullDivSeenBar = -1;
        private int lastBearDivSeenBar = -1;
        private int lastBullResetBar = -1;
        private int lastBearResetBar = -1;
        private int _lastFlipBar = -1000;
        private int _lastFlipBar2 = -1000;
        private int _lastBOBarUp = -1000;
        private int _lastBOBarDn = -1000;
        private int _lastPBBarUp = -1000;
        private int _lastPBBarDn = -1000;
        #endregion
        #endregion

        #region Arm_Bars

     #region Validation_Strategies_fields
        private int bullArmFlipBar = -1;
        private int bearArmFlipBar = -1;

        /// <summary>
        /// Bar the S3 wait opened and the signal bar that opened it; a newer signal bar is needed
        /// to reopen.
        /// </summary>
        private int s3BullArmBar = -1;
        private int s3BearArmBar = -1;

        private int s3BullDivAbs = -1;
        private int s3BearDivAbs = -1;
        private int bullValSeedBar = -1;
        private int bearValSeedBar = -1;
        #endregion
        #endregion
#region Auto_Mode_And_Zones
        #region AutoMode_RegimeSwitcher

        #region AutoMode_Median

        /// <summary>
        /// Delegates to the median-based selector below.
        /// </summary>
        private void UpdateAutoTradingBotOptimizerMode()
        {
            UpdateAutoTradingBotOptimizerMode_AllVolumes_Median();

        } // end  UpdateAutoTradingBotOptimizerMode

        /// <summary>
        /// Scores each volume series with at least 35 bars on choppiness, volatility expansion,
        /// regression slope, RSI and MACD, then sets the autopilot mode from the median score.
        /// Series not ready are skipped, and if none is ready nothing changes.
        /// </summary>
        private void UpdateAutoTradingBotOptimizerMode_AllVolumes_Median()
        {
            var bips = new[] { volBip300, volBip400, volBip500 };
            var scores = new int[3];
            var flats = new bool[3];
            var bipsUsed = new int[3];
            var vols = new double[3];
            var slopes = new double[3];
            var chops = new double[3];
            var usedCount = 0;

            for (int k = 0; k < bips.Length; k++)
            {
                int bip = bips[k];
                if (bip >= BarsArray.Length || CurrentBars[bip] < 35) continue;

                var stdDev = StdDev(Closes[bip], 34)[0];
                var slope = LinRegSlope(Closes[bip], 14)[0];
                var rsi = (bip == volBip400) ? rsiIndicator400[0] : (bip == volBip500) ? rsiIndicator500[0] : rsiIndicator300[0];
                var macdDiff = (bip == volBip400) ? macdIndicator400.Diff[0] : (bip == volBip500) ? macdIndicator500.Diff[0] : macdIndicator300.Diff[0];

                #region Choppiness_And_Score
                // Choppiness index over 14 bars: 100 × log10(sum of true ranges ÷ high-low span) ÷
                // log10(14). Example: true ranges summing to 28 over a span of 4 give log10(7) ÷
                // log10(14) ≈ 0.74, so 74. The span is floored to avoid dividing by zero.
                double sumTR = 0, hi = Highs[bip][0], lo = Lows[bip][0];
                for (int i = 0; i < 14; i++)
                {
                    double tr = Math.Max(Highs[bip][i] - Lows[bip][i], Math.Max(Math.Abs(Highs[bip][i] - Closes[bip][i + 1]), Math.Abs(Lows[bip][i] - Closes[bip][i + 1])));
                    sumTR += tr;
                    if (Highs[bip][i] > hi) hi = Highs[bip][i];
                    if (Lows[bip][i] < lo) lo = Lows[bip][i];
                }
                double chop = 100.0 * Math.Log10(sumTR / Math.Max(0.0001, hi - lo)) / Math.Log10(14.0);
                // A series counts as flat when its last three closes sit within one tick and its
                // latest bar has under 10 volume.
                bool flat = Math.Abs(Closes[bip][0] - Closes[bip][1]) < TickSize && Math.Abs(Closes[bip][1] - Closes[bip][2]) < TickSize && Volumes[bip][0] < 10;

                // Scores run from −8 to +9: choppiness ±2, +1 when StdDev is over 1.15 times its
                // 20-bar average, slope ±2, RSI from −2 to +2 and MACD diff from −2 to +2.
                int score = 0;
                if (chop < 45.0) score += 2; else if (chop > 65.0) score -= 2;
                double avgStdDev = SMA(StdDev(Closes[bip], 34), 20)[0];
                if (stdDev > 1.15 * avgStdDev) score += 1;
                if (slope > 0.02) score += 2; else if (slope < -0.015) score -= 2;
                if (rsi >= 60) score += 2; else if (rsi >= 50 && rsi < 60) score += 1; else if (rsi <= 40) score -= 2; else if (rsi < 50) score -= 1;
                if (macdDiff >= 0.1) score += 2; else if (macdDiff >= 0.02) score += 1; else if (macdDiff <= -0.1) score -= 2; else if (macdDiff < -0.02) score -= 1;
                #endregion

                scores[usedCount] = score;
                flats[usedCount] = flat;
                bipsUsed[usedCount] = bip;
                vols[usedCount] = stdDev;
                slopes[usedCount] = slope;
                chops[usedCount] = chop;
                usedCount++;
            } // end for bips


            if (usedCount == 0) return;

            bool allFlat = true;
            for (int k = 0; k < usedCount; k++) allFlat = allFlat && flats[k];
            // When every ready series is flat the mode drops to Eco, and the snapshot values keep
            // last bar's.
            if (allFlat)
            {
                autopilotSelectedMode = TradingBotOptimizerMode.Eco;

            }
            else
            {
                // Median of per-BIP scores (robust to one BIP going off)
                var sorted = new int[usedCount];
                Array.Copy(scores, sorted, usedCount);
                Array.Sort(sorted, 0, usedCount);
                // With three scores the median is the middle one; with two, usedCount/2 = 1 takes
                // the higher. Example: scores 7, 2, 4 → sorted 2, 4, 7 → 4 → Sport.
                int medianScore = sorted[usedCount / 2];
                // Thresholds: 6 or more gives Track, 3 to 5 Sport, 1 or 2 Comfort, 0 or less Eco.
                if (medianScore >= 6) autopilotSelectedMode = TradingBotOptimizerMode.Track;
                else if (medianScore >= 3) autopilotSelectedMode = TradingBotOptimizerMode.Sport;
                else if (medianScore >= 1) autopilotSelectedMode = TradingBotOptimizerMode.Comfort;
                else autopilotSelectedMode = TradingBotOptimizerMode.Eco;

                  // Snapshot display values from the BIP whose score matched the median
                int medianIdx = -1;
                // medianIdx is always found, because medianScore was copied from scores.
                for (int k = 0; k < usedCount; k++) { if (scores[k] == medianScore) { medianIdx = k; break; } }
                // The snapshot comes from the first series whose score equals the median and feeds
                // choppiness and the bias used by the thresholds and gates.
                volatility = vols[medianIdx];
                slope14 = slopes[medianIdx];
                choppiness = chops[medianIdx];
                _mRsi = (bipsUsed[medianIdx] == volBip400) ? rsiIndicator400[0] : (bipsUsed[medianIdx] == volBip500) ? rsiIndicator500[0] : rsiIndicator300[0];
                _mMacd = (bipsUsed[medianIdx] == volBip400) ? macdIndicator400.Diff[0] : (bipsUsed[medianIdx] == volBip500) ? macdIndicator500.Diff[0] : macdIndicator300.Diff[0];
                _mSlope = slope14;
                _mChop = choppiness;

                // Bias vote from slope, RSI and MACD
                int votesUp = 0, votesDn = 0;
                // Example: slope +0.03, RSI 50, MACD diff −0.05 give one up and one down vote with
                // RSI in the 48 to 52 dead zone, so bias 0.
                if (_mSlope > 0) votesUp++; else if (_mSlope < 0) votesDn++;
                if (_mRsi > 52) votesUp++; else if (_mRsi < 48) votesDn++;
                if (_mMacd > 0) votesUp++; else if (_mMacd < 0) votesDn++;
                _mBias = votesUp > votesDn ? 1 : (votesDn > votesUp ? -1 : 0);
            }

            // A fixed mode overrides whatever the scores chose.
            if (SelectedMode != TradingBotOptimizerMode.Autopilot)
                autopilotSelectedMode = SelectedMode;
        } // end UpdateAutoTradingBotOptimizerMode_AllVolumes_Median

          #endregion

        #endregion

        private double _mRsi = 50.0, _mChop = 50.0;

        #region Support_Resistance
        #region SrZones_and_Markings
        /// <summary>
        /// Looks on the 1-minute series, over up to 100 bars, for the lowest low touched within a
        /// tick by at least three bars that closed above it. It draws a zone from the third-newest
        /// touch to 32 bars ahead and posts the top alert. Resistance, mirrored on the highest
        /// high, is tried only when no support zone is drawn.
        /// </summary>
        private void RunSRDetector()
        {
            if (CurrentBars[1] < 120) return; // Need sufficient BIP1 data

            int searchDepth = Math.Min(100, CurrentBars[1] - 1);
            if (searchDepth < OW_RANGE_LOOK) return; // Not enough data

            bool zonesCreated = false;

            // Support detection
            for (int targetCount = 3; targetCount <= 50; targetCount++)
            {
                // The level and touch count are the same on every pass of targetCount, so only the
                // first pass (3) can succeed; if it fails, later passes fail too.
                int lowestBarIndex = LowestBar(Lows[1], searchDepth + 1);
                double keyLevel = Lows[1][lowestBarIndex];

                int validCount = 0;
                for (int i = 0; i <= searchDepth; i++)
                {
                    if (Math.Abs(Lows[1][i] - keyLevel) <= TickSize && Closes[1][i] > keyLevel)
                    {
                        validCount++;
                        if (validCount == targetCount)
                        {
                            zonesCreated = true;
                            // Converts the 1-minute touch time to primary bars-ago so the zone
                            // starts at that touch on the chart.
                            int labelBarIndex = CurrentBar - BarsArray[0].GetBar(Times[1][i]);
                            Draw.Text(this, $"Sup{targetCount}_{CurrentBar}", "", labelBarIndex, keyLevel - 5 * TickSize, Brushes.LimeGreen);
                            Draw.Rectangle(this, $"SupZone{targetCount}_{CurrentBar}", false, labelBarIndex, keyLevel - 2 * TickSize, -32, keyLevel + 2 * TickSize, Brushes.DarkGreen, Brushes.Transparent, 20);

                            Draw.TextFixed(
                                this, "MainAlert",
                                PadTop(4) + "01: Support Zone Detected \nExpect a Bounce or Buying Pressure Incoming \n",
                                NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, System.Windows.Media.Brushes.DeepSkyBlue, new SimpleFont("Arial", UiFontSize),
                                Brushes.Transparent, Brushes.Transparent, 0);
                            break;
                        }
                    }
                }

                if (zonesCreated) break; // Support found
            }

            // Resistance detection only if no support found
            if (!zonesCreated)
            {
                for (int targetCount = 3; targetCount <= 50; targetCount++)
                {
                    int highestBarIndex = HighestBar(Highs[1], searchDepth + 1);
                    double keyLevel = Highs[1][highestBarIndex];

                    int validCount = 0;
                    for (int i = 0; i <= searchDepth; i++)
                    {
                        if (Math.Abs(Highs[1][i] - keyLevel) <= TickSize && Closes[1][i] < keyLevel)
                        {
                            validCount++;
                            if (validCount == targetCount)
                            {
                                zonesCreated = true;
                                int labelBarIndex = CurrentBar - BarsArray[0].GetBar(Times[1][i]);
                                Draw.Text(this, $"Res{targetCount}_{CurrentBar}", "", labelBarIndex, keyLevel + 5 * TickSize, Brushes.Pink);
                                Draw.Rectangle(this, $"ResZone{targetCount}_{CurrentBar}", false, labelBarIndex, keyLevel + 2 * TickSize, -32, keyLevel - 2 * TickSize, Brushes.DarkRed, Brushes.Transparent, 20);

                                Draw.TextFixed(
                                    this, "MainAlert",
                                    PadTop(4) + "01: Resistance Zone Detected \nExpect a Pullback or Selling Pressure Incoming \n",
                                    NinjaTrader.NinjaScript.DrawingTools.TextPosition.TopLeft, System.Windows.Media.Brushes.DeepPink, new SimpleFont("Arial", UiFontSize),
                                    Brushes.Transparent, Brushes.Transparent, 0);
                                break;
                            }
                        }
                    }
                    if (zonesCreated) break; // Resistance found
                } // end for
            } // end if
        } // end RunSRDetector
        #endregion
        #endregion
        #endregion

        #region Properties
        /// <summary>
        /// Guidance shown in the properties grid; the getter returns fixed text and the setter does
        /// nothing.
        /// </summary>
        [NinjaScriptProperty]
        [Display(Name = "📌 Chart Setup Tip", Order = 0, GroupName = "00 • Strategy Setup Guide")]
        [ReadOnly(true)]
        [Browsable(true)]
        public string ChartSetupTip
        {
            get { return "Use a Volume chart with \nbar value 500–1000 (default: 500)."; }
            set { }
        }

        [Display(Name = "⏳ Wait Window — Guide", Order = 0, GroupName = "01 • Wait Window")]
        [ReadOnly(true)]
        [Browsable(true)]
        public string WaitWindowTip
        {
            get { return "How many candles to wait after a signal.\n0 = no wait. If no confirmation by then,\n skip the trade."; }
            set { }
        }

        /// <summary>
        /// Shows only the name in the chart label, without parameter values.
        /// </summary>
        public override string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// Autopilot lets the volume-series scores choose the mode; any other value is used as it
        /// is.
        /// </summary>
        [NinjaScriptProperty]
        [Display(Name = "Trading Mode", Description = "Select your trading strategy mode", Order = 1, GroupName = "Mode Settings")]
        public TradingBotOptimizerMode SelectedMode { get; set; }

        [NinjaScriptProperty]
        [Range(1, int.MaxValue)]
        [Display(Name = "Contract", Order = 15, GroupName = "Parameters")]
        public int Contract { get; set; }

        /// <summary>
        /// Stop distance in ticks for every entry; targets are this times the ratio.
        /// </summary>
        [NinjaScriptProperty]
        [Range(1, int.MaxValue)]
        [Display(Name = "StopLoss", Order = 94, GroupName = "Parameters")]
        public int StopLoss { get; set; }

        [NinjaScriptProperty]
        [Range(0, double.MaxValue)]
        [Display(Name = "StopLoss_To_Profit_Target_Ratio", Order = 95, GroupName = "Parameters")]
        public double StopLoss_To_Profit_Target_Ratio { get; set; }

        [NinjaScriptProperty]
        [NinjaTrader.Gui.PropertyEditor("NinjaTrader.Gui.Tools.TimeEditorKey")]
        [Display(Name = "Start", Order = 96, GroupName = "Parameters")]
        public DateTime Start { get; set; }

        [NinjaScriptProperty]
        [NinjaTrader.Gui.PropertyEditor("NinjaTrader.Gui.Tools.TimeEditorKey")]
        [Display(Name = "End", Order = 97, GroupName = "Parameters")]
        public DateTime End { get; set; }

        /// <summary>
        /// Compared with the day's profit, so a negative value is a loss limit; entries stop once
        /// the day falls below it.
        /// </summary>
        [NinjaScriptProperty]
        [Range(-99999d, double.MaxValue)]
        [Display(Name = "Daily_Max_Loss", Order = 98, GroupName = "Parameters")]
        public double Daily_Max_Loss { get; set; }

        [NinjaScriptProperty]
        [Range(1d, double.MaxValue)]
        [Display(Name = "Daily_Max_Profit", Order = 99, GroupName = "Parameters")]
        public double Daily_Max_Profit { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Enable PullBack (Dot-Flip)", GroupName = "02 • Entry Validation", Order = 4, Description = "Bull: red dot (prev) → green dot (now) after a bull divergence. Bear: green dot (prev) → red dot (now) after a bear divergence. First hit only within MaxWaitBars.")]
        public bool EnableDotFlipS3 { get; set; } = true;

        /// <summary>
        /// 0 lets the opposite dot sit on the bar just before the current dot.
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
        /// Maximum age in bars of a dot-and-cross validation for BullConfirmNow and BearConfirmNow.
        /// </summary>
        [NinjaScriptProperty]
        [Range(0, 20)]
        [Display(Name = "First Candle Max Distance", GroupName = "02 • Entry Validation", Order = 11, Description = "Bars allowed from validation to the first trend candle (your spec is 0..8).")]
        public int FirstCandleMaxDistance { get; set; } = 1;

        /// <summary>
        /// Largest bar gap allowed from the SS9 cross to a later SS35 dot for a validation.
        /// </summary>
        [NinjaScriptProperty]
        [Range(0, 5)]
        [Display(Name = "Dot & Cross Align Window", GroupName = "02 • Entry Validation", Order = 12, Description = "Max bars between Dot and Cross for S1 alignment or S2 slip.")]
        public int AlignWindowBars { get; set; } = 1;

        [NinjaScriptProperty]
        [Display(Name = "Validation Mode", GroupName = "02 • Entry Validation", Order = 15, Description = "Select how each strategy validates: canTrade only, Trend Strength only, or both")]
        public ValidationBotOptimizerMode ValidationBotOptimizerModeSelection { get; set; }

        /// <summary>
        /// Turns on the validation-as-entry block; the three option flags choose which legs can
        /// fire.
        /// </summary>
        [NinjaScriptProperty]
        [Display(Name = "Enable Validation as Entry", GroupName = "02 • Entry Validation", Order = 16, Description = "Allow validation events to act as the entry when strategy is pending")]
        public bool EnableValidationAsEntry { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Option 1 — Use Trend Strength", GroupName = "02 • Entry Validation", Order = 17)]
        public bool UseValAsEntry_Opt2_TrendStrengthOnly { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Option 2 — Use Momentum flip", GroupName = "02 • Entry Validation", Order = 18)]
        public bool UseValAsEntry_Opt1_CanTradeOnly { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Option 3 — Use BOTH, last leg wins", GroupName = "02 • Entry Validation", Order = 19, Description = "When both legs are needed, fire on whichever occurs last")]
        public bool UseValAsEntry_Opt3_Both_LastLegWins { get; set; }

        /// <summary>
        /// Applies the minimum bull and bear percents to confirmations, filters and the
        /// trend-strength leg; when off, that leg counts as met.
        /// </summary>
        [NinjaScriptProperty]
        [Display(Name = "Use TrendStrength Filter", GroupName = "03 • Filters", Order = 0)]
        public bool UseTSFilter { get; set; } = true;

        [NinjaScriptProperty]
        [Range(0, 100)]
        [Display(Name = "Min Bull % for Long", GroupName = "03 • Filters", Order = 1)]
        public int MinBullPctForLong { get; set; } = 80;

        [NinjaScriptProperty]
        [Range(0, 100)]
        [Display(Name = "Min Bear % for Short", GroupName = "03 • Filters", Order = 2)]
        public int MinBearPctForShort { get; set; } = 80;

        [NinjaScriptProperty]
        [Display(Name = "EnableExitAlerts", GroupName = "04 • Exit Strategy", Order = 100)]
        public bool EnableExitAlerts { get; set; } = true;

        /// <summary>
        /// Percent the opposite side must rise through to close a position.
        /// </summary>
        [Range(0, 100)]
        [NinjaScriptProperty]
        [Display(Name = "ExitThreshold", GroupName = "04 • Exit Strategy", Order = 101)]
        public int ExitThreshold { get; set; } = 80;

        [Range(0, 100)]
        [NinjaScriptProperty]
        [Display(Name = "ExitCooldownBars", GroupName = "04 • Exit Strategy", Order = 102)]
        public int ExitCooldownBars { get; set; }

        /// <summary>
        /// Not marked NinjaScriptProperty, so it is not an optimization parameter; SetDefaults sets
        /// it true.
        /// </summary>
        [Display(Name = "Auto exit", Order = 103, GroupName = "04 • Exit Strategy")]
        public bool AutoExit { get; set; }

        /// <summary>
        /// On, cushion, hold and cooldown come from ATR, ADX and choppiness each bar; off, the
        /// three manual values below are used.
        /// </summary>
        [NinjaScriptProperty]
        [Display(Name = "Use Auto Momentum Wave Tuning", GroupName = "05 • Trend Engine", Order = 0, Description = "If ON, the breakout cushion / hold-time / cooldown adapt to volatility & trend strength automatically.")]
        public bool UseAutoOW { get; set; } = true;

        [NinjaScriptProperty]
        [Range(0, 20)]
        [Display(Name = "Breakout cushion (ticks)", GroupName = "05 • Trend Engine", Order = 1, Description = "How far price must break beyond the last swing to count as a real breakout. Higher = stricter.")]
        public int ManualBreakoutCushionTicks { get; set; } = 3;

        [NinjaScriptProperty]
        [Range(1, 10)]
        [Display(Name = "Hold-time after breakout (bars)", GroupName = "05 • Trend Engine", Order = 2, Description = "Bars the breakout condition must persist before flipping the trend. Higher = fewer false flips.")]
        public int ManualHoldBarsAfterBreakout { get; set; } = 1;

        [NinjaScriptProperty]
        [Range(0, 10)]
        [Display(Name = "Cooldown after flip (bars)", GroupName = "05 • Trend Engine", Order = 3, Description = "Minimum bars to wait after a flip before allowing an opposite flip. Higher = less ping-pong.")]
        public int ManualCooldownBarsAfterFlip { get; set; } = 1;

        /// <summary>
        /// On, entries rest at LongLimitPrice or ShortLimitPrice instead of the close.
        /// </summary>
        [NinjaScriptProperty]
        [Display(Name = "UseLimitPullbackEntry", GroupName = "06 • Execution", Order = 0)]
        public bool UseLimitPullbackEntry { get; set; }

        [NinjaScriptProperty]
        [Range(0, 4)]
        [Display(Name = "PullbackTicks", GroupName = "06 • Execution", Order = 1, Description = "Extra ticks beyond SS9/mid for the limit.")]
        public int PullbackTicks { get; set; }

        /// <summary>
        /// Bars a limit entry may work before ManagePendingEntries cancels it; 1 gives a one-bar
        /// life.
        /// </summary>
        [NinjaScriptProperty]
        [Range(1, 20)]
        [Display(Name = "PendingOrderMaxBars", GroupName = "Orders", Order = 100)]
        public int PendingOrderMaxBars { get; set; } = 1;

        /// <summary>
        /// Applied only in realtime, and never beyond the first requested price.
        /// </summary>
        [NinjaScriptProperty]
        [Range(0, 10)]
        [Display(Name = "ChaseTicks", GroupName = "Orders", Order = 101, Description = "Ticks to follow price while order is Working. 0 = no chasing.")]
        public int ChaseTicks { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "PromoteToMarketOnTimeout", GroupName = "Orders", Order = 102, Description = "If true, replace a timed-out limit with a market order.")]
        public bool PromoteToMarketOnTimeout { get; set; } = true;

        [NinjaScriptProperty]
        [Range(0, 50)]
        [Display(Name = "MaxSlippageTicks", GroupName = "Orders", Order = 103, Description = "Max ticks allowed from signal reference to current touch when promoting")]
        public int MaxSlippageTicks { get; set; } = 2;

        [NinjaScriptProperty]
        [Range(0, 10)]
        [Display(Name = "AllowAdverseChaseTicks", GroupName = "Orders", Order = 104, Description = "Max ticks you will worsen price toward market before promotion. 0 = purely passive.")]
        public int AllowAdverseChaseTicks { get; set; }

        /// <summary>
        /// Ticks beyond the touch for a promoted order; 0 prices it at the bid or ask.
        /// </summary>
        [NinjaScriptProperty]
        [Range(0, 100)]
        [Display(Name = "MaxPromotionSlippageTicks", GroupName = "Orders", Order = 105, Description = "Hard cap on slippage when promoting (marketable limit). 0 = use inside price only.")]
        public int MaxPromotionSlippageTicks { get; set; } = 2;
        #endregion
        #endregion
        #endregion
        #endregion
    }
}
#endregion
