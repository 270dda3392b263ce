/*
 * Settings toggles and a health bar for a prototype UI. Each frame the bar's fill eases toward the
 * player's normalized health, and its colour is sampled from a gradient at that fill and made 0.2
 * more transparent. Escape unlocks the cursor.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrototypeUI : MonoBehaviour
{
	CharacterSimple player;
	public Image health;
	public Gradient healthColors;

	public void SetGrappleAim (bool camAim)
	{
		InputSimple.camForwardGrapple = camAim;
	}
	public void SetCursorLock (bool locked)
	{
		Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
		Cursor.visible = !locked;
	}

	void Awake ()
	{
		player = FindObjectOfType<CharacterSimple> ();
	}
	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.Escape))
		{
			SetCursorLock (false);
		}
		if(player != null)
		{
			// A rate of 20 times deltaTime closes about a third of the gap per frame at 60 fps.
			health.fillAmount = Mathf.Lerp (health.fillAmount, player.normalizedHealth, 20f * Time.deltaTime);
			health.color = healthColors.Evaluate (health.fillAmount) - new Color (0f, 0f, 0f, 0.2f);
		}
	}
}
