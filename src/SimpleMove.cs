/*
 * Moves a platform each physics step from its starting position, either back and forth along
 * movePath on a sine wave or around an ellipse when circleMove is set, using sine and cosine on
 * two axes.
 */
using UnityEngine;

[RequireComponent(typeof(MovingPlatform))]
public class SimpleMove : MonoBehaviour 
{
	Transform tr;
	Vector3 start = Vector3.zero;
	public bool circleMove = false;
	public bool startAtCenter;
	public Vector3 movePath = Vector3.zero;
	public Vector3 circleSidePath = Vector3.zero;
	public float speed = 1f;
	public float offset = 0f;

	void Awake ()
	{
		tr = transform;
		start = tr.position;
	}
	void FixedUpdate ()
	{
		if(circleMove)
		{
			tr.position = start + movePath * Mathf.Sin(Time.time * speed + offset) +
				circleSidePath * Mathf.Cos(Time.time * speed + offset);
		}
		else
		{
			if (startAtCenter)
			{
				tr.position = start + movePath * Mathf.Sin (Time.time * speed + offset);
			}
			else
			{
				// Remapping the sine to 0..1 keeps the platform between start and start plus
				// movePath; with startAtCenter it instead swings from start minus movePath to
				// start plus movePath.
				tr.position = start + movePath * 0.5f * (1f + Mathf.Sin (Time.time * speed + offset));
			}
		}
	}
	void OnDrawGizmos()
	{
		if (!circleMove)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawLine(transform.position, transform.position + movePath);
		}
	}
}
