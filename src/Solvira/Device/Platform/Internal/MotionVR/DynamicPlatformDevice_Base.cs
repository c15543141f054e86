/*
 * Holds the life cycle and scaling logic that the platform devices build on. It keeps a state
 * machine whose current state ID is reported as a State, seven factor values that scale outgoing
 * pitch, roll and heave, and the quit checks. Subclasses override Initialize, Activate, Update,
 * Send and QuitAllowed. SetFactorPreset ramps every factor toward one value in a coroutine, and
 * ApplyFactors picks a factor by the sign of each axis. CloseDevice cancels an application quit
 * whenever QuitAllowed refuses it.
 */
using System.Collections;
using UnityEngine;

namespace Solvira.Device.Platform.Internal.MotionVR {

    // class of life cycle management
    public class DynamicPlatformDevice_Base : MonoBehaviour {

        protected StateMachine _stateMachine;

        protected Coroutine _moveFactorsCoroutine = null;


        /// <summary>
        /// Limits that subclasses read when turning modifiers into platform positions. Pitch and
        /// roll are in degrees: the serial device converts them with Deg2Rad and tilts by half the
        /// value at a modifier of ±1.
        /// </summary>
        public float MaxPitchAmplitude = 24f;
        public float MaxRollAmplitude = 24f;
        public float MaxHeaveAmplitude = .15f;

        /// <summary>
        /// Every factor starts at 0.25 and is overwritten by the MoveFactors ramp. Front/Rear,
        /// Left/Right and Top/Bottom pair up as the positive and negative sides of pitch, roll and
        /// heave in ApplyFactors.
        /// </summary>
        [Header("Factors")]
        public float _factorGlobal = 0.25f;
        public float _factorFront = 0.25f;
        public float _factorRear = 0.25f;
        public float _factorLeft = 0.25f;
        public float _factorRight = 0.25f;
        public float _factorTop = 0.25f;
        public float _factorBottom = 0.25f;

        public float FactorGlobal { get => _factorGlobal; set => _factorGlobal = value; }
        public float FactorFront { get => _factorFront; set => _factorFront = value; }
        public float FactorRear { get => _factorRear; set => _factorRear = value; }
        public float FactorLeft { get => _factorLeft; set => _factorLeft = value; }
        public float FactorRight { get => _factorRight; set => _factorRight = value; }
        public float FactorTop { get => _factorTop; set => _factorTop = value; }
        public float FactorBottom { get => _factorBottom; set => _factorBottom = value; }

        public virtual void Initialize() {
            _stateMachine = new StateMachine(null);
        }

        public virtual void Activate() { }

        public virtual State GetState() {
            // A missing or stopped machine reads as Disabled, so callers can poll this before
            // Initialize has run or after the machine has stopped.
            if (_stateMachine == null || _stateMachine.IsRunning() == false) {
                return State.Disabled;
            }

            return (State)_stateMachine.GetStateID();
        }

        public virtual void SetFactorPreset(float percentage) {
            // Stopping the previous ramp first keeps at most one ramp alive. The new ramp starts
            // from whatever values the interrupted one had reached.
            if (_moveFactorsCoroutine != null) {
                StopCoroutine(_moveFactorsCoroutine);
            }
            _moveFactorsCoroutine = StartCoroutine(MoveFactors(percentage));
        }

        public virtual bool IsPresetCoroutineRunning() {
            // True from SetFactorPreset until MoveFactors clears the handle after it writes the
            // final values.
            return _moveFactorsCoroutine != null;
        }

        public virtual void Update() { }

        internal virtual void Send(LogicalModifiers logicalModifiers) { Debug.LogError("[MotionVR] Can't send data : No override found"); }

        /// <summary>
        /// Builds a new object and leaves the input as it was. A null input gives a neutral 0,0,0
        /// result.
        /// </summary>
        public LogicalModifiers ApplyFactors(LogicalModifiers modifiers) {
            if (modifiers == null) {
                return new LogicalModifiers(0, 0, 0);
            }

            return new LogicalModifiers(
                ApplyFactor(modifiers.Pitch, FactorRear, FactorFront),
                ApplyFactor(modifiers.Roll, FactorLeft, FactorRight),
                ApplyFactor(modifiers.Heave, FactorBottom, FactorTop)
            );
        }

        /// <summary>
        /// The sign picks the side. Pitch 0.8 with FactorFront 0.5 gives 0.4, while pitch -0.8 with
        /// FactorRear 0.25 gives -0.2. Zero takes factorMax but stays zero.
        /// </summary>
        private float ApplyFactor(float value, float factorMin, float factorMax) {
            if (value >= 0) {
                return value * factorMax;
            }
            return value * factorMin;
        }

        private IEnumerator MoveFactors(float percentage) {
            float base_factorGlobal = FactorGlobal;
            float base_factorFront = FactorFront;
            float base_factorRear = FactorRear;
            float base_factorLeft = FactorLeft;
            float base_factorRight = FactorRight;
            float base_factorTop = FactorTop;
            float base_factorBottom = FactorBottom;
            // The largest gap among the six side factors sets the ramp length. FactorGlobal
            // follows the same timing but does not count toward it; going from all 0.25 to 0.75
            // gives 0.5, so the ramp lasts 1.5 s.
            var maxDistance = Mathf.Max(Mathf.Abs(percentage - FactorFront), Mathf.Abs(percentage - FactorRear), Mathf.Abs(percentage - FactorLeft), Mathf.Abs(percentage - FactorRight), Mathf.Abs(percentage - FactorTop), Mathf.Abs(percentage - FactorBottom));
            var time = 0f;
            // Three seconds per unit of distance: going from 0.25 to 1 takes 2.25 s. A zero
            // distance skips the loop and sets the values on the next frame: the ramp yields once
            // first, so that SetFactorPreset has stored the handle this routine clears at its end.
            var duration = 3 * maxDistance;
            yield return null;
            while (duration > 0f && time < duration) {
                time += Time.deltaTime;

                // Mathf.Lerp clamps t to 0..1, so a last frame that pushes time past duration
                // still lands on the target.
                FactorGlobal = Mathf.Lerp(base_factorGlobal, percentage, time / duration);
                FactorFront = Mathf.Lerp(base_factorFront, percentage, time / duration);
                FactorRear = Mathf.Lerp(base_factorRear, percentage, time / duration);
                FactorLeft = Mathf.Lerp(base_factorLeft, percentage, time / duration);
                FactorRight = Mathf.Lerp(base_factorRight, percentage, time / duration);
                FactorTop = Mathf.Lerp(base_factorTop, percentage, time / duration);
                FactorBottom = Mathf.Lerp(base_factorBottom, percentage, time / duration);
                yield return new WaitForEndOfFrame();
            }
            // Writing the target exactly afterwards covers the zero-duration case and whatever the
            // last Lerp step left short.
            FactorFront = percentage;
            FactorRear = percentage;
            FactorLeft = percentage;
            FactorRight = percentage;
            FactorTop = percentage;
            FactorBottom = percentage;
            FactorGlobal = percentage;
            _moveFactorsCoroutine = null;
        }

        public bool WantsToQuit() {
            return QuitAllowed();
        }

        public virtual void ForcedClosure() { }

        public virtual bool QuitAllowed(bool silentMode = false) {
            return true;
        }

        public void CloseDevice() {
            // Only cancels a quit that is already in progress; when the quit is allowed, nothing
            // happens here.
            if (QuitAllowed() == false) {
                Application.CancelQuit();
            }
        }
    }
}
