/*
 * A ScriptableObject asset that holds the tuning values for character movement, ground and wall
 * checks, dash, grapple, spin, dive and health. CreateAssetMenu lets designers create instances
 * from the Assets menu. CopyProps overwrites this object's values with another's, and ApplyUpgrade
 * then adds a CharacterUpgrade's deltas to a subset of them. Applying upgrades to a working copy
 * filled by CopyProps leaves the source asset untouched. Calling ApplyUpgrade on an asset directly
 * changes the values every user of that asset sees.
 */
using UnityEngine;

[CreateAssetMenu]
public class CharacterProps : ScriptableObject
{
    /// <summary>
    /// Header attributes only group fields in the Inspector and have no effect at runtime.
    /// </summary>
    [Header("Movement")]

    public float maxSpeed = 10f;
    public float accel = 10f;
    public float decel = 5f;

    public float sideVelBoost = 0.5f;
    public float sideVelDecel = 2f;

    public float jumpDuration = 0.5f;
    public float jumpForce = 10f;
    public float jumpStartSpeed = 10f;
    public float maxJumpStartSpeed = 10f;
    public float jumpFalloff = 1f;

    public float momentumDecayRate = 1f;

    [Header("Air Movement")]
    public float airAccel = 5f;
    public float airDecel = 3f;
    public float airSideVelBoost = 0.1f;
    public float airSideVelDecel = 1f;

    public float airGroundTime = 0.1f;

    public float fallSpeed = 10f;
    public float fallSpeedDrag = 1f;

    [Header("Crouching")]

    public float crouchSpeed = 5f;
    public float crouchJumpDuration = 0.5f;

    [Header("Ground")]

    public float groundCheckRadius = 0.5f;
    public float groundCheckDistance = 1f;
    public float groundCheckHeightStart = 0f;
    public int groundCheckRays = 8;

    public float targetGroundDist = 0.8f;
    public float groundForce = 100f;
    public float groundForceDampening = 10f;
    public float minGroundAngleDot = 0.5f;
    public float groundAngleDotSpeedFactor = 1f;

	public float groundDotSlopeSpeedFactor = 0.2f;
    public float groundDotSlopeSpeedPower = 2f;

    public float groundForceMin = 50f;
    public float footHeight = -0.5f;

    /// <summary>
    /// LayerMask is a struct, so each object holds its own mask value, and CopyProps copies it by
    /// value like the numbers.
    /// </summary>
    public LayerMask groundCheckMask;

    [Header("Wall")]

    public int wallCheckSections = 3;
    public int wallCheckRays = 5;
    public float wallCheckHeight = 1f;
    public float wallCheckHeightStart = 0f;
    public float wallCheckDistance = 0.5f;
    public float wallCheckRange = 0.5f;

    public LayerMask wallCheckMask;

    public float maxWallAngleDot = 0.5f;

    public float wallRunFloatForce = 10f;
    public float wallRunForceFalloff = 1f;
    public float wallStickForce = 10f;

    public float minWallAccelFactor = 1f;
    public float wallAccelFactorPower = 1f;

    public float wallNormalSmoothRate = 20f;

    public float wallJumpStartForce = 10f;
    public float wallJumpForce = 20f;

    public float wallJumpDuration = 1f;

    [Header("Water")]

    public float waterFloatForce = 1f;

    [Header("Dash")]

    public float dashForce = 10f;
    public float dashSpeed = 20f;
    public float dashDuration = 0.5f;
    public float dashDelay = 0.5f;
    public float dashEndDelay = 0f;

    [Header("Grapple")]

    public LayerMask grappleCheckMask;

    public float grappleSpeed = 10f;
    public float grappleReelSpeed = 5f;

    public float grappleDistance = 10f;
    public float grappleForce = 10f;
    public float grappleStickForce = 10f;
    public float grappleDampening = 10f;

    public float grappleDelay = 0.1f;

    public float grappleEnemyRadius = 0.1f;
    public LayerMask grappleEnemyMask;

    [Header("Spin")]

    public float spinDuration = 1f;
    public float spinDelay = 0.5f;

    public float spinStartFloatSpeed = 1f;
    public float spinFloatForce = 1f;
    public float spinFloatSpeedLimit = 10f;

    public float spinEndDelay = 0f;

    [Header("Dive")]
    public float diveStartDelay = 0.2f;
    public float diveSpeed = 20f;
    public float diveForce = 10f;

    [Header("Health")]
    public int maxHealth = 3;
    public float hurtInvincibleTime = 3f;
    public float damageFreezeTime = 0.1f;

    /// <summary>
    /// Every field here is a float, int or LayerMask, so this assignment-by-assignment copy leaves
    /// no shared references: later edits to either object do not affect the other. A field added to
    /// the class is not copied unless a line is added here as well.
    /// </summary>
    public void CopyProps(CharacterProps other)
    {
        maxSpeed = other.maxSpeed;
        accel = other.accel;
        decel = other.decel;

        sideVelBoost = other.sideVelBoost;
        sideVelDecel = other.sideVelDecel;

        jumpDuration = other.jumpDuration;
        jumpForce = other.jumpForce;
        jumpStartSpeed = other.jumpStartSpeed;
        maxJumpStartSpeed = other.maxJumpStartSpeed;
        jumpFalloff = other.jumpFalloff;

        momentumDecayRate = other.momentumDecayRate;

        airAccel = other.airAccel;
        airDecel = other.airDecel;
        airSideVelBoost = other.airSideVelBoost;
        airSideVelDecel = other.airSideVelDecel;

        airGroundTime = other.airGroundTime;

        fallSpeed = other.fallSpeed;
        fallSpeedDrag = other.fallSpeedDrag;

        crouchSpeed = other.crouchSpeed;
        crouchJumpDuration = other.crouchJumpDuration;

        groundCheckRadius = other.groundCheckRadius;
        groundCheckDistance = other.groundCheckDistance;
        groundCheckHeightStart = other.groundCheckHeightStart;
        groundCheckRays = other.groundCheckRays;

        // The ground mask is copied after the ray settings but before targetGroundDist. Field
        // order does not matter, since each assignment is independent.
        groundCheckMask = other.groundCheckMask;

        targetGroundDist = other.targetGroundDist;
        groundForce = other.groundForce;
        groundForceDampening = other.groundForceDampening;
        minGroundAngleDot = other.minGroundAngleDot;
        groundAngleDotSpeedFactor = other.groundAngleDotSpeedFactor;

        groundDotSlopeSpeedFactor = other.groundDotSlopeSpeedFactor;
        groundDotSlopeSpeedPower = other.groundDotSlopeSpeedPower;

        groundForceMin = other.groundForceMin;
        footHeight = other.footHeight;

        wallCheckSections = other.wallCheckSections;
        wallCheckRays = other.wallCheckRays;
        wallCheckHeight = other.wallCheckHeight;
        wallCheckHeightStart = other.wallCheckHeightStart;
        wallCheckDistance = other.wallCheckDistance;
        wallCheckRange = other.wallCheckRange;

        wallCheckMask = other.wallCheckMask;

        maxWallAngleDot = other.maxWallAngleDot;

        wallRunFloatForce = other.wallRunFloatForce;
        wallRunForceFalloff = other.wallRunForceFalloff;
        wallStickForce = other.wallStickForce;

        minWallAccelFactor = other.minWallAccelFactor;
        wallAccelFactorPower = other.wallAccelFactorPower;

        wallNormalSmoothRate = other.wallNormalSmoothRate;

        wallJumpStartForce = other.wallJumpStartForce;
        wallJumpForce = other.wallJumpForce;
        wallJumpDuration = other.wallJumpDuration;

        waterFloatForce = other.waterFloatForce;

        dashForce = other.dashForce;
        dashSpeed = other.dashSpeed;
        dashDuration = other.dashDuration;
        dashDelay = other.dashDelay;
        dashEndDelay = other.dashEndDelay;

        grappleCheckMask = other.grappleCheckMask;

        grappleSpeed = other.grappleSpeed;
        grappleReelSpeed = other.grappleReelSpeed;
        grappleDistance = other.grappleDistance;

        grappleForce = other.grappleForce;
        grappleStickForce = other.grappleStickForce;
        grappleDampening = other.grappleDampening;
        grappleDelay = other.grappleDelay;

        grappleEnemyRadius = other.grappleEnemyRadius;
        grappleEnemyMask = other.grappleEnemyMask;

        spinDuration = other.spinDuration;
        spinDelay = other.spinDelay;
        
        spinStartFloatSpeed = other.spinStartFloatSpeed;
        spinFloatForce = other.spinFloatForce;
        spinFloatSpeedLimit = other.spinFloatSpeedLimit;

        spinEndDelay = other.spinEndDelay;

        diveStartDelay = other.diveStartDelay;
        diveSpeed = other.diveSpeed;
        diveForce = other.diveForce;

        maxHealth = other.maxHealth;
        hurtInvincibleTime = other.hurtInvincibleTime;
        damageFreezeTime = other.damageFreezeTime;
    }

    /// <summary>
    /// Adds deltas with no clamping or validation, so negative upgrade values can lower stats, even
    /// below zero. Calling it twice with the same upgrade adds the deltas twice. To reapply from a
    /// known base, call CopyProps first. Several fields are left unchanged here, among them
    /// maxJumpStartSpeed, jumpFalloff, the ground and wall check settings, grappleStickForce,
    /// grappleDampening, spinEndDelay, hurtInvincibleTime and damageFreezeTime.
    /// </summary>
    public void ApplyUpgrade(CharacterUpgrade upgrade)
    {
        // The upgrade's speed field feeds maxSpeed, so the names differ on the two sides.
        maxSpeed += upgrade.speed;
        accel += upgrade.accel;
        decel += upgrade.decel;

        sideVelBoost += upgrade.sideVelBoost;
        sideVelDecel += upgrade.sideVelDecel;

        // Durations and delays are increased in the same way as forces. A negative delta shortens
        // them, and nothing stops them from becoming negative.
        jumpDuration += upgrade.jumpDuration;
        jumpForce += upgrade.jumpForce;
        jumpStartSpeed += upgrade.jumpStartSpeed;

        airAccel += upgrade.airAccel;
        airDecel += upgrade.airDecel;
        airSideVelBoost += upgrade.airSideVelBoost;
        airSideVelDecel += upgrade.airSideVelDecel;

        fallSpeed += upgrade.fallSpeed;

        crouchSpeed += upgrade.crouchSpeed;

        // Only the wall-run falloff and stick force are upgradable. wallRunFloatForce is left as
        // copied.
        wallRunForceFalloff += upgrade.wallRunForceFalloff;
        wallStickForce += upgrade.wallStickForce;

        wallJumpStartForce += upgrade.wallJumpStartForce;
        wallJumpForce += upgrade.wallJumpForce;
        wallJumpDuration += upgrade.wallJumpDuration;

        dashForce += upgrade.dashForce;
        dashSpeed += upgrade.dashSpeed;
        dashDuration += upgrade.dashDuration;
        dashDelay += upgrade.dashDelay;
        dashEndDelay += upgrade.dashEndDelay;

        grappleSpeed += upgrade.grappleSpeed;
        grappleReelSpeed += upgrade.grappleReelSpeed;
        grappleDistance += upgrade.grappleDistance;
        grappleForce += upgrade.grappleForce;
        // grappleStickForce and grappleDampening get no upgrade delta, so grapple tuning changes
        // only speed, reel speed, distance, force and delay.
        grappleDelay += upgrade.grappleDelay;

        spinDuration += upgrade.spinDuration;
        spinDelay += upgrade.spinDelay;
        
        spinStartFloatSpeed += upgrade.spinStartFloatSpeed;
        spinFloatForce += upgrade.spinFloatForce;
        spinFloatSpeedLimit += upgrade.spinFloatSpeedLimit;

        diveStartDelay += upgrade.diveStartDelay;
        diveSpeed += upgrade.diveSpeed;
        diveForce += upgrade.diveForce;

        // The upgrade's health value is added to the integer maxHealth. For example, a base of 3
        // with an upgrade of 1 gives 4.
        maxHealth += upgrade.health;
    }
}
