using UnityEngine;

public class SkySpawner : MonoBehaviour
{
    [SerializeField] private GameObject roadPrefab;
    [SerializeField] private Transform roadMainPosition;

    // Start is called before the first frame update
    void Start()
    {
        InvokeRepeating("GenerateRoad", 0f, 4);
    }

    void GenerateRoad()
    {
        Instantiate(roadPrefab, roadMainPosition);
    }
}
