/*
 * Caches prefabs loaded from Resources by path and keeps a pool of returned instances for each
 * name. Instantiate hands back the oldest pooled object for a name first, else clones the cached
 * prefab; Push puts an object back into the pool under its current name.
 */
using System.Collections.Generic;
using UnityEngine;
public class PrefabWorkController
{
    private static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    private static Dictionary<string, List<GameObject>> objects = new Dictionary<string, List<GameObject>>();
    public static GameObject LoadPrefab(string prefabName)
    {
        // A failed load caches null as well, so later calls for the same name return null without
        // calling Resources.Load again.
        if (!prefabs.ContainsKey(prefabName))
        {
            prefabs.Add(prefabName, Resources.Load(prefabName) as GameObject);            
        }

        return prefabs[prefabName];
    }

    public static GameObject Instantiate(string prefabName)
    {        
        LoadPrefab(prefabName);
        if(objects.ContainsKey(prefabName) && objects[prefabName].Count > 0)
        {                                    
            GameObject result = objects[prefabName][0];
            objects[prefabName].RemoveAt(0);
            return result;
        }        

        if (prefabs[prefabName] == null)
        {
            return null;
        }
        GameObject go = GameObject.Instantiate(prefabs[prefabName]);
        // Naming the clone after the prefab path lets Push file it under the same key that
        // Instantiate reads.
        go.name = prefabName;

        return go;        
    }

    public static void Push(GameObject go)
    {
        if (!objects.ContainsKey(go.name))
        {
            objects.Add(go.name, new List<GameObject>());
        }
        go.transform.SetParent(null, false);
        objects[go.name].Add(go);        
    }
}
