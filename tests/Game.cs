using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary> Loads the example's scene and plays it as the example does. </summary>
static class Game
{
    public static CharacterSimple Player => ExampleScene.player;

    public static void Load(int seed = 7)
    {
        Input.ReleaseAll();
        InputSimple.camForwardGrapple = false;
        Time.timeScale = 1f;
        UnityEngine.Random.InitState(seed);
        ExampleScene.Load();
        Play("20");
    }

    /// <summary> One line of the example's input script. </summary>
    public static void Play(string line) => Program.Play(line);

    public static void Put(Vector3 position)
    {
        Player.rb.position = position;
        Player.rb.velocity = Vector3.zero;
    }

    public static Enemy[] Enemies => Object.FindObjectsOfType<Enemy>();

    /// <summary> Walks into the spawn area and waits until the wave has risen out of the ground. </summary>
    public static Enemy[] SpawnWave()
    {
        Put(new Vector3(0, 0.7f, 16));
        Play("40");
        return Enemies;
    }
}
