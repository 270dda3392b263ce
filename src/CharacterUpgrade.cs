/*
 * Holds plain bonus numbers and no logic: one float per tunable movement, air, crouch, wall, dash,
 * grapple, spin and dive value, plus a whole-number health bonus. Every field is public and
 * defaults to 0, so an asset only changes what is set on it. CreateAssetMenu lets instances be
 * made from the editor's create menu. The example scene instead builds one in code, setting only
 * speed to 2 and health to 1, and adds it to the player's upgrade list.
 */
using UnityEngine;

/// <summary>
/// Amounts added to a copy of CharacterProps by CharacterProps.ApplyUpgrade. speed raises maxSpeed
/// and health raises maxHealth; every other field raises the props field of the same name.
/// </summary>
[CreateAssetMenu]
public class CharacterUpgrade : ScriptableObject
{
    /// <summary>
    /// The Header attributes only group the fields in the inspector. They have no effect on the
    /// values.
    /// </summary>
    [Header("Movement")]
    public float speed;
    public float accel;
    public float decel;

    public float sideVelBoost;
    public float sideVelDecel;

    public float jumpDuration;
    public float jumpForce;
    public float jumpStartSpeed;

    [Header("Air Movement")]
    public float airAccel;
    public float airDecel;
    public float airSideVelBoost;
    public float airSideVelDecel;

    public float fallSpeed;

    [Header("Crouching")]
    public float crouchSpeed;

    [Header("Wall")]
    public float wallRunForceFalloff;
    public float wallStickForce;

    public float wallJumpStartForce;
    public float wallJumpForce;
    public float wallJumpDuration;

    [Header("Dash")]
    public float dashForce;
    public float dashSpeed;
    public float dashDuration;
    public float dashDelay;
    public float dashEndDelay;

    [Header("Grapple")]
    public float grappleSpeed;
    public float grappleReelSpeed;
    public float grappleDistance;
    public float grappleForce;
    public float grappleDelay;

    [Header("Spin")]
    public float spinDuration;
    public float spinDelay;

    public float spinStartFloatSpeed;
    public float spinFloatForce;
    public float spinFloatSpeedLimit;

    [Header("Dive")]
    public float diveStartDelay;
    public float diveSpeed;
    public float diveForce;

    [Header("Health")]
    public int health;
}
