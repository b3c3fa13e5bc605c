/*
 * Scrolls a background piece backward each frame and destroys it when it touches a trigger tagged
 * BoxDeleteBG.
 */
using UnityEngine;

public class SkyMovement : MonoBehaviour
{
    [SerializeField] private float speed;

    void Update()
    {
        transform.Translate(Vector3.back * speed * Time.deltaTime);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "BoxDeleteBG")
            Destroy(gameObject);
    }
}
