using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Caps simultaneous attackers at 3 in total, with at most 2 Creep, 2 Rocket and 1 Boss.
/// </summary>
public class EnemyManager : MonoBehaviour
{
    public static EnemyManager Instance;
    
    private List<EnemyController> enemyData = new List<EnemyController>();

    private int isCreepyATK;
    private int isRocketATK;
    private int isBossATK;

    public bool CanAttack(EnemyController.TypeEnemy typeEnemy)
    {
        // E.g. 2 Creep plus 1 Rocket gives 3, so even a Boss gets false.
        if (isCreepyATK + isRocketATK + isBossATK >= 3)
        {
            return false;
        }
        else
        {
            if (typeEnemy == EnemyController.TypeEnemy.Creep)
            {
                if (isCreepyATK >= 2)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else if (typeEnemy == EnemyController.TypeEnemy.Rocket)
            {
                if (isRocketATK >= 2)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }else if (typeEnemy == EnemyController.TypeEnemy.Boss)
            {
                if (isBossATK >= 1)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        // Reached only for values outside the three enemy types.
        return false;

    }

    void Start()
    {
        Instance = this;
    }

    void Update()
    {
        CheckEnemy();
    }

    /// <summary>
    /// The list is rebuilt every frame, but the counters are not cleared before the scan. The sum
    /// check below triggers a recount from the list whenever they differ from its size.
    /// </summary>
    void CheckEnemy()
    {
        GameObject[] findenemy = GameObject.FindGameObjectsWithTag("Enemy");
        
        
        enemyData.Clear();
        
        
        
        for (int i = 0; i < findenemy.Length ; i++)
        {
            EnemyController tempenemyController = findenemy[i].GetComponent<EnemyController>();
            
            
            
            // Only attack, onPathBeam and beam count as attacking. An enemy frees its slot once it
            // switches to a leave or get-player path.
            if (tempenemyController.GetStatus() == EnemyController.Status.attack || tempenemyController.GetStatus() == EnemyController.Status.onPathBeam || tempenemyController.GetStatus() == EnemyController.Status.beam)
            {
                if (tempenemyController.GetTypeEnemy() == EnemyController.TypeEnemy.Creep)
                {
                    
                    for (int j = 0; j < enemyData.Count; j++)
                    {
                        if (enemyData[j] == tempenemyController)
                        {
                            return;
                        }
                    }
                    enemyData.Add(tempenemyController);
                    isCreepyATK++;
                    
                }
                else if (tempenemyController.GetTypeEnemy() == EnemyController.TypeEnemy.Rocket)
                {
                    
                    for (int j = 0; j < enemyData.Count; j++)
                    {
                        if (enemyData[j] == tempenemyController)
                        {
                            return;
                        }
                    }
                    enemyData.Add(tempenemyController);
                    isRocketATK++;
                }
                else if(tempenemyController.GetTypeEnemy() == EnemyController.TypeEnemy.Boss)
                {
                    
                    for (int j = 0; j < enemyData.Count; j++)
                    {
                        if (enemyData[j] == tempenemyController)
                        {
                            return;
                        }
                    }
                    enemyData.Add(tempenemyController);
                    isBossATK++;
                }
                
            }
        }

        if (isCreepyATK+isRocketATK+isBossATK == enemyData.Count)
        {
            return;
        }
        
        isCreepyATK = 0;
        isRocketATK = 0;
        isBossATK = 0;
        
        for (int i = 0; i < enemyData.Count; i++)
        {

            if (enemyData[i] == null)
            {
                enemyData.RemoveAt(i);

            }
            else
            {
                if (enemyData[i].GetTypeEnemy() == EnemyController.TypeEnemy.Creep)
                {
                    isCreepyATK++;
                }else if (enemyData[i].GetTypeEnemy() == EnemyController.TypeEnemy.Rocket)
                {
                    isRocketATK++;
                }
                else if (enemyData[i].GetTypeEnemy() == EnemyController.TypeEnemy.Boss)
                {
                    isBossATK++;
                }
            }
            
        }
        
    }

    /// <summary>
    /// Destroy is deferred to end of frame, so these objects are still found by tag until then.
    /// </summary>
    public void DestroyAllEnemy()
    {
        GameObject[] enemy = GameObject.FindGameObjectsWithTag("Enemy");
        
        if (enemy.Length == 0)
        {
            return;
        }
        
        foreach (GameObject obj in enemy)
        {
            Destroy(obj.gameObject);
        }
    }
    
}
