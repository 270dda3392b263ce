/*
 * Tracks a platform's linear and angular velocity each physics step and answers what velocity a
 * point riding on it should have. FixedUpdate refreshes the velocities that GetPointVelocity
 * reads. GetPointVelocity also adds an inward pull that grows with yaw speed and with the point's
 * distance from the platform origin.
 */
using UnityEngine;

public class MovingPlatform : MonoBehaviour
{
	protected Transform tr;
	Rigidbody rb;

	[System.NonSerialized]
	public Vector3 velocity = Vector3.zero;
	Vector3 posPrev = Vector3.zero;
	[System.NonSerialized]
	public Vector3 angularVelocity = Vector3.zero;
	Quaternion rotPrev = Quaternion.identity;
	bool validRigidbody = false;

	/// <summary>
	/// Exponent applied to the absolute yaw speed in the inward pull term.
	/// </summary>
	static float angularPull = 3.24f;

	public bool projectOntoNormal = false;
	public bool compensateVelocity = true;

	protected virtual void Awake ()
	{
		tr = transform;
		rb = GetComponent<Rigidbody>();
		posPrev = tr.position;
		rotPrev = tr.rotation;
	}
	void FixedUpdate ()
	{
		UpdateVelocities();
		Debug.DrawRay (tr.position, velocity, Color.yellow);
		Debug.DrawRay (tr.position, angularVelocity, Color.cyan);
	}
	protected virtual void UpdateVelocities ()
	{
		if (validRigidbody) 
		{
			velocity = rb.velocity;
			angularVelocity = rb.angularVelocity;
		}
		else
		{
			// Without a rigidbody, velocity is the position change over one fixed step.
			velocity = (tr.position - posPrev) / Time.fixedDeltaTime;
			Quaternion q = Quaternion.Inverse(rotPrev) * tr.rotation;
			// The vector part of the rotation delta times its scalar part, divided by the step,
			// approximates angular velocity in local axes; the result is then converted to world
			// axes.
			angularVelocity = tr.TransformDirection(new Vector3(q.x, q.y, q.z) * q.w / Time.fixedDeltaTime);
			// The previous pose is stored after use, so the next step measures only its own
			// change.
			posPrev = tr.position;
			rotPrev = tr.rotation;
		}
	}
	public virtual Vector3 GetPointVelocity (Vector3 point)
	{
		if (validRigidbody) 
		{
			return rb.GetPointVelocity(point) + (tr.position - point).normalized * Mathf.Pow(Mathf.Abs(angularVelocity.y), angularPull) * Vector3.Distance(tr.position, point) * Time.fixedDeltaTime;
		}
		else
		{
			// The pull term points from the point toward the platform origin, scaled by |yaw rate|
			// raised to angularPull, times distance, times the fixed step; for example, yaw 1 and
			// distance 2 give 2 × fixedDeltaTime.
			return velocity + Vector3.Cross(angularVelocity, (point - tr.position)) * 2f + (tr.position - point).normalized * Mathf.Pow(Mathf.Abs(angularVelocity.y), angularPull) * Vector3.Distance(tr.position, point) * Time.fixedDeltaTime;
		}
	}
}
