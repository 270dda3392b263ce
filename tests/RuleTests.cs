/*
 * Checks game rules through a shared Game harness: each test loads the example scene, places the
 * player with Game.Put, advances it with Game.Play and asserts on components found through
 * ExampleScene. The input and Impact cases, and the type lookups, run without loading the scene.
 * Several tests use state that earlier steps in the same test leave behind, such as invincibility
 * time, a spawned wave or a platform's rotation, so their steps must stay in order.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary> The rules the jobs rest on, related cases grouped. </summary>
public class RuleTests
{
    /// <summary>
    /// Shorthand for the player character that the loaded scene exposes through Game.
    /// </summary>
    static CharacterSimple P => Game.Player;

    [Fact]
    public void MoveInputHasADeadZoneAndReachesFullAtNinetyPercent()
    {
        // Clears axes left set by other code so only the values set here feed GetMoveInput.
        Input.ReleaseAll();
        Input.SetAxis("Horizontal", 0.09f);
        Assert.Equal(Vector2.zero, InputSimple.GetMoveInput());
        // 0.45 is half of 0.9, the point the test name gives for full input, so x is expected to
        // be 0.5.
        Input.SetAxis("Horizontal", 0.45f);
        Assert.Equal(0.5f, InputSimple.GetMoveInput().x, 4);
        Input.SetAxis("Horizontal", 1f);
        // With both axes at 1 the raw vector has length about 1.41; the result is expected to be
        // held to length 1.
        Input.SetAxis("Vertical", 1f);
        Assert.Equal(1f, InputSimple.GetMoveInput().magnitude, 4);
        Input.ReleaseAll();
    }

    [Fact]
    public void CopyPropsCopiesEveryFieldAndUpgradesAddUp()
    {
        // Every public field gets a value unique to its index, so a field copied from the wrong
        // source field would fail. Floats and ints get 100 plus the index; any other field is
        // treated as a LayerMask with a single bit, and the modulo keeps the shift below 30.
        CharacterProps source = ScriptableObject.CreateInstance<CharacterProps>();
        FieldInfo[] fields = typeof(CharacterProps).GetFields();
        for (int i = 0; i < fields.Length; i++)
        {
            if (fields[i].FieldType == typeof(float)) fields[i].SetValue(source, 100f + i);
            else if (fields[i].FieldType == typeof(int)) fields[i].SetValue(source, 100 + i);
            else fields[i].SetValue(source, (LayerMask)(1 << (i % 30)));
        }
        CharacterProps copy = ScriptableObject.CreateInstance<CharacterProps>();
        copy.CopyProps(source);
        // Floats and ints match by Equals; for LayerMask fields the masks are compared by their
        // value.
        foreach (FieldInfo f in fields) Assert.True(f.GetValue(source).Equals(f.GetValue(copy)) || ((LayerMask)f.GetValue(source)).value == ((LayerMask)f.GetValue(copy)).value, f.Name);

        CharacterUpgrade upgrade = ScriptableObject.CreateInstance<CharacterUpgrade>();
        upgrade.speed = 2;
        upgrade.health = 1;
        upgrade.dashForce = -5;
        // Applied twice to check that upgrades add up: speed 2 adds 4 to maxSpeed, health 1 adds 2
        // to maxHealth, and dashForce -5 takes 10 off.
        copy.ApplyUpgrade(upgrade);
        copy.ApplyUpgrade(upgrade);
        Assert.Equal(source.maxSpeed + 4, copy.maxSpeed);
        Assert.Equal(source.maxHealth + 2, copy.maxHealth);
        Assert.Equal(source.dashForce - 10, copy.dashForce);
        // A field the upgrade does not touch must stay at its copied value.
        Assert.Equal(source.groundCheckDistance, copy.groundCheckDistance);
    }

    [Fact]
    public void TheSmallestEnabledTimeLimitWinsAndNeverAboveOne()
    {
        Game.Load();
        TimeLimiter slow = TimeManager.CreateLimiter(0.5f);
        TimeLimiter fast = TimeManager.CreateLimiter(2f);
        // Only the 2x limiter is on, yet the scale is expected to stay at 1, the upper bound.
        fast.enabled = true;
        Game.Play("1");
        Assert.Equal(1f, Time.timeScale);
        // With 0.5 and 2 both enabled the smaller wins; disabling 0.5 brings the scale back to 1.
        slow.enabled = true;
        Game.Play("1");
        Assert.Equal(0.5f, Time.timeScale);
        slow.enabled = false;
        Game.Play("1");
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void PoolGivesNullWhenAllAreInUse()
    {
        Game.Load();
        ObjectPool pool = ExampleScene.enemyManager.GetComponents<ObjectPool>()[(int)Enemy.EnemyType.Dive];
        // Positions are 3 units apart on x, so each spawned enemy gets its own spot until the
        // pool's size is used up.
        for (int i = 0; i < pool.size; i++) Assert.NotNull(pool.Spawn(new Vector3(i * 3, 0.5f, 10)));
        Assert.Null(pool.Spawn(Vector3.zero));
        // The Ball pool is indexed by the same enum and is expected to give null at this point
        // too.
        Assert.Null(ExampleScene.enemyManager.GetComponents<ObjectPool>()[(int)Enemy.EnemyType.Ball].Spawn(Vector3.zero));
    }

    [Fact]
    public void SpawnPointsKeepApartAndAWaveIsDefeatedOnlyWhenAllAreGone()
    {
        Game.Load();
        for (int seed = 0; seed < 10; seed++)
        {
            // Each seed gives a new spawn layout; after the loop the scene from seed 9 stays
            // loaded.
            Game.Load(seed);
            SpawnMesh area = ExampleScene.spawnArea.GetComponent<SpawnMesh>();
            Assert.InRange(area.spawnPoints.Length, 1, area.pointCount);
            foreach (Vector3 a in area.spawnPoints)
            {
                // Points further apart than twice pointRadius mean circles of that radius around
                // them never overlap.
                Assert.All(area.spawnPoints.Where(b => b != a), b => Assert.True(Vector3.Distance(a, b) > area.pointRadius * 2));
            }
        }
        SpawnMesh mesh = ExampleScene.spawnArea.GetComponent<SpawnMesh>();
        Assert.True(mesh.EnemiesDefeated());
        Enemy[] wave = Game.SpawnWave();
        Assert.False(mesh.EnemiesDefeated());
        // Deactivating all but the last enemy must still count as not defeated.
        foreach (Enemy e in wave.Take(wave.Length - 1)) e.Deactivate();
        Assert.False(mesh.EnemiesDefeated());
        wave.Last().Deactivate();
        Assert.True(mesh.EnemiesDefeated());
        // The player at the origin is expected to spawn no enemies, while standing at z 16 is
        // expected to bring exactly three.
        Game.Put(new Vector3(0, 0.7f, 0));
        Game.Play("5");
        Assert.Empty(Game.Enemies);
        Game.Put(new Vector3(0, 0.7f, 16));
        Game.Play("5");
        Assert.Equal(3, Game.Enemies.Length);
    }

    [Fact]
    public void PlatformPointVelocities()
    {
        Game.Load();
        Game.Play("1");
        MovingPlatform moving = ExampleScene.platform.GetComponent<MovingPlatform>();
        // A translating platform gives the same velocity at its centre as its own velocity, and
        // only along z.
        Assert.Equal(moving.velocity, moving.GetPointVelocity(ExampleScene.platform.position));
        Assert.True(moving.velocity.z != 0f && moving.velocity.x == 0f);

        MovingPlatform turning = ExampleScene.turntable.GetComponent<MovingPlatform>();
        Vector3 edge = turning.GetPointVelocity(ExampleScene.turntable.position + Vector3.right);
        // Unity's frame is left-handed, so a positive turn about up carries a point on +x toward
        // -z.
        Assert.True(edge.z < -0.5f, "a turn about up carries +x toward -z: " + edge);
        Assert.True(turning.GetPointVelocity(ExampleScene.turntable.position).magnitude < 0.01f);

        FakeMovingPlatformSimple belt = ExampleScene.conveyor.GetComponent<FakeMovingPlatformSimple>();
        Assert.Equal(new Vector3(0, 0, 2), belt.GetPointVelocity(ExampleScene.conveyor.position + Vector3.up * 2));
        belt.space = Space.Self;
        // In Self space the belt's local (0, 0, 2) is turned with the transform; after 90 degrees
        // about y it becomes (2, 0, 0) in the world.
        ExampleScene.conveyor.rotation = Quaternion.Euler(0, 90, 0);
        Assert.Equal(new Vector3(2, 0, 0), belt.GetPointVelocity(ExampleScene.conveyor.position + Vector3.up * 2));

        FakeMovingPlatformVaried varied = ExampleScene.variedConveyor.GetComponent<FakeMovingPlatformVaried>();
        Assert.Equal(2, varied.velPoints.Count);
        Assert.Equal(new Vector3(2, 0, 0), varied.GetPointVelocity(new Vector3(-10, 0.3f, -8)));
        Assert.Equal(new Vector3(0, 0, 1), varied.GetPointVelocity(new Vector3(-10, 0.3f, -4)));
        // Halfway between the two points, at z -8 and z -4, the result is the even blend of (2, 0,
        // 0) and (0, 0, 1).
        Assert.Equal(new Vector3(1, 0, 0.5f), varied.GetPointVelocity(new Vector3(-10, 0.3f, -6)));
    }

    [Fact]
    public void EnemyTypesAndImpactScaling()
    {
        GameObject g = new GameObject("types");
        Assert.Equal(Enemy.EnemyType.Ball, Enemy.ComponentToType(g.AddComponent<BallEnemy>()));
        Assert.Equal(Enemy.EnemyType.Dive, Enemy.ComponentToType(g.AddComponent<DiveEnemy>()));
        Assert.Equal(Enemy.EnemyType.Blade, Enemy.ComponentToType(g.AddComponent<BladeEnemy>()));
        // A plain Enemy component falls back to the Ball type.
        Assert.Equal(Enemy.EnemyType.Ball, Enemy.ComponentToType(g.AddComponent<Enemy>()));
        Object.Destroy(g);

        // Scaling by 0.5 halves only the knockback force, from 10 to 5; damage and direction stay
        // the same.
        Impact scaled = new Impact(0.4f, Vector3.right, 10f, null).Scaled(0.5f);
        Assert.Equal(0.4f, scaled.damageAmount);
        Assert.Equal(5f, scaled.knockbackForce);
        Assert.Equal(Vector3.right, scaled.knockbackDir);
    }

    [Fact]
    public void ConditionalEffectEasesBetweenItsEnds()
    {
        Game.Load();
        bool on = true;
        ConditionalEffect effect = new ConditionalEffect(1f, 0.2f, 6f, 3f) { condition = () => on };
        Assert.Equal(1f, effect.normalizedValue);
        effect.Update();
        // While the condition holds, the value falls toward 0.2 at 6 per second, so one update
        // takes it to 1 minus 6 times the frame time.
        Assert.Equal(1f - 6f * Time.deltaTime, effect.value, 4);
        for (int i = 0; i < 20; i++) effect.Update();
        // Twenty more updates run it down to 0.2, where it is held, and normalizedValue reads 0
        // there.
        Assert.Equal(0.2f, effect.value);
        Assert.Equal(0f, effect.normalizedValue);
        on = false;
        effect.Update();
        Assert.Equal(0.2f + 3f * Time.deltaTime, effect.value, 4);
        // normalizedValue is 0 at the second end and 1 at the first, so 0.5 on a 0 to 1 range
        // reads 0.5.
        Assert.Equal(0.5f, new ConditionalEffect(0f, 1f, 1f, 1f) { value = 0.5f }.normalizedValue);
    }

    [Fact]
    public void DamageIsIgnoredWhileInvincibleAndEnemiesMissASpinOrDash()
    {
        Game.Load();
        P.Damage(Vector3.up);
        // The second hit lands while the first still makes the player invincible, so only one
        // quarter of health is lost.
        P.Damage(Vector3.up);
        Assert.Equal(0.75f, P.normalizedHealth);
        Game.Play("90");
        Assert.False(P.invincible);

        Enemy enemy = Game.SpawnWave().First();
        Game.Play("30");
        Assert.Equal("Damage", enemy.tag);
        foreach (string move in new[] { "Spin", "Dash" })
        {
            // The player starts 3 units on -z from the enemy, begins the move, then is put 0.6
            // away from it for three frames; health must not change.
            Game.Put(enemy.transform.position + new Vector3(0, 0.2f, -3f));
            Game.Play("1 " + move);
            Game.Put(enemy.transform.position + new Vector3(0, 0.2f, -0.6f));
            Game.Play("3");
            Assert.Equal(0.75f, P.normalizedHealth);
            // Wait frames between moves so the next try starts fresh.
            Game.Play("40");
        }
        Enemy other = Game.Enemies.First(e => e != enemy);
        Game.Play("90");
        // Once invincibility has run out, the second enemy, with no spin or dash active, takes
        // another quarter.
        Game.Put(other.transform.position + new Vector3(0, 0, -0.7f));
        Game.Play("3");
        Assert.Equal(0.5f, P.normalizedHealth);
    }

    [Fact]
    public void AKnockedEnemyPassesTheHitToTheNext()
    {
        Game.Load();
        Enemy[] wave = Game.SpawnWave();
        // Every ordered pair in the wave is ranked by distance, so the closest two enemies are
        // taken.
        var pair = wave.SelectMany(a => wave.Where(b => b != a).Select(b => (a, b))).OrderBy(p => Vector3.Distance(p.a.transform.position, p.b.transform.position)).First();
        Enemy first = pair.a, second = pair.b;
        Vector3 gap = second.transform.position - first.transform.position;
        Vector3[] rest = second.GetComponentsInChildren<EnemyPart>().Select(p => p.transform.localPosition).ToArray();
        // The player stands 1.2 units behind the first enemy, on the side away from the second, so
        // the spin knocks the first toward the second.
        Game.Put(first.transform.position - gap.normalized * 1.2f + Vector3.up * 0.3f);
        Game.Play("1 Spin");
        Game.Play("40");
        Vector3[] now = second.GetComponentsInChildren<EnemyPart>().Select(p => p.transform.localPosition).ToArray();
        // The hit passed on is seen as a part of the second enemy moving more than 0.1 units from
        // its rest position.
        Assert.True(rest.Zip(now, (a, b) => Vector3.Distance(a, b)).Max() > 0.1f, "the second enemy took the hit on");
    }
}
