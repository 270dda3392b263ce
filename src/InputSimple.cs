/*
 * Static wrappers over Unity's legacy Input axes and buttons for movement, actions and camera
 * control. Movement input gets a dead zone and is rescaled so a slightly less than full push
 * counts as full. Camera input chooses between mouse and right stick, and CameraTransformInput
 * turns a movement vector into world space relative to where the camera faces horizontally.
 */
using UnityEngine;

public class InputSimple : MonoBehaviour
{
    /// <summary>
    /// Below 0.1 stick magnitude input is dropped; at 0.9 or more it counts as full.
    /// </summary>
    static float inputDeadZone = 0.1f, inputMax = 0.9f;

    public static Vector2 GetMoveInput ()
	{
		Vector2 moveVector = new Vector2 (Input.GetAxisRaw ("Horizontal"), Input.GetAxisRaw ("Vertical"));
		if (moveVector.magnitude < inputDeadZone) {
			moveVector = Vector2.zero;
		}
        // Keeps direction and maps magnitude so 0.9 becomes 1; raw (0.45, 0) gives (0.5, 0), and
        // diagonal (1, 1) with magnitude 1.41 is capped at 1.
        return moveVector.normalized * (Mathf.Min(moveVector.magnitude, inputMax) / inputMax);
	}

    public static bool GetJumpButton ()
    {
        return Input.GetButton ("Jump");
    }

    public static bool GetJumpButtonDown ()
    {
        return Input.GetButtonDown ("Jump");
    }

    public static bool GetDashButtonDown ()
    {
        return Input.GetButtonDown ("Dash");
    }

    public static bool GetGrappleButtonDown ()
    {
        return Input.GetButtonDown ("Grapple");
    }

    public static bool GetSpinButtonDown ()
    {
        return Input.GetButtonDown ("Spin");
    }

    public static bool GetFlipButtonDown ()
    {
        return Input.GetButtonDown ("Flip");
    }

    public static bool GetCrouchButton ()
    {
        return Input.GetButton ("Crouch");
    }

    public static bool GetCrouchButtonDown ()
    {
        return Input.GetButtonDown ("Crouch");
    }

    public static bool GetCamResetButtonDown ()
    {
        return Input.GetButtonDown ("Camera Reset");
    }

    static float cameraStickSensitivity = 2;

    public static Vector2 GetCameraInput()
    {
        Vector2 mouseVel = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
        Vector2 stickVel = new Vector2(Input.GetAxis("Right Stick X"), Input.GetAxis("Right Stick Y")) * cameraStickSensitivity;
        // Uses whichever source is moving more this frame, with stick input already doubled by
        // cameraStickSensitivity.
        return stickVel.sqrMagnitude > mouseVel.sqrMagnitude ? stickVel : mouseVel;
    }

    public static Vector2 GetCameraInputStick()
    {
        return new Vector2(Input.GetAxis("Right Stick X"), Input.GetAxis("Right Stick Y")) * cameraStickSensitivity;
    }

    public static Vector2 GetCameraInputMouse()
    {
        return new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
    }

    public static float GetCameraZoomInputMouse()
    {
        return Input.GetAxis("Mouse ScrollWheel");
    }

    public static float GetCameraZoomInputGamepad()
    {
        return Input.GetAxis("Zoom In") - Input.GetAxis("Zoom Out");
    }

    public static Vector3 CameraTransformInput (Vector3 dir)
	{
		if (Camera.main == null) {
			return Vector3.zero;
		}

        // Projects the camera's forward onto the ground plane so camera pitch does not tilt
        // movement; only yaw is applied.
        Quaternion camFacingRot = Quaternion.LookRotation(Vector3.ProjectOnPlane(Camera.main.transform.forward, Vector3.up), Vector3.up);

        return camFacingRot * dir;
    }

    public static bool camForwardGrapple = false;
}
