/*
 * Serializable wrapper around a Vector3 array whose indexer forwards directly to objs.
 */
using UnityEngine;

[System.Serializable]
public class Vector3Array
{
    public Vector3[] objs;

    public Vector3 this[int index]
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
