using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;

/// <summary>
/// The host's part of the scene that Unity would load: managers, formation slots, paths, zones, HUD
/// and blank prefabs, built in code, with each script's serialized fields set as the loader would.
/// </summary>
public class GameScene
{
    public TextMeshProUGUI Score, HighScore, Countdown;
    public Transform Canvas, LifeBar, SkyStart;

    /// <summary>4 Creep; then 2 Rocket and 4 Creep; then a Boss with 2 Rocket and 3 Creep.</summary>
    public static List<SpawnManager.FormationManage> DefaultWaves()
    {
        var creep = EnemyController.TypeEnemy.Creep;
        var rocket = EnemyController.TypeEnemy.Rocket;
        var boss = EnemyController.TypeEnemy.Boss;
        return new List<SpawnManager.FormationManage>
        {
            Wave(3, creep, creep, creep, creep),
            Wave(3, rocket, rocket, creep, creep, creep, creep),
            Wave(3, boss, rocket, rocket, creep, creep, creep),
        };
    }

    /// <summary>Enemies spawn 0.5 s apart, on the entry paths in turn.</summary>
    public static SpawnManager.FormationManage Wave(float delayAttack, params EnemyController.TypeEnemy[] types)
    {
        var wave = new SpawnManager.FormationManage();
        for (int i = 0; i < types.Length; i++)
        {
            wave.EnemyManage.Add(new SpawnManager.EnemySpawn { PathSelect = i % 4, DelayNextSpawn = 0.5f, DelayAttack = delayAttack, EnemyPref = types[i] });
        }
        return wave;
    }

    public GameScene(List<SpawnManager.FormationManage> waves = null)
    {
        Engine.Reset();

        Add<EffectManager>(new GameObject("EffectManager"), ("effectLists", new List<EffectManager.EffectList>
        {
            new EffectManager.EffectList { Type = EffectManager.EffectType.Explode, EffectPrefab = Prefab("Explode", "Effect") },
            new EffectManager.EffectList { Type = EffectManager.EffectType.PlayerExplode, EffectPrefab = Prefab("PlayerExplode", "Effect") },
        }));
        Add<EnemyManager>(new GameObject("EnemyManager"));

        // Slots fill from the middle out: 10 Creep in the front row, 4 Rocket, 1 Boss at the back.
        GameObject formation = Make("FormationManager", new Vector3(0, 0, 7));
        for (int i = 0; i < 10; i++)
        {
            Make("CreepSlot", new Vector3((i % 2 == 0 ? -0.75f : 0.75f) * (1 + i / 2 * 2), 0, -1), formation.transform);
        }
        for (int i = 0; i < 4; i++)
        {
            Make("RocketSlot", new Vector3((i % 2 == 0 ? -0.75f : 0.75f) * (1 + i / 2 * 2), 0, 0.5f), formation.transform);
        }
        Make("BossSlot", new Vector3(0, 0, 2), formation.transform);
        Add<FormationManager>(formation, ("speed", 1f), ("maxMove", 2f), ("creepBlock", 10), ("rocketBlock", 4), ("bossBlock", 1));

        Path("Path", new Vector3(-2, 0, 14), new Vector3(-12, 0, 10), new Vector3(-6, 0, 0), new Vector3(-4, 0, 5));
        Path("Path", new Vector3(2, 0, 14), new Vector3(12, 0, 10), new Vector3(6, 0, 0), new Vector3(4, 0, 5));
        Path("Path", new Vector3(-3, 0, 14), new Vector3(-10, 0, 12), new Vector3(-10, 0, 3), new Vector3(-2, 0, 6));
        Path("Path", new Vector3(3, 0, 14), new Vector3(10, 0, 12), new Vector3(10, 0, 3), new Vector3(2, 0, 6));
        Path("PathAttack", new Vector3(0, 0, 9), new Vector3(8, 0, 6), new Vector3(-8, 0, 3), new Vector3(0, 0, 0));
        Path("PathLeave", new Vector3(5, 0, -3), new Vector3(7, 0, -7), new Vector3(7, 0, -9), new Vector3(7, 0, -14));
        Path("PathGetPlayer", new Vector3(-4, 0, 2), new Vector3(-10, 0, 8), new Vector3(-18, 0, 16));

        Zone("EnemyOut", new Vector3(0, 0, -13), 40, 4);
        Zone("EnemyOut", new Vector3(-15, 0, 0), 4, 40);
        Zone("EnemyOut", new Vector3(15, 0, 0), 4, 40);
        Zone("BulletOut", new Vector3(0, 0, 12.5f), 40, 1);
        Zone("BulletOut", new Vector3(0, 0, -11), 40, 2);

        GameObject bullet = Prefab("Bullet", "Bullet");
        Box(bullet, 0.3f, 0.6f);
        Add<Bullet>(bullet, ("speedBullet", 15f));
        // Enemy bullets carry no collider: they touch nothing and are removed after 3.5 s.
        GameObject enemyBullet = Prefab("EnemyBullet", "EnemyBullet");
        Add<Bullet>(enemyBullet, ("speedBullet", 8f));

        // The gun point is turned so that its local up, the bullet's flight, points to +z.
        GameObject ship = Prefab("Player", "Player");
        ship.transform.position = new Vector3(0, 0, -6.5f);
        Box(ship, 1, 1);
        GameObject gun = Make("GunPoint", new Vector3(0, 0, 0.8f), ship.transform);
        gun.transform.localRotation = Quaternion.Euler(90, 0, 0);
        Add<PlayerBehaviour>(ship, ("speedMove", 8f), ("maxMove", 7f), ("bulletDelay", 0.25f), ("transBullet", gun.transform),
            ("bulletPref", bullet), ("modelPref", Prefab("Model")), ("modelPlayer", Make("Model", Vector3.zero, ship.transform)));

        GameObject creep = Enemy("Creep", EnemyController.TypeEnemy.Creep);
        GameObject rocket = Enemy("Rocket", EnemyController.TypeEnemy.Rocket, ("bulletShoot", 4), ("bulletEnemy", enemyBullet));
        GameObject muzzle = Make("BulletSpawn", new Vector3(0, 0, 1.2f), rocket.transform);
        muzzle.transform.localRotation = Quaternion.Euler(90, 0, 0);
        Set(rocket.GetComponent<EnemyController>(), "transSpawn", muzzle.transform);
        // The beam reaches from the Boss 9 units towards the ship's row.
        GameObject beam = Prefab("Beam");
        beam.transform.position = new Vector3(0, 0, -5);
        Box(beam, 1.5f, 9);
        GameObject boss = Enemy("Boss", EnemyController.TypeEnemy.Boss, ("beamEnemy", beam));
        Set(boss.GetComponent<EnemyController>(), "playerHereWhenGrap1", Make("GrabPoint1", new Vector3(0, 0, -2), boss.transform).transform);
        Set(boss.GetComponent<EnemyController>(), "playerHereWhenGrap2", Make("GrabPoint2", new Vector3(0, 0, -1.2f), boss.transform).transform);

        Add<SpawnManager>(Make("SpawnManager", new Vector3(0, 0, 14)), ("waveLists", waves ?? DefaultWaves()), ("enemyPrefs", new List<SpawnManager.EnemyPref>
        {
            new SpawnManager.EnemyPref { EnemyType = EnemyController.TypeEnemy.Creep, PrefEnemy = creep },
            new SpawnManager.EnemyPref { EnemyType = EnemyController.TypeEnemy.Rocket, PrefEnemy = rocket },
            new SpawnManager.EnemyPref { EnemyType = EnemyController.TypeEnemy.Boss, PrefEnemy = boss },
        }));

        Score = Add<TextMeshProUGUI>(new GameObject("Score"));
        HighScore = Add<TextMeshProUGUI>(new GameObject("HighScore"));
        Countdown = Add<TextMeshProUGUI>(new GameObject("Countdown"));
        Canvas = new GameObject("Canvas").transform;
        LifeBar = new GameObject("LifeBar").transform;
        Add<PlayerManager>(new GameObject("PlayerManager"), ("prefPlayer", ship), ("textScore", Score), ("textHighScore", HighScore),
            ("textCountdown", Countdown), ("transCanvas", Canvas), ("PrefGameOver", Prefab("GameOver")), ("transLifeBar", LifeBar), ("LifeImg", Prefab("LifeImage")));

        // Sky tiles start far ahead, below the play field, and scroll back 20 units every 4 s.
        SkyStart = Make("SkyStart", new Vector3(0, -10, 30)).transform;
        GameObject sky = Prefab("Sky");
        Box(sky, 20, 20);
        Add<SkyMovement>(sky, ("speed", 5f));
        Add<SkySpawner>(new GameObject("SkySpawner"), ("roadPrefab", sky), ("roadMainPosition", SkyStart));
        Zone("BoxDeleteBG", new Vector3(0, -10, -40), 40, 2);
    }

    static GameObject Make(string name, Vector3 localPosition, Transform parent = null)
    {
        var obj = new GameObject(name);
        obj.transform.SetParent(parent);
        obj.transform.localPosition = localPosition;
        return obj;
    }

    static GameObject Prefab(string name, string tag = "Untagged") => Engine.Prefab(new GameObject(name) { tag = tag });

    static void Box(GameObject obj, float sizeX, float sizeZ)
    {
        obj.AddComponent<BoxCollider>().size = new Vector3(sizeX, 1, sizeZ);
    }

    static void Zone(string tag, Vector3 position, float sizeX, float sizeZ)
    {
        GameObject zone = Make(tag, position);
        zone.tag = tag;
        Box(zone, sizeX, sizeZ);
    }

    static void Path(string tag, params Vector3[] controlPoints)
    {
        GameObject path = Make(tag, Vector3.zero);
        path.tag = tag;
        foreach (Vector3 point in controlPoints)
        {
            Make("ControlPoint", point, path.transform);
        }
        Add<PathManager>(path);
    }

    static GameObject Enemy(string name, EnemyController.TypeEnemy type, params (string, object)[] fields)
    {
        GameObject enemy = Prefab(name, "Enemy");
        Box(enemy, 1, 1);
        Add<EnemyController>(enemy, fields);
        Set(enemy.GetComponent<EnemyController>(), "typeEnemy", type);
        return enemy;
    }

    static T Add<T>(GameObject obj, params (string, object)[] fields) where T : Component, new()
    {
        T component = obj.AddComponent<T>();
        foreach (var (field, value) in fields)
        {
            Set(component, field, value);
        }
        return component;
    }

    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
