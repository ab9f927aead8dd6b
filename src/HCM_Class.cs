using System;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;

namespace HCM6thLib
{
    public partial class HCM : GlobalConstants
    {
        /// <summary>
        /// Critical headway of a permitted left turn, in seconds.
        /// </summary>
        public float CriticalLeftTurnGap = 4.5f;
        /// <summary>
        /// Follow-up headway of a permitted left turn from an exclusive lane, in seconds.
        /// </summary>
        public float FollowUpLeftTurnGap_excl = 2.5f;
        public float LeftTurnEquivalency = 1.05f;
        public float RightTurnEquivalency = 1.18f;
        /// <summary>
        /// Critical merge headway, in seconds.
        /// </summary>
        public float CriticalMergeGap = 3.7f;
        /// <summary>
        /// Service times below this are treated as absent.
        /// </summary>
        public const float smallNbr = 0.001f;

        public int NbrIntersections;
        /// <summary>
        /// Per intersection and movement: 1-8 NEMA (odd left, even through), the right turn of
        /// through t at t + 10; index 0 unused.
        /// </summary>
        public float[,] IntVolumeN, IntSatFlowN, IntStartUpLostTimeN, IntEndUseN, IntParkBusSatFlowAdjN, IntLaneUseFactorN,
            IntPedBikeSatFlowAdjN, IntSpillbackFactorN, IntMidSegCapFactorN, IntPortionOnGreenN;
        public int[,] IntLanesN;
        /// <summary>
        /// "Yes" or "No".
        /// </summary>
        public string[,] IntRightLaneInfluenceN, IntLaneGroupVolumeUseN;
        /// <summary>
        /// Measured lane-group volumes: 1 the shared-left lane, 2 the exclusive lanes, 3 the
        /// shared-right lane.
        /// </summary>
        public float[,,] IntLaneGroupVolumeN;
        /// <summary>
        /// Per intersection and phase (1-8): sequence "Lead" or "Lag"; left-turn mode "Prot.",
        /// "Perm.", "Pr/Pm", "Split" or "--"; 1 for a Dallas display; 1 where the right turn that
        /// runs with this left is protected.
        /// </summary>
        public string[,] PhaseSequenceN, PhaseLeftModeN;
        public int[,] PhaseDallasN, PhaseProtRightN;
        /// <summary>
        /// Per intersection and timer (1-8).
        /// </summary>
        public float[,] TimerStartTime, TimerDuration, TimerIntergreen, TimerPermEffGreen, TimerPermServeTime, TimerPermL1_LT,
            TimerPermEU_LT, TimerProtRTSatFlow, TimerProtRTEffGreen, caseNo;
        public int[,] TimerProtPermWithShared;
        /// <summary>
        /// Column 0 the phase whose left-turn settings apply to the timer; 1 the left, 2 the
        /// through, 3 the right turn that the timer serves.
        /// </summary>
        public int[,,] TimerPhaseAssign;
        /// <summary>
        /// Queue clearance time of the movement in the same column of TimerPhaseAssign.
        /// </summary>
        public float[,,] TimerQueClearTime;
        public float[] CycleLength;
        /// <summary>
        /// Seed proportions, origin by destination, slots 1-4.
        /// </summary>
        public float[,] ODseeds = new float[5, 5];
        /// <summary>
        /// Per segment (s lies between intersections s and s + 1), direction 1 or 2 and junction.
        /// </summary>
        public float[,,,,] ODmatrix;
        public float[,,,] SegOriginVol, SegDestinationVol;

        public HCM(int nbrIntersections, int nbrJunctions)
        {
            int n = nbrIntersections + 1;
            NbrIntersections = nbrIntersections;
            IntVolumeN = new float[n, 19];
            IntSatFlowN = new float[n, 19];
            IntStartUpLostTimeN = new float[n, 19];
            IntEndUseN = new float[n, 19];
            IntParkBusSatFlowAdjN = new float[n, 19];
            IntLaneUseFactorN = new float[n, 19];
            IntPedBikeSatFlowAdjN = new float[n, 19];
            IntSpillbackFactorN = new float[n, 19];
            IntMidSegCapFactorN = new float[n, 19];
            IntPortionOnGreenN = new float[n, 19];
            IntLanesN = new int[n, 19];
            IntRightLaneInfluenceN = new string[n, 19];
            IntLaneGroupVolumeUseN = new string[n, 19];
            IntLaneGroupVolumeN = new float[n, 19, 4];
            PhaseSequenceN = new string[n, 9];
            PhaseLeftModeN = new string[n, 9];
            PhaseDallasN = new int[n, 9];
            PhaseProtRightN = new int[n, 9];
            TimerStartTime = new float[n, 9];
            TimerDuration = new float[n, 9];
            TimerIntergreen = new float[n, 9];
            TimerPermEffGreen = new float[n, 9];
            TimerPermServeTime = new float[n, 9];
            TimerPermL1_LT = new float[n, 9];
            TimerPermEU_LT = new float[n, 9];
            TimerProtRTSatFlow = new float[n, 9];
            TimerProtRTEffGreen = new float[n, 9];
            caseNo = new float[n, 9];
            TimerProtPermWithShared = new int[n, 9];
            TimerPhaseAssign = new int[n, 9, 4];
            TimerQueClearTime = new float[n, 9, 4];
            CycleLength = new float[n];
            ODmatrix = new float[n, 3, nbrJunctions + 1, 5, 5];
            SegOriginVol = new float[n, 3, nbrJunctions + 1, 5];
            SegDestinationVol = new float[n, 3, nbrJunctions + 1, 5];
        }

        /// <summary>
        /// Both values are late-bound objects; vo is the opposing volume in vehicles per hour and
        /// S_LT is overwritten with the permitted left-turn saturation flow.
        /// </summary>
        public void PermittedSatFlow(ref object vo, ref object S_LT)
        {
            // The floor keeps the denominator 1 - exp(-vo*b/3600) above zero; at vo = 0 it would
            // divide by zero.
            if (Operators.ConditionalCompareObjectLess(vo, 0.01, false))
            {
                vo = 0.01;
            }

            var a = CriticalLeftTurnGap;
            var b = FollowUpLeftTurnGap_excl;
            S_LT = Operators.DivideObject(Operators.MultiplyObject(vo, Math.Exp(Conversions.ToDouble(Operators.DivideObject(Operators.MultiplyObject(Operators.NegateObject(vo), a), 3600)))),
                (1.0 - Math.Exp(Conversions.ToDouble(Operators.DivideObject(Operators.MultiplyObject(Operators.NegateObject(vo), b), 3600)))));
            // Very high opposing volumes drive the result toward zero, so it is held at one
            // vehicle per hour.
            if (Operators.ConditionalCompareObjectLess(S_LT, 1.0, false))
            {
                S_LT = 1.0;
            }
        }

        /// <summary>
        /// The through movement that opposes left turn mvmt; 0 for any other movement.
        /// </summary>
        public int getOpposingMvmt(ref object mvmt)
        {
            switch (Conversions.ToInteger(mvmt))
            {
                case 1: return 2;
                case 3: return 4;
                case 5: return 6;
                case 7: return 8;
                default: return 0;
            }
        }

        /// <summary>
        /// The other movement, left or through, of the approach of mvmt; 0 for any other movement.
        /// </summary>
        public int getAdjacentMvmt(ref object mvmt)
        {
            switch (Conversions.ToInteger(mvmt))
            {
                case 1: return 6;
                case 6: return 1;
                case 5: return 2;
                case 2: return 5;
                case 3: return 8;
                case 8: return 3;
                case 7: return 4;
                case 4: return 7;
                default: return 0;
            }
        }

        /// <summary>
        /// The cross-street left turn that runs with right turn lane without conflict; 0 for any
        /// other lane.
        /// </summary>
        public int getComplementaryLeft(ref object lane)
        {
            switch (Conversions.ToInteger(lane))
            {
                case 12: return 3;
                case 14: return 5;
                case 16: return 7;
                case 18: return 1;
                default: return 0;
            }
        }

        /// <summary>
        /// The first timer of intersection I that serves mvmt; 0 when none does.
        /// </summary>
        public int getTimerNo(ref object I, ref object mvmt)
        {
            int i = Conversions.ToInteger(I);
            int m = Conversions.ToInteger(mvmt);
            for (int timer = 1; timer <= 8; timer++)
            {
                for (int c = 1; c <= 3; c++)
                {
                    if (m > 0 & TimerPhaseAssign[i, timer, c] == m)
                    {
                        return timer;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// The column, 1 to 3, of the movement with the longest queue clearance time in the timer;
        /// the first on a tie.
        /// </summary>
        public int getLongerLTTHRT(ref object intNo, ref object timer)
        {
            int i = Conversions.ToInteger(intNo);
            int t = Conversions.ToInteger(timer);
            int longer = 1;
            for (int c = 2; c <= 3; c++)
            {
                if (TimerQueClearTime[i, t, c] > TimerQueClearTime[i, t, longer])
                {
                    longer = c;
                }
            }
            return longer;
        }

        /// <summary>
        /// Green of opposing through timer n; with flag 0 the smaller of that and the green of
        /// timer concurThruTimer, as both must show green. Flag 1 is the Dallas display, which
        /// follows timer n alone.
        /// </summary>
        private float getPermissiveGreen(ref object intNo, ref object concurThruTimer, ref object n, ref object flag)
        {
            int i = Conversions.ToInteger(intNo);
            int p = Conversions.ToInteger(concurThruTimer);
            float g = TimerDuration[i, Conversions.ToInteger(n)] - TimerIntergreen[i, Conversions.ToInteger(n)];
            if (Conversions.ToInteger(flag) == 0 & TimerDuration[i, p] - TimerIntergreen[i, p] < g)
            {
                g = TimerDuration[i, p] - TimerIntergreen[i, p];
            }
            return g;
        }

        /// <summary>
        /// Permissive left-turn effective green: the permissive green less lostTime plus endUse,
        /// at least 0.1.
        /// </summary>
        public float getPermissiveLeftEffGreen(ref object intNo, ref object concurThruTimer, ref object n, ref object flag, ref object lostTime, ref object endUse)
        {
            float g = getPermissiveGreen(ref intNo, ref concurThruTimer, ref n, ref flag) - Conversions.ToSingle(lostTime) + Conversions.ToSingle(endUse);
            return Math.Max(g, 0.1f);
        }

        /// <summary>
        /// Permissive left-turn service time: the permissive green less the queue clearance of
        /// timer n's longer movement and its start-up lost time, less extra, plus endUse; between
        /// 0 and the effective green of timer phase.
        /// </summary>
        public float getPermissiveLeftServeTime(ref object intNo, ref object phase, ref object concurThruTimer, ref object n, ref object flag, ref object extra, ref object endUse)
        {
            int i = Conversions.ToInteger(intNo);
            int t = Conversions.ToInteger(n);
            int s = getLongerLTTHRT(ref intNo, ref n);
            float z = TimerQueClearTime[i, t, s] + IntStartUpLostTimeN[i, TimerPhaseAssign[i, t, s]];
            float g = getPermissiveGreen(ref intNo, ref concurThruTimer, ref n, ref flag) - z - Conversions.ToSingle(extra) + Conversions.ToSingle(endUse);
            return Math.Min(Math.Max(g, 0f), TimerPermEffGreen[i, Conversions.ToInteger(phase)]);
        }
    }
}
