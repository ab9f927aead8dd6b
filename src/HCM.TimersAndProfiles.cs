/*
 * Computes signal-timing quantities from timer, lane and volume tables held on the class. For a
 * left-turn movement, ComputePhaseAndTimerSettings resolves the opposing and adjacent movements,
 * their timers and the opposing volumes, and returns them through ref object arguments.
 * ComputeProjectedProfile shifts and smooths a discharged flow profile over one cycle.
 * ComputePortionOnGreen spreads a profile of that shape over the downstream movements and stores
 * each movement's share of demand that falls in its effective green. ComputeProtRightTurn fills
 * protected right-turn saturation flow and effective green for each timer.
 */
using System;
using System.Linq;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace HCM6thLib
{
    public partial class HCM : GlobalConstants
    {

        /// <summary>
        /// identifies number of the opposing permissive timer, the adjacent left movement, and its timer number
        /// </summary>
        /// <param name="I">Intersection number</param>
        /// <param name="J">Timer number for phase J in signal I</param>
        /// <param name="N">Lane index number</param>
        /// <param name="mLeft">aproaching left turn movement of movement N</param>
        /// <param name="OppThru"></param>
        /// <param name="OppLeft"></param>
        /// <param name="AdjThru"></param>
        /// <param name="LeftTimer"></param>
        /// <param name="PermTimer"></param>
        /// <param name="ConcurLeftTimer"></param>
        public void ComputePhaseAndTimerSettings(ref object I, ref object J, ref object N, ref object mLeft, ref object OppThru, ref object OppLeft, ref object AdjThru, ref object LeftTimer, ref object PermTimer, ref object ConcurLeftTimer, ref object ConcurThruTimer, ref object oppVolume, ref object TotalOppVolume)
        {
            // Nothing is assigned unless mLeft is greater than zero, so otherwise every output
            // keeps the caller's value. A right turn is indexed as its through movement plus 10.
            if (Conversions.ToBoolean(Operators.ConditionalCompareObjectGreater(mLeft, 0, false)))
            {
                OppThru = getOpposingMvmt(ref mLeft);
                PermTimer = getTimerNo(ref I, ref OppThru);
                OppLeft = getAdjacentMvmt(ref OppThru);
                ConcurLeftTimer = getTimerNo(ref I, ref OppLeft);
                // A positive entry pairs the opposing left's timer with another timer. That paired
                // timer replaces it, and OppLeft becomes that timer's first assigned movement.
                if (TimerProtPermWithShared[Conversions.ToInteger(I), Conversions.ToInteger(ConcurLeftTimer)] > 0)
                {
                    ConcurLeftTimer = TimerProtPermWithShared[Conversions.ToInteger(I), Conversions.ToInteger(ConcurLeftTimer)];
                    OppLeft = TimerPhaseAssign[Conversions.ToInteger(I), Conversions.ToInteger(ConcurLeftTimer), 0];
                }
                LeftTimer = RuntimeHelpers.GetObjectValue(J);
                if (TimerProtPermWithShared[Conversions.ToInteger(I), Conversions.ToInteger(J)] > 0)
                {
                    LeftTimer = TimerProtPermWithShared[Conversions.ToInteger(I), Conversions.ToInteger(J)];
                }
                AdjThru = getAdjacentMvmt(ref mLeft);
                ConcurThruTimer = getTimerNo(ref I, ref AdjThru);
                if (Operators.CompareString(IntRightLaneInfluenceN[Conversions.ToInteger(I), Conversions.ToInteger(mLeft)], "No", false) == 0 & IntLanesN[Conversions.ToInteger(I), Conversions.ToInteger(Operators.AddObject(OppThru, 10))] > 0)
                {
                    // no RT influence and oppThru and oppRT are not in identical lanes
                    oppVolume = IntVolumeN[Conversions.ToInteger(I), Conversions.ToInteger(OppThru)];
                }
                else
                {
                    // Otherwise the opposing right-turn volume at OppThru + 10 is added to the
                    // opposing through volume.
                    oppVolume = IntVolumeN[Conversions.ToInteger(I), Conversions.ToInteger(OppThru)] + IntVolumeN[Conversions.ToInteger(I), Conversions.ToInteger(Operators.AddObject(10, OppThru))];
                }

                // This uses OppLeft after any replacement by the paired timer's movement.
                TotalOppVolume = IntVolumeN[Conversions.ToInteger(I), Conversions.ToInteger(OppLeft)] + IntVolumeN[Conversions.ToInteger(I), Conversions.ToInteger(OppThru)] + IntVolumeN[Conversions.ToInteger(I), Conversions.ToInteger(Operators.AddObject(10, OppThru))];
            }
        }
        // ==================================================================
        // Subroutine to compute the portion of cycle associated with an approach under analysis
        // ==================================================================
        /// <summary>
        /// Calculates the portion of cycle associated with an approach under analysis
        /// </summary>
        /// <param name="upInt">upstream intersection</param>
        /// <param name="ProjectedFlowProfileT">the complete flow profile that arrives at an upstream intersection</param>
        public void ComputePortionOnGreen(ref int segNo, ref int upInt, float[,] ProjectedFlowProfileT)
        {
            // Rows 1 to 4 of ProjectedFlowProfileT must cover one rounded cycle of upInt; results
            // go to IntPortionOnGreenN of the downstream intersection.
            int timer, n = 0, d = 0, downInt, step, slot;
            int upLeftLane, upThruLane, upRightLane, downLeftLane, downThruLane, downRightLane;

            float[,] demandVol;
            float demand, greenDemand, totalDemand;
            // The cycle length is rounded half up to whole increments, so 89.6 gives Int(90.1) =
            // 90.
            int numIncrements = checked((int)Math.Round(Conversion.Int(CycleLength[upInt] / 1f + 0.5)));
            float greenInterval;

            int orientationC;

            // Rows 1 to 3 hold left, through and right demand, and row 0 is unused.
            demandVol = new float[4, Math.Max(numIncrements, 2)];

            // If segNo equals upInt, traffic flows to upInt + 1 under orientation 1; otherwise it
            // flows to upInt - 1 under orientation 2. Each direction fixes the feeding and
            // receiving movements.
            if (segNo == upInt)
            {
                downInt = checked(upInt + 1);
                orientationC = 1;
                downLeftLane = 5;
                downThruLane = 2;
                downRightLane = 12;
                upLeftLane = 7;
                upThruLane = 2;
                upRightLane = 18;
            }
            else
            {
                downInt = checked(upInt - 1);
                orientationC = 2;
                downLeftLane = 1;
                downThruLane = 6;
                downRightLane = 16;
                upLeftLane = 3;
                upThruLane = 6;
                upRightLane = 14;
            }

            for (int j = 1; j <= 3; j++)
            {
                for (int i = 0; i <= numIncrements - 1; i++)
                {
                    demandVol[j, i] = 0.0f;
                    for (int m = 1; m <= 4; m++)
                    {
                        // 4 conflicting flows are to be considered.
                        if (m == 1)
                        {
                            n = upLeftLane;
                        }
                        if (m == 2)
                        {
                            n = upThruLane;
                        }
                        if (m == 3)
                        {
                            n = upRightLane;
                        }
                        if (m == 4)
                        {
                            n = 0;
                        }       // no conflicting flow

                        // For m = 4 the lane count is read at index 0. The scaling uses lane count
                        // only when lanes exist, so 0.2 with an OD share of 0.7 and 2 lanes gives
                        // 0.28.
                        if (IntLanesN[upInt, n] > 0)
                        {
                            demand = ProjectedFlowProfileT[m, i] * ODmatrix[segNo, orientationC, 0, m, j] * IntLanesN[upInt, n];
                        }
                        else
                        {
                            demand = ProjectedFlowProfileT[m, i] * ODmatrix[segNo, orientationC, 0, m, j];
                        }
                        demandVol[j, i] = demandVol[j, i] + demand;  // cumulative.
                    }
                }
            }

            for (int k = 1; k <= 3; k++)
            {
                if (k == 1)
                {
                    d = downLeftLane;
                }
                if (k == 2)
                {
                    d = downThruLane;
                }
                if (k == 3)
                {
                    d = downRightLane;
                }
                // getTimerNo takes ref object, so downInt and d are read back from their boxes.
                object refDownInt = downInt;
                object refMvmt = d;
                timer = getTimerNo(ref refDownInt, ref refMvmt);
                d = Conversions.ToInteger(refMvmt);
                downInt = Conversions.ToInteger(refDownInt);

                // These bounds are on the unwrapped time scale. With start 80, lost time 2,
                // duration 30, intergreen 4 and end use 2, they come to 80, 82 and 108.
                int timerStart = checked((int)Math.Round(Conversion.Int(TimerStartTime[downInt, timer] / 1f + 0.5)));
                int effGreenStart = checked((int)Math.Round(Conversion.Int((TimerStartTime[downInt, timer] + IntStartUpLostTimeN[downInt, d]) / 1f + 0.5)));
                int effGreenEnd = checked((int)Math.Round(Conversion.Int((TimerStartTime[downInt, timer] + TimerDuration[downInt, timer] - TimerIntergreen[downInt, timer] + IntEndUseN[downInt, d]) / 1f + 0.5)));
                totalDemand = 0.0f;
                greenDemand = 0.0f;
                greenInterval = 0.0f;

                // The loop walks exactly one cycle. For a 90-increment cycle, steps run 80 to 169;
                // green steps 82 to 107 read slots 82 to 89 and 0 to 17.
                for (int i = 0; i <= numIncrements - 1; i = checked(i + 1))
                {
                    step = checked(i + timerStart);
                    slot = step % numIncrements;
                    totalDemand = totalDemand + demandVol[k, slot];
                    // step is compared before wrapping, so it must stay in the same unwrapped scale
                    // as the green start and end.
                    if (step >= effGreenStart & step < effGreenEnd)
                    {
                        greenDemand = greenDemand + demandVol[k, slot];
                        greenInterval = greenInterval + 1.0f;
                    }
                }

                // A cycle with no demand gets a portion of zero instead of a division by zero.
                if (totalDemand > 0.0f)
                {
                    IntPortionOnGreenN[downInt, d] = greenDemand / totalDemand;
                }
                else
                {
                    IntPortionOnGreenN[downInt, d] = 0.0f;
                }
            }
        }

        /// <summary>
        /// Calculates the projected flow profiles based on profiles of discharged flow from segment and travel time.
        /// </summary>
        /// <param name="upInt">upstream intersection</param>
        /// <param name="RunTime">link travel time</param>
        /// <param name="DischargeFlowProfileT">the detected flow profile descibing traffic being discharced from a segment</param>
        /// <param name="ProjectedFlowProfileT">the complete flow profile that arrives at an upstream intersection</param>
        /// 
        public void ComputeProjectedProfile(object segNo, object upInt, object junctionNo, object RunTime, float[,] DischargeFlowProfileT, float[,] ProjectedFlowProfileT)
        {
            // Rows 1 to 4 are shifted by whole increments and smoothed recursively over one
            // rounded cycle of upInt.
            int numIncrements;
            float runTime;
            int i, n, j, k;
            int prevIndex;
            int travelTimeSteps;

            numIncrements = checked((int)Math.Round(Conversion.Int(CycleLength[Conversions.ToInteger(upInt)] / 1f + 0.5)));
            int orientationC;
            if (Operators.ConditionalCompareObjectEqual(segNo, upInt, false))
            {
                orientationC = 1;
            }
            else
            {
                orientationC = 2;
            }
            for (k = 0; k <= numIncrements - 1; k = checked(k + 1))
            {
                // Row 4 becomes a constant per-increment rate, so 720 per hour gives 0.2.
                DischargeFlowProfileT[4, k] = SegOriginVol[Conversions.ToInteger(segNo), orientationC, Conversions.ToInteger(junctionNo), 4] / 3600.0f * 1f;
            }

            runTime = Conversions.ToSingle(Operators.DivideObject(RunTime, 1));
            // With CalibAlphaBeta 0.1 and a run time of 20, the factor is 1 / 3.315 ≈ 0.302.
            // Longer run times give more smoothing.
            float delayDispersionTerm = (float)(1.0 / (1f + CalibAlphaBeta * runTime + 0.315));
            // With CalibTravelTime 0, the shift is 20 - 3.315 + 1 = 17.685, which rounds half up
            // to 18.
            travelTimeSteps = checked((int)Math.Round(Conversion.Int(runTime - 1f / delayDispersionTerm + 1f + CalibTravelTime + 0.5)));
            for (i = 1; i <= 4; i = checked(i + 1))
            {
                for (j = 0; j <= 1; j = checked(j + 1))
                {
                    ProjectedFlowProfileT[i, j] = 0.0f;
                }
            }

            // The recursion wraps around the cycle, so four passes let the wrapped predecessor
            // slots use values from the previous pass.
            for (n = 0; n != 4; n = checked(n + 1))
            {
                for (i = 1; i <= 4; i = checked(i + 1))
                {
                    for (k = 0; k <= numIncrements - 1; k = checked(k + 1))
                    {
                        // Input increment k lands at k + shift wrapped into the cycle. Its
                        // predecessor wraps from slot 0 to the last slot.
                        j = checked(k + travelTimeSteps) % numIncrements;
                        prevIndex = checked(j - 1);
                        if (prevIndex < 0)
                        {
                            prevIndex = checked(numIncrements - 1);
                        }
                        // With factor 0.302, discharge 0.5 and a previous value of 0.1, the result
                        // is 0.151 + 0.0698 ≈ 0.221.
                        ProjectedFlowProfileT[i, j] = DischargeFlowProfileT[i, k] * delayDispersionTerm + ProjectedFlowProfileT[i, prevIndex] * (1f - delayDispersionTerm);
                    }
                }
            }
        }
        /// <summary>
        /// Computes the saturation flow and effective green of protected right turns for each timer
        /// </summary>
        public void ComputeProtRightTurn()
        {

            // Each right turn is the movement in slot 3 of its timer's assignment. It is only
            // handled when it has lanes, so other timers keep their prior values.
            int timer, intNo, lane, compLeft, j, leftTimer;

            for (intNo = 1; intNo <= NbrIntersections; intNo = checked(intNo + 1))
            {
                for (timer = 1; timer <= 8; timer = checked(timer + 1))
                {
                    lane = TimerPhaseAssign[intNo, timer, 3];
                    if (IntLanesN[intNo, lane] > 0)
                    {
                        object reflane = lane;
                        compLeft = getComplementaryLeft(ref reflane);
                        lane = Conversions.ToInteger(reflane);
                        if (PhaseProtRightN[intNo, compLeft] == 1)
                        {
                            object refintNo = intNo;
                            object refCompLeft = compLeft;
                            leftTimer = getTimerNo(ref refintNo, ref refCompLeft);
                            compLeft = Conversions.ToInteger(refCompLeft);
                            intNo = Conversions.ToInteger(refintNo);
                            // When the left timer is paired, the paired timer's duration and
                            // intergreen are used.
                            j = TimerProtPermWithShared[intNo, leftTimer];
                            if (j > 0)
                            {
                                leftTimer = j;
                            }

                            // For example, 1800 / 1.2 × 0.95 × 1.0 = 1425.
                            TimerProtRTSatFlow[intNo, timer] = IntSatFlowN[intNo, lane] / RightTurnEquivalency * IntParkBusSatFlowAdjN[intNo, lane] * IntLaneUseFactorN[intNo, lane];
                            // The effective green comes from the left turn's timer, for example 15
                            // - 4 - 2 + 2 = 11.
                            TimerProtRTEffGreen[intNo, timer] = TimerDuration[intNo, leftTimer] - TimerIntergreen[intNo, leftTimer] - IntStartUpLostTimeN[intNo, lane] + IntEndUseN[intNo, lane];
                        }
                        else
                        {
                            TimerProtRTSatFlow[intNo, timer] = 0.0f;
                            TimerProtRTEffGreen[intNo, timer] = 0.0f;
                        }
                    }
                }
            }
        }
    }
}
