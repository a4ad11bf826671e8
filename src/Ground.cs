/*
 * Moves its parent at a constant velocity per second only while a ball is inside its trigger; ball
 * colliders entering and leaving set and clear the flag.
 */
using UnityEngine;

public class Ground : MonoBehaviour 
{
	public Vector3 velocity;

	private bool ballInside;

	void Awake () 
	{
		ballInside = false;
	}
	
	void Start () 
	{
	}
	
	void Update () 
	{
		if (ballInside)
			transform.parent.Translate(velocity * Time.deltaTime);
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.GetComponent<Ball>() == null)
			return;

		ballInside = true;
	}

	void OnTriggerExit(Collider other)
	{
		if (other.GetComponent<Ball>() == null)
			return;

		ballInside = false;
	}
}
