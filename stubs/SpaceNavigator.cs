// Plain stand-in for the SpaceNavigator 3D-mouse driver, a device: it gives what the host feeds it for the
// current frame (zero motion and identity when nothing is fed). Written from FlyAround's calls. It is not
// the driver.
using UnityEngine;

namespace SpaceNavigatorDriver
{
	public static class SpaceNavigator
	{
		/// <summary> The device's motion for this frame. </summary>
		public static Vector3 Translation { get; set; } = Vector3.zero;
		public static Quaternion Rotation { get; set; } = Quaternion.identity;
	}

	public static class QuaternionExtensions
	{
		/// <summary> The angle about the up axis, in radians. </summary>
		public static float Yaw(this Quaternion q) => Mathf.Atan2(2f * (q.x * q.z + q.w * q.y), 1f - 2f * (q.x * q.x + q.y * q.y));

		/// <summary> The angle about the right axis, in radians. </summary>
		public static float Pitch(this Quaternion q) => (float)System.Math.Asin(Mathf.Clamp(-2f * (q.y * q.z - q.w * q.x), -1f, 1f));
	}
}
