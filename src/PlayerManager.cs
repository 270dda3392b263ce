/*
 * Respawns the player at its starting pose a fixed delay after it dies. Start records that pose
 * and subscribes to the death event. PlayerDied sets a deadline in level time, Update triggers the
 * respawn once the deadline passes, and OnDestroy unsubscribes.
 */
using UnityEngine;

public class PlayerManager : MonoBehaviour {

	private Vector3 initialPlayerPos = Vector3.zero;
	private Quaternion initialPlayerRot = Quaternion.identity;
	private CharacterSimple player;
	/// <summary>
	/// A negative value means no respawn is pending; RespawnPlayer resets it before respawning so
	/// it fires once per death.
	/// </summary>
	private float respawnTime = -1;
	public float respawnDuration = 1f;

	void Start ()
	{
		player = FindObjectOfType<CharacterSimple>();
		if(player != null)
		{
			initialPlayerPos = player.transform.position;
			initialPlayerRot = player.transform.rotation;
			player.dieEvent.AddListener(PlayerDied);
		}
	}
	void Update () 
	{
		if(respawnTime >= 0)
		{
			if(Time.timeSinceLevelLoad >= respawnTime)
			{
				RespawnPlayer(initialPlayerPos, initialPlayerRot);
			}
		}
	}
	void RespawnPlayer(Vector3 pos, Quaternion rot)
	{
		respawnTime = -1;
		if(player != null)
		{
			player.Respawn(pos, rot);
		}
	}
	public void PlayerDied()
	{
		respawnTime = Time.timeSinceLevelLoad + respawnDuration;
	}
	void OnDestroy(){
		if(player != null)
		{
			player.dieEvent.RemoveListener(PlayerDied);
		}
	}
}
