/*
 * Builds a two-intersection arterial in one HCM object and prints one result from each of the
 * library's computations. It fills the timer, phase and movement arrays for both intersections,
 * leaving index 0 of each 1-based array unused. The calls share state through that object:
 * ComputeODs fills ODmatrix, and ComputeProjectedProfile fills the projected array that
 * ComputePortionOnGreen then reads. The later calls take their settings as boxed objects passed by
 * ref, so their results come back in those same variables.
 */
using System;
using HCM6thLib;

namespace Arterial
{
    /// <summary>
    /// A two-intersection arterial with made-up numbers, run through the library's computations in
    /// the order a caller uses them.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var hcm = new HCM(2, 0);
            // Ring 1 runs timers 1-2-3-4 and ring 2 timers 5-6-7-8 over a 90 s cycle.
            float[] start = { 0, 0, 12, 50, 60, 0, 12, 50, 60 };
            // Index 0 is unused. The ring's timers end at 0+12=12, 12+38=50, 50+10=60 and
            // 60+30=90, so each timer starts where the one before it ends and the ring fills the
            // cycle.
            float[] duration = { 0, 12, 38, 10, 30, 12, 38, 10, 30 };
            for (int i = 1; i <= 2; i++)
            {
                hcm.CycleLength[i] = 90;
                for (int t = 1; t <= 8; t++)
                {
                    // Timer t serves movement t, and a through timer also its right turn t + 10.
                    hcm.TimerPhaseAssign[i, t, 0] = t;
                    // Odd timers put their movement in column 1 and even timers in column 2.
                    hcm.TimerPhaseAssign[i, t, t % 2 == 1 ? 1 : 2] = t;
                    // Column 3 is filled only for even timers: timer 2 gets right 12, timer 4 gets
                    // 14, and odd timers get 0.
                    hcm.TimerPhaseAssign[i, t, 3] = t % 2 == 0 ? t + 10 : 0;
                    hcm.TimerStartTime[i, t] = start[t];
                    hcm.TimerDuration[i, t] = duration[t];
                    hcm.TimerIntergreen[i, t] = 4;
                    // The clearance time goes into the movement's own column: 5 s for lefts and 9
                    // s for throughs.
                    hcm.TimerQueClearTime[i, t, t % 2 == 1 ? 1 : 2] = t % 2 == 1 ? 5 : 9;
                    hcm.PhaseLeftModeN[i, t] = t % 2 == 1 ? "Pr/Pm" : "--";
                    hcm.PhaseSequenceN[i, t] = "Lead";
                }
                // Phase 3 is marked with a protected right, and the tests pair right 12 with left
                // 3, which gives right 12 on timer 2 the protected values printed below.
                hcm.PhaseProtRightN[i, 3] = 1;
                // Lefts (odd) have one lane and 120 veh/h, throughs two lanes and 600, rights
                // (t + 10) one lane and 90.
                for (int m = 1; m <= 18; m++)
                {
                    bool left = m <= 8 && m % 2 == 1;
                    // Skips numbers above 8 that are odd or equal 10, so only 12, 14, 16 and 18
                    // are set up as right turns.
                    if (m > 8 && (m % 2 == 1 || m == 10))
                    {
                        continue;
                    }
                    hcm.IntLanesN[i, m] = m <= 8 && !left ? 2 : 1;
                    hcm.IntVolumeN[i, m] = left ? 120 : m <= 8 ? 600 : 90;
                    hcm.IntSatFlowN[i, m] = 1900;
                    hcm.IntStartUpLostTimeN[i, m] = 2;
                    hcm.IntEndUseN[i, m] = 2;
                    hcm.IntParkBusSatFlowAdjN[i, m] = 1;
                    // Only the two-lane throughs get a lane use factor of 0.95; lefts and rights
                    // keep 1.
                    hcm.IntLaneUseFactorN[i, m] = m <= 8 && !left ? 0.95f : 1;
                    hcm.IntPedBikeSatFlowAdjN[i, m] = 0.9f;
                    hcm.IntSpillbackFactorN[i, m] = 1;
                    hcm.IntMidSegCapFactorN[i, m] = 1;
                    hcm.IntRightLaneInfluenceN[i, m] = "No";
                    hcm.IntLaneGroupVolumeUseN[i, m] = "No";
                }
            }
            // Entering from the left, through and right of intersection 1, most traffic goes on
            // through at intersection 2.
            for (int o = 1; o <= 3; o++)
            {
                // Each of origins 1 to 3 is seeded to send 10 %, 80 % and 10 % to destinations 1
                // to 3. ComputeODs balances these seeds against the volumes.
                hcm.ODseeds[o, 1] = 0.1f;
                hcm.ODseeds[o, 2] = 0.8f;
                hcm.ODseeds[o, 3] = 0.1f;
            }

            int seg = 1, junction = 0, dir = 1, upInt = 1;
            // Origins and destinations carry the same 120, 600 and 90 veh/h, with slots 0 and 4
            // zero. The tests show each balanced matrix row summing to 1, so the printout is the
            // through origin's split.
            hcm.ComputeODs(ref seg, ref junction, ref dir, new float[] { 0, 120, 600, 90, 0 }, new float[] { 0, 120, 600, 90, 0 });
            Console.WriteLine("ComputeODs: share of the through origin to left/through/right = {0:F3} / {1:F3} / {2:F3}",
                hcm.ODmatrix[1, 1, 0, 2, 1], hcm.ODmatrix[1, 1, 0, 2, 2], hcm.ODmatrix[1, 1, 0, 2, 3]);

            // Discharge per lane in veh/s: the through as a platoon in its green, the turns flat.
            var discharge = new float[5, 90];
            var projected = new float[5, 90];
            for (int k = 0; k < 90; k++)
            {
                // Dividing by 3600 turns the 120 veh/h left volume into veh/s, held flat over all
                // 90 one-second steps.
                discharge[1, k] = 120 / 3600f;
                // The through releases 0.45 veh/s for steps 14 to 47, 34 steps, which is about
                // 15.3 vehicles a cycle.
                discharge[2, k] = k >= 14 && k < 48 ? 0.45f : 0;
                discharge[3, k] = 90 / 3600f;
            }
            // The test that uses the same 20.0 sees a pulse move 20 steps later and then spread
            // over the steps that follow.
            hcm.ComputeProjectedProfile(seg, upInt, junction, 20.0, discharge, projected);
            Console.WriteLine("ComputeProjectedProfile: through arrivals at 30 / 40 / 60 / 80 s = {0:F3} / {1:F3} / {2:F3} / {3:F3} veh/s",
                projected[2, 30], projected[2, 40], projected[2, 60], projected[2, 80]);

            // This reads the projected profile filled just above, so it has to come after
            // ComputeProjectedProfile.
            hcm.ComputePortionOnGreen(ref seg, ref upInt, projected);
            Console.WriteLine("ComputePortionOnGreen: intersection 2, left 5 / through 2 / right 12 = {0:F3} / {1:F3} / {2:F3}",
                hcm.IntPortionOnGreenN[2, 5], hcm.IntPortionOnGreenN[2, 2], hcm.IntPortionOnGreenN[2, 12]);

            object intNo = 1, timer = 5, phase = 5, mLeft = 5, oppThru = 0, oppLeft = 0, adjThru = 0, leftTimer = 0,
                permTimer = 0, concurLeft = 0, concurThru = 0, oppVolume = 0, totalOppVolume = 0;
            // All thirteen arguments are boxed and passed by ref, and the values printed next are
            // read back from them after the call.
            hcm.ComputePhaseAndTimerSettings(ref intNo, ref timer, ref phase, ref mLeft, ref oppThru, ref oppLeft, ref adjThru,
                ref leftTimer, ref permTimer, ref concurLeft, ref concurThru, ref oppVolume, ref totalOppVolume);
            Console.WriteLine("ComputePhaseAndTimerSettings: left 5 is opposed by through {0} on timer {1} and left {2} on timer {3}; opposing volume {4}, total {5} veh/h",
                oppThru, permTimer, oppLeft, concurLeft, oppVolume, totalOppVolume);

            // Per the tests, each call blends the new service time with the stored one, so after a
            // single call the printed service time is half its settled value.
            hcm.ComputePermServeTime(ref intNo);
            Console.WriteLine("ComputePermServeTime: timer 5 case {0:F1}, permitted effective green {1:F1} s, service time {2:F1} s",
                hcm.caseNo[1, 5], hcm.TimerPermEffGreen[1, 5], hcm.TimerPermServeTime[1, 5]);

            hcm.ComputeProtRightTurn();
            Console.WriteLine("ComputeProtRightTurn: right 12 on timer 2, saturation flow {0:F0} veh/h, effective green {1:F1} s",
                hcm.TimerProtRTSatFlow[1, 2], hcm.TimerProtRTEffGreen[1, 2]);

            // One left, one through and one shared right lane are given, with the other lane
            // counts 0. pL and pR start null and receive the results.
            object thru = 2, right = 12, nl = 1, nsl = 0, nt = 1, nsr = 1, nr = 0, grnL = 10.0, grnP = 30.0, grnF = 0.0,
                grnU = 0.0, el1 = 2.0, el2 = 0.0, sneakers = 2, pL = null, pR = null;
            hcm.ComputeSharedLaneDistribution(ref intNo, ref mLeft, ref thru, ref right, ref nl, ref nsl, ref nt, ref nsr, ref nr,
                ref grnL, ref grnP, ref grnF, ref grnU, ref el1, ref el2, ref sneakers, ref pL, ref pR);
            Console.WriteLine("ComputeSharedLaneDistribution: approach 5-2-12, P_L = {0:F3}, P_R = {1:F3}",
                Convert.ToDouble(pL), Convert.ToDouble(pR));

            // The tests expect 831.7 veh/h for this same 600 veh/h opposing volume.
            object vo = 600.0, sLT = null;
            hcm.PermittedSatFlow(ref vo, ref sLT);
            Console.WriteLine("PermittedSatFlow: opposing {0} veh/h gives {1:F1} veh/h", vo, Convert.ToDouble(sLT));
        }
    }
}
