/*
 * Trigger volume that tells any CharacterSimple entering or leaving it that it is in or out of
 * this water zone. If the object has no collider, Awake adds a trigger sphere.
 */
using UnityEngine;

public class WaterZone : MonoBehaviour
{
	[System.NonSerialized]
	public Collider zone;
	
	void Awake ()
	{
		zone = GetComponent<Collider>();
        if (zone == null)
        {
            zone = gameObject.AddComponent<SphereCollider>();
            zone.isTrigger = true;
        }
    }
	void OnTriggerEnter (Collider col)
	{
		CharacterSimple ch = col.gameObject.GetComponent<CharacterSimple>();
		if (ch != null)
			ch.EnterWaterZone (this);
	}
	void OnTriggerExit (Collider col)
	{
		CharacterSimple ch = col.gameObject.GetComponent<CharacterSimple>();
		if (ch != null)
			ch.ExitWaterZone (this);
	}
}
