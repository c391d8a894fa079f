/*
 * Serializable wrapper around a GameObject array whose indexer reads and writes objs directly;
 * out-of-range indices throw as the array does.
 */
using UnityEngine;

[System.Serializable]
public class GameObjectArray
{
    public GameObject[] objs;

    public GameObject this[int index]
    {
        get
        {
            return objs[index];
        }
        set
        {
            objs[index] = value;
        }
    }
}
