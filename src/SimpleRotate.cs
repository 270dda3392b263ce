/*
 * Rotates the object about a chosen axis each physics step, at speed degrees per second.
 */
using UnityEngine;

[RequireComponent(typeof(MovingPlatform))]
public class SimpleRotate : MonoBehaviour 
{
	Transform tr;
	public Vector3 rotAxis = Vector3.up;
	public float speed = 1f;
	public Space space = Space.World;
	void Awake ()
	{
		tr = transform;
	}
	void FixedUpdate ()
	{
		tr.Rotate(rotAxis, speed * Time.fixedDeltaTime, space);
	}
}
