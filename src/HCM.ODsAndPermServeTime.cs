/*
 * Two routines of the HCM partial class that read and write the class's shared arrays, using
 * indices 1 to 4 for approaches and 1 to 8 for timers, with index 0 left unused. ComputeODs
 * balances the ODseeds weights against one junction's four origin and four destination volumes by
 * alternating row and column scaling, then stores each origin's shares in ODmatrix.
 * ComputePermServeTime goes through the eight timers of one intersection. For each timer it picks
 * a formula from the left-turn mode and the Lead/Lag sequence of the timer's phase and works out a
 * permissive left-turn effective green and a serve time. It needs ComputePhaseAndTimerSettings to
 * supply each timer's related timer and phase indices before any formula runs, and it ends by
 * blending the new serve times into TimerPermServeTime.
 */
using System;
using Newtonsoft.Json;
using Microsoft.VisualBasic;

namespace HCM6thLib
{
	public partial class HCM : GlobalConstants
	{

		/// <summary>
		/// Fits a 4 by 4 split of origin volume to destinations. segNo, segDir and junctionNo only
		/// choose where the results go in SegOriginVol, SegDestinationVol and ODmatrix; they are
		/// passed by ref but never changed. If either the origin total or the destination total is
		/// zero, nothing is written and those arrays keep their earlier contents.
		/// </summary>
		public void ComputeODs(ref int segNo, ref int junctionNo, ref int segDir, float[] originVol, float[] destinationVol)
		{
			//   This function computes OD matrix
			int i;
			int j;
			int k;
			float diff;
			float [] outflow = new float[5];
			float [] newOutflow = new float[5];
			float[] inflow = new float[5];
			float [] newInflow = new float[5];
			float [] ODinflow = new float[5];
			float totalOrigin;
			float totalDestin;
			float [] ODoutflow = new float[5];

			// outflow starts as the raw origin volumes and becomes the row factors of the fit;
			// inflow starts as the destinations but is overwritten by column factors inside the
			// loop.
			totalOrigin = 0;
			totalDestin = 0;
			for (i = 1; i <= 4; i++)
				{
				outflow[i] = originVol[i];
				totalOrigin = totalOrigin + outflow[i];
				inflow[i] = destinationVol[i];
				totalDestin = totalDestin + inflow[i];
				}
			// Both totals must be non-zero because the destination rescale below divides by
			// totalDestin.
			if ((totalDestin != 0) && (totalOrigin != 0)) 
				{
				for (i = 1; i <=4; i++)
					{
					// Scales the destinations so they sum to the origin total, so row and column
					// targets agree. Example: origins 100 and 200 (total 300) with destinations 50
					// and 100 (total 150) give targets 100 and 200.
					ODinflow[i] = destinationVol[i] * totalOrigin / (totalDestin);
					}
				// At most 21 passes; if the tolerance is never met, the factors from the last pass
				// are used unchanged.
				for (k = 0; k <= 20; k++)
					{ 
					//  while this loop can be deleted if the number of segments is 2 for each
					//  approach. For 3 or more segments, we should use the loop
					for (j = 1; j <= 4; j++)
						{ 
						// Column step: for each destination, sums the seed weights times the
						// current row factors, then sets the column factor to the target divided
						// by that sum. The added 0.00001 avoids division by zero when no seed
						// weight reaches the column.
						newInflow[j] = 0;
						for (i = 1; i <= 4; i++)
							{
							newInflow[j] = newInflow[j] + ODseeds[i, j] * outflow[i];
							}
						inflow[j] = (float)(ODinflow[j] / (newInflow[j] + 0.00001));
						}
					for (i = 1; i <= 4; i++)
						{ 
						// Row step: uses the fresh column factors, so afterwards each row of seed
						// times row factor times column factor sums to about its origin volume.
						newOutflow[i] = 0;
						for (j = 1; j <= 4; j++)
							{
							newOutflow[i] = newOutflow[i] + ODseeds[i, j] * inflow[j];
							}
						ODoutflow[i] = (float)(originVol[i] / (newOutflow[i] + 0.00001));
						}
					// Convergence test on the summed absolute change of the four row factors. The
					// break skips the copy into outflow, but ODoutflow already holds the latest
					// row factors, and those are what the final product uses.
					diff = 0;
					for (i = 1; i <= 4; i++)
						{
						diff = diff + Math.Abs(ODoutflow[i] - outflow[i]);
						}
					if (diff < 0.01)
						{
						break;
						}
					for (i = 1; i <= 4; i++)
						{ 
						outflow[i] = ODoutflow[i];
						}
					}
				// Stores the inputs next to the matrix so later code can read the volumes the
				// shares came from.
				for (i = 1; i <= 4; i++)
					{
					SegOriginVol[segNo, segDir, junctionNo, i] = originVol[i];
					SegDestinationVol[segNo, segDir, junctionNo, i] = destinationVol[i];
					for (j = 1; j <= 4; j++)
						{
						// Cell = seed × row factor × column factor / origin volume, i.e. the share
						// of origin i's volume going to destination j, so each row sums to about
						// 1. An origin with zero volume gets a zero row factor and therefore an
						// all-zero row.
						ODmatrix[segNo, segDir, junctionNo, i, j] = (float)(ODseeds[i, j] * ODoutflow[i] * inflow[j] / (originVol[i] + 0.00001));
						}
					}
				}
		}
		/// <summary>
		/// intNo arrives boxed and is converted with Convert.ToInt32. For each timer the result
		/// lands in TimerPermEffGreen, TimerPermL1_LT (start lost time), TimerPermEU_LT (end use)
		/// and caseNo, with the new serve time held in l2s until the final loop blends it into
		/// TimerPermServeTime. A timer whose mode and sequence match no branch keeps its earlier
		/// TimerPermEffGreen and contributes 0 to the blend.
		/// </summary>
		public void ComputePermServeTime(ref object intNo)
		{
			int mThru;
			int leftTimer;
			int i;
			int j;
			int k;
			int m;
			int n;
			int q;
			int phase2;
			int mLeft;
			int concurThruTimer;
			int oppThru;
			int mRight;
			int s;
			float[] l2s = new float[9];
			float totalManeuver;
			float x;
			float x1;
			int y;
			float z;
			float z1;
			float startUpLost;
			float x2;
			float y3;
			float permEndUse;
			object argIntNo;
			object argPhase;
			object argPhase2;
			object argMLeft;
			object argOppThru;
			object argQ;
			object argK;
			object argLeftTimer;
			object argN;
			object argM;
			object argConcurThruTimer;
			object argX;
			object argX1;
			object argFlag;
			object argLostTime;
			object argEndUse;
			object argExtra;

			 // for each phase
			for (j = 0; j <= 8; j++)
				{
				// l2s starts at 0, so a timer that never reaches an assignment adds 0 to the blend
				// at the end.
				l2s[j] = 0;
				}
			i = Convert.ToInt32(intNo);
			for (j = 1; j <= 8; j++)
				{
				// TimerPhaseAssign[i, j, 0..3] gives timer j's phase and its left, through and
				// right movement indices; the movement indices then select entries in IntLanesN,
				// IntEndUseN and IntStartUpLostTimeN.
				phase2 = TimerPhaseAssign[i, j, 0];
				mLeft = TimerPhaseAssign[i, j, 1];
				mThru = TimerPhaseAssign[i, j, 2];
				mRight = TimerPhaseAssign[i, j, 3];
				// Resets every per-timer local so values from the previous timer cannot leak into
				// ComputePhaseAndTimerSettings or into the branches below.
				s = 0;
				totalManeuver = 0;
				y3 = 0;
				oppThru = 0;
				q = 0;
				k = 0;
				x = 0;
				x1 = 0;
				leftTimer = 0;
				n = 0;
				m = 0;
				concurThruTimer = 0;
				// Skips phases with no lanes on mLeft, mThru or mRight. Their l2s entry stays
				// at 0 and their TimerPermEffGreen is left as it was.
				if  (IntLanesN[i, mLeft] + IntLanesN[i, mThru] + IntLanesN[i, mRight] > 0)
					{
					// The callee takes ref object parameters and may replace any box, so each
					// result is read back with a Convert call right after the call.
					argIntNo = i;
					argPhase = j;
					argPhase2 = phase2;
					argMLeft = mLeft;
					argOppThru = oppThru;
					argQ = q;
					argK = k;
					argLeftTimer = leftTimer;
					argN = n;
					argM = m;
					argConcurThruTimer = concurThruTimer;
					argX = x;
					argX1 = x1;
					// The related indices (q, n, m, concurThruTimer, leftTimer, oppThru) are filled
					// here and then unboxed. Every branch below relies on them, so this call must
					// come before the lookups that follow.
					ComputePhaseAndTimerSettings(ref argIntNo, ref argPhase, ref argPhase2, ref argMLeft, ref argOppThru, ref argQ, ref argK, ref argLeftTimer, ref argN, ref argM, ref argConcurThruTimer, ref argX, ref argX1);
					x1 = Convert.ToSingle(argX1);
					x = Convert.ToSingle(argX);
					concurThruTimer = Convert.ToInt32(argConcurThruTimer);
					m = Convert.ToInt32(argM);
					n = Convert.ToInt32(argN);
					leftTimer = Convert.ToInt32(argLeftTimer);
					k = Convert.ToInt32(argK);
					q = Convert.ToInt32(argQ);
					oppThru = Convert.ToInt32(argOppThru);
					mLeft = Convert.ToInt32(argMLeft);
					phase2 = Convert.ToInt32(argPhase2);
					// Re-boxes i and the new n, since the previous call may have replaced the
					// boxes held by argIntNo and argN.
					argIntNo = i;
					argN = n;
					// s picks the movement slot of timer n, as chosen by getLongerLTTHRT, whose
					// queue clearance applies; y is that movement's index.
					s = getLongerLTTHRT(ref argIntNo, ref argN);
					y = TimerPhaseAssign[i, n, s];
					// z = queue clearance time of that movement plus its start-up lost time, and
					// the serve-time formulas subtract it. z1 is the left movement's end use,
					// which is added to usable green, and startUpLost is the left movement's lost
					// time at the start.
					z = TimerQueClearTime[i, n, s] + IntStartUpLostTimeN[i, y];
					z1 = IntEndUseN[i, mLeft];
					startUpLost = IntStartUpLostTimeN[i, mLeft];
					// compute left turn time available for the left turn phase.
					//        left turn mode is protected
					if (PhaseLeftModeN[i, phase2] == "Pr/Pm")
						{
						if (IntLanesN[i, mLeft] > 0)
							{
							// & is the non-short-circuit logical AND on bools, so both string
							// comparisons always run; this case is phase2 and q both leading.
							if (PhaseSequenceN[i, phase2] == "Lead" & PhaseSequenceN[i, q] == "Lead")
								{
								// caseNo records which formula was used: 1.1 to 1.4 for the four
								// Pr/Pm sequence cases.
								caseNo[i, j] = (float)1.1;
								x2 = 0;
								// x2 is the start lost time of the permissive part. It is non-zero
								// only when timer m runs past j's green (duration minus
								// intergreen), and it equals the overrun plus startUpLost minus
								// z1, clamped to [0, startUpLost]. Example: j green 20 − 4 = 16, m
								// 18, startUpLost 2, z1 1 → 18 − 16 + 2 − 1 = 3 → clamped to 2.
								totalManeuver = TimerDuration[i, j] - TimerIntergreen[i, j];
								if (TimerDuration[i, m] > totalManeuver)
									{
									x2 = TimerDuration[i, m] - totalManeuver + startUpLost - z1;
									if (x2 < 0)
										{
										x2 = 0;
										}
									if (x2 > startUpLost)
										{
										x2 = startUpLost;
										}
									}
								TimerPermL1_LT[i, j] = x2;
								TimerPermEU_LT[i, j] = z1;
								// When PhaseDallasN is 1, both effective green and serve time come
								// from the helper functions with flag 1 and the full startUpLost;
								// otherwise the closed-form formulas in the else branch are used.
								// The same split repeats in every case below.
								if (PhaseDallasN[i, phase2] == 1)
									{
									argIntNo = i;
									argConcurThruTimer = concurThruTimer;
									argN = n;
									argFlag = 1;
									argLostTime = startUpLost;
									argEndUse = z1;
									TimerPermEffGreen[i, j] = getPermissiveLeftEffGreen(ref argIntNo, ref argConcurThruTimer, ref argN, ref argFlag, ref argLostTime, ref argEndUse);
									argIntNo = i;
									argPhase = j;
									argConcurThruTimer = concurThruTimer;
									argN = n;
									argFlag = 1;
									argExtra = 0.0;
									argEndUse = z1;
									l2s[j] = getPermissiveLeftServeTime(ref argIntNo, ref argPhase, ref argConcurThruTimer, ref argN, ref argFlag, ref argExtra, ref argEndUse);
									}
								else
									{
									if (TimerDuration[i, m] < TimerDuration[i, j])
										{
										// When m is shorter than j, effective green = n's duration
										// minus concurThruTimer's intergreen, minus x2, plus z1,
										// floored at 0.1.
										TimerPermEffGreen[i, j] = TimerDuration[i, n] - TimerIntergreen[i, concurThruTimer] - x2 + z1;
										if (TimerPermEffGreen[i, j] < 0.1)
											{
											TimerPermEffGreen[i, j] = (float)0.1;
											}
										// The serve time uses the same window but subtracts z
										// instead of x2, clamped to [0, effective green]. Example:
										// n 30, intergreen 4, z 10, z1 2 → 18; with x2 0 the
										// effective green is 28, so l2s is 18.
										totalManeuver = (float)(TimerDuration[i, n] - z - TimerIntergreen[i, concurThruTimer] - 0.0 + z1);
										if (totalManeuver < 0)
											{
											totalManeuver = 0;
											}
										if (totalManeuver > TimerPermEffGreen[i, j])
											{
											totalManeuver = TimerPermEffGreen[i, j];
											}
										l2s[j] = totalManeuver;
										}
									else if (TimerDuration[i, m] >= TimerDuration[i, j])
										{
										// When m lasts at least as long as j, the helper (flag 0,
										// lost time x2) supplies the effective green. The serve
										// time is the lesser of the time j and n run beyond m and
										// the time n runs beyond z, each less the intergreen and
										// plus z1, then clamped to [0, effective green].
										argIntNo = i;
										argConcurThruTimer = concurThruTimer;
										argN = n;
										argFlag = 0;
										argLostTime = x2;
										argEndUse = z1;
										TimerPermEffGreen[i, j] = getPermissiveLeftEffGreen(ref argIntNo, ref argConcurThruTimer, ref argN, ref argFlag, ref argLostTime, ref argEndUse);
										totalManeuver = (float)(TimerDuration[i, j] + TimerDuration[i, n] - TimerDuration[i, m] - TimerIntergreen[i, concurThruTimer] - 0.0 + z1);
										y3 = (float)(TimerDuration[i, n] - z - TimerIntergreen[i, concurThruTimer] - 0.0 + z1);
										if (y3 < totalManeuver)
											{
											totalManeuver = y3;
											}
										if (totalManeuver < 0)
											{
											totalManeuver = 0;
											}
										if (totalManeuver > TimerPermEffGreen[i, j])
											{
											totalManeuver = TimerPermEffGreen[i, j];
											}
										l2s[j] = totalManeuver;
										}
									}
								}
							else if (PhaseSequenceN[i, phase2] == "Lead" & PhaseSequenceN[i, q] == "Lag" | PhaseSequenceN[i, phase2] == "Lead" & PhaseLeftModeN[i, q] == "Perm." | PhaseSequenceN[i, phase2] == "Lead" & PhaseLeftModeN[i, oppThru] == "Perm.")
								{
								//          leading phase with permissive left turns
								caseNo[i, j] = (float)1.2;
								// Reached when phase2 leads and q lags, or q is permissive, or
								// oppThru is permissive (& binds tighter than |). Start lost time
								// is 0 and end use is z1.
								TimerPermL1_LT[i, j] = 0;
								TimerPermEU_LT[i, j] = z1;
								if (PhaseDallasN[i, phase2] == 1)
									{
									argIntNo = i;
									argConcurThruTimer = concurThruTimer;
									argN = n;
									argFlag = 1;
									argLostTime = startUpLost;
									argEndUse = z1;
									TimerPermEffGreen[i, j] = getPermissiveLeftEffGreen(ref argIntNo, ref argConcurThruTimer, ref argN, ref argFlag, ref argLostTime, ref argEndUse);
									argIntNo = i;
									argPhase = j;
									argConcurThruTimer = concurThruTimer;
									argN = n;
									argFlag = 1;
									argExtra = 0.0;
									argEndUse = z1;
									l2s[j] = getPermissiveLeftServeTime(ref argIntNo, ref argPhase, ref argConcurThruTimer, ref argN, ref argFlag, ref argExtra, ref argEndUse);
									}
								else
									{
									// Effective green = concurThruTimer's green minus leftTimer's
									// duration plus z1, floored at 0.1; the serve time also
									// subtracts z. Example: 40 − 4 − 12 + 2 = 26, and with z 8 the
									// serve time is 18.
									totalManeuver = (float)(TimerDuration[i, concurThruTimer] - TimerIntergreen[i, concurThruTimer] - TimerDuration[i, leftTimer] - 0.0 + z1);
									if (totalManeuver < 0.1)
										{
										totalManeuver = (float)0.1;
										}
									TimerPermEffGreen[i, j] = totalManeuver;
									totalManeuver = (float)(TimerDuration[i, concurThruTimer] - TimerIntergreen[i, concurThruTimer] - TimerDuration[i, leftTimer] - z - 0.0 + z1);
									if (totalManeuver < 0)
										{
										totalManeuver = 0;
										}
									if (totalManeuver > TimerPermEffGreen[i, j])
										{
										totalManeuver = TimerPermEffGreen[i, j];
										}
									l2s[j] = totalManeuver;
									}
								}
							else if (PhaseSequenceN[i, phase2] == "Lag" & PhaseSequenceN[i, q] == "Lead")
								{
								//          lagging phase with leading permissive left turns
								caseNo[i, j] = (float)1.3;
								// Lagging phase after a leading q: start lost time is startUpLost
								// and end use is 0, and neither closed-form formula below adds z1.
								TimerPermL1_LT[i, j] = startUpLost;
								TimerPermEU_LT[i, j] = 0;
								if (PhaseDallasN[i, phase2] == 1)
									{
									argIntNo = i;
									argConcurThruTimer = concurThruTimer;
									argN = n;
									argFlag = 1;
									argLostTime = startUpLost;
									argEndUse = z1;
									TimerPermEffGreen[i, j] = getPermissiveLeftEffGreen(ref argIntNo, ref argConcurThruTimer, ref argN, ref argFlag, ref argLostTime, ref argEndUse);
									argIntNo = i;
									argPhase = j;
									argConcurThruTimer = concurThruTimer;
									argN = n;
									argFlag = 1;
									argExtra = 0.0;
									argEndUse = z1;
									l2s[j] = getPermissiveLeftServeTime(ref argIntNo, ref argPhase, ref argConcurThruTimer, ref argN, ref argFlag, ref argExtra, ref argEndUse);
									}
								else
									{
									// Effective green = n's green minus m's duration minus
									// startUpLost, floored at 0.1.
									totalManeuver = (float)(TimerDuration[i, n] - TimerIntergreen[i, n] - TimerDuration[i, m] - startUpLost + 0.0);
									if (totalManeuver < 0.1)
										{
										totalManeuver = (float)0.1;
										}
									TimerPermEffGreen[i, j] = totalManeuver;
									// The serve time starts after the later of m's end and z.
									// Example: m 12, z 15 → 15, so an n green of 30 − 4 leaves 11.
									totalManeuver = TimerDuration[i, m];
									if (z > totalManeuver)
										{
										totalManeuver = z;
										}
									totalManeuver = (float)(TimerDuration[i, n] - TimerIntergreen[i, n] - totalManeuver - 0.0 + 0.0);
									if (totalManeuver < 0)
										{
										totalManeuver = 0;
										}
									if (totalManeuver > TimerPermEffGreen[i, j])
										{
										totalManeuver = TimerPermEffGreen[i, j];
										}
									l2s[j] = totalManeuver;
									}
								}
							else if (PhaseSequenceN[i, phase2] == "Lag" & PhaseSequenceN[i, q] == "Lag" | PhaseSequenceN[i, phase2] == "Lag" & PhaseLeftModeN[i, q] == "Perm." | PhaseSequenceN[i, phase2] == "Lag" & PhaseLeftModeN[i, oppThru] == "Perm.")
								{
								//          lagging phase with lagging permissive left turns
								caseNo[i, j] = (float)1.4;
								// y3 = green length of concurThruTimer (duration minus
								// intergreen).
								y3 = TimerDuration[i, concurThruTimer] - TimerIntergreen[i, concurThruTimer];
								// Permissive end use is the part of phase n that runs past
								// concurThruTimer's green, clamped to [0, z1]. For example, with n at 30
								// and concurThruTimer green at 25, 5 is used; if z1 is 3, the value is
								// limited to 3.
								permEndUse = TimerDuration[i, n] - y3;
								if (permEndUse < 0)
									{
									permEndUse = 0;
									}
								if (permEndUse > z1)
									{
									permEndUse = z1;
									}
								TimerPermL1_LT[i, j] = startUpLost;
								TimerPermEU_LT[i, j] = permEndUse;
								if (PhaseDallasN[i, phase2] == 1)
									{
									argIntNo = i;
									argConcurThruTimer = concurThruTimer;
									argN = n;
									argFlag = 1;
									argLostTime = startUpLost;
									argEndUse = z1;
									TimerPermEffGreen[i, j] = getPermissiveLeftEffGreen(ref argIntNo, ref argConcurThruTimer, ref argN, ref argFlag, ref argLostTime, ref argEndUse);
									argIntNo = i;
									argPhase = j;
									argConcurThruTimer = concurThruTimer;
									argN = n;
									argFlag = 1;
									argExtra = 0.0;
									argEndUse = z1;
									l2s[j] = getPermissiveLeftServeTime(ref argIntNo, ref argPhase, ref argConcurThruTimer, ref argN, ref argFlag, ref argExtra, ref argEndUse);
									}
								else
									{
									// Uses the shorter of the two greens, n and concurThruTimer. The
									// permissive movement can only run while both are showing
									// green.
									totalManeuver = TimerDuration[i, n] - TimerIntergreen[i, n];
									if (y3 < totalManeuver)
										{
										totalManeuver = y3;
										}
									// Here the effective green uses permEndUse rather than z1 and
									// has no 0.1 floor. The serve time takes the same shorter
									// green, less z, plus permEndUse, clamped to [0, effective
									// green].
									TimerPermEffGreen[i, j] = totalManeuver - startUpLost + permEndUse;
									y3 = (float)(totalManeuver - z - 0.0 + permEndUse);
									if (y3 < 0)
										{
										y3 = 0;
										}
									if (y3 > TimerPermEffGreen[i, j])
										{
										y3 = TimerPermEffGreen[i, j];
										}
									l2s[j] = y3;
									}
								}
							}
						}
					else if (PhaseLeftModeN[i, phase2] == "Prot.")
						{
						// Protected-only phases, "--" phases without a shared timer, Split phases
						// and permissive phases without left volume all get zero permissive green
						// and zero serve time.
						l2s[j] = 0;
						TimerPermEffGreen[i, j] = 0;
						}
					else if (PhaseLeftModeN[i, phase2] == "--" & TimerProtPermWithShared[i, j] == 0)
						{
						l2s[j] = 0;
						TimerPermEffGreen[i, j] = 0;
						}
					else if (PhaseLeftModeN[i, phase2] == "Perm.")
						{
						// Permissive-only left turns are worked out only when the left movement
						// carries volume.
						if (IntVolumeN[i, mLeft] > 0)
							{
							if (PhaseSequenceN[i, q] == "Lead")
								{
								// Conversion.Int keeps the integer part of the value already in
								// caseNo and replaces the fraction with .3; this method never sets
								// that integer part.
								caseNo[i, j] = (float)(Conversion.Int(caseNo[i, j]) + 0.3);
								TimerPermL1_LT[i, j] = startUpLost;
								TimerPermEU_LT[i, j] = z1;
								if (PhaseDallasN[i, phase2] == 1)
									{
									argIntNo = i;
									argConcurThruTimer = concurThruTimer;
									argN = n;
									argFlag = 1;
									argLostTime = startUpLost;
									argEndUse = z1;
									TimerPermEffGreen[i, j] = getPermissiveLeftEffGreen(ref argIntNo, ref argConcurThruTimer, ref argN, ref argFlag, ref argLostTime, ref argEndUse);
									argIntNo = i;
									argPhase = j;
									argConcurThruTimer = concurThruTimer;
									argN = n;
									argFlag = 1;
									argExtra = 0.0;
									argEndUse = z1;
									l2s[j] = getPermissiveLeftServeTime(ref argIntNo, ref argPhase, ref argConcurThruTimer, ref argN, ref argFlag, ref argExtra, ref argEndUse);
									}
								else
									{
									// Same shape as the lagging Pr/Pm case, except that z1 is
									// added to both the effective green and the serve time.
									totalManeuver = (float)(TimerDuration[i, n] - TimerIntergreen[i, n] - TimerDuration[i, m] - startUpLost + z1);
									if (totalManeuver < 0.1)
										{
										totalManeuver = (float)0.1;
										}
									TimerPermEffGreen[i, j] = totalManeuver;
									totalManeuver = TimerDuration[i, m];
									if (z > totalManeuver)
										{
										totalManeuver = z;
										}
									totalManeuver = (float)(TimerDuration[i, n] - TimerIntergreen[i, n] - totalManeuver - 0.0 + z1);
									if (totalManeuver < 0)
										{
										totalManeuver = 0;
										}
									if (totalManeuver > TimerPermEffGreen[i, j])
										{
										totalManeuver = TimerPermEffGreen[i, j];
										}
									l2s[j] = totalManeuver;
									}
								}
							else if (PhaseSequenceN[i, q] == "Lag")
								{
								caseNo[i, j] = (float)(Conversion.Int(caseNo[i, j]) + 0.4);
								TimerPermL1_LT[i, j] = startUpLost;
								TimerPermEU_LT[i, j] = z1;
								if (PhaseDallasN[i, phase2] == 1)
									{
									argIntNo = i;
									argConcurThruTimer = concurThruTimer;
									argN = n;
									argFlag = 1;
									argLostTime = startUpLost;
									argEndUse = z1;
									TimerPermEffGreen[i, j] = getPermissiveLeftEffGreen(ref argIntNo, ref argConcurThruTimer, ref argN, ref argFlag, ref argLostTime, ref argEndUse);
									argIntNo = i;
									argPhase = j;
									argConcurThruTimer = concurThruTimer;
									argN = n;
									argFlag = 1;
									argExtra = 0.0;
									argEndUse = z1;
									l2s[j] = getPermissiveLeftServeTime(ref argIntNo, ref argPhase, ref argConcurThruTimer, ref argN, ref argFlag, ref argExtra, ref argEndUse);
									}
								else
									{
									// Uses the shorter of the concurThruTimer and n greens, less
									// startUpLost plus z1, for the effective green; the serve time
									// subtracts z instead of startUpLost.
									y3 = TimerDuration[i, concurThruTimer] - TimerIntergreen[i, concurThruTimer];
									totalManeuver = TimerDuration[i, n] - TimerIntergreen[i, n];
									if (y3 < totalManeuver)
										{
										totalManeuver = y3;
										}
									TimerPermEffGreen[i, j] = totalManeuver - startUpLost + z1;
									totalManeuver = (float)(totalManeuver - z - 0.0 + z1);
									if (totalManeuver < 0)
										{
										totalManeuver = 0;
										}
									if (totalManeuver > TimerPermEffGreen[i, j])
										{
										totalManeuver = TimerPermEffGreen[i, j];
										}
									l2s[j] = totalManeuver;
									}
								}
							else
								{
								// When q is neither Lead nor Lag, both values come from the
								// helpers with flag 0, and caseNo is left unchanged.
								TimerPermL1_LT[i, j] = startUpLost;
								TimerPermEU_LT[i, j] = z1;
								argIntNo = i;
								argConcurThruTimer = concurThruTimer;
								argN = n;
								argFlag = 0;
								argLostTime = startUpLost;
								argEndUse = z1;
								TimerPermEffGreen[i, j] = getPermissiveLeftEffGreen(ref argIntNo, ref argConcurThruTimer, ref argN, ref argFlag, ref argLostTime, ref argEndUse);
								argIntNo = i;
								argPhase = j;
								argConcurThruTimer = concurThruTimer;
								argN = n;
								argFlag = 0;
								argExtra = 0.0;
								argEndUse = z1;
								l2s[j] = getPermissiveLeftServeTime(ref argIntNo, ref argPhase, ref argConcurThruTimer, ref argN, ref argFlag, ref argExtra, ref argEndUse);
								}
							}
						else
							{
							l2s[j] = 0;
							TimerPermEffGreen[i, j] = 0;
							}
						}
					else if (PhaseLeftModeN[i, phase2] == "Split")
						{
						l2s[j] = 0;
						TimerPermEffGreen[i, j] = 0;
						}
					else if (PhaseLeftModeN[i, phase2] == "--" & TimerProtPermWithShared[i, j] > 0) // shared LT phases
						{ 
						//shared LT phase...
						phase2 = TimerPhaseAssign[i, leftTimer, 0];  // obtain the phase2 associated with the Shared LT phase
						// Only shared LT phases with no lanes of their own on mLeft are handled.
						// If mLeft has lanes, this leaves l2s at 0 and the effective green
						// unchanged.
						if (IntLanesN[i, mLeft] == 0) 
							{
							// These three cases mirror 1.2, 1.3 and 1.4 and set caseNo fractions
							// .2, .3 and .4. When phase2 and q both lead and neither q nor oppThru
							// is permissive, no test matches, l2s stays 0 and the effective green
							// is left unchanged.
							if (PhaseSequenceN[i, phase2] == "Lead" & PhaseSequenceN[i, q] == "Lag" | PhaseSequenceN[i, phase2] == "Lead" & PhaseLeftModeN[i, q] == "Perm." | PhaseSequenceN[i, phase2] == "Lead" & PhaseLeftModeN[i, oppThru] == "Perm.")
								{
								//          leading phase with permissive left turns
								caseNo[i, j] = (float)(Conversion.Int(caseNo[i, j]) + 0.2);
								TimerPermL1_LT[i, j] = 0;
								TimerPermEU_LT[i, j] = z1;
								if (PhaseDallasN[i, phase2] == 1)
									{
									argIntNo = i;
									argConcurThruTimer = concurThruTimer;
									argN = n;
									argFlag = 1;
									argLostTime = startUpLost;
									argEndUse = z1;
									TimerPermEffGreen[i, j] = getPermissiveLeftEffGreen(ref argIntNo, ref argConcurThruTimer, ref argN, ref argFlag, ref argLostTime, ref argEndUse);
									argIntNo = i;
									argPhase = j;
									argConcurThruTimer = concurThruTimer;
									argN = n;
									argFlag = 1;
									argExtra = 0.0;
									argEndUse = z1;
									l2s[j] = getPermissiveLeftServeTime(ref argIntNo, ref argPhase, ref argConcurThruTimer, ref argN, ref argFlag, ref argExtra, ref argEndUse);
									}
								else
									{
									totalManeuver = (float)(TimerDuration[i, concurThruTimer] - TimerIntergreen[i, concurThruTimer] - TimerDuration[i, leftTimer] - 0.0 + z1);
									if (totalManeuver < 0.1)
										{
										totalManeuver = (float)0.1;
										}
									TimerPermEffGreen[i, j] = totalManeuver;
									totalManeuver = (float)(TimerDuration[i, concurThruTimer] - TimerIntergreen[i, concurThruTimer] - TimerDuration[i, leftTimer] - z - 0.0 + z1);
									if (totalManeuver < 0)
										{
										totalManeuver = 0;
										}
									if (totalManeuver > TimerPermEffGreen[i, j])
										{
										totalManeuver = TimerPermEffGreen[i, j];
										}
									l2s[j] = totalManeuver;
									}
								}
							else if (PhaseSequenceN[i, phase2] == "Lag" & PhaseSequenceN[i, q] == "Lead")
								{
								//          lagging phase with leading permissive left turns
								caseNo[i, j] = (float)(Conversion.Int(caseNo[i, j]) + 0.3);
								TimerPermL1_LT[i, j] = startUpLost;
								TimerPermEU_LT[i, j] = 0;
								if (PhaseDallasN[i, phase2] == 1)
									{
									argIntNo = i;
									argConcurThruTimer = concurThruTimer;
									argN = n;
									argFlag = 1;
									argLostTime = startUpLost;
									argEndUse = z1;
									TimerPermEffGreen[i, j] = getPermissiveLeftEffGreen(ref argIntNo, ref argConcurThruTimer, ref argN, ref argFlag, ref argLostTime, ref argEndUse);
									argIntNo = i;
									argPhase = j;
									argConcurThruTimer = concurThruTimer;
									argN = n;
									argFlag = 1;
									argExtra = 0.0;
									argEndUse = z1;
									l2s[j] = getPermissiveLeftServeTime(ref argIntNo, ref argPhase, ref argConcurThruTimer, ref argN, ref argFlag, ref argExtra, ref argEndUse);
									}
								else
									{
									totalManeuver = (float)(TimerDuration[i, n] - TimerIntergreen[i, n] - TimerDuration[i, m] - startUpLost + 0.0);
									if (totalManeuver < 0.1)
										{
										totalManeuver = (float)0.1;
										}
									TimerPermEffGreen[i, j] = totalManeuver;
									totalManeuver = TimerDuration[i, m];
									if (z > totalManeuver)
										{
										totalManeuver = z;
										}
									totalManeuver = (float)(TimerDuration[i, n] - TimerIntergreen[i, n] - totalManeuver - 0.0 + 0.0);
									if (totalManeuver < 0)
										{
										totalManeuver = 0;
										}
									if (totalManeuver > TimerPermEffGreen[i, j])
										{
										totalManeuver = TimerPermEffGreen[i, j];
										}
									l2s[j] = totalManeuver;
									}
								}
							else if (PhaseSequenceN[i, phase2] == "Lag" & PhaseSequenceN[i, q] == "Lag" | PhaseSequenceN[i, phase2] == "Lag" & PhaseLeftModeN[i, q] == "Perm." | PhaseSequenceN[i, phase2] == "Lag" & PhaseLeftModeN[i, oppThru] == "Perm.")
								{
								//          lagging phase with lagging permissive left turns
								caseNo[i, j] = (float)(Conversion.Int(caseNo[i, j]) + 0.4);
								y3 = TimerDuration[i, concurThruTimer] - TimerIntergreen[i, concurThruTimer];
								permEndUse = TimerDuration[i, n] - y3;
								if (permEndUse < 0)
									{
									permEndUse = 0;
									}
								if (permEndUse > z1)
									{
									permEndUse = z1;
									}
								TimerPermL1_LT[i, j] = startUpLost;
								TimerPermEU_LT[i, j] = permEndUse;
								if (PhaseDallasN[i, phase2] == 1)
									{
									argIntNo = i;
									argConcurThruTimer = concurThruTimer;
									argN = n;
									argFlag = 1;
									argLostTime = startUpLost;
									argEndUse = z1;
									TimerPermEffGreen[i, j] = getPermissiveLeftEffGreen(ref argIntNo, ref argConcurThruTimer, ref argN, ref argFlag, ref argLostTime, ref argEndUse);
									argIntNo = i;
									argPhase = j;
									argConcurThruTimer = concurThruTimer;
									argN = n;
									argFlag = 1;
									argExtra = 0.0;
									argEndUse = z1;
									l2s[j] = getPermissiveLeftServeTime(ref argIntNo, ref argPhase, ref argConcurThruTimer, ref argN, ref argFlag, ref argExtra, ref argEndUse);
									}
								else
									{
									totalManeuver = TimerDuration[i, n] - TimerIntergreen[i, n];
									if (y3 < totalManeuver)
										{
										totalManeuver = y3;
										}
									TimerPermEffGreen[i, j] = totalManeuver - startUpLost + permEndUse;
									y3 = (float)(totalManeuver - z - 0.0 + permEndUse);
									if (y3 < 0)
										{
										y3 = 0;
										}
									if (y3 > TimerPermEffGreen[i, j])
										{
										y3 = TimerPermEffGreen[i, j];
										}
									l2s[j] = y3;
									}
								}
							}
						}
					}
				}
				//end j

			for (j = 1; j <= 8; j++)
				{
				// Averages the stored serve time with the new l2s, treating anything below
				// smallNbr as 0. Examples: stored 10, new 14 → 12; stored below smallNbr, new 14 →
				// 7; both below → 0. Each call moves the stored value halfway toward the new one,
				// whereas TimerPermEffGreen is simply overwritten.
				if (TimerPermServeTime[i, j] >= smallNbr & l2s[j] >= smallNbr)
					{
					TimerPermServeTime[i, j] = (float)((TimerPermServeTime[i, j] + l2s[j]) / 2.0);
					}
				else if (TimerPermServeTime[i, j] < smallNbr & l2s[j] >= smallNbr)
					{
					TimerPermServeTime[i, j] = (float)((0.0 + l2s[j]) / 2.0);
					}
				else if (TimerPermServeTime[i, j] >= smallNbr & l2s[j] < smallNbr)
					{
					TimerPermServeTime[i, j] = (float)((TimerPermServeTime[i, j] + 0.0) / 2.0);
					}
				else
					{
					TimerPermServeTime[i, j] = 0;
					}
				}
		}
	}
}
