/*
 * On enable, stops and clears every particle system in this object and its children, then restarts
 * them all one frame later.
 */
using UnityEngine;
using System.Collections;

public class CFX_ShurikenThreadFix : MonoBehaviour
{
	ParticleSystem[] systems;
	void OnEnable()
	{
		systems = GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem ps in systems)
		{
			ps.Stop(true);
			ps.Clear(true);
		}

		StartCoroutine("WaitFrame");
	}

	IEnumerator WaitFrame()
	{
		// Yielding null waits exactly one frame before replaying.
		yield return null;
		foreach (ParticleSystem ps in systems)
		{
			ps.Play(true);
		}
	}
}
