/*
 * FlyAround applies the SpaceNavigator's translation and rotation to its transform every frame.
 * With HorizonLock set, yaw turns about world up and pitch about local right, so roll is never
 * introduced. SmoothFollow2 eases toward a point above and behind (or in front of) a target and
 * turns to face it, either smoothly or at once.
 */
using UnityEngine;
using SpaceNavigatorDriver;

public class FlyAround : MonoBehaviour
{
	public bool HorizonLock = true;

	public void Update()
	{
		transform.Translate(SpaceNavigator.Translation, Space.Self); 
		if (HorizonLock)
		{
			transform.Rotate(Vector3.up,    SpaceNavigator.Rotation.Yaw()   * Mathf.Rad2Deg, Space.World);
			transform.Rotate(Vector3.right, SpaceNavigator.Rotation.Pitch() * Mathf.Rad2Deg, Space.Self);
		}
		else
		{
			transform.Rotate(SpaceNavigator.Rotation.eulerAngles, Space.Self);
		}
	}
}

public class SmoothFollow2 : MonoBehaviour
{
	public Transform target;
	public float distance = 3.0f;
	public float height = 3.0f;
	public float damping = 5.0f;
	public bool smoothRotation = true;
	public bool followBehind = true;
	public float rotationDamping = 10.0f;

	// Update is called once per frame
	public void Update()
	{
		Vector3 wantedPosition;
		if (followBehind) wantedPosition = target.TransformPoint(0, height, -distance);
		else wantedPosition = target.TransformPoint(0, height, distance);

		// Lerping by deltaTime times damping covers a fraction of the remaining gap each frame;
		// with damping 5 at 60 fps that is about 8% per frame.
		transform.position = Vector3.Lerp(transform.position, wantedPosition, Time.deltaTime * damping);

		if (smoothRotation)
		{
			Quaternion wantedRotation = Quaternion.LookRotation(target.position - transform.position, target.up);
			transform.rotation = Quaternion.Slerp(transform.rotation, wantedRotation, Time.deltaTime * rotationDamping);
		}
		else transform.LookAt(target, target.up);
	}
}
