/*
 * Moves the object each frame along a direction fixed at Start, optionally adding gravity as a
 * second translation.
 */
using System;
using UnityEngine;

public class CFX_Demo_RandomDirectionTranslate : MonoBehaviour
{
	public bool gravity;
	Vector3 dir;
	public float speed = 30;
	public Vector3 baseDir = Vector3.zero;
	public Vector3 axis = Vector3.forward;
	void Start()
	{
		// The random vector is normalized, then multiplied per axis by axis and offset by baseDir.
		// The result is not renormalized.
		dir = new Vector3(UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f)).normalized;
		dir.Scale(axis);
		dir += baseDir;
	}

	void Update()
	{
		transform.Translate(dir * speed * Time.deltaTime);

		if(gravity)
		{
			transform.Translate(Physics.gravity * Time.deltaTime);
		}
	}
}
