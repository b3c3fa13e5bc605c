/*
 * Spawns effect prefabs by type: a caller names an EffectType and a transform, and the first list
 * entry with that type is instantiated under that transform and destroyed after a delay.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class EffectManager : MonoBehaviour
{
    public static EffectManager Instance;
    
    [SerializeField] private List<EffectList> effectLists = new List<EffectList>();
    
    public enum EffectType
    {
        Explode,
        PlayerExplode,
        Beam,

    }

    void Start()
    {
        Instance = this;
    }
    
    [Serializable]
    public class EffectList
    {
        public EffectType Type;
        public GameObject EffectPrefab;

    }

    public void InstantEffect(EffectType type, Transform trans, float timer, bool setnull)
    {
        for (int i = 0; i < effectLists.Count; i++)
        {
            if (type == effectLists[i].Type)
            {
                GameObject obj = Instantiate(effectLists[i].EffectPrefab, trans);
                // Detaching keeps the effect alive and where it is even if the parent is destroyed
                // first, as GetDamage does right after calling this.
                if (setnull)
                {
                    obj.transform.SetParent(null);
                    
                }
                Destroy(obj, timer);
                return;
            }
        }
        
    }
    
    
    
    
}
