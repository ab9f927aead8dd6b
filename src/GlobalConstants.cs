/*
 * Holds two calibration factors that HCM inherits for profile projection.
 */
namespace HCM6thLib
{
    public class GlobalConstants
    {
        public float CalibAlphaBeta;
        public float CalibTravelTime;

    }
}
