/*
 * Gives the object a random starting orientation, then moves it along axis in its own space every
 * frame.
 */
using UnityEngine;

public class CFX_Demo_Translate : MonoBehaviour
{
	public bool gravity;
	Vector3 dir;
	public float speed = 30;
	public Vector3 rotation = Vector3.forward;
	public Vector3 axis = Vector3.forward;

	void Start()
	{
		dir = new Vector3(UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f));
		// Scaling by rotation keeps random angles only on its non-zero axes. The default forward
		// keeps only a Z roll.
		dir.Scale(rotation);
		transform.localEulerAngles = dir;
	}

	void Update()
	{
		transform.Translate(axis * speed * Time.deltaTime, Space.Self);

	}
}
