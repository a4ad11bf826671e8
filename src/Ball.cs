/*
 * Pulls the ball each physics step toward its parent's origin and toward the one nearest player,
 * and hands any player it touches to the GameManager for removal. The GameManager is looked up
 * once in Awake and the players once in Start, so players created after the ball never attract it,
 * while destroyed ones are skipped.
 */
using UnityEngine;

public class Ball : MonoBehaviour 
{
	public float forceTowardsCenter;
	public float forceTowardsNearestPlayer;

	private GameManager gameManager;
	private Player[] players;

	void Awake ()
	{
		gameManager = (GameManager)GameObject.FindSceneObjectsOfType(typeof(GameManager))[0];
	}

	void Start () 
	{
		FindPlayers();
	}

	void FindPlayers ()
	{
		players = (Player[])GameObject.FindSceneObjectsOfType(typeof(Player));
	}

	void FixedUpdate () 
	{
		Vector3 localPosition = transform.localPosition;
		// The pull grows with distance from the origin, e.g. local position (4, 0) gives force
		// (-4, 0) times the factor.
		rigidbody.AddForce((-localPosition) * forceTowardsCenter);

		Player nearestPlayer = FindNearestPlayer();
		if (nearestPlayer == null)
			return;

		// Attract the ball towards the nearest player
		Vector3 towardsPlayer = nearestPlayer.transform.position - transform.position;
		rigidbody.AddForce(towardsPlayer * forceTowardsNearestPlayer);

	}

	Player FindNearestPlayer ()
	{
		Player nearestPlayer = null;
		// A later exact tie clears the pick but keeps the distance, so distances 2, 2, 3 return
		// null while 2, 2, 1 return the third.
		float nearestPlayerDistance = float.MaxValue;
	
		foreach (Player p in players)
		{
			if (p == null)
				continue;

			var distanceToPlayer = Vector3.Distance (p.transform.position, transform.position);
			if (distanceToPlayer < nearestPlayerDistance)
			{
				nearestPlayerDistance = distanceToPlayer;
				nearestPlayer = p;
			}
			else if (distanceToPlayer == nearestPlayerDistance)
			// Two players having the same distance means nobody is nearest
				nearestPlayer = null;
		}

		return nearestPlayer;
	}

	void OnCollisionEnter(Collision collision)
	{
		if (enabled == false)
			return;

		Player player = collision.transform.GetComponent<Player>();
		if (player == null)
			return;

		gameManager.DestroyPlayer(player);
	}
}
