/*
 * Limits how many enemies attack at once. Each frame it rebuilds the list of enemies in the
 * attack, beam-path or beam state and counts them by type. Enemies in formation call CanAttack
 * before starting an attack. It also offers a call that destroys every Enemy-tagged object.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class EnemyManager : MonoBehaviour
{
    public static EnemyManager Instance;
    
    /// <summary>
    /// Rebuilt from scratch every frame; holds the enemies counted as attacking.
    /// </summary>
    private List<EnemyController> enemyData = new List<EnemyController>();

    private int creepAttackers;
    private int rocketAttackers;
    private int bossAttackers;

    public bool CanAttack(EnemyController.TypeEnemy typeEnemy)
    {
        // At most three attackers in total, and within that at most two creeps, two rockets and
        // one boss; e.g. with one creep and two rockets active, every type is refused.
        if (creepAttackers + rocketAttackers + bossAttackers >= 3)
        {
            return false;
        }
        else
        {
            if (typeEnemy == EnemyController.TypeEnemy.Creep)
            {
                if (creepAttackers >= 2)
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
                if (rocketAttackers >= 2)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }else if (typeEnemy == EnemyController.TypeEnemy.Boss)
            {
                if (bossAttackers >= 1)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        // Reached only for a type that none of the branches above handles.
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

    void CheckEnemy()
    {
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        
        
        // Clearing first means the scan reflects only this frame's enemies.
        enemyData.Clear();
        
        
        
        for (int i = 0; i < enemies.Length ; i++)
        {
            EnemyController enemyController = enemies[i].GetComponent<EnemyController>();
            
            
            
            // Only these three states count as attacking; idle, entry-path and leaving enemies do
            // not.
            if (enemyController.GetStatus() == EnemyController.Status.attack || enemyController.GetStatus() == EnemyController.Status.onPathBeam || enemyController.GetStatus() == EnemyController.Status.beam)
            {
                if (enemyController.GetTypeEnemy() == EnemyController.TypeEnemy.Creep)
                {
                    
                    // Checks whether this controller is already listed; finding it ends the whole
                    // scan at once.
                    for (int j = 0; j < enemyData.Count; j++)
                    {
                        if (enemyData[j] == enemyController)
                        {
                            return;
                        }
                    }
                    enemyData.Add(enemyController);
                    creepAttackers++;
                    
                }
                else if (enemyController.GetTypeEnemy() == EnemyController.TypeEnemy.Rocket)
                {
                    
                    for (int j = 0; j < enemyData.Count; j++)
                    {
                        if (enemyData[j] == enemyController)
                        {
                            return;
                        }
                    }
                    enemyData.Add(enemyController);
                    rocketAttackers++;
                }
                else if(enemyController.GetTypeEnemy() == EnemyController.TypeEnemy.Boss)
                {
                    
                    for (int j = 0; j < enemyData.Count; j++)
                    {
                        if (enemyData[j] == enemyController)
                        {
                            return;
                        }
                    }
                    enemyData.Add(enemyController);
                    bossAttackers++;
                }
                
            }
        }

        // The counters are not reset before the scan, so their sum matches the list only when the
        // previous counts were all zero; otherwise the block below recounts them. E.g. one creep
        // attacker over two frames: frame one sums to 1 and returns, and frame two sums to 2
        // against 1 and recounts to 1.
        if (creepAttackers+rocketAttackers+bossAttackers == enemyData.Count)
        {
            return;
        }
        
        // Recounts by type from the rebuilt list, so the totals equal this frame's attackers.
        creepAttackers = 0;
        rocketAttackers = 0;
        bossAttackers = 0;
        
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
                    creepAttackers++;
                }else if (enemyData[i].GetTypeEnemy() == EnemyController.TypeEnemy.Rocket)
                {
                    rocketAttackers++;
                }
                else if (enemyData[i].GetTypeEnemy() == EnemyController.TypeEnemy.Boss)
                {
                    bossAttackers++;
                }
            }
            
        }
        
    }

    public void DestroyAllEnemy()
    {
        // Destroy waits until the end of the frame, so the enemies still exist for the rest of
        // this frame.
        GameObject[] enemy = GameObject.FindGameObjectsWithTag("Enemy");
        
        if (enemy.Length == 0)
        {
            return;
        }
        
        foreach (GameObject obj in enemy)
        {
            Destroy(obj);
        }
    }
    
}
