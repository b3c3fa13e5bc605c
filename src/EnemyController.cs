/*
 * Drives one enemy through a state machine that Update runs: the enemy flies an entry path,
 * settles into a formation slot, waits out an attack delay, then attacks and leaves along a path
 * before destroying itself. Creeps and rockets chase the player, and rockets fire a timed burst.
 * Bosses fly a beam path and spawn a beam; if the player touches them during it, they grab the
 * player and pull it onto two anchors in FixedUpdate. Awake picks the paths and the slot, and
 * EnemyManager gives permission to attack. currentWayID is shared by every path state and goes
 * back to zero when each path ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class EnemyController : MonoBehaviour
{
    [SerializeField] private PathManager pathManager;
    [SerializeField] private TypeEnemy typeEnemy;
    [SerializeField] private float delayAttack;
    [SerializeField] private Transform transSpawn;
    
    [Header("Bullet-Setting")]
    [SerializeField] private int bulletShoot;
    [SerializeField] private GameObject bulletEnemy;
    
    [Header("Beam-Setting")]
    [SerializeField] private Transform playerHereWhenGrap1;
    [SerializeField] private Transform playerHereWhenGrap2;
    [SerializeField] private PathManager beamPathATK;
    [SerializeField] private GameObject beamEnemy;
    [SerializeField] private PathManager getPlayerPath;

    [Header("Leave-Path")]
    [SerializeField] private PathManager leavePath;
    
    /// <summary>
    /// Index of the next waypoint on whichever path the current state follows.
    /// </summary>
    private int currentWayID = 0;
    private int formationID;
    private float distance;
    
    [SerializeField] private float speed = 5f;
    [SerializeField] private float rotateSpeed = 5f;
    float reachDistance = 0.4f;

    /// <summary>
    /// Looked up by tag on every access, so each use searches the scene and throws if no
    /// Player-tagged object exists.
    /// </summary>
    Transform playerTarget => GameObject.FindGameObjectWithTag("Player").transform;

    [SerializeField] Status status;
    
    /// <summary>
    /// Set once the beam object has been spawned; only after that does player contact in the beam
    /// state become a grab.
    /// </summary>
    bool beamalready;
    bool grabPlayer;
    /// <summary>
    /// False while the player is pulled toward playerHereWhenGrap1, true while it is pulled toward
    /// playerHereWhenGrap2.
    /// </summary>
    bool nextPosiPlayerGrap = false;
    
    /// <summary>
    /// When set, the idle state never counts down, so the enemy stays in formation and never
    /// attacks.
    /// </summary>
    [SerializeField] bool freezeAtk;

    public enum Status
    {
        onPath,
        goFormation,
        idel,
        attack,
        onPathBeam,
        beam,
        onPathLeave,
        onPathGetPlayer,
        destroy
        
    }

    public enum TypeEnemy
    {
        Creep,
        Rocket,
        Boss
    }

    public Status GetStatus()
    {
        return status;
    }

    public TypeEnemy GetTypeEnemy()
    {
        return typeEnemy;
    }

    private void Awake()
    {
        GetPath();

        
        
    }

    private void Start()
    {
        status = Status.onPath;

        
        
    }

    private void Update()
    {
        SwitchCase();
        
    }

    private void FixedUpdate()
    {
        // The grab pull runs in FixedUpdate but scales by Time.deltaTime, which Unity reports as
        // the fixed step inside FixedUpdate.
        WhenCanGrap();
    }

    void SwitchCase()
    {
        switch (status)
        {
            case Status.onPath:
                OnPath();
                break;
            case Status.goFormation:
                GoFormation();
                break;
            case Status.idel:
                if (freezeAtk)
                {
                    break;
                }
                CountDelay();
                break;
            case Status.attack:
                Attack();
                break;
            case Status.onPathBeam :
                OnPathBeam();
                break;
            case Status.beam:
                BeamAttack();
                break;
            case Status.onPathGetPlayer:
                OnPathGetPlayer();
                break;
            case Status.onPathLeave:
                OnPathLeave();
                break;
            case Status.destroy:
                // The player is unparented first because destroying this object also destroys its
                // children, and a grabbed player is one of them.
                if (grabPlayer)
                {
                    playerTarget.SetParent(null);
                    playerTarget.GetComponent<PlayerBehaviour>().DestroySpaceShip();
                    Destroy(gameObject);
                }
                else
                {
                    Destroy(gameObject);
                }
                
                break;
        }
        
        
        
    }

    void WhenCanGrap()
    {
        if (grabPlayer)
        {
            if (!nextPosiPlayerGrap) //if false
            {
                // Stage one eases toward the first anchor until within 0.02 units, then attaches
                // so the player rides along with the enemy.
                if (Vector3.Distance(playerTarget.position, playerHereWhenGrap1.position) < 0.02)
                {
                    playerTarget.SetParent(playerHereWhenGrap1);
                    nextPosiPlayerGrap = true;
                }
                else
                {
                    // The interpolation factor is 2·deltaTime, e.g. 0.04 at a 0.02 s fixed step,
                    // so the approach slows as the gap closes.
                    playerTarget.position = Vector3.Slerp(playerTarget.position, playerHereWhenGrap1.position, 2 * Time.deltaTime);
                }
                    
                    
                
            }
            else if (nextPosiPlayerGrap) //nextPosiPlayerGrap == true
            {
                // Stage two moves at a constant 2 units per second to the second anchor while
                // turning to match its rotation, then attaches to it.
                if (Vector3.Distance(playerTarget.position, playerHereWhenGrap2.position) < 0.01f)
                {
                    playerTarget.SetParent(playerHereWhenGrap2);
                    
                }
                else
                {
                    playerTarget.position = Vector3.MoveTowards(playerTarget.position, playerHereWhenGrap2.position, 2 * Time.deltaTime);
                    playerTarget.rotation = Quaternion.Slerp(playerTarget.rotation, playerHereWhenGrap2.rotation, 4 * Time.deltaTime);
                }
                
                
                
                
                
            }

            
            
            
        }
        
        
    }
    
    void GetPath()
    {
        // Each path is chosen at random among the scene objects with its tag. Each tag needs at
        // least one object, because an empty array still gives index 0.
        GameObject[] findBeamPath = GameObject.FindGameObjectsWithTag("PathAttack");
        GameObject[] findLeavePath = GameObject.FindGameObjectsWithTag("PathLeave");
        GameObject[] findgetPlayerPath = GameObject.FindGameObjectsWithTag("PathGetPlayer");

        int random = Random.Range(0, findBeamPath.Length);
        int randomLeave = Random.Range(0, findLeavePath.Length);
        int randomGetPlayer = Random.Range(0, findgetPlayerPath.Length);

        beamPathATK = findBeamPath[random].GetComponent<PathManager>();
        leavePath = findLeavePath[randomLeave].GetComponent<PathManager>();
        getPlayerPath = findgetPlayerPath[randomGetPlayer].GetComponent<PathManager>();
        
        // Claims the first free slot of this type, so FormationManager.Instance must already be
        // set, which happens in its Start; -1 means no slot is free and the enemy removes itself.
        int id = FormationManager.Instance.GetFormationID(gameObject, typeEnemy);
        
        if (id == -1)
        {
            Destroy(gameObject);
        }

        formationID = id;
    }

    void BeamAttack()
    {
        
        // Update calls this every frame while in beam, so a coroutine starts each frame;
        // beamalready lets only the first one past its 2 s wait spawn the beam, and later ones
        // exit.
        StartCoroutine(BeamInstant());
    }

    void Attack()
    {
        // Creeps and rockets both chase; the distance checks in MoveToPlayer tell them apart.
        if (typeEnemy == TypeEnemy.Creep)
        {
            MoveToPlayer(playerTarget.position);
        }
        else if (typeEnemy == TypeEnemy.Rocket)
        {
            MoveToPlayer(playerTarget.position);
        }
        else if (typeEnemy == TypeEnemy.Boss)
        {
            status = Status.onPathBeam;
        }
        
        
        
        
    }

    void ShootEnemyBullet()
    {  
        GameObject bullet = Instantiate(bulletEnemy, transSpawn.position, transSpawn.rotation);
        Destroy(bullet, 3.5f);
    }

    void CountDelay()
    {
        // While the player is dead the countdown pauses, so no new attacks start.
        if (playerTarget.GetComponent<PlayerBehaviour>().IsDead())
        {
            return;
        }

        if (delayAttack > 0)
        {
            delayAttack -= Time.deltaTime;
        }
        else
        {
            // EnemyManager caps how many enemies attack at once. If it refuses, the timer restarts
            // at a random 1 to 5 s, so waiting enemies retry at different times.
            if (EnemyManager.Instance.CanAttack(typeEnemy))
            {
                //Shoot bullet OR Move Attack to player
                status = Status.attack;
            }
            else
            {
                delayAttack = Random.Range(1f, 5f);
            }
            
        }
        
    }
    void OnPath()
    {
        // Distance is measured before moving, so the waypoint advances on the frame after the
        // enemy comes within reachDistance of it.
        distance = Vector3.Distance(pathManager.BezierObjList[currentWayID], transform.position);

            MoveTowards(pathManager.BezierObjList[currentWayID]);
        
        
        if (distance <= reachDistance)
        {
            currentWayID++;
        }

        // After the last waypoint the index goes back to zero, so the next path state starts from
        // its first point.
        if (currentWayID >= pathManager.BezierObjList.Count)
        {
            status = Status.goFormation;
            currentWayID = 0;
        }
        

    }

    void OnPathBeam()
    {
        // Detaching from the formation slot stops the formation's sideways motion from carrying
        // the enemy off its path.
        transform.SetParent(null);
        
        
        distance = Vector3.Distance(beamPathATK.BezierObjList[currentWayID], transform.position);
        
        MoveTowards(beamPathATK.BezierObjList[currentWayID]);

        if (distance <= reachDistance)
        {
            currentWayID++;
        }

        if (currentWayID >= beamPathATK.BezierObjList.Count)
        {
            // Asks FormationManager for a slot again and overwrites formationID with the result.
            formationID = FormationManager.Instance.GetFormationID(gameObject, typeEnemy);
            transform.eulerAngles = Vector3.zero;
            
            
            status = Status.beam;
            currentWayID = 0;
        }
        
    }
    void OnPathLeave()
    {
        transform.SetParent(null);
        
        distance = Vector3.Distance(leavePath.BezierObjList[currentWayID], transform.position);
        
        MoveTowards(leavePath.BezierObjList[currentWayID]);

        if (distance <= reachDistance)
        {
            currentWayID++;
        }

        if (currentWayID >= leavePath.BezierObjList.Count)
        {
            formationID = FormationManager.Instance.GetFormationID(gameObject, typeEnemy);
            transform.eulerAngles = Vector3.zero;
            
            
            // The leave path ends in the destroy state, which removes the enemy on the next
            // Update.
            status = Status.destroy;
            currentWayID = 0;
        }
        
    }
    
    void OnPathGetPlayer()
    {
        transform.SetParent(null);
        
        distance = Vector3.Distance(getPlayerPath.BezierObjList[currentWayID], transform.position);
        
        MoveTowards(getPlayerPath.BezierObjList[currentWayID]);

        if (distance <= reachDistance)
        {
            currentWayID++;
        }

        if (currentWayID >= getPlayerPath.BezierObjList.Count)
        {
            formationID = FormationManager.Instance.GetFormationID(gameObject, typeEnemy);
            transform.eulerAngles = Vector3.zero;
            
            
            // The get-player path also ends in destroy, which removes the grabbed player through
            // DestroySpaceShip.
            status = Status.destroy;
            currentWayID = 0;
        }
        
    }
    /// <summary>
    /// The slot transform moves each frame, so the target is re-read every frame. Within 0.1 the
    /// enemy is parented to the slot and turned toward identity. It goes idle once its euler angles
    /// are zero.
    /// </summary>
    void GoFormation()
    {
        Transform pos = FormationManager.Instance.GetPosition(formationID, typeEnemy);
        float distance = Vector3.Distance(pos.position, transform.position);
        
        MoveTowards(pos.position);

        if (distance <= 0.1f)
        {
            transform.SetParent(pos);
            
            if (transform.eulerAngles != Vector3.zero)
            {
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.identity, 12 * Time.deltaTime);
            }
            else
            {
                status = Status.idel;
            }
            
        }
        
    }

    void MoveTowards(Vector3 transformto)
    {
        
        // Speed is in units per second: at speed 5 and 60 fps the step is about 0.083 units, and
        // MoveTowards never overshoots the target.
        float step = speed * Time.deltaTime;
        transform.position = Vector3.MoveTowards(transform.position, transformto, step);

        // The direction is taken after moving, so it is zero once the enemy is on the target and
        // the turn is skipped; LookRotation needs a non-zero vector.
        Vector3 targetDir = transformto - transform.position;

        if (targetDir != Vector3.zero)
        {
            // Zeroing y keeps the turn to yaw around the vertical axis.
            targetDir.y = 0;
            targetDir = targetDir.normalized;
            
            Quaternion rotationToTarget = Quaternion.LookRotation(targetDir);
            
            transform.rotation = Quaternion.Slerp(transform.rotation, rotationToTarget, rotateSpeed * Time.deltaTime);
        }
       
        
        
    }

    void MoveToPlayer(Vector3 transformto)
    {
        transform.SetParent(null);
        Vector3 targetDir = transformto - transform.position;
        
        bool dead = playerTarget.GetComponent<PlayerBehaviour>().IsDead();
        
        float distanceToPlayer = Vector3.Distance(transform.position, playerTarget.position);

        // A rocket within 10 units queues bulletShoot shots 0.25 s apart and switches to leaving
        // at once; with bulletShoot 3 it fires at 0, 0.25 and 0.5 s while on the leave path.
        if (distanceToPlayer < 10 && status == Status.attack && typeEnemy == TypeEnemy.Rocket)
        {
            
            float timer = 0;
            
            for (int i = 0; i < bulletShoot; i++)
            {
                Invoke(nameof(ShootEnemyBullet), timer);
                timer+= 0.25f;
                
            }
            status = Status.onPathLeave;
        }
        else if (distanceToPlayer < 3 && status == Status.attack && typeEnemy == TypeEnemy.Creep)
        {
            status = Status.onPathLeave;
        }
        
        //check player dead = follow
        if (dead)
        {
            float step = speed * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(transformto.x, transformto.y, transformto.z-12), step);
        }
        else
        {
            float step = speed * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, transformto, step);
        }

        if (targetDir != Vector3.zero)
        {
            targetDir.y = 0;
            targetDir = targetDir.normalized;
            
            Quaternion rotationToTarget = Quaternion.LookRotation(targetDir);
            
            // This turn uses a fixed rate of 5, not rotateSpeed.
            transform.rotation = Quaternion.Slerp(transform.rotation, rotationToTarget, 5 * Time.deltaTime);
        }
       
        
       
        
    }

    public void SetData(PathManager path, float delayattack, bool freeze)
    {
        freezeAtk = freeze;
        
        pathManager = path;
        
        // Adds a random 0.35 to 2 s to the given delay, e.g. 1 becomes 1.35 to 3, so enemies given
        // the same delay attack at different times.
        delayAttack = delayattack + Random.Range(.35f, 2);
        
        if (pathManager == null)
        {
            Destroy(gameObject);
        }
    }
    
    public void GetDamage()
    {
        
        // The explosion is detached from the enemy so it outlives the Destroy below, and it lasts
        // 0.5 s.
        EffectManager.Instance.InstantEffect(EffectManager.EffectType.Explode, transform, .5f, true);
        SpawnManager.Instance.EnemyDeath();
        Destroy(gameObject);
        
        
    }

    void OnTriggerStay(Collider other)
    {
        if (other.tag == "Player")
        {
            
            // Contact during the beam, once the beam exists, grabs the player and takes away its
            // control instead of killing it.
            if (status == Status.beam && beamalready )
            {
                other.gameObject.GetComponent<PlayerBehaviour>().CanControl(false);
                grabPlayer = true;
            }
            else if (!grabPlayer && !other.gameObject.GetComponent<PlayerBehaviour>().IsDead())
            {
                other.gameObject.GetComponent<PlayerBehaviour>().DestroySpaceShip();
                Destroy(gameObject);
            }
            
        }
        else if (other.tag == "EnemyOut")
        {
            // The boundary does not remove an enemy that is holding the player or one still on its
            // entry path, so entry paths may cross the boundary.
            if (grabPlayer)
            {
                return;
            }
            if (status == Status.onPath)
            {
                return;
            }
            Destroy(gameObject);
        }
        
    }
    IEnumerator BeamInstant()
    {
        // Real-time waits ignore Time.timeScale, so the beam timing holds even when the game is
        // slowed or paused.
        yield return new WaitForSecondsRealtime(2);

        while (!beamalready)
        {
            beamalready = true;
            GameObject instant = Instantiate(beamEnemy, transform);
            yield return new WaitForSecondsRealtime(3f);
         
            // If the player was grabbed during the 3 s beam, the boss waits 3.7 s more and then
            // carries the player along the get-player path; the beam object stays on as its child.
            if (grabPlayer)
            {
                yield return new WaitForSecondsRealtime(3.7f);
                status = Status.onPathGetPlayer;
            }
            else
            {
                Destroy(instant);
                
                status = Status.onPathLeave;
            }
            
            
        }
        
        
    }
    
    
}
