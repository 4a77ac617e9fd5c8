namespace InterpolationTest
{
    public class Settings
    {
        public static double physicsStepServer = 0.01; //then modeling 100 times every second
        public static double snapStoreTime = 1.0;  //1sec
        /// <summary>
        /// Static initializers run in textual order, so this must stay after physicsStepServer. 0.1
        /// s gives 10 snapshots per second.
        /// </summary>
        public static double snapStep = physicsStepServer * 10;

        public static double timeOffset = snapStep * 1;//how long between we are saw before the rendered time

        //for sniffing
        public static uint latencySampleAmmount = (uint)(1.0 / snapStep * 4);//how many samples to hold in meantimenet

        public static double lag = 0.01; //0.05 = 50ms in practice notice that it go beyond the rendered time, and we could get wrong snapshot

        public static Vector2D defaultVelocity = new Vector2D(0, 0.5);
    }
}
