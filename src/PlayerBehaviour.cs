/*
 * Moves the player ship sideways within ±maxMove, fires bullets while Space is held, and handles
 * losing a life. Each frame it clamps the position, reads input, then counts down the fire delay.
 * DestroySpaceShip spends one life from PlayerManager's shared Life and LifeBar, then either
 * respawns the ship after a realtime wait or ends the game. While waitToRespawn is set, input is
 * ignored; PlayerManager also sets it through CanControl.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerBehaviour : MonoBehaviour
{
    [Header("Player-Controller")]
    [SerializeField] private float speedMove;
    [SerializeField] private float maxMove;

    [SerializeField] private float bulletDelay;

    [SerializeField] private Transform transBullet;
    [SerializeField] private GameObject bulletPref;
    [SerializeField] private GameObject modelPref;

    [SerializeField] private GameObject modelPlayer;

    private int score;
    private int highScore;
    private float bulletDelayCount;

    private bool waitToRespawn;

    private void Update()
    {
        // Clamping runs before input, so a step taken this frame is pulled back inside the range
        // on the next frame.
        ClampMovement();
        GetPlayerInput();

        DelayBullet();
    }

    public bool IsDead()
    {
        return waitToRespawn;
    }

    private void DelayBullet()
    {
        if (bulletDelayCount > 0)
            bulletDelayCount -= Time.deltaTime;
    }

    private void GetPlayerInput()
    {
        if (waitToRespawn)
            return;

        // Holding Space keeps firing, and FireBullet's delay paces the shots.
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKey(KeyCode.Space))
            FireBullet();

        if (Input.GetKey(KeyCode.LeftArrow))
        {
            transform.position += Vector3.left * speedMove * Time.deltaTime;
        }
        else if (Input.GetKey(KeyCode.RightArrow))
        {
            transform.position += Vector3.right * speedMove * Time.deltaTime;
        }
    }

    private void ClampMovement()
    {
        var clampedX = Mathf.Clamp(transform.position.x, -maxMove, maxMove);

        transform.position = new Vector3(clampedX,
            transform.position.y,
            transform.position.z);
    }

    private void FireBullet()
    {
        if (bulletDelayCount <= 0)
        {
            GameObject bullet = Instantiate(bulletPref, transBullet);
            // The bullet is created under the muzzle to take its pose, then detached so it does
            // not follow the ship.
            bullet.transform.SetParent(null);

            // Adding rather than setting keeps any overshoot, so a count of -0.02 with a delay of
            // 0.3 becomes 0.28.
            bulletDelayCount += bulletDelay;
        }
    }

    //==================DEATH
    public void DestroySpaceShip()
    {
        EffectManager.Instance.InstantEffect(EffectManager.EffectType.PlayerExplode, transform, 3, false);
        // Index Life-1 is the last icon, so with Life 3 icon 2 is destroyed before Life drops to
        // 2.
        Destroy(PlayerManager.Instance.LifeBar[PlayerManager.Instance.Life - 1]);
        Destroy(modelPlayer);
        waitToRespawn = true;

        PlayerManager.Instance.Life--;

        // At zero lives the ship object is destroyed, every enemy is cleared and the game over
        // panel is shown.
        if (PlayerManager.Instance.Life > 0)
        {
            StartCoroutine(Respawn());
        }
        else
        {
            Destroy(gameObject);
            EnemyManager.Instance.DestroyAllEnemy();
            PlayerManager.Instance.GameOverResult();
        }
    }

    public void CanControl(bool cancontrol)
    {
        waitToRespawn = !cancontrol;
    }

    //==================SPAWN
    IEnumerator Respawn()
    {
        // The collider stays off during the wait so the ship cannot be hit again. The wait is
        // realtime, so it is unaffected by timeScale.
        GetComponent<BoxCollider>().enabled = false;
        yield return new WaitForSecondsRealtime(4);

        transform.position = new Vector3(0, 0, -6.5f);
        transform.rotation = Quaternion.identity;
        modelPlayer = Instantiate(modelPref, transform);
        GetComponent<BoxCollider>().enabled = true;

        waitToRespawn = false;

        yield return new WaitForSecondsRealtime(2);
    }
}
