/*
 * Plays the character's sounds from CharacterSimple state and from calls made by other components.
 * Awake gives each ConditionalSound a condition delegate over movement state, and Update
 * recomputes the dash condition before ticking those sounds, so the conditions see the current
 * frame. The Play methods route clips through shared sources, and grappleSnd is detached so it can
 * sit at world hit points.
 */
using UnityEngine;

public class CharacterAudio : MonoBehaviour
{
    CharacterSimple characterControl;
    CharacterAnimation characterAnim;

    //One shot
    public AudioClip[] oneShotClips;
    public AudioSource oneShotSource;

    //Steps
    public AudioClip stepClip;

    //SPIN
    public ConditionalSound spinSnd;

    //DASH / DIVE
    public ConditionalSound dashSnd;
    public UnityEngine.Events.UnityEvent dashEvent; //Invoked when the dash condition starts
    /// <summary>
    /// Current and previous frame values, used to detect the rising edge that fires dashEvent.
    /// </summary>
    private bool dashCondition = false;
    private bool dashPrev = false;

    //SKID
    public ConditionalSound skidSnd;
    public float skidDecayRate = 1;
    /// <summary>
    /// Set by PlaySkidSound or from wall slide speed; off the wall it decays by skidDecayRate per
    /// second once skidTime is 0.
    /// </summary>
    private float skidVol = 0;
    private float skidTime = 0;

    //GRAPPLING
    public ConditionalSound grappleThrowSnd;
    public AudioSource grappleSnd;

    //DAMAGE
    public AudioSource damageSnd;
    public AudioClip[] damageClips;

    void Awake()
    {
        characterControl = GetComponent<CharacterSimple>();
        characterAnim = GetComponent<CharacterAnimation>();

        spinSnd.condition = () => {return characterControl.spinning;};
        dashSnd.condition = () => {return dashCondition;};
        // Skid needs volume and either crouching on the ground or clinging to a wall in the air.
        skidSnd.condition = () => {
            return skidVol > 0 &&
            ((characterControl.crouching && characterControl.grounded) ||
            (characterControl.wallGrounded && !characterControl.grounded));
        };
        grappleThrowSnd.condition = () => {return characterControl.grappling;};
        // Detached so positioning it at hit points is not affected by the character's movement.
        grappleSnd.transform.parent = null;
    }
    public void PlayOneShotSound(float volume){

    }
    public void PlayOneShotSound(int index){
        // Out-of-range indices are ignored; valid clips play at full volume.
        if(index >= 0 && index < oneShotClips.Length){
            PlayOneShotSound(oneShotClips[index], 1);
        }
    }
    public void PlayOneShotSound(AudioClip clip, float volume){
        PlayOneShotSound(clip, volume, 1);
    }
    public void PlayOneShotSound(AudioClip clip, float volume, float pitch){
        if(oneShotSource != null){
            // Pitch stays set on the shared source for later one-shots; the two-argument overload
            // resets it to 1.
            oneShotSource.pitch = pitch;
            oneShotSource.PlayOneShot(clip, volume);
        }
    }
    public void PlayStepSound(){
        // Steps are silent while sliding and scale in volume with normalizedSpeed.
        if(!characterAnim.sliding)
            PlayOneShotSound(stepClip, characterControl.normalizedSpeed);
    }
    public void PlayGrappleSound(Vector3 pos, Vector3 dir){
        grappleSnd.transform.position = pos;
        grappleSnd.pitch = 1;
        grappleSnd.PlayOneShot(grappleSnd.clip);
    }
    public float comboPitchMin = 1;
    public float comboPitchMax = 1;
    public void PlayBladeHitSound(Vector3 pos, Vector3 dir){
        grappleSnd.transform.position = pos;
        // Mathf.Lerp clamps comboValue to 0..1, so pitch stays within the min and max.
        grappleSnd.pitch = Mathf.Lerp(comboPitchMin, comboPitchMax, characterControl.comboValue);
        grappleSnd.PlayOneShot(grappleSnd.clip);
    }
    public void PlaySkidSound(float vol){
        skidVol = vol;
        skidSnd.maxVolume = vol;
    }
    public void PlayDamageSound(int index){
        if(index >= 0 && index < damageClips.Length){
            damageSnd.PlayOneShot(damageClips[index]);
        }
    }

    void Update()
    {
        //CONDITION: DASHING / DIVING / GRAPPLING
        dashPrev = dashCondition;
        // Computed before the sounds tick so dashSnd's condition reads this frame's value.
        dashCondition = (characterControl.dashTime > 0 || characterControl.grappled || characterControl.trueDiving);
        if(dashCondition && !dashPrev)
        {
            dashEvent.Invoke();
        }

        spinSnd.Update();
        dashSnd.Update();
        skidSnd.Update();
        grappleThrowSnd.Update();

        //SKID
        if(characterControl.wallGrounded && !characterControl.grounded){
            // Volume follows vertical slide speed: 10 units per second or more gives full volume.
            float skidVol = Mathf.Clamp01(Mathf.Abs(characterControl.rb.velocity.y * 0.1f));
            this.skidVol = skidVol;
            skidSnd.maxVolume = skidVol;
        }else{
            skidTime = Mathf.Max(0, skidTime - Time.deltaTime * skidDecayRate);
            if(skidTime == 0)
                skidVol = Mathf.Max(0, skidVol - Time.deltaTime * skidDecayRate);
        }
    }
}
