/*
 * Drives the example scene from a text script and prints a snapshot after each step. Main loads
 * the scene, prints an initial screen, then for each non-blank line strips any '#' comment, echoes
 * the line, plays it and prints another screen. Play turns the line's tokens into held buttons,
 * axes, six-axis navigator motion and UI toggles, then steps the engine the given number of
 * frames. Screen reports the player, camera, movers, enemies, UI, sound, particles, materials and
 * animators. It drains one-shot and trigger lists, and it keeps particle play counts and animator
 * values between calls, so each screen shows only what happened since the last one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using SpaceNavigatorDriver;
using UnityEngine;

/// <summary>
/// The host's part: loads the example scene, plays it from an input script (standard input or a
/// file named on the command line) and prints what a player would see after each line.
/// </summary>
public static class Program
{
    /// <summary>
    /// Keyed by animator name plus "." plus parameter name, holding the text last printed for that
    /// parameter.
    /// </summary>
    static readonly Dictionary<string, string> shownParameters = new Dictionary<string, string>();
    /// <summary>
    /// Each particle system's play count as of the last screen, used to report only new plays.
    /// </summary>
    static readonly Dictionary<ParticleSystem, int> shownPlays = new Dictionary<ParticleSystem, int>();

    public static void Main(string[] args)
    {
        // With the invariant culture set, floats print and parse with '.' whatever the machine's
        // locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // The first argument, when present, is a script file path. Otherwise lines come from
        // standard input.
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        ExampleScene.Load();
        Console.WriteLine(Screen());
        string line;
        while ((line = input.ReadLine()) != null)
        {
            // Everything from the first '#' on is dropped. For example, "30 jump # hop" becomes
            // "30 jump".
            string text = line.Split('#')[0].Trim();
            if (text.Length == 0) continue;
            Console.WriteLine("> " + text);
            Play(text);
            Console.WriteLine(Screen());
        }
    }

    /// <summary> Plays one line: `frames token ...`, frames at 1/60 s. </summary>
    public static void Play(string line)
    {
        string[] tokens = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        // The first token must be an integer frame count. int.Parse throws on anything else.
        int frames = int.Parse(tokens[0]);
        // Inputs are released at the start of every line, so a button stays held only for that
        // line's frames.
        Input.ReleaseAll();
        Vector3 navMove = Vector3.zero;
        Quaternion navTurn = Quaternion.identity;
        foreach (string token in tokens.Skip(1))
        {
            string[] pair = token.Split('=');
            // An underscore stands for a space, so a multi-word input name fits in one token. For
            // example, "a_b" becomes "a b".
            string name = pair[0].Replace('_', ' ');
            if (pair.Length == 1)
            {
                Input.SetHeld(name, true);
            }
            else if (name == "nav")
            {
                // nav takes six numbers. v0 to v2 are the translation. v4, v3 and v5 are the
                // rotation angles about x, y and z. Fewer than six values throws.
                float[] v = pair[1].Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                navMove = new Vector3(v[0], v[1], v[2]);
                navTurn = Quaternion.Euler(v[4], v[3], v[5]);
            }
            else if (name.StartsWith("ui."))
            {
                // Only the text "1" means on. Unrecognised ui names are ignored.
                bool on = pair[1] == "1";
                if (name == "ui.grappleAim") ExampleScene.ui.SetGrappleAim(on);
                else if (name == "ui.cursorLock") ExampleScene.ui.SetCursorLock(on);
                else if (name == "ui.enemies") ExampleScene.enemyManager.SetEnemyState(on);
            }
            else
            {
                Input.SetAxis(name, float.Parse(pair[1], CultureInfo.InvariantCulture));
            }
        }
        // The navigator motion applies only for this line's frames and is zeroed afterwards.
        SpaceNavigator.Translation = navMove;
        SpaceNavigator.Rotation = navTurn;
        for (int i = 0; i < frames; i++) Engine.Step();
        SpaceNavigator.Translation = Vector3.zero;
        SpaceNavigator.Rotation = Quaternion.identity;
    }

    static string F(float f) => f.ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary> What a player would see now, and what sounded, emitted and was set since the last screen. </summary>
    public static string Screen()
    {
        StringBuilder s = new StringBuilder();
        CharacterSimple p = ExampleScene.player;
        s.AppendLine($"time {F(Time.timeSinceLevelLoad)}s  timeScale {F(Time.timeScale)}");
        string[] flags = { "grounded", "wallGrounded", "crouching", "diving", "grappling", "grappled", "spinning", "inWater", "invincible", "dead" };
        bool[] states = { p.grounded, p.wallGrounded, p.crouching, p.diving, p.grappling, p.grappled, p.spinning, p.inWater, p.invincible, p.dead };
        // Health is printed in points (normalised health × maxHealth), and only the flags that are
        // true appear in brackets.
        s.AppendLine($"player pos {p.rb.position} vel {p.rb.velocity} health {F(p.normalizedHealth * p.props.maxHealth)}/{p.props.maxHealth} combo {F(p.comboValue)} dashTime {F(p.dashTime)} "
            + "[" + string.Join(" ", flags.Where((f, i) => states[i])) + "]");
        s.AppendLine($"camera pos {ExampleScene.cameraTr.position}");
        var movers = new (string, Transform)[] { ("platform", ExampleScene.platform), ("turntable", ExampleScene.turntable), ("titan", ExampleScene.titanBody),
            ("titan foot", ExampleScene.titanFoot), ("torus", ExampleScene.torus), ("torus controller", ExampleScene.torusController),
            ("flyer", ExampleScene.flyer), ("follower", ExampleScene.follower), ("hair tip", ExampleScene.hairTip) };
        s.AppendLine("movers: " + string.Join("  ", movers.Select(m => m.Item1 + " " + m.Item2.position)));
        // Broken enemy parts are found as rigidbodies on LoosePartLayer.
        string parts = string.Join(" ", UnityEngine.Object.FindObjectsOfType<Rigidbody>().Where(r => r.gameObject.layer == ExampleScene.LoosePartLayer).Select(r => r.position.ToString()));
        string enemies = string.Join(" ", UnityEngine.Object.FindObjectsOfType<Enemy>().Select(e => e.transform.position.ToString()));
        s.AppendLine($"enemies: {(enemies.Length == 0 ? "none" : enemies)}  broken parts: {(parts.Length == 0 ? "none" : parts)}");
        s.AppendLine($"ui: health bar {F(ExampleScene.healthBar.fillAmount)} {ExampleScene.healthBar.color}  cursor {Cursor.lockState} visible {Cursor.visible}  grapple aim {(InputSimple.camForwardGrapple ? "camera" : "facing")}  ambience started at {F(ExampleScene.ambience.time)}s");

        AudioSource[] sources = UnityEngine.Object.FindObjectsOfType<AudioSource>();
        List<string> sounds = new List<string>();
        foreach (AudioSource a in sources)
        {
            // One-shots are read and then cleared, so each sound appears on exactly one screen.
            sounds.AddRange(a.oneShots.Select(o => $"{o.clip.name} vol {F(o.volume)} pitch {F(o.pitch)}"));
            a.oneShots.Clear();
        }
        s.AppendLine("sounds: " + (sounds.Count == 0 ? "none" : string.Join(", ", sounds)));
        s.AppendLine("loops playing: " + string.Join(", ", sources.Where(a => a.isPlaying).Select(a => $"{a.name} vol {F(a.volume)}")));
        ParticleSystem[] systems = UnityEngine.Object.FindObjectsOfType<ParticleSystem>();
        s.AppendLine("particles emitting: " + string.Join(", ", systems.Where(ps => ps.isEmitting).Select(ps => $"{ps.name} at {ps.transform.position}")));
        // A system appears here only if its play count rose since the last screen. A system not
        // seen before counts from 0.
        s.AppendLine("particles played: " + string.Join(", ", systems.Where(ps => ps.plays > shownPlays.GetValueOrDefault(ps)).Select(ps => $"{ps.name} x{ps.plays - shownPlays.GetValueOrDefault(ps)} at {ps.transform.position}")));
        foreach (ParticleSystem ps in systems) shownPlays[ps] = ps.plays;
        // Only materials with at least one value set are listed. Float values are shown to two
        // decimals.
        s.AppendLine("materials: " + string.Join("  ", ExampleScene.materials.Where(m => m.values.Count > 0).Select(m => m.name + " " + string.Join(" ", m.values.Select(v => v.Key + "=" + (v.Value is float f ? F(f) : v.Value.ToString()))))));

        List<string> changed = new List<string>();
        foreach (Animator anim in UnityEngine.Object.FindObjectsOfType<Animator>())
        {
            foreach (KeyValuePair<string, object> kv in anim.parameters.OrderBy(k => k.Key))
            {
                string value = kv.Value is float f ? F(f) : kv.Value.ToString();
                string key = anim.name + "." + kv.Key;
                // Values are compared as two-decimal text, so a change that rounds to the same
                // text is not shown.
                if (!shownParameters.TryGetValue(key, out string old) || old != value) changed.Add(kv.Key + "=" + value);
                shownParameters[key] = value;
            }
            // Triggers are listed and then cleared, so each one appears once.
            changed.AddRange(anim.triggers.Select(t => "trigger " + t));
            anim.triggers.Clear();
        }
        s.Append("animator: " + string.Join(" ", changed));
        return s.ToString();
    }
}
