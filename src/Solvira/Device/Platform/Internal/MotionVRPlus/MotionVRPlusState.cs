/*
 * Base for MotionVR+ states; GetState casts each subclass's integer state ID to the State enum.
 */
using AForge.Math;
using UnityEngine;
using LorreNix;
using Solvira.Device.Platform.Internal.MotionVR;

namespace Solvira.Device.Platform.Internal.MotionVRPlus
{
    public abstract class MotionVRPlusState : StateMachine.State
    {
        public virtual State GetState()
        {
            return (State)GetStateID();
        }
    }
}
