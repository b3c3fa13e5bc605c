/*
 * Holds lives, score and high score, and drives game over and restart. Awake starts with three
 * lives, spawns the player prefab and builds one life icon per life; PlayerBehaviour later
 * destroys icons from LifeBar and lowers Life. After GameOverResult shows the panel, pressing
 * Space runs RestartGame. That respawns the player with control locked, counts down, restarts
 * SpawnManager and then unlocks control. Score resets on restart while the high score is kept.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager Instance;

    [Header("Player Data")]
    [HideInInspector] public int Life;
    [SerializeField] private int score;
    [SerializeField] private int highScore;
    [SerializeField] private GameObject prefPlayer;

    [Header("Text Scores")]
    [SerializeField] private TextMeshProUGUI textScore;
    [SerializeField] private TextMeshProUGUI textHighScore;

    [Header("GameOver")]
    [SerializeField] private TextMeshProUGUI textCountdown;
    [SerializeField] private Transform transCanvas;
    [SerializeField] private GameObject PrefGameOver;

    [Header("Health-Setting")]
    [SerializeField] private Transform transLifeBar;
    [SerializeField] private GameObject LifeImg;
    public List<GameObject> LifeBar = new List<GameObject>();

    private GameObject instant;
    private bool gameOver;
    private PlayerBehaviour playerObj;

    private void Awake()
    {
        Life = 3;
        RespawnPlayer();
    }

    private void Start()
    {
        Instance = this;
        highScore = 0;
        ClearData();
    }

    private void Update()
    {
        RestartCheck();
    }

    private void ClearData()
    {
        score = 0;
        UpdateText();

    }

    private void RestartCheck()
    {
        if (Input.GetKeyDown(KeyCode.Space) && gameOver)
        {
            // The flag is cleared before the coroutine starts so further Space presses cannot
            // start a second restart.
            gameOver = false;
            StartCoroutine(RestartGame());
        }
    }

    //===================GAME-OVER
    public void GameOverResult()
    {
        // Repeated calls while the panel is showing add nothing.
        if (gameOver)
            return;

        instant = Instantiate(PrefGameOver, transCanvas);
        gameOver = true;
    }

    //===================SCORE
    public void AddScore(EnemyController.TypeEnemy typeEnemy)
    {
        // Types other than these three score 0. For example, a Rocket on a score of 100 gives 300,
        // which also becomes the high score if it is higher.
        int points = 0;

        if (typeEnemy == EnemyController.TypeEnemy.Creep)
        {
            points = 100;
        }
        else if (typeEnemy == EnemyController.TypeEnemy.Rocket)
        {
            points = 200;
        }
        else if (typeEnemy == EnemyController.TypeEnemy.Boss)
        {
            points = 300;
        }

        score += points;
        if (score > highScore)
            highScore = score;

        UpdateText();
    }

    private void UpdateText()
    {
        textScore.text = score.ToString();
        textHighScore.text = highScore.ToString();
    }

    //==========HEALTH-SET
    private void RespawnPlayer()
    {
        GameObject player = Instantiate(prefPlayer);
        playerObj = player.GetComponent<PlayerBehaviour>();
        SetHealth();
    }

    private void SetHealth()
    {
        // Clear only drops references; by restart time each icon has already been destroyed as
        // Life fell to zero.
        LifeBar.Clear();
        for (var i = 0; i < Life; i++)
        {
            // Building stops after index 3, so at most four icons are made whatever Life is.
            if (i > 3)
                return;

            GameObject instant = Instantiate(LifeImg, transLifeBar);
            LifeBar.Add(instant);
        }
    }

    //=========Restart==============
    IEnumerator RestartGame()
    {
        Life = 3;

        // Removes the game over panel created by GameOverResult.
        Destroy(instant);

        RespawnPlayer();

        // Input stays blocked through the four-second countdown.
        playerObj.CanControl(false);
        ClearData();

        textCountdown.text = "Ready!";
        yield return new WaitForSecondsRealtime(1);
        textCountdown.text = "3";
        yield return new WaitForSecondsRealtime(1);
        textCountdown.text = "2";
        yield return new WaitForSecondsRealtime(1);
        textCountdown.text = "1";
        yield return new WaitForSecondsRealtime(1);
        textCountdown.text = "";

        // Enemies are cleared and waves reset only after the countdown.
        SpawnManager.Instance.RestartGame();

        playerObj.CanControl(true);
    }
}
