/*
 * Runs enemy waves from formations set in the Inspector. Awake collects PathManager components
 * from objects tagged Path. RestartGame clears enemies, resets to wave 0 and schedules StartSpawn,
 * which starts SpawnWaves to spawn each entry of the current wave in turn. Update recounts tagged
 * enemies each frame. Once a fully spawned wave is gone and the player is alive, it advances the
 * wave and schedules the next after nextWaveDelay seconds; past the last wave, play loops back to
 * wave 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnManager : MonoBehaviour
{
    public static SpawnManager Instance;

    [SerializeField]
    private List<EnemyPref> enemyPrefs = new List<EnemyPref>();

    [SerializeField]
    private List<FormationManage> waveLists = new List<FormationManage>();

    private List<PathManager> paths = new List<PathManager>();
    private List<EnemyController> enemyList = new List<EnemyController>();

    private int currentWave;

    private int enemySpawn;

    private float nextWaveDelay = 5;

    private PlayerBehaviour player;

    private bool isPlaying;

    Transform spawnPoint
    {
        get
        {
            return transform;
        }
    }

    private void Awake()
    {
        GetPath();
    }

    private void Start()
    {
        RestartGame();
        Instance = this;
    }

    private void Update()
    {
        FindPlayer();
        CountEnemy();

        // isPlaying becomes true only after a wave has finished spawning, and it is cleared here,
        // so the next wave is scheduled once.
        if (enemySpawn == 0 && isPlaying && !player.IsDead())
        {
            isPlaying = false;
            currentWave++;
            Invoke("StartSpawn", nextWaveDelay);
        }
    }

    private void FindPlayer()
    {
        if (player != null)
            return;

        GameObject find = GameObject.FindWithTag("Player");

        if (find == null)
            return;

        player = find.GetComponent<PlayerBehaviour>();
    }

    //============ L I S T
    private void GetPath()
    {
        GameObject[] list = GameObject.FindGameObjectsWithTag("Path");

        foreach (var item in list)
        {
            paths.Add(item.GetComponent<PathManager>());
        }
    }

    private void CountEnemy()
    {
        GameObject[] list = GameObject.FindGameObjectsWithTag("Enemy");

        // The list is rebuilt only when the tagged count changes, and enemySpawn is then reset to
        // that recount rather than relying on EnemyDeath alone.
        if (list.Length == enemyList.Count)
            return;

        enemyList.Clear();
        for (var i = 0; i < list.Length; i++)
        {
            enemyList.Add(list[i].GetComponent<EnemyController>());
        }

        enemySpawn = enemyList.Count;
    }

    //============== S P A W N
    IEnumerator SpawnWaves()
    {
        // This stays false while spawning so that gaps between spawns, with no enemies on screen,
        // do not count as a cleared wave.
        isPlaying = false;
        for (var i = 0; i < waveLists[currentWave].EnemyManage.Count; i++)
        {
            SpawnEnemy(waveLists[currentWave].EnemyManage[i].EnemyPref,
                waveLists[currentWave].EnemyManage[i].PathSelect,
                waveLists[currentWave].EnemyManage[i].DelayAttack,
                waveLists[currentWave].freeze);

            yield return new WaitForSecondsRealtime(waveLists[currentWave].EnemyManage[i].DelayNextSpawn);
        }

        isPlaying = true;
    }

    private void SpawnEnemy(EnemyController.TypeEnemy type, int pathselect, float delayattack, bool freezeAtk)
    {
        for (var i = 0; i < enemyPrefs.Count; i++)
        {
            if (enemyPrefs[i].EnemyType == type)
            {
                GameObject instant;
                instant = Instantiate(enemyPrefs[i].PrefEnemy, spawnPoint);
                // Each enemy is named after the index of its matching entry in enemyPrefs.
                instant.name = i.ToString();

                EnemyController script = instant.GetComponent<EnemyController>();
                // The attack delay adds a random 0.25 to 5 seconds, so a DelayAttack of 2 yields
                // between 2.25 and 7.
                script.SetData(paths[pathselect], delayattack + Random.Range(0.25f,5), freezeAtk);
                // The enemy is created at the spawner's pose, then detached so it moves
                // independently.
                instant.transform.SetParent(null);

                break;
            }
        }
    }

    //  E N D
    private void ClearEnemyInGame()
    {
        for (var i = 0; i < enemyList.Count; i++)
        {
            Destroy(enemyList[i].gameObject);
        }

        enemyList.Clear();
    }

    private void StartSpawn()
    {
        if (player == null || player.IsDead())
            return;

        // RestartGame resets to wave 0 and schedules another StartSpawn. The call below starts
        // wave 0 at once, and CancelInvoke drops that scheduled call.
        if (currentWave >= waveLists.Count)
            RestartGame();

        StartCoroutine(SpawnWaves());
        CancelInvoke("StartSpawn");
    }

    public void RestartGame()
    {
        isPlaying = false;
        // Halts any wave that is still spawning.
        StopAllCoroutines();
        Debug.Log("CMD Restart Game");
        ClearEnemyInGame();
        currentWave = 0;
        Invoke("StartSpawn", 4f);
    }

    public void EnemyDeath()
    {
        enemySpawn--;
    }

    public void SetPlayerBehav(PlayerBehaviour playerBehaviour)
    {
        player = playerBehaviour;
    }

    /// <summary>
    /// One spawn in a wave, holding a path index, a pause before the next spawn, a base attack
    /// delay and an enemy type.
    /// </summary>
    [System.Serializable]
    public class EnemySpawn
    {
        [Range(0, 3)]
        public int PathSelect;
        public float DelayNextSpawn;
        public float DelayAttack;
        public EnemyController.TypeEnemy EnemyPref;
    }

    /// <summary>
    /// One wave; its freeze flag is passed to every enemy it spawns.
    /// </summary>
    [System.Serializable]
    public class FormationManage
    {
        public bool freeze;

        public List<EnemySpawn> EnemyManage = new List<EnemySpawn>();
    }


    /// <summary>
    /// Maps an enemy type to its prefab; SpawnEnemy uses the first match.
    /// </summary>
    [System.Serializable]
    public class EnemyPref
    {
        public EnemyController.TypeEnemy EnemyType;
        public GameObject PrefEnemy;
    }
}
