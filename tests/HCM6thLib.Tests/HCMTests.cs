/*
 * xUnit tests build small HCM objects by hand and check each computation against hand-worked
 * numbers. Each test fills only the arrays its call reads, leaving index 0 unused, then asserts on
 * output arrays or on the boxed ref arguments the call writes back. AssignTimers and Approach
 * supply shared setups: the first maps timers to movements, the second sets one approach's volumes
 * and unit factors. Some tests chain calls in the order the library needs: ComputeODs, then
 * ComputeProjectedProfile, then ComputePortionOnGreen.
 */
using System;
using HCM6thLib;
using Xunit;

namespace HCM6thLib.Tests
{
    public class HCMTests
    {
        /// <summary>
        /// Timer t serves movement t (a left in column 1, a through in column 2 with its right
        /// turn t + 10 in column 3); column 0 names phase t.
        /// </summary>
        private static void AssignTimers(HCM hcm, int i)
        {
            for (int t = 1; t <= 8; t++)
            {
                hcm.TimerPhaseAssign[i, t, 0] = t;
                hcm.TimerPhaseAssign[i, t, t % 2 == 1 ? 1 : 2] = t;
                if (t % 2 == 0)
                {
                    // Odd timers get no right turn, so column 3 stays 0 for them.
                    hcm.TimerPhaseAssign[i, t, 3] = t + 10;
                }
            }
        }

        [Fact]
        public void PermittedSatFlowFollowsTheGapAcceptanceFormula()
        {
            var hcm = new HCM(1, 0);
            object vo = 600.0, s = null;
            hcm.PermittedSatFlow(ref vo, ref s);
            // The result is checked to one decimal place.
            Assert.Equal(831.7, Convert.ToDouble(s), 1);
        }

        [Fact]
        public void PermittedSatFlowFloorsTheOpposingVolumeAndTheResult()
        {
            var hcm = new HCM(1, 0);
            object vo = 0.0, s = null;
            hcm.PermittedSatFlow(ref vo, ref s);
            // A zero opposing volume is raised to 0.01 in the boxed argument itself, which is why
            // vo is passed by ref.
            Assert.Equal(0.01, Convert.ToDouble(vo));
            // Near zero opposing volume the result comes out at 3600 / 2.5 = 1440 veh/h, checked
            // to the nearest unit.
            Assert.Equal(3600 / 2.5, Convert.ToDouble(s), 0);

            vo = 10000.0;
            hcm.PermittedSatFlow(ref vo, ref s);
            // A very large opposing volume drives the result down to its floor of 1.0.
            Assert.Equal(1.0, Convert.ToDouble(s));
        }

        [Fact]
        public void ComputeODsBalancesRowsAndRebuildsScaledDestinations()
        {
            var hcm = new HCM(2, 0);
            for (int i = 1; i <= 4; i++)
            {
                for (int j = 1; j <= 4; j++)
                {
                    // Seeds are 1 off the diagonal and 0 on it, so no origin sends traffic to the
                    // destination of its own number.
                    hcm.ODseeds[i, j] = i == j ? 0 : 1;
                }
            }
            float[] origin = { 0, 100, 200, 300, 400 };
            // Destinations total 2000 against 1000 from the origins.
            float[] destination = { 0, 500, 500, 500, 500 };
            int seg = 1, junction = 0, dir = 1;
            hcm.ComputeODs(ref seg, ref junction, ref dir, origin, destination);

            for (int j = 1; j <= 4; j++)
            {
                float rowSum = 0, column = 0;
                for (int i = 1; i <= 4; i++)
                {
                    // rowSum adds up row j of the matrix. column adds each origin's volume times
                    // its share to j, which is the vehicles delivered to destination j.
                    rowSum += hcm.ODmatrix[1, 1, 0, j, i];
                    column += origin[i] * hcm.ODmatrix[1, 1, 0, i, j];
                }
                Assert.Equal(1.0, rowSum, 3);
                // The destinations sum to twice the origins, so each target is halved.
                Assert.Equal(250.0, column, 0);
                // The zero seed on the diagonal is still zero after balancing.
                Assert.Equal(0, hcm.ODmatrix[1, 1, 0, j, j]);
            }
            // The volume of origin 3 is stored as given in SegOriginVol.
            Assert.Equal(300, hcm.SegOriginVol[1, 1, 0, 3]);
        }

        [Fact]
        public void ComputeODsWithAZeroTotalKeepsEarlierValues()
        {
            var hcm = new HCM(2, 0);
            hcm.ODseeds[1, 2] = 1;
            hcm.ODmatrix[1, 1, 0, 1, 2] = 0.7f;
            int seg = 1, junction = 0, dir = 1;
            // Every destination is zero here. The earlier matrix entry must survive, and origin
            // 1's stored volume must read 0, not 100.
            hcm.ComputeODs(ref seg, ref junction, ref dir, new float[] { 0, 100, 0, 0, 0 }, new float[5]);
            Assert.Equal(0.7f, hcm.ODmatrix[1, 1, 0, 1, 2]);
            Assert.Equal(0, hcm.SegOriginVol[1, 1, 0, 1]);
        }

        [Fact]
        public void ComputeProjectedProfileDelaysAndDispersesAPlatoon()
        {
            var hcm = new HCM(2, 0);
            hcm.CycleLength[1] = 60;
            // Slot 4 is set directly, without ComputeODs, to feed the fourth profile row.
            hcm.SegOriginVol[1, 1, 0, 4] = 360;
            var discharge = new float[5, 60];
            var projected = new float[5, 60];
            // A single pulse of 1 veh/s at step 10 of the 60-step cycle.
            discharge[1, 10] = 1;
            hcm.ComputeProjectedProfile(1, 1, 0, 20.0, discharge, projected);

            // F = 1 / 1.315; the lag is Int(20 - 1.315 + 1 + 0.5) = 20 steps.
            double f = 1 / 1.315;
            // Step 29 must be empty. The pulse first shows at step 30 scaled by F, then shrinks by
            // a factor of 1 - F each step after that.
            Assert.Equal(0, projected[1, 29], 4);
            Assert.Equal(f, projected[1, 30], 4);
            Assert.Equal(f * (1 - f), projected[1, 31], 4);
            // Slot 4 is the mid-segment origin volume spread evenly: 360 veh/h is 0.1 veh/s.
            Assert.Equal(0.1, projected[4, 5], 4);
        }

        [Fact]
        public void ComputePortionOnGreenOfUniformArrivalsIsEffectiveGreenOverCycle()
        {
            var hcm = new HCM(2, 0);
            for (int i = 1; i <= 3; i++)
            {
                // Every origin sends all its traffic to destination 2.
                hcm.ODseeds[i, 2] = 1;
            }
            int seg = 1, junction = 0, dir = 1, upInt = 1;
            // The origins add up to 100 + 500 + 100 = 700, which matches the single destination of
            // 700.
            hcm.ComputeODs(ref seg, ref junction, ref dir, new float[] { 0, 100, 500, 100, 0 }, new float[] { 0, 0, 700, 0, 0 });
            hcm.CycleLength[1] = 60;
            hcm.CycleLength[2] = 60;
            var discharge = new float[5, 60];
            var projected = new float[5, 60];
            for (int k = 0; k < 60; k++)
            {
                // With flat 0.1 veh/s arrivals, the share that arrives on green equals green's
                // share of the cycle.
                discharge[1, k] = discharge[2, k] = discharge[3, k] = 0.1f;
            }
            hcm.ComputeProjectedProfile(seg, upInt, junction, 20.0, discharge, projected);

            // Timers are assigned only at intersection 2, where the portion on green is read.
            AssignTimers(hcm, 2);
            hcm.TimerStartTime[2, 2] = 10;
            hcm.TimerDuration[2, 2] = 30;
            hcm.TimerIntergreen[2, 2] = 4;
            hcm.IntStartUpLostTimeN[2, 2] = 2;
            hcm.IntEndUseN[2, 2] = 2;
            hcm.ComputePortionOnGreen(ref seg, ref upInt, projected);

            // Effective green 30 - 4 - 2 + 2 = 26 s of a 60 s cycle.
            Assert.Equal(26.0 / 60, hcm.IntPortionOnGreenN[2, 2], 3);
            // Left 5 has no green set, so its portion stays 0.
            Assert.Equal(0, hcm.IntPortionOnGreenN[2, 5]);
        }

        [Fact]
        public void ComputeProtRightTurnUsesTheComplementaryLeftTimer()
        {
            var hcm = new HCM(1, 0);
            AssignTimers(hcm, 1);
            hcm.IntLanesN[1, 12] = 1;
            hcm.IntLanesN[1, 14] = 1;
            hcm.IntSatFlowN[1, 12] = 1900;
            hcm.IntParkBusSatFlowAdjN[1, 12] = 0.9f;
            hcm.IntLaneUseFactorN[1, 12] = 1;
            hcm.IntStartUpLostTimeN[1, 12] = 2;
            hcm.IntEndUseN[1, 12] = 3;
            // Timer 3 carries left 3, which is the partner of right 12 in this setup.
            hcm.TimerDuration[1, 3] = 15;
            hcm.TimerIntergreen[1, 3] = 4;
            // Right 12 runs with left 3, whose right is protected; right 14 pairs with left 5,
            // whose right is not.
            hcm.PhaseProtRightN[1, 3] = 1;
            // A non-zero starting value shows that the unprotected right 14 is reset to 0 rather
            // than left as it was.
            hcm.TimerProtRTSatFlow[1, 4] = 99;
            hcm.ComputeProtRightTurn();

            // 1900 / 1.18 = 1610.2, and times the 0.9 parking factor that gives about 1449.2
            // veh/h.
            Assert.Equal(1900 / 1.18 * 0.9, hcm.TimerProtRTSatFlow[1, 2], 1);
            // The green uses left timer 3's duration and intergreen with right 12's lost time and
            // end use: 15 - 4 - 2 + 3 = 12 s.
            Assert.Equal(15 - 4 - 2 + 3, hcm.TimerProtRTEffGreen[1, 2], 3);
            Assert.Equal(0, hcm.TimerProtRTSatFlow[1, 4]);
        }

        [Fact]
        public void ComputePhaseAndTimerSettingsFindsOpposingMovementsAndVolumes()
        {
            var hcm = new HCM(1, 0);
            AssignTimers(hcm, 1);
            hcm.IntVolumeN[1, 1] = 50;
            hcm.IntVolumeN[1, 6] = 400;
            hcm.IntVolumeN[1, 16] = 80;
            hcm.IntLanesN[1, 16] = 1;
            hcm.IntRightLaneInfluenceN[1, 5] = "No";
            object i = 1, j = 5, n = 5, mLeft = 5, oppThru = 0, oppLeft = 0, adjThru = 0, leftTimer = 0, permTimer = 0,
                concurLeft = 0, concurThru = 0, oppVolume = 0, total = 0;
            hcm.ComputePhaseAndTimerSettings(ref i, ref j, ref n, ref mLeft, ref oppThru, ref oppLeft, ref adjThru, ref leftTimer,
                ref permTimer, ref concurLeft, ref concurThru, ref oppVolume, ref total);

            // Expected values are opposing through 6, opposing left 1, adjacent through 2, left
            // timer 5, permitted timer 6, concurrent left 1 and concurrent through 2.
            Assert.Equal(new object[] { 6, 1, 2, 5, 6, 1, 2 }, new[] { oppThru, oppLeft, adjThru, leftTimer, permTimer, concurLeft, concurThru });
            // The opposing right has its own lane, so only the through opposes.
            Assert.Equal(400f, Convert.ToSingle(oppVolume));
            // The total counts 50 + 400 + 80 = 530: the opposing left, through and right.
            Assert.Equal(530f, Convert.ToSingle(total));

            hcm.IntRightLaneInfluenceN[1, 5] = "Yes";
            hcm.ComputePhaseAndTimerSettings(ref i, ref j, ref n, ref mLeft, ref oppThru, ref oppLeft, ref adjThru, ref leftTimer,
                ref permTimer, ref concurLeft, ref concurThru, ref oppVolume, ref total);
            // With the influence flag set to Yes, the opposing right counts too: 400 + 80 = 480.
            Assert.Equal(480f, Convert.ToSingle(oppVolume));
        }

        /// <summary>
        /// Left 5 on timer 5 (12 s), opposing left 1 on timer 1 (15 s), adjacent through 2 on
        /// timer 2 (40 s), opposing through 6 on timer 6 (43 s); intergreens 4 s, start-up lost
        /// time and end use 2 s, and z = 10 s clearance of through 6 plus 2 s lost time = 12 s.
        /// </summary>
        [Theory]
        [InlineData("Pr/Pm", "Lead", "Lead", 0, 1.1, 36, 29)]
        [InlineData("Pr/Pm", "Lead", "Lag", 0, 1.2, 26, 14)]
        [InlineData("Pr/Pm", "Lag", "Lead", 0, 1.3, 22, 22)]
        [InlineData("Pr/Pm", "Lag", "Lag", 0, 1.4, 36, 26)]
        [InlineData("Pr/Pm", "Lag", "Lag", 1, 1.4, 39, 29)]
        [InlineData("Perm.", "Lag", "Lead", 0, 0.3, 24, 24)]
        [InlineData("Perm.", "Lag", "Lag", 0, 0.4, 36, 26)]
        [InlineData("Perm.", null, null, 0, 0, 36, 26)]
        [InlineData("Prot.", "Lead", "Lead", 0, 0, 0, 0)]
        public void ComputePermServeTimeCasesAndGreens(string mode, string sequence, string opposingSequence, int dallas,
            double caseNo, double effGreen, double serveTime)
        {
            var hcm = new HCM(1, 0);
            AssignTimers(hcm, 1);
            // Only timers 1, 2, 5 and 6 get durations; the others stay 0.
            float[] durations = { 0, 15, 40, 0, 0, 12, 43, 0, 0 };
            for (int t = 1; t <= 8; t++)
            {
                hcm.TimerDuration[1, t] = durations[t];
                hcm.TimerIntergreen[1, t] = 4;
                hcm.IntStartUpLostTimeN[1, t] = 2;
                hcm.IntEndUseN[1, t] = 2;
            }
            hcm.IntLanesN[1, 5] = 1;
            hcm.IntVolumeN[1, 5] = 100;
            // Through 6's 10 s of clearance goes in column 2, its through column.
            hcm.TimerQueClearTime[1, 6, 2] = 10;
            hcm.PhaseLeftModeN[1, 5] = mode;
            hcm.PhaseSequenceN[1, 5] = sequence;
            hcm.PhaseSequenceN[1, 1] = opposingSequence;
            // In the data, a value of 1 lifts the Lag/Lag case by 3 s in both the green (36 to 39)
            // and the service time (26 to 29).
            hcm.PhaseDallasN[1, 5] = dallas;
            object intNo = 1;
            hcm.ComputePermServeTime(ref intNo);

            Assert.Equal(caseNo, hcm.caseNo[1, 5], 4);
            Assert.Equal(effGreen, hcm.TimerPermEffGreen[1, 5], 3);
            // The first pass blends the service time with the empty stored value: half of it.
            Assert.Equal(serveTime / 2, hcm.TimerPermServeTime[1, 5], 3);
            // A second call blends again, half the new value plus half the stored half, giving
            // three quarters of the target.
            hcm.ComputePermServeTime(ref intNo);
            Assert.Equal(serveTime * 3 / 4, hcm.TimerPermServeTime[1, 5], 3);
        }

        /// <summary>
        /// Sets up left 5, through 2 and right 12 with 30 s of permitted green and two sneakers.
        /// Only the lane counts and grnU vary between tests, and they are passed by ref so the test
        /// can read back what the call rewrites.
        /// </summary>
        private static void SharedLane(HCM hcm, ref object nl, ref object nsl, ref object nt, ref object grnU, out double pL)
        {
            object i = 1, mLeft = 5, mThru = 2, mRight = 12, nsr = 0, nr = 0, grnL = 0.0, grnP = 30.0, grnF = 0.0,
                el1 = 2.0, el2 = 0.0, sneakers = 2, pLeft = null, pRight = null;
            hcm.ComputeSharedLaneDistribution(ref i, ref mLeft, ref mThru, ref mRight, ref nl, ref nsl, ref nt, ref nsr, ref nr,
                ref grnL, ref grnP, ref grnF, ref grnU, ref el1, ref el2, ref sneakers, ref pLeft, ref pRight);
            pL = Convert.ToDouble(pLeft);
        }

        /// <summary>
        /// Sets 100 lefts and 500 throughs. Every movement from 1 to 18 gets a saturation flow of
        /// 1800 and adjustment factors of 1.
        /// </summary>
        private static HCM Approach()
        {
            var hcm = new HCM(1, 0);
            hcm.IntVolumeN[1, 5] = 100;
            hcm.IntVolumeN[1, 2] = 500;
            for (int m = 1; m <= 18; m++)
            {
                hcm.IntSatFlowN[1, m] = 1800;
                hcm.IntSpillbackFactorN[1, m] = hcm.IntMidSegCapFactorN[1, m] = 1;
                hcm.IntParkBusSatFlowAdjN[1, m] = hcm.IntLaneUseFactorN[1, m] = hcm.IntPedBikeSatFlowAdjN[1, m] = 1;
            }
            return hcm;
        }

        [Fact]
        public void ComputeSharedLaneDistributionPutsTheWholeApproachInItsOneSharedLane()
        {
            object nl = 0, nsl = 1, nt = 0, grnU = 0.0;
            SharedLane(Approach(), ref nl, ref nsl, ref nt, ref grnU, out double pL);
            // With one shared lane carrying all 600 vehicles, P_L is 100 / 600.
            Assert.Equal(100.0 / 600, pL, 4);
        }

        [Fact]
        public void ComputeSharedLaneDistributionBalancesASharedAndAThroughLane()
        {
            object nl = 0, nsl = 2, nt = 1, grnU = 1.0;
            SharedLane(Approach(), ref nl, ref nsl, ref nt, ref grnU, out double pL);

            // For this layout the call rewrites nsl from 2 to 1.
            Assert.Equal(1, nsl);
            // With no E_L2 on a two-lane approach, U times the unsaturated permitted time
            // (30 - 1 - 0) is added to grn_u; U = 1 - (2 * 300 / (3600 / 3.7) - 1)^2.
            double u = 1 - Math.Pow(2 * 300 / (3600 / 3.7) - 1, 2);
            Assert.Equal(1 + 29 * u, Convert.ToDouble(grnU), 3);
            // All 100 lefts use the shared lane. At P_L = 0.39 it carries 60 (grn_u / (1 + 0.39 U)
            // + 2 sneakers (0.39 + 0.39^2)) = 1224 veh/h against 0.91 * 1800 = 1638 in the through
            // lane: 600 * 1224 / 2862 = 257 vehicles, and 100 / 257 = 0.39.
            Assert.Equal(0.390, pL, 3);
        }

        [Fact]
        public void ComputeSharedLaneDistributionReadsMeasuredLaneGroupVolumes()
        {
            var hcm = Approach();
            hcm.IntVolumeN[1, 12] = 90;
            hcm.IntLaneGroupVolumeUseN[1, 2] = "Yes";
            hcm.IntLaneGroupVolumeN[1, 5, 2] = 60;
            // The shared lane is measured at 200 of through 2's volume and 20 of right 12's,
            // beside 60 lefts in the exclusive lane.
            hcm.IntLaneGroupVolumeN[1, 2, 1] = 200;
            hcm.IntLaneGroupVolumeN[1, 2, 3] = 20;
            // The six green and lost-time arguments all share one boxed zero.
            object i = 1, mLeft = 5, mThru = 2, mRight = 12, nl = 1, nsl = 1, nt = 1, nsr = 1, nr = 0, zero = 0.0,
                sneakers = 2, pLeft = null, pRight = null;
            hcm.ComputeSharedLaneDistribution(ref i, ref mLeft, ref mThru, ref mRight, ref nl, ref nsl, ref nt, ref nsr, ref nr,
                ref zero, ref zero, ref zero, ref zero, ref zero, ref zero, ref sneakers, ref pLeft, ref pRight);

            // 100 lefts less 60 in the exclusive lane leave 40 of the shared lane's 200; all 90
            // rights use a shared lane that measured 20, so P_R is capped at 1.
            Assert.Equal(0.2, Convert.ToDouble(pLeft), 3);
            Assert.Equal(1.0, Convert.ToDouble(pRight));
        }
    }
}
