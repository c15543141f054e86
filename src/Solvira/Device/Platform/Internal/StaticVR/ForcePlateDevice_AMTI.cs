/*
 * Declares a force-plate device that inherits all base behaviour unchanged.
 */
using System.IO.Ports;
using UnityEngine;
using LorreNix;

namespace Solvira.Device.Platform.Internal.StaticVR
{
	public class ForcePlateDevice_AMTI : ForcePlateDevice_Base
	{
		public ForcePlateDevice_AMTI() : base()
		{
		}
	}
}
