// The tilting platform jobs (MotionVR or the motion system), one typed command each (see the
// README's command list).
using System;
using UnityEngine;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal;
using Solvira.Device.Platform.Internal.MotionVR;

static partial class Program
{
    static TransformToMotionMovements follower;

    static partial void AddPlatformCommands()
    {
        Commands["modifiers"] = a => MotionVR.SendModifiers(new LogicalModifiers(Number(a[1]), Number(a[2]), Number(a[3])));
        Commands["rawmodifiers"] = a => MotionVR.SendRawModifiers(new LogicalModifiers(Number(a[1]), Number(a[2]), Number(a[3])));
        Commands["platform"] = a => Console.WriteLine($"platform {MotionVR_Manager.CurrentDynamicPlatformDevice?.GetType().Name} {MotionVR_Manager.CurrentDynamicPlatformDevice?.GetState()} found {MotionVR.IsFound()} ready {MotionVR.IsReady()} sent {MotionVR.GetModifiers()}"
            + $"\nfactors front {MotionVR_Manager.FactorFront} rear {MotionVR_Manager.FactorRear} left {MotionVR_Manager.FactorLeft} right {MotionVR_Manager.FactorRight} top {MotionVR_Manager.FactorTop} bottom {MotionVR_Manager.FactorBottom} global {MotionVR_Manager.FactorGlobal}"
            + $"\nmanual {MotionVR_Manager.ManualControlEnabled} flexible {MotionVR_Manager.FlexibleModeEnabled}");
        // An object that TransformToMotionMovements follows: tilted by pitch and roll degrees (about
        // its x and z axes), raised by height metres and, when surge metres are given, moved
        // forward with followSurge on; "follow off" removes it.
        Commands["follow"] = a =>
        {
            if (a[1] == "off")
            {
                if (follower != null) { UnityEngine.Object.Destroy(follower.origin.gameObject); UnityEngine.Object.Destroy(follower.gameObject); }
                follower = null;
                return;
            }
            if (follower == null) follower = new GameObject("PlatformFollower").AddComponent<TransformToMotionMovements>();
            follower.followSurge = a.Length > 4;
            follower.transform.position = new Vector3(0, Number(a[3]), a.Length > 4 ? Number(a[4]) : 0);
            follower.transform.rotation = Quaternion.Euler(Number(a[1]), 0, Number(a[2]));
        };
    }
}
