using System;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;

namespace HCM6thLib
{
    public partial class HCM : GlobalConstants
    {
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
    }
}
