using System;

namespace HCM6thLib
{
    public partial class HCM : GlobalConstants
    {
        /// <summary>
        /// Every argument is boxed and read through Convert, and indexes go through
        /// Convert.ToInt32, which rounds. If neither branch below runs, nothing is written and P_L
        /// and P_R keep the values the caller passed in.
        /// </summary>
        public void ComputeSharedLaneDistribution(ref object I,
            ref object mLeft,
            ref object mThru,
            ref object mRight,
            ref object N_l,
            ref object N_sl,
            ref object N_t,
            ref object N_sr,
            ref object N_r,
            ref object grn_L,
            ref object grn_p,
            ref object grn_f,
            ref object grn_u,
            ref object E_L1,
            ref object E_L2,
            ref object NbrSneakers,
            ref object P_L,
            ref object P_R)
        {
            // v_q and v_s are the left and right turns carried in the shared lanes, v_sl and v_sr
            // the total volume of each shared lane, and the v_cf values the volume per exclusive
            // left, through or exclusive right lane.
            float v_q, v_sl, v_s, v_sr, v_cfL, v_cfT, v_cfR;
            // Values from the start of a pass, used to measure how far that pass moved the
            // shared-lane volumes.
            float q_th, r_th, s_th, t_th;
            // Capacity per lane of each lane type; congTotal and capTotal sum volume and capacity
            // over the lane types that take part in a pass.
            float cpL, cpSL, cpT, cpSR, cpR, congTotal, capTotal;
            int i, f_l, f_t, f_r;
            // f_sl and f_sr start at 0 because passes after the second read the value the previous
            // pass left in them.
            int f_sl = 0, f_sr = 0;
            float e;

            if (IntLaneGroupVolumeUseN[Convert.ToInt32(I), Convert.ToInt32(mThru)] == "Yes")
            {
                // The 0.0001 keeps the division finite when there is no exclusive left lane.
                v_cfL = Convert.ToSingle(IntLaneGroupVolumeN[Convert.ToInt32(I), Convert.ToInt32(mLeft), 2] / (Convert.ToDouble(N_l) + 0.0001));
                // Slots 1 and 3 of the through movement's lane-group volumes are read as the
                // shared left and shared right lane volumes; slot 2 of each turn movement is read
                // as its exclusive-lane volume.
                v_sl = IntLaneGroupVolumeN[Convert.ToInt32(I), Convert.ToInt32(mThru), 1];
                v_sr = IntLaneGroupVolumeN[Convert.ToInt32(I), Convert.ToInt32(mThru), 3];
                v_cfR = Convert.ToSingle(IntLaneGroupVolumeN[Convert.ToInt32(I), Convert.ToInt32(mRight), 2] / (Convert.ToDouble(N_r) + 0.0001));
                // Left turns not carried by exclusive lanes, floored at 0. Example: left volume
                // 300, v_cfL 120 and N_l 2 give v_q 60; with v_sl 400, P_L is 0.15.
                v_q = Convert.ToSingle(IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mLeft)] - v_cfL * Convert.ToDouble(N_l));
                if (v_q < 0)
                {
                    v_q = 0;
                }
                if (v_sl > 0)
                {
                    P_L = v_q / v_sl;
                }
                else
                {
                    P_L = 0d;
                }
                if (Convert.ToDouble(P_L) > 1)
                {
                    P_L = 1d;
                }
                v_s = Convert.ToSingle(IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mRight)] - v_cfR * Convert.ToDouble(N_r));
                if (v_s < 0)
                {
                    v_s = 0;
                }
                if (v_sr > 0)
                {
                    P_R = v_s / v_sr;
                }
                else
                {
                    P_R = 0d;
                }
                if (Convert.ToDouble(P_R) > 1)
                {
                    P_R = 1d;
                }
            }
            else if (!(Convert.ToDouble(mLeft) > 0 & Convert.ToDouble(N_l) == 0 & Convert.ToDouble(N_sl) == 0 & IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mLeft)] > 0)
                && !(Convert.ToDouble(mThru) > 0 & Convert.ToDouble(N_t) == 0 & Convert.ToDouble(N_sl) == 0 & Convert.ToDouble(N_sr) == 0 & IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mThru)] > 0)
                && !(Convert.ToDouble(mRight) > 0 & Convert.ToDouble(N_r) == 0 & Convert.ToDouble(N_sr) == 0 & IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mRight)] > 0)
                && Convert.ToDouble(N_l) + Convert.ToDouble(N_sl) + Convert.ToDouble(N_t) + Convert.ToDouble(N_sr) + Convert.ToDouble(N_r) != 0)
            {
                // This branch runs only when every movement with volume has a lane that can carry
                // it and at least one lane exists. Two or more shared lanes on a side count as
                // one, and the rewritten count reaches the caller through ref.
                if (Convert.ToDouble(N_sl) > 0)
                {
                    N_sl = 1;
                }
                if (Convert.ToDouble(N_sl) <= 0)
                {
                    N_sl = 0;
                }
                if (Convert.ToDouble(N_sr) > 0)
                {
                    N_sr = 1;
                }
                if (Convert.ToDouble(N_sr) <= 0)
                {
                    N_sr = 0;
                }
                float satN_mLeft, satN_mThru, satN_mRight, npS;
                satN_mLeft = IntSatFlowN[Convert.ToInt32(I), Convert.ToInt32(mLeft)];
                // Through saturation flow is reduced by the spillback and mid-segment capacity
                // factors. Every shared-lane capacity below is built from this value.
                satN_mThru = IntSatFlowN[Convert.ToInt32(I), Convert.ToInt32(mThru)] * IntSpillbackFactorN[Convert.ToInt32(I), Convert.ToInt32(mThru)] * IntMidSegCapFactorN[Convert.ToInt32(I), Convert.ToInt32(mThru)];
                satN_mRight = IntSatFlowN[Convert.ToInt32(I), Convert.ToInt32(mRight)];
                if (Convert.ToDouble(N_sl) == 1)
                {
                    // Shared-lane factor that applies 0.91 during grn_p and 1 during grn_L.
                    // Example: grn_p 30 and grn_L 10 give (27.3 + 10) / 40 = 0.9325.
                    npS = Convert.ToSingle((0.91 * Convert.ToDouble(grn_p) + Convert.ToDouble(grn_L)) / (Convert.ToDouble(grn_p) + Convert.ToDouble(grn_L)));
                }
                else
                {
                    npS = 1;
                }
                float rightTurnEquiv;
                // Dividing by each factor below 1 makes a right turn count as more through
                // vehicles.
                rightTurnEquiv = RightTurnEquivalency / IntPedBikeSatFlowAdjN[Convert.ToInt32(I), Convert.ToInt32(mRight)] / IntSpillbackFactorN[Convert.ToInt32(I), Convert.ToInt32(mRight)] / IntMidSegCapFactorN[Convert.ToInt32(I), Convert.ToInt32(mRight)];
                float srgL, satadjN_L, srgR, satadjN_R;
                // The parking/bus adjustment goes on the shared lane when it is the only left
                // lane, and on the exclusive left lanes when those exist.
                if (Convert.ToDouble(N_sl) == 1 & Convert.ToDouble(N_l) == 0)
                {
                    srgL = 1;
                    satadjN_L = IntParkBusSatFlowAdjN[Convert.ToInt32(I), Convert.ToInt32(mLeft)];
                }
                else
                {
                    if (Convert.ToDouble(N_l) > 0)
                    {
                        srgL = IntParkBusSatFlowAdjN[Convert.ToInt32(I), Convert.ToInt32(mLeft)];
                        satadjN_L = 1;
                    }
                    else
                    {
                        srgL = 1;
                        satadjN_L = 1;
                    }
                }
                float satadjN_t;
                satadjN_t = IntParkBusSatFlowAdjN[Convert.ToInt32(I), Convert.ToInt32(mThru)];
                if (Convert.ToDouble(N_sr) == 1 & Convert.ToDouble(N_r) == 0)
                {
                    srgR = 1;
                    satadjN_R = IntParkBusSatFlowAdjN[Convert.ToInt32(I), Convert.ToInt32(mRight)];
                }
                else
                {
                    if (Convert.ToDouble(N_r) > 0)
                    {
                        srgR = IntParkBusSatFlowAdjN[Convert.ToInt32(I), Convert.ToInt32(mRight)];
                        satadjN_R = 1;
                    }
                    else
                    {
                        srgR = 1;
                        satadjN_R = 1;
                    }
                }
                float adjmLeft, adjmThru, adjmRight;
                adjmLeft = IntLaneUseFactorN[Convert.ToInt32(I), Convert.ToInt32(mLeft)];
                adjmThru = IntLaneUseFactorN[Convert.ToInt32(I), Convert.ToInt32(mThru)];
                adjmRight = IntLaneUseFactorN[Convert.ToInt32(I), Convert.ToInt32(mRight)];
                float maxCvL, avgCongestion, U_total;
                if (CriticalMergeGap > 0)
                {
                    // Largest volume per lane for the congestion curve, from a headway in seconds;
                    // the fixed constant is used when no gap is set.
                    maxCvL = 3600f / CriticalMergeGap;
                }
                else
                {
                    maxCvL = 972.97296f;
                }
                // Average volume across the shared and through lanes. When that lane total is 0
                // the quotient is infinite or NaN, the comparison fails, and U_total becomes 0.
                avgCongestion = Convert.ToSingle((IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mLeft)] + IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mThru)] + IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mRight)]) / (Convert.ToDouble(N_sl) + Convert.ToDouble(N_t) + Convert.ToDouble(N_sr)));
                if (avgCongestion < maxCvL)
                {
                    // A parabola that is 0 at no volume, 1 at half of maxCvL and 0 again at
                    // maxCvL. Example: a quarter of maxCvL gives 1 − 0.25 = 0.75.
                    U_total = Convert.ToSingle(1d - Math.Pow(2d * avgCongestion / maxCvL - 1d, 2d));
                }
                else
                {
                    U_total = 0;
                }
                float adjLeftTurnEquival, adjRightTurnEquival, adjedmLeft, adjthroughTurnEquivalent, npul;
                // Each equivalent is blended toward 1 by U_total: with an equivalent of 2 and
                // U_total 0.75 the result is 1.75, and with U_total 0 it is exactly 1.
                adjLeftTurnEquival = Convert.ToSingle((LeftTurnEquivalency / (IntSpillbackFactorN[Convert.ToInt32(I), Convert.ToInt32(mLeft)] * IntMidSegCapFactorN[Convert.ToInt32(I), Convert.ToInt32(mLeft)]) - 1d) * U_total + 1d);
                adjedmLeft = Convert.ToSingle((Convert.ToDouble(E_L1) - 1d) * U_total + 1d);
                adjRightTurnEquival = Convert.ToSingle((rightTurnEquiv - 1d) * U_total + 1d);
                // The part of grn_p left after grn_u and grn_f, floored at 0.
                npul = Convert.ToSingle(Convert.ToDouble(grn_p) - Convert.ToDouble(grn_u) - Convert.ToDouble(grn_f));
                if (npul < 0)
                {
                    npul = 0;
                }
                if (Convert.ToDouble(E_L2) > 0)
                {
                    adjthroughTurnEquivalent = Convert.ToSingle((Convert.ToDouble(E_L2) - 1d) * U_total + 1d);
                }
                else
                {
                    // With no E_L2, a two-lane approach with one shared left lane moves
                    // npul·U_total into grn_u, which reaches the caller; npul itself is then
                    // dropped.
                    if ((Convert.ToDouble(N_l) + Convert.ToDouble(N_sl) + Convert.ToDouble(N_t) + Convert.ToDouble(N_sr) + Convert.ToDouble(N_r)) == 2 & Convert.ToDouble(N_sl) == 1)
                    {
                        grn_u = Convert.ToDouble(grn_u) + npul * U_total;
                    }
                    npul = 0;
                    adjthroughTurnEquivalent = 1;
                }
                // e starts high so the loop runs at least once. Both shared lanes start at the
                // average volume per lane, with no turns in them yet.
                e = 9999;
                i = 1;
                v_q = 0;
                if (Convert.ToDouble(N_sl) > 0)
                {
                    v_sl = Convert.ToSingle((IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mLeft)] + IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mThru)] + IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mRight)]) / (Convert.ToDouble(N_sl) + Convert.ToDouble(N_t) + Convert.ToDouble(N_sr)));
                }
                else
                {
                    v_sl = 0;
                }
                v_s = 0;
                if (Convert.ToDouble(N_sr) > 0)
                {
                    v_sr = Convert.ToSingle((IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mLeft)] + IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mThru)] + IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mRight)]) / (Convert.ToDouble(N_sl) + Convert.ToDouble(N_t) + Convert.ToDouble(N_sr)));
                }
                else
                {
                    v_sr = 0;
                }
                // i starts at 1 and rises at the end of each pass, so at most 20 passes run.
                while (!(e < 0.001 | i > 20))
                {
                    q_th = v_q;
                    r_th = v_sl;
                    s_th = v_s;
                    t_th = v_sr;
                    if (Convert.ToDouble(N_l) > 0)
                    {
                        // Each movement's volume that is not in a shared lane is spread over its
                        // own lanes, floored at 0.
                        v_cfL = Convert.ToSingle((IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mLeft)] - v_q) / Convert.ToDouble(N_l));
                    }
                    else
                    {
                        v_cfL = 0;
                    }
                    if (v_cfL < 0)
                    {
                        v_cfL = 0;
                    }
                    if (Convert.ToDouble(N_r) > 0)
                    {
                        v_cfR = Convert.ToSingle((IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mRight)] - v_s) / Convert.ToDouble(N_r));
                    }
                    else
                    {
                        v_cfR = 0;
                    }
                    if (v_cfR < 0)
                    {
                        v_cfR = 0;
                    }
                    if (Convert.ToDouble(N_t) > 0)
                    {
                        // v_sl − v_q and v_sr − v_s are the through vehicles in the shared lanes,
                        // so only the remaining through volume goes to the through lanes.
                        v_cfT = Convert.ToSingle((IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mThru)] - (v_sl - v_q) - (v_sr - v_s)) / Convert.ToDouble(N_t));
                    }
                    else
                    {
                        v_cfT = 0;
                    }
                    if (v_cfT < 0)
                    {
                        v_cfT = 0;
                    }
                    // P_L and P_R are set from the volumes at the start of a pass, so on return
                    // they reflect the start of the last pass.
                    if (v_sl > 0)
                    {
                        P_L = v_q / v_sl;
                    }
                    else
                    {
                        P_L = 0d;
                    }
                    if (v_sr > 0)
                    {
                        P_R = v_s / v_sr;
                    }
                    else
                    {
                        P_R = 0d;
                    }
                    double pL = Convert.ToDouble(P_L);
                    double pR = Convert.ToDouble(P_R);
                    if (Convert.ToDouble(N_l) > 0)
                    {
                        cpL = Convert.ToSingle((srgL * satN_mLeft) * (Convert.ToDouble(grn_L) / adjLeftTurnEquival + Convert.ToDouble(grn_u) / adjedmLeft) / (Convert.ToDouble(grn_p) + Convert.ToDouble(grn_L)) * adjmLeft);
                    }
                    else
                    {
                        cpL = 0;
                    }
                    if (Convert.ToDouble(N_sl) > 0 & satN_mThru > 0)
                    {
                        float Fp;
                        // Sneakers served at the end of green as a geometric sum: pL 0.5 with 2
                        // sneakers gives 1 × 0.75 = 0.75. At pL 0 the fallback gives 0, and near 1
                        // it gives NbrSneakers, the limit of the sum.
                        if (pL < 0.999 & pL > 0)
                        {
                            Fp = Convert.ToSingle(pL / (1d - pL) * (1d - Math.Pow(pL, Convert.ToDouble(NbrSneakers))));
                        }
                        else
                        {
                            Fp = Convert.ToSingle(Convert.ToDouble(NbrSneakers) * pL);
                        }
                        // Each green segment is divided by its equivalent, weighted by the
                        // left-turn share pL. Sneakers are added as Fp saturation headways of 3600
                        // / satN_mThru seconds, and the total is spread over grn_p + grn_L.
                        cpSL = Convert.ToSingle((satadjN_L * satN_mThru) * (Convert.ToDouble(grn_L) / (1d + pL * (adjLeftTurnEquival - 1d)) + Convert.ToDouble(grn_f) + npul / (1d + pL * (adjthroughTurnEquivalent - 1d)) + Convert.ToDouble(grn_u) / (1d + pL * (adjedmLeft - 1d)) + Fp * 3600d / satN_mThru) / (Convert.ToDouble(grn_p) + Convert.ToDouble(grn_L)));
                    }
                    else
                    {
                        cpSL = 0;
                    }
                    if (Convert.ToDouble(N_t) > 0)
                    {
                        cpT = satadjN_t * satN_mThru * npS * adjmThru;
                    }
                    else
                    {
                        cpT = 0;
                    }
                    if (Convert.ToDouble(N_sr) > 0)
                    {
                        cpSR = Convert.ToSingle((satadjN_R * satN_mThru * npS) / (1d + pR * (adjRightTurnEquival - 1d)));
                    }
                    else
                    {
                        cpSR = 0;
                    }
                    if (Convert.ToDouble(N_r) > 0)
                    {
                        cpR = srgR * satN_mRight / adjRightTurnEquival * adjmRight;
                    }
                    else
                    {
                        cpR = 0;
                    }
                    // The first two passes use every lane. Later passes drop exclusive turn lanes
                    // when their shared lane has no turns, only turns, or was dropped in the
                    // previous pass. A shared lane that holds only turns is dropped too.
                    if (i <= 2)
                    {
                        f_l = Convert.ToInt32(N_l);
                        f_sl = Convert.ToInt32(N_sl);
                        f_t = Convert.ToInt32(N_t);
                        f_sr = Convert.ToInt32(N_sr);
                        f_r = Convert.ToInt32(N_r);
                    }
                    else
                    {
                        if (pL == 0 | pL >= 1 | f_sl == 0)
                        {
                            f_l = 0;
                        }
                        else
                        {
                            f_l = Convert.ToInt32(N_l);
                        }
                        if (pL >= 1)
                        {
                            f_sl = 0;
                        }
                        else
                        {
                            f_sl = Convert.ToInt32(N_sl);
                        }
                        f_t = Convert.ToInt32(N_t);
                        if (pR == 0 | pR >= 1 | f_sr == 0)
                        {
                            f_r = 0;
                        }
                        else
                        {
                            f_r = Convert.ToInt32(N_r);
                        }
                        if (pR >= 1)
                        {
                            f_sr = 0;
                        }
                        else
                        {
                            f_sr = Convert.ToInt32(N_sr);
                        }
                    }
                    congTotal = v_cfL * f_l + v_sl * f_sl + v_cfT * f_t + v_sr * f_sr + v_cfR * f_r;
                    capTotal = cpL * f_l + cpSL * f_sl + cpT * f_t + cpSR * f_sr + cpR * f_r;
                    // Each lane type that takes part gets volume in proportion to its capacity, so
                    // all of them end at the same volume-to-capacity ratio. Example: capacities
                    // 1800 and 900 sharing 900 vehicles get 600 and 300.
                    if (capTotal > 0)
                    {
                        if (f_l > 0)
                        {
                            v_cfL = cpL * congTotal / capTotal;
                        }
                        if (f_sl > 0)
                        {
                            v_sl = cpSL * congTotal / capTotal;
                        }
                        if (f_t > 0)
                        {
                            v_cfT = cpT * congTotal / capTotal;
                        }
                        if (f_sr > 0)
                        {
                            v_sr = cpSR * congTotal / capTotal;
                        }
                        if (f_r > 0)
                        {
                            v_cfR = cpR * congTotal / capTotal;
                        }
                    }
                    // If exclusive left lanes would hold all left turns, they are capped at the
                    // left volume and the shared lane keeps none; otherwise the shared lane takes
                    // the rest. The tiny term keeps the division finite when N_l is 0.
                    if (v_cfL * Convert.ToDouble(N_l) >= IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mLeft)])
                    {
                        v_cfL = Convert.ToSingle(IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mLeft)] / (Convert.ToDouble(N_l) + 0.00001));
                        v_q = 0;
                    }
                    else
                    {
                        if (Convert.ToDouble(N_sl) > 0)
                        {
                            v_q = Convert.ToSingle(IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mLeft)] - v_cfL * Convert.ToDouble(N_l));
                        }
                    }
                    if (v_cfT * Convert.ToDouble(N_t) >= IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mThru)])
                    {
                        v_cfT = Convert.ToSingle(IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mThru)] / (Convert.ToDouble(N_t) + 0.00001));
                    }
                    if (v_cfR * Convert.ToDouble(N_r) >= IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mRight)])
                    {
                        v_cfR = Convert.ToSingle(IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mRight)] / (Convert.ToDouble(N_r) + 0.00001));
                        v_s = 0;
                    }
                    else
                    {
                        if (Convert.ToDouble(N_sr) > 0)
                        {
                            v_s = Convert.ToSingle(IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mRight)] - v_cfR * Convert.ToDouble(N_r));
                        }
                    }
                    // A shared lane carries at least its own turns and at most those turns plus
                    // the whole through volume.
                    if (Convert.ToDouble(N_sl) > 0)
                    {
                        if (v_sl < v_q)
                        {
                            v_sl = v_q;
                        }
                        if (v_sl > v_q + IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mThru)])
                        {
                            v_sl = v_q + IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mThru)];
                        }
                    }
                    else
                    {
                        v_sl = 0;
                    }
                    if (Convert.ToDouble(N_sr) > 0)
                    {
                        if (v_sr < v_s)
                        {
                            v_sr = v_s;
                        }
                        if (v_sr > v_s + IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mThru)])
                        {
                            v_sr = v_s + IntVolumeN[Convert.ToInt32(I), Convert.ToInt32(mThru)];
                        }
                    }
                    else
                    {
                        v_sr = 0;
                    }
                    i = checked(i + 1);
                    // Euclidean change in the four shared-lane values over this pass; the loop
                    // stops once it falls below 0.001.
                    e = Convert.ToSingle(Math.Sqrt(Math.Pow(v_q - q_th, 2) + Math.Pow(v_sl - r_th, 2) + Math.Pow(v_s - s_th, 2) + Math.Pow(v_sr - t_th, 2)));
                }
            }
        }
    }
}
