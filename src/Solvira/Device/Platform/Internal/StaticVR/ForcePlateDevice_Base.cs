/*
 * Base MonoBehaviour for force-plate devices. The nested PlatformSetting holds the size and
 * spacing of two side-by-side plates and merges per-plate centres of pressure in [-1, 1] into one
 * combined CoP. The virtual hooks log a warning and return zero until a subclass overrides them.
 * GetState reports the state machine's ID, or Disabled when there is none. CloseDevice cancels an
 * application quit whenever QuitAllowed refuses.
 */
using System;
using UnityEngine;

namespace Solvira.Device.Platform.Internal.StaticVR
{
	public class ForcePlateDevice_Base : MonoBehaviour
	{
		#region Implement in order to have a generic ForcePlate

		[Serializable]
		public class PlatformSetting
		{
			public Vector2 platformSize;
			public Vector2 platformSpace;

			/// <summary>
			/// Maps each plate's CoP from [-1, 1] to [0, 1] with InverseLerp, combines each axis in
			/// GetCoPAxis, then remaps to [-1, 1]. Both plates centred with equal weight give an
			/// axis value of 0.5, which becomes 0.
			/// </summary>
			public Vector2 GetCoP(Vector2 leftCoP, float leftWeight, Vector2 rightCoP, float rightWeight)
			{
				float x = GetCoPAxis(
					Mathf.InverseLerp(-1, 1, leftCoP.x), leftWeight,
					Mathf.InverseLerp(-1, 1, rightCoP.x), rightWeight,
					platformSize.x, platformSize.x + platformSpace.x
				);

				float y = GetCoPAxis(
					Mathf.InverseLerp(-1, 1, leftCoP.y), leftWeight,
					Mathf.InverseLerp(-1, 1, rightCoP.y), rightWeight,
					platformSize.y, platformSize.y + platformSpace.y
				);

				return new Vector2(x - 0.5f, y - 0.5f) * 2;
			}

			/// <summary>
			/// Scales a [-1, 1] CoP by half the total size. Example: size (0.5, 0.6) with relative
			/// (1, -0.5) gives (0.25, -0.15). ConvertCoPInverted divides by the same half size.
			/// </summary>
			public Vector2 ConvertCoP(Vector2 relativeCoP)
			{
				Vector2 total_size = GetSize();
				return 0.5f * new Vector2(total_size.x * relativeCoP.x, total_size.y * relativeCoP.y);
			}

			public Vector2 ConvertCoPInverted(Vector2 realCOP)
			{
				Vector2 total_size = GetSize();
				return new Vector2(realCOP.x / (total_size.x * 0.5f), realCOP.y / (total_size.y * 0.5f));
			}

			/// <summary>
			/// The left plate covers [0, size/totalSpace] and the right plate covers [1 -
			/// size/totalSpace, 1], and the result is lerped by the right plate's share of the
			/// weight. Example: size 0.4 and space 0.1 give a ratio of 0.8, a centred left plate
			/// gives 0.4, a centred right plate gives 0.6, and equal weights give 0.5.
			/// </summary>
			private float GetCoPAxis(
				float leftDelta, float leftWeight,
				float rightDelta, float rightWeight,
				float size, float totalSpace)
			{
				// Below 2 units of combined weight the axis returns 0.5, which becomes the centre
				// after the remap in GetCoP.
				if (leftWeight + rightWeight < 2)
					return 0.5f;

				float lerp = leftDelta * size / totalSpace;
				float rightLerp = 1 - size / totalSpace + rightDelta * size / totalSpace;

				// Return a value between 0 and 1
				return Mathf.Lerp(lerp, rightLerp, rightWeight / (leftWeight + rightWeight));
			}

			/// <summary>
			/// Zero total weight returns the centre. On x, the left plate is always anchored at 0
			/// and the right at 1. On y, a positive spacing puts the right plate at the top, a
			/// negative one puts the left plate there, and with zero spacing both span the full
			/// range. Example: size x 0.4 and space x 0.1 map centred plates to 0.4 and 0.6, and
			/// equal weights give 0.5, which is 0.
			/// </summary>
			internal Vector2 ComputeCoP(Vector2 leftPlatformCoP, float leftWeight, Vector2 rightPlatformCoP, float rightWeight)
			{
				if (leftWeight + rightWeight == 0)
					return Vector2.zero;

				Vector2 total_size = GetSize();

				// Convert the CoP in [0, 1] and take the shape and spacing of the platform into account
				Vector2 leftBalanceCoP = (leftPlatformCoP + Vector2.one) / 2;
				Vector2 rightBalanceCoP = (rightPlatformCoP + Vector2.one) / 2;
				float szLx = leftBalanceCoP.x * this.platformSize.x / total_size.x;
				float szLy = this.platformSpace.y >= 0 ? leftBalanceCoP.y * this.platformSize.y / total_size.y : 1 - (1 - leftBalanceCoP.y) * this.platformSize.y / total_size.y;
				float szRx = 1 - (1 - rightBalanceCoP.x) * this.platformSize.x / total_size.x;
				float szRy = this.platformSpace.y <= 0 ? rightBalanceCoP.y * this.platformSize.y / total_size.y : 1 - (1 - rightBalanceCoP.y) * this.platformSize.y / total_size.y;

				// Compute CoP
				Vector2 balanceCoP = (new Vector2(szLx, szLy) * leftWeight + new Vector2(szRx, szRy) * rightWeight) / (leftWeight + rightWeight);

				// Return the result in the [-1, 1] range
				return balanceCoP * 2 - Vector2.one;
			}

			/// <summary>
			/// Return the size of the active area of the force plate. Represents the total area with both platforms
			/// </summary>
			/// <returns></returns>
			public Vector2 GetSize()
			{
				// Spacing is taken as an absolute value, because its sign only selects the y
				// layout in ComputeCoP and must not shrink the extent.
				return platformSize + new Vector2(Mathf.Abs(platformSpace.x), Mathf.Abs(platformSpace.y));
			}
		}

		/// <summary>
		/// Stays null until Initialize runs, and GetState treats a null or stopped machine as
		/// Disabled.
		/// </summary>
		protected StateMachine _stateMachine;
		public PlatformSetting _platformModelSettings;

		protected Vector2 _centerOfGravity;

		#endregion


		public virtual void Initialize()
		{
			// The machine is created without a start state, and subclasses may replace it later.
			_stateMachine = new StateMachine(null);
		}

		public virtual void Update()
		{
		}

		public virtual void Activate()
		{
		}

		public virtual State GetState()
		{
			if (_stateMachine != null && _stateMachine.IsRunning())
				return (State)_stateMachine.GetStateID();
			return State.Disabled;
		}

		public virtual void Tare()
		{
		}

		/// <summary>
		/// Return CoP between -1 and 1
		/// </summary>
		public virtual Vector2 GetCoP()
		{
			Debug.LogWarning("GetCoP isn't defined. Please create an override!");
			return Vector2.zero;
		}


		public virtual Vector2 GetFlexibleModeCoP()
		{
			Debug.LogWarning("GetFlexibleModeCoP isn't defined. Please create an override!");
			return Vector2.zero;
		}

		/// <summary>
		/// The base version returns 0 on every path.
		/// </summary>
		public virtual float GetWeight()
		{
			Debug.LogWarning("GetWeight isn't defined. Please create an override!");

			if (GetState() != State.Running)
				return 0;

			return 0;
		}

		public virtual Vector2 RealCoP(Vector2 relativeCoP)
		{
			Debug.LogWarning("RealCoP isn't defined. Please create an override!");
			return Vector2.zero;
		}
		public virtual Vector2 RelativeCoP(Vector2 realCoP)
		{
			Debug.LogWarning("RelativeCoP isn't defined. Please create an override!");
			return Vector2.zero;
		}

		public virtual Vector2 GetSize()
		{
			return _platformModelSettings.GetSize();
		}

		/// <summary>
		/// Uses QuitAllowed with silentMode left at false.
		/// </summary>
		public bool WantsToQuit()
		{
			return QuitAllowed();
		}

        public virtual void ForcedClosure()
		{
		}

		public virtual bool QuitAllowed(bool silentMode = false)
		{
			return true;
		}

		/// <summary>
		/// When the device refuses, the quit that is in progress is cancelled through Unity's
		/// Application.CancelQuit.
		/// </summary>
		public void CloseDevice()
		{
			if (!QuitAllowed())
				Application.CancelQuit();
		}
    }
}
