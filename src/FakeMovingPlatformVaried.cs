/*
 * Blends a surface velocity from tagged child markers onto the base platform's point velocity.
 * Awake collects every child transform with the velocity-point tag, excluding the platform itself.
 * Each query sorts those markers by distance to the query point and takes the nearest two. It then
 * interpolates their forward vectors, each scaled by its local z scale, according to where the
 * point projects onto the line between them.
 */
using UnityEngine;
using System.Collections.Generic;

public class FakeMovingPlatformVaried : MovingPlatform 
{
	public List<Transform> velPoints = new List<Transform>();

	protected override void Awake ()
	{
		base.Awake ();
		Transform[] arr = tr.GetComponentsInChildren<Transform>();
		for (int i = 0; i < arr.Length; i++) 
		{
			if (arr [i] != tr && arr [i].CompareTag (LayerInfo.velPointTag))
				velPoints.Add (arr [i]);
		}
	}

	public override Vector3 GetPointVelocity (Vector3 point)
	{
		int p1 = -1;
		int p2 = -1;
		if (velPoints.Count > 1) 
		{
			// The sort reorders the shared list in place on every call, so the two nearest markers
			// end up first; markers at equal distance compare as equal.
			velPoints.Sort(delegate(Transform x, Transform y) 
				{
					return ComparePoints(x, y, point);
				}
			);
			p1 = 0;
			p2 = 1;
		} 
		else if (velPoints.Count > 0) 
		{
			p1 = 0;
			// With a single marker both indices refer to it, so its vector is used without
			// blending.
			p2 = 0;
		}
		Vector3 sum = Vector3.zero;
		if (p1 >= 0 && p2 >= 0 && p1 < velPoints.Count && p2 < velPoints.Count) 
		{
			Transform v1 = velPoints [p1];
			Transform v2 = velPoints [p2];

			float lerpVal = 0;
			if (p1 != p2) 
			{
				Vector3 l = v2.position - v1.position;
				// Distance times the cosine of the angle is the scalar projection of the point
				// onto the line from v1 to v2. Dividing by the segment length and clamping gives 0
				// at v1 and 1 at v2; for example, a projection of 3 on a length-4 segment gives
				// 0.75.
				float p = Vector3.Distance(point, v1.position) * Mathf.Cos(Vector3.Angle((point - v1.position).normalized, l.normalized) * Mathf.Deg2Rad);
				lerpVal = Mathf.Clamp01(p / l.magnitude);
			}

			sum = Vector3.Lerp(v1.forward * v1.localScale.z, v2.forward * v2.localScale.z, lerpVal);
			Debug.DrawLine(point, v1.position, Color.blue);
			Debug.DrawLine(point, v2.position, Color.magenta);
		}
		return base.GetPointVelocity (point) + sum;
	}
	int ComparePoints (Transform p1, Transform p2, Vector3 point)
	{
		if ((point - p1.position).sqrMagnitude > (point - p2.position).sqrMagnitude)
			return 1;
		else if ((point - p1.position).sqrMagnitude < (point - p2.position).sqrMagnitude)
			return -1;
		else
			return 0;
	}
	void OnDrawGizmos()
	{
		if (velPoints.Count > 0) 
		{
			Gizmos.color = Color.yellow;
			for (int i = 0; i < velPoints.Count; i++) 
			{
				if (velPoints [i] != tr && velPoints [i].CompareTag (LayerInfo.velPointTag)) 
				{
					Gizmos.DrawWireSphere (velPoints [i].position, 0.2f);
					Gizmos.DrawLine (velPoints [i].position, velPoints [i].position + velPoints [i].forward * velPoints [i].localScale.z);
				}
			}
		}
	}
}
