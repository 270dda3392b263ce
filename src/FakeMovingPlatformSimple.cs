/*
 * Adds a constant velocity, given in world or local axes, to the base platform's point velocity.
 */
using UnityEngine;

public class FakeMovingPlatformSimple : MovingPlatform 
{
	public Vector3 movement;
	public Space space;

	public override Vector3 GetPointVelocity (Vector3 point)
	{
		return base.GetPointVelocity(point) + (space == Space.World ? movement : tr.TransformDirection(movement));
	}
}
