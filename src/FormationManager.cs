/*
 * Builds formation slots from this object's child transforms, slides the whole formation left and
 * right each frame, and hands slots out to enemies. Children are split by count into creep, rocket
 * and boss lists. An enemy claims the first free slot of its type, then asks for that slot's
 * transform to fly to. A slot counts as free again once its enemy has been destroyed.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class FormationManager : MonoBehaviour
{
    public static FormationManager Instance;
    
    [SerializeField] private float speed;
    [SerializeField] private float maxMove = 5f;
    [SerializeField] private int creepBlock;
    [SerializeField] private int rocketBlock;
    [SerializeField] private int bossBlock;
    
    /// <summary>
    /// -1 moves toward negative x; the sign flips at each end of the sweep.
    /// </summary>
    int direction = -1;

    [Serializable]
    public class BoxFormationData
    {
        public Transform Position;
        /// <summary>
        /// The enemy in this slot; a destroyed enemy compares equal to null, so its slot frees
        /// itself.
        /// </summary>
        public GameObject EnemyOnPoint;
        
        
    }
    
    
    
    List<BoxFormationData> formationCreep = new List<BoxFormationData>();
    List<BoxFormationData> formationRocket = new List<BoxFormationData>();
    List<BoxFormationData> formationBoss = new List<BoxFormationData>();

    private Vector3 startposition; 
    private float curPosX;
    
    
    void Awake()
    {
        // The slots are built here, but Instance is only assigned in Start.
        GetDataFormation();
    }

    void Start()
    {
        Instance = this;
        startposition = transform.position;
        curPosX = transform.position.x;
    }
    
    // Update is called once per frame
    void Update()
    {
        MoveFormation();
    }
    
    void GetDataFormation()
    {
        formationCreep.Clear();
        
        // Index 0 is this object's own transform and is skipped; the rest follow hierarchy order.
        // E.g. creepBlock 4, rocketBlock 2 and bossBlock 1 give creep slots 1 to 4, rocket slots 5
        // and 6 and boss slot 7, and any further children are ignored.
        Transform[] children = GetComponentsInChildren<Transform>();
        for (int i = 0 ; i < children.Length ; i++)
        {
            if (i > 0 && i <= creepBlock)
            {
                formationCreep.Add(new BoxFormationData{Position = children[i], EnemyOnPoint = null});
                children[i].name = i.ToString();
            }
            else if (i > creepBlock && i <= creepBlock+rocketBlock)
            {
                formationRocket.Add(new BoxFormationData{Position = children[i], EnemyOnPoint = null});
                children[i].name = i.ToString();
            }
            else if (i > creepBlock+rocketBlock && i <= creepBlock+rocketBlock+bossBlock)
            {
                formationBoss.Add(new BoxFormationData{Position = children[i], EnemyOnPoint = null});
                children[i].name = i.ToString();
            }
        }
        
    }
    void MoveFormation()
    {
        // Moves at speed units per second; e.g. speed 2 with maxMove 5 takes 5 s to cross from one
        // end to the other, clamped at each end.
        curPosX += Time.deltaTime * speed * direction;

        if (curPosX >= maxMove)
        {
            direction *= -1;
            curPosX = maxMove;
            
        }else if (curPosX <= -maxMove)
        {
            direction *= -1;
            curPosX = -maxMove;
        }
        
        // x is absolute, not an offset from the start, while y and z stay at their starting
        // values.
        transform.position = new Vector3(curPosX, startposition.y, startposition.z);
        
        

    }
    
    

    public int GetFormationID(GameObject enemyobj, EnemyController.TypeEnemy type)
    {
        if (type == EnemyController.TypeEnemy.Creep)
        {
            for (int i = 0; i < formationCreep.Count; i++)
            {
                // Unity's bool conversion treats a destroyed object as missing, the same as the ==
                // null checks below.
                if (!formationCreep[i].EnemyOnPoint)
                {
                    formationCreep[i].EnemyOnPoint = enemyobj;
                    return i;
                }
            }
        }
        else if (type == EnemyController.TypeEnemy.Rocket)
        {
            for (int i = 0; i < formationRocket.Count; i++)
            {
                if (formationRocket[i].EnemyOnPoint == null)
                {
                    formationRocket[i].EnemyOnPoint = enemyobj;
                    return i;
                }
            } 
        }
        else if (type == EnemyController.TypeEnemy.Boss)
        {
            for (int i = 0; i < formationBoss.Count; i++)
            {
                if (formationBoss[i].EnemyOnPoint == null)
                {
                    formationBoss[i].EnemyOnPoint = enemyobj;
                    return i;
                }
            }
        }
        
        
        // -1 when every slot of the type is taken or the list is empty.
        return -1;
    }

    public Transform GetPosition(int id, EnemyController.TypeEnemy type)
    {
        if (type == EnemyController.TypeEnemy.Creep)
        {
            return formationCreep[id].Position;
        }
        else if (type == EnemyController.TypeEnemy.Rocket)
        {
            return formationRocket[id].Position;
        }
        else if (type == EnemyController.TypeEnemy.Boss)
        {
            return formationBoss[id].Position;
        }
        
        
        return null;
    }
    
    

}
