/*
 * Central store of layer names and tag strings. Each layer property looks up its index through
 * LayerMask.NameToLayer on every read, so changing a name field at runtime changes the index
 * returned. A name missing from the project's layer settings yields -1.
 */
using UnityEngine;

public class LayerInfo
{
    public static string defaultLayerName = "Default";
    public static int defaultLayer
    {
        get
        {
            return LayerMask.NameToLayer(defaultLayerName);
        }
    }
    public static string playerLayerName = "Player";
    public static int playerLayer
    {
        get
        {
            return LayerMask.NameToLayer(playerLayerName);
        }
    }
    public static string enemyLayerName = "Enemies";
    public static int enemyLayer
    {
        get
        {
            return LayerMask.NameToLayer(enemyLayerName);
        }
    }
    public static string waterLayerName = "Water";
    public static int waterLayer
    {
        get
        {
            return LayerMask.NameToLayer(waterLayerName);
        }
    }
    public static string loosePartLayerName = "Loose Parts";
    public static int loosePartLayer
    {
        get
        {
            return LayerMask.NameToLayer(loosePartLayerName);
        }
    }

    /// <summary>
    /// Tag strings used with CompareTag, such as the velocity-point tag that marks platform
    /// velocity markers.
    /// </summary>
    public static string noTag = "Untagged";
    public static string damageTag = "Damage";
    public static string velPointTag = "Velocity Point";
    public static string playerSpinTag = "Spin";
    public static string playerDashTag = "Dash";
    public static string enemySpaceTag = "Enemy Space";
}
