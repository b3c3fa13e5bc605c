/*
 * Flies along its local up axis every frame; hitting an Enemy damages it, scores its type and
 * removes the bullet, while a BulletOut trigger only removes it.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
    [SerializeField] private float speedBullet;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        transform.Translate(Vector3.up * Time.deltaTime * speedBullet);
    }

    private void OnTriggerEnter(Collider other)
    {
       if (other.tag == "Enemy")
       {
           EnemyController e = other.gameObject.GetComponent<EnemyController>();
           e.GetDamage();
           // Destroy waits until the end of the frame, so the enemy's type can still be read after
           // GetDamage.
           PlayerManager.Instance.AddScore(e.GetTypeEnemy());
           
           Destroy(gameObject);
       }
       else if (other.tag == "BulletOut")
       {
           Destroy(gameObject);
       }
    }
}
