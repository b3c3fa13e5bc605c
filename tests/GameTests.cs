/*
 * Drives the game scene at 60 frames per second and checks what it does through tags, components,
 * UI text and captured console output. Each test builds a GameScene, either the default one or one
 * made from waves built with GameScene.Wave. It then advances the scene with Run or RunUntil while
 * Engine.Hold holds the given keys, and asserts on positions, counts, statuses and text. The query
 * helpers look objects up again on every call, so they reflect the scene after the last frame.
 * Some tests write EnemyController's private status field by reflection to put enemies into chosen
 * states.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Type = EnemyController.TypeEnemy;

// The stand-in's state is global: the tests run one after another, each on a fresh scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    static void Run(float seconds, params KeyCode[] keys)
    {
        Engine.Hold(keys);
        // The frame count is rounded so a fraction such as 1f / 60 gives exactly one frame despite
        // float error; for example, 4 - 2f / 60 seconds gives 238 frames.
        for (int i = 0; i < Math.Round(seconds * 60); i++)
        {
            Engine.RunFrame();
        }
    }

    /// <summary>Runs frames until the condition holds, for at most the given seconds.</summary>
    static bool RunUntil(Func<bool> condition, float seconds, params KeyCode[] keys)
    {
        Engine.Hold(keys);
        // Without rounding, this loop allows up to the next whole frame count, for example 1200
        // frames for 20 s. The condition is tested only after each frame, so even a condition that
        // is already true costs one frame.
        for (int i = 0; i < seconds * 60; i++)
        {
            Engine.RunFrame();
            if (condition())
            {
                return true;
            }
        }
        return false;
    }

    static string Logged(Action action)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        // Console.Out is swapped for a StringWriter only while the action runs, and the finally
        // block puts it back even if the action throws.
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    /// <summary>
    /// Tests pass 100 as the first argument where enemies should stay in formation and 0 where one
    /// must go on to attack.
    /// </summary>
    static GameScene OneWave(float delayAttack, params Type[] types) =>
        new GameScene(new List<SpawnManager.FormationManage> { GameScene.Wave(delayAttack, types) });

    static GameObject Ship => GameObject.FindWithTag("Player");
    static GameObject[] Tagged(string tag) => GameObject.FindGameObjectsWithTag(tag);
    static EnemyController[] Enemies => Tagged("Enemy").Select(e => e.GetComponent<EnemyController>()).ToArray();
    /// <summary>
    /// GetComponentsInChildren includes the parent's own Transform, hence the minus one. The count
    /// covers all descendants, not only direct children.
    /// </summary>
    static int Children(Transform parent) => parent.GetComponentsInChildren<Transform>().Length - 1;

    /// <summary>
    /// GetField returns null if the field is renamed, and then SetValue throws
    /// NullReferenceException.
    /// </summary>
    static void SetStatus(EnemyController enemy, EnemyController.Status status) =>
        typeof(EnemyController).GetField("status", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(enemy, status);

    [Fact]
    public void StartShowsShipLivesAndScoresThenTheFirstWaveFourSecondsLater()
    {
        GameScene scene = null;
        // The scene is built inside Logged so a restart message printed while building it or
        // during the first frame is captured.
        string log = Logged(() =>
        {
            scene = new GameScene();
            Run(1f / 60);
        });

        Assert.Contains("CMD Restart Game", log);
        Assert.True(Ship.transform.position == new Vector3(0, 0, -6.5f));
        Assert.Equal(3, Children(scene.LifeBar));
        Assert.Equal("0", scene.Score.text);
        Assert.Equal("0", scene.HighScore.text);
        // After 1 + 238 frames there is still no enemy, and two frames later there is one, so the
        // first wave appears just after 4 s.
        Run(4 - 2f / 60);
        Assert.Empty(Enemies);
        Run(2f / 60);
        Assert.Single(Enemies);
    }

    [Fact]
    public void ArrowsMoveTheShipWithinMaxMove()
    {
        new GameScene();
        Run(0.5f, KeyCode.LeftArrow);
        // In 30 frames holding left, the ship reaches x = -4, which is 8 units per second.
        Assert.Equal(-4, Ship.transform.position.x, 3);
        Run(2, KeyCode.RightArrow);
        Run(1f / 60);
        // Two seconds at that speed would pass x = 7, so 7 is the bound the ship stops at.
        Assert.Equal(7, Ship.transform.position.x, 3);
    }

    [Fact]
    public void SpaceFiresOneBulletPerDelayForwardUntilBulletOut()
    {
        new GameScene();
        Run(1, KeyCode.Space);
        GameObject[] bullets = Tagged("Bullet");
        // Holding Space for 60 frames gives exactly four bullets, all straight ahead of the ship
        // on x = 0.
        Assert.Equal(4, bullets.Length);
        Assert.All(bullets, b => Assert.True(b.transform.position.z > -5.7f && b.transform.position.x == 0));
        Run(1.5f);
        Assert.Empty(Tagged("Bullet"));
    }

    [Fact]
    public void BulletHitRemovesEnemyWithExplodeAndScores()
    {
        GameScene scene = OneWave(100, Type.Creep);
        Assert.True(RunUntil(() => scene.Score.text != "0", 20, KeyCode.Space));
        Assert.Equal("100", scene.Score.text);
        Assert.Equal("100", scene.HighScore.text);
        Assert.Empty(Enemies);
        // The hit leaves one object tagged Effect, which is gone within 0.5 s.
        Assert.Single(Tagged("Effect"));
        Run(0.5f);
        Assert.Empty(Tagged("Effect"));
    }

    [Theory]
    [InlineData(Type.Rocket, "200")]
    [InlineData(Type.Boss, "300")]
    public void ScoreFollowsTheEnemyType(Type type, string score)
    {
        GameScene scene = OneWave(100, type);
        Assert.True(RunUntil(() => scene.Score.text != "0", 20, KeyCode.Space));
        Assert.Equal(score, scene.Score.text);
    }

    [Fact]
    public void WavesSpawnFlyTheirPathsToFormationAndFollowEachOther()
    {
        new GameScene(new List<SpawnManager.FormationManage> { GameScene.Wave(100, Type.Creep, Type.Creep), GameScene.Wave(100, Type.Rocket) });
        // Only the first creep of the first wave exists one frame after 4 s; it stands at its
        // spawn point (0, 0, 14).
        Run(4 + 1f / 60);
        Assert.True(Vector3.Distance(Enemies.Single().transform.position, new Vector3(0, 0, 14)) < 0.1f);
        EnemyController first = Enemies[0];
        Assert.True(RunUntil(() => Vector3.Distance(first.transform.position, new Vector3(-4, 0, 5)) < 0.5f, 10));
        Assert.True(RunUntil(() => Enemies.Length == 2 && Enemies.All(e => e.GetStatus() == EnemyController.Status.idel), 15));
        // The formation slots the creeps sit under are named "1" and "2", and the test expects
        // them in this order.
        Assert.Equal(new[] { "1", "2" }, Enemies.Select(e => e.transform.parent.name));
        float x = first.transform.position.x;
        Run(0.5f);
        // While idle, the formation drifts sideways 0.5 units in 0.5 s; Abs accepts either
        // direction.
        Assert.Equal(0.5f, Math.Abs(first.transform.position.x - x), 2);

        foreach (EnemyController enemy in Enemies)
        {
            UnityEngine.Object.Destroy(enemy.gameObject);
        }
        // Once the first wave is gone, the second wave's rocket appears after 5 s plus about two
        // frames.
        Run(5);
        Assert.Empty(Enemies);
        Run(2f / 60);
        Assert.Equal(Type.Rocket, Enemies.Single().GetTypeEnemy());

        Run(1);
        UnityEngine.Object.Destroy(Enemies[0].gameObject);
        // Destroying the last wave's only enemy makes the waves start over: the log shows the
        // restart and the first wave's creeps return.
        string log = Logged(() => Run(5 + 2f / 60));
        Assert.Contains("CMD Restart Game", log);
        Assert.Equal(Type.Creep, Enemies.Single().GetTypeEnemy());
        Run(6);
        Assert.Equal(2, Enemies.Length);
    }

    [Fact]
    public void CreepDivesAtTheShipAndTurnsAwayWithinThreeUnits()
    {
        OneWave(0, Type.Creep);
        // With a zero delay, the creep leaves formation to attack without being shot at.
        Assert.True(RunUntil(() => Enemies.Any() && Enemies[0].GetStatus() == EnemyController.Status.attack, 20));
        EnemyController creep = Enemies[0];
        Assert.True(RunUntil(() => creep.GetStatus() == EnemyController.Status.onPathLeave, 10));
        // The creep switches to its leave path between 2.5 and 3 units from the ship, and it never
        // hits it, so no life is lost.
        Assert.InRange(Vector3.Distance(creep.transform.position, Ship.transform.position), 2.5f, 3);
        Assert.True(RunUntil(() => creep == null, 10));
        Assert.Equal(3, PlayerManager.Instance.Life);
    }

    [Fact]
    public void RocketFiresItsBulletsQuarterSecondsApartWithinTenUnits()
    {
        OneWave(0, Type.Rocket);
        Assert.True(RunUntil(() => Enemies.Any() && Enemies[0].GetStatus() == EnemyController.Status.onPathLeave, 30));
        // The rocket turns away between 9.5 and 10 units from the ship. Its bullet count grows 1,
        // 3, 4 over the next second, so four shots come a quarter second apart.
        Assert.InRange(Vector3.Distance(Enemies[0].transform.position, Ship.transform.position), 9.5f, 10);
        Assert.Single(Tagged("EnemyBullet"));
        Run(0.5f);
        Assert.Equal(3, Tagged("EnemyBullet").Length);
        Run(0.5f);
        Assert.Equal(4, Tagged("EnemyBullet").Length);
        Assert.True(RunUntil(() => Enemies.Length == 0, 10));
    }

    [Fact]
    public void BossBeamGrabsTheShipAndCarriesItOff()
    {
        OneWave(0, Type.Boss);
        Assert.True(RunUntil(() => Enemies.Any() && Enemies[0].GetStatus() == EnemyController.Status.beam, 30));
        EnemyController boss = Enemies[0];
        // The boss starts beaming near the origin.
        Assert.True(Vector3.Distance(boss.transform.position, Vector3.zero) < 0.5f);
        Run(1.9f);
        Assert.Single(boss.GetComponentsInChildren<BoxCollider>());
        Run(0.2f);
        // The beam shows as a second BoxCollider under the boss, appearing between 1.9 and 2.1 s.
        Assert.Equal(2, boss.GetComponentsInChildren<BoxCollider>().Length);
        Assert.True(Ship.GetComponent<PlayerBehaviour>().IsDead());
        // The caught ship counts as dead, is parented to the boss, and costs one life once the
        // boss has gone.
        Assert.True(RunUntil(() => Ship.transform.parent != null, 5));
        Assert.True(RunUntil(() => PlayerManager.Instance.Life == 2, 15));
        Assert.True(boss == null);
    }

    [Fact]
    public void MissedBeamIsRemovedAfterThreeSecondsAndTheBossLeaves()
    {
        OneWave(0, Type.Boss);
        // Holding left keeps the ship out of the beam's reach.
        Assert.True(RunUntil(() => Enemies.Any() && Enemies[0].GetStatus() == EnemyController.Status.beam, 30, KeyCode.LeftArrow));
        EnemyController boss = Enemies[0];
        Run(2.1f, KeyCode.LeftArrow);
        Assert.Equal(2, boss.GetComponentsInChildren<BoxCollider>().Length);
        Run(3, KeyCode.LeftArrow);
        // The beam collider is gone within 3 more seconds, and the boss is then on its leave path.
        Assert.Single(boss.GetComponentsInChildren<BoxCollider>());
        Assert.Equal(EnemyController.Status.onPathLeave, boss.GetStatus());
        Assert.True(RunUntil(() => boss == null, 10, KeyCode.LeftArrow));
        Assert.Equal(3, PlayerManager.Instance.Life);
    }

    [Fact]
    public void EnemyTouchingTheShipDestroysBothAndTheShipRespawns()
    {
        GameScene scene = OneWave(0, Type.Creep);
        // The ship is steered right until the diving creep collides with it and a life is lost.
        Assert.True(RunUntil(() => PlayerManager.Instance.Life == 2, 30, KeyCode.RightArrow));
        Assert.Empty(Enemies);
        Assert.Single(Tagged("Effect"));
        Assert.Equal(2, Children(scene.LifeBar));
        // Until it respawns, the ship has no Model child and its collider is off; both are back at
        // the start position within 4 s.
        Assert.DoesNotContain(Ship.transform.GetComponentsInChildren<Transform>(), t => t.name == "Model");
        Assert.False(Ship.GetComponent<BoxCollider>().enabled);
        Run(4);
        Assert.True(Ship.transform.position == new Vector3(0, 0, -6.5f));
        Assert.Contains(Ship.transform.GetComponentsInChildren<Transform>(), t => t.name == "Model");
        Assert.True(Ship.GetComponent<BoxCollider>().enabled);
    }

    [Fact]
    public void LastLifeLostShowsGameOverAndSpaceRestarts()
    {
        // The wave is still spawning when the last life is lost: its Boss comes 200 s after its 8 Creeps.
        SpawnManager.FormationManage wave = GameScene.Wave(0, Enumerable.Repeat(Type.Creep, 8).Append(Type.Boss).ToArray());
        // Index 7 is the eighth creep, so its 200 s delay holds back the boss.
        wave.EnemyManage[7].DelayNextSpawn = 200;
        GameScene scene = new GameScene(new List<SpawnManager.FormationManage> { wave });
        // Scoring 100 before dying lets the test check that the high score survives the restart.
        Assert.True(RunUntil(() => scene.Score.text == "100", 30, KeyCode.Space));
        Assert.True(RunUntil(() => PlayerManager.Instance.Life == 0, 200, KeyCode.RightArrow));
        Assert.Null(Ship);
        Assert.Empty(Enemies);
        // After the last life is lost, the Canvas holds one added child, which is removed on
        // restart.
        Assert.Equal(1, Children(scene.Canvas));

        Run(0.5f);
        Run(1f / 60, KeyCode.Space);
        Assert.Equal(0, Children(scene.Canvas));
        Assert.Equal(3, PlayerManager.Instance.Life);
        Assert.Equal(3, Children(scene.LifeBar));
        Assert.Equal("0", scene.Score.text);
        Assert.Equal("100", scene.HighScore.text);
        var countdown = new List<string> { scene.Countdown.text };
        string log = Logged(() =>
        {
            for (int i = 0; i < 4; i++)
            {
                Run(1);
                countdown.Add(scene.Countdown.text);
            }
        });
        // The countdown text changes each second from "Ready!" to 3, 2, 1 and then empty, and the
        // waves restart along with it.
        Assert.Equal(new[] { "Ready!", "3", "2", "1", "" }, countdown);
        Assert.Contains("CMD Restart Game", log);
        Run(0.5f, KeyCode.LeftArrow);
        Assert.Equal(-4, Ship.transform.position.x, 3);
        Run(3.5f);
        Assert.Single(Enemies);
        // The restarted wave waits its 200 s again, so within this window the boss never spawns.
        Assert.False(RunUntil(() => Enemies.Any(e => e.GetTypeEnemy() == Type.Boss), 170));
    }

    [Fact]
    public void SkyTilesSpawnEveryFourSecondsScrollBackAndLeaveAtBoxDeleteBG()
    {
        GameScene scene = new GameScene();
        Run(1f / 60);
        SkyMovement first = scene.SkyStart.GetComponentsInChildren<SkyMovement>().Single();
        Assert.True(first.transform.position == new Vector3(0, -10, 30));
        Run(4);
        Assert.Equal(2, scene.SkyStart.GetComponentsInChildren<SkyMovement>().Length);
        // The first tile moves from z = 30 to z = 10 in 4 s, which is 5 units per second toward
        // the ship.
        Assert.Equal(10, first.transform.position.z, 2);
        Assert.True(RunUntil(() => first == null, 15));
        // The test expects every remaining tile to be above z = -29.
        Assert.True(scene.SkyStart.GetComponentsInChildren<SkyMovement>().All(s => s.transform.position.z > -29));
    }

    [Fact]
    public void AttackersAreCappedPerTypeAndAtThreeInAll()
    {
        OneWave(100, Type.Creep, Type.Creep, Type.Rocket, Type.Rocket, Type.Boss);
        Assert.True(RunUntil(() => Enemies.Length == 5 && Enemies.All(e => e.GetStatus() == EnemyController.Status.idel), 30));
        EnemyController[] creeps = Enemies.Where(e => e.GetTypeEnemy() == Type.Creep).ToArray();
        EnemyController[] rockets = Enemies.Where(e => e.GetTypeEnemy() == Type.Rocket).ToArray();
        EnemyController boss = Enemies.Single(e => e.GetTypeEnemy() == Type.Boss);
        EnemyManager manager = EnemyManager.Instance;

        // This forces exactly the given enemies into attack and all others into idle, then runs
        // one frame before the caps are checked.
        void Attackers(params EnemyController[] attackers)
        {
            foreach (EnemyController enemy in Enemies)
            {
                SetStatus(enemy, attackers.Contains(enemy) ? EnemyController.Status.attack : EnemyController.Status.idel);
            }
            Run(1f / 60);
        }

        Attackers(creeps);
        Assert.False(manager.CanAttack(Type.Creep));
        Assert.True(manager.CanAttack(Type.Rocket));
        Attackers(rockets);
        Assert.False(manager.CanAttack(Type.Rocket));
        Assert.True(manager.CanAttack(Type.Boss));
        Attackers(boss);
        Assert.False(manager.CanAttack(Type.Boss));
        Assert.True(manager.CanAttack(Type.Creep));
        // Three attackers, one of each type, block Creep and Rocket even though each is under its
        // own type cap.
        Attackers(boss, creeps[0], rockets[0]);
        Assert.False(manager.CanAttack(Type.Creep));
        Assert.False(manager.CanAttack(Type.Rocket));
    }

    [Theory]
    [InlineData(Type.Creep, 10)]
    [InlineData(Type.Rocket, 4)]
    [InlineData(Type.Boss, 1)]
    public void FormationGivesTheFirstFreeSlotAndADestroyedEnemyFreesIt(Type type, int slots)
    {
        new GameScene();
        Run(1f / 60);
        FormationManager formation = FormationManager.Instance;
        GameObject[] taken = Enumerable.Range(0, slots).Select(i => new GameObject()).ToArray();
        // Free slots are handed out in ascending order, 0 up to slots - 1, and a full formation
        // returns -1.
        Assert.Equal(Enumerable.Range(0, slots), taken.Select(o => formation.GetFormationID(o, type)));
        Assert.Equal(-1, formation.GetFormationID(new GameObject(), type));
        UnityEngine.Object.Destroy(taken[slots - 1]);
        // Unity's Destroy takes effect at the end of the frame, so one frame must run before the
        // slot is free again.
        Run(1f / 60);
        Assert.Equal(slots - 1, formation.GetFormationID(new GameObject(), type));
    }

    [Fact]
    public void EnemyWithNoFreeSlotIsRemoved()
    {
        OneWave(100, Type.Boss, Type.Boss);
        Run(5);
        // A boss has one slot, so the second boss is removed.
        Assert.Single(Enemies);
    }

    [Fact]
    public void PathsAreBezierCurvesFromTheFirstControlPointToTheLast()
    {
        new GameScene();
        Run(1f / 60);
        foreach (string tag in new[] { "Path", "PathAttack", "PathLeave", "PathGetPlayer" })
        {
            foreach (GameObject path in Tagged(tag))
            {
                // Skip(1) drops the path's own Transform, and the remaining child positions are
                // the control points.
                Vector3[] points = path.transform.GetComponentsInChildren<Transform>().Skip(1).Select(t => t.position).ToArray();
                List<Vector3> curve = path.GetComponent<PathManager>().BezierObjList;
                Assert.True(curve[0] == points[0]);
                Assert.True(curve[^1] == points[^1]);
            }
        }
        Vector3[] p = Tagged("PathAttack")[0].transform.GetComponentsInChildren<Transform>().Skip(1).Select(t => t.position).ToArray();
        // This is the cubic Bezier at t = 0.5 with weights 1, 3, 3, 1 over 8; the test expects
        // entry 10 of the list to be that midpoint.
        Vector3 middle = (p[0] + p[1] * 3 + p[2] * 3 + p[3]) * (1 / 8f);
        Assert.True(Tagged("PathAttack")[0].GetComponent<PathManager>().BezierObjList[10] == middle);
    }
}
