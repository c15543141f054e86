// The surge jobs (MotionVRPlus), one typed command each (see the README's command list).
using System;
using Solvira.Device.Platform;

static partial class Program
{
    /// <summary>
    /// Registers the surge commands. Each one sends its parsed numbers straight to MotionVRPlus, so
    /// the order and count of the words are the arguments' order and count.
    /// </summary>
    static partial void AddSurgeCommands()
    {
        Commands["surge"] = a => MotionVRPlus.SendSurge(Number(a[1]));
        Commands["speed"] = a => MotionVRPlus.SendSpeed(Number(a[1]));
        // Both numbers go into one SurgeData in typed order, for a single send.
        Commands["surgedata"] = a => MotionVRPlus.SendData(new SurgeData(Number(a[1]), Number(a[2])));
        Commands["realsurge"] = a => MotionVRPlus.SendRealSurgePosition(Number(a[1]));
        Commands["realspeed"] = a => MotionVRPlus.SendRealSurgeSpeed(Number(a[1]));
        // Same two-number order as surgedata, but sent as the real position and speed.
        Commands["realsurgedata"] = a => MotionVRPlus.SendRealSurgePositionAndSpeed(Number(a[1]), Number(a[2]));
        Commands["stopmoving"] = a => MotionVRPlus.StopMoving();
        Commands["surgestate"] = a =>
        {
            var real = MotionVRPlus.GetRealData();
            // The device state comes from the DynamicSurgeDevice_MotionVRPlus built in Scene. The
            // doubled braces print literal braces around the real data, labelled in m and m/s.
            Console.WriteLine($"surge {Scene.surge.GetState()} found {MotionVRPlus.IsFound()} ready {MotionVRPlus.IsReady()} sent {MotionVRPlus.GetData()} real {{ Surge : {real.Surge} m, Speed : {real.Speed} m/s }}");
        };
    }
}
