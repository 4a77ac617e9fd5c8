/*
 * Static tuning values shared by both simulations. With the defaults a snapshot is sent every 0.1
 * s, render time trails by 0.01 s and 20 latency samples are averaged.
 */
namespace InterpolationTest
{
    public class Settings
    {
        public static double physicsStepServer = 0.01;

        public static double snapStoreTime = 1;
        public static double snapStep = physicsStepServer * 10;
        public static double timeOffset = Settings.snapStep * 0.1;
        public static double smoothTimerSpeed = 0.1;
        public static uint latencySampleAmmount = (uint)(1 / Settings.snapStep * 2);
        public static double reactExtrapoTime = 0.001;
        public static double reactDifference = 0.01;

        public static double lag = 0.1;
        public static Vector2D defaultVelocity = new Vector2D(0, 0.5);

    }
}
