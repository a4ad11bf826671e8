/*
 * Builds the match with one pair of players per configured team, each pair joined by a hinged
 * chain of links, then spawns balls on a repeating timer. A killed player leaves the live list and
 * flags a win check that Update runs next frame. One surviving team or player ends the game and
 * freezes time until a restart key reloads the scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameManager : MonoBehaviour 
{
	public GameObject playerPrefab;
	public GameObject chainLinkPrefab;
	public GameObject ballPrefab;

	public AudioClip playerDies;
	public AudioClip playerWon;

	public bool teamWinsPossible;

    public TextMesh timer;
	 
	public Color[] playerColor;
	public TextMesh wonText;
	public TextMesh restartText;

    public float ballSpawnMinDistance = 3;
	public int numberOfChainLinks = 10;
	public float playerSpawnPosition = 1;
	public float timeLeft = 60f;
	public Vector2 spawnLimit = new Vector2(13, 9.5f);
	public float spawnFrequency;

	private bool gameOver;
	private GameObject groundContainer;
	private bool checkForWinning;
	private List<Player> players;

	void Awake ()
	{
	}

	void Start () 
	{
		CreatePlayers();
		gameOver = false;
		
		StartCoroutine(SpawnBall());
	}
	
	void Update () 
	{
		// Time scale is reset first because a finished game leaves it at zero, which would
		// otherwise carry into the next scene.
		if (Input.GetKey(KeyCode.Escape) || Input.GetKeyDown("joystick button 6"))
		{
			Time.timeScale = 1;
			Application.LoadLevel("Title");
			return;
		}

		if (gameOver)
		{
			if (Input.GetKeyDown("joystick button 7") || Input.GetKeyDown(KeyCode.Return) || Input.GetMouseButton(0))
			{
				Time.timeScale = 1;
				Application.LoadLevel("Game");
			}

			return;
		}

		// Deaths only set a flag, so several deaths within one frame lead to a single check made
		// outside the collision callback.
		if (checkForWinning)
		{
			checkForWinning = false;
			CheckForWinningCondition();
		}

        // Shown rounded up, so 59.2 seconds left displays 60.
        timer.text = Mathf.Ceil(timeLeft).ToString();
    }

	/// <summary>
	/// Reschedules itself after each spawn, so balls keep appearing every spawnFrequency seconds;
	/// the wait uses scaled time, so spawning halts while the game-over freeze holds time at zero.
	/// </summary>
	public IEnumerator SpawnBall()
	{
		yield return new WaitForSeconds(spawnFrequency);

		CreateBall();

		StartCoroutine(SpawnBall());
	}

	void CreateBall ()
	{
		const int maxTries = 100;
		GameObject ball = (GameObject)Instantiate(ballPrefab);
		
		int tries = 0;
		// The post-increment lets tries 0 through 100 pass, giving up to 101 attempts; if none
		// lands at least ballSpawnMinDistance from every player, the ball keeps the prefab's
		// position.
		while (tries++ <= maxTries)
		{
			var ballPosition = new Vector3(Random.Range(-spawnLimit.x, spawnLimit.x), Random.Range(-spawnLimit.y, spawnLimit.y));
			
			var spawnPositionOk = true;
			foreach (Player player in players)
			{
				float d = Vector3.Distance(player.transform.position, ballPosition);

				if (d < ballSpawnMinDistance)
				{
					spawnPositionOk = false;
					break;
				}
			}
			
			if (spawnPositionOk)
			{
				ball.transform.position = ballPosition;
				break;
			}
		}
	}

	public void CreatePlayers ()
	{
		players = new List<Player>();

		groundContainer = new GameObject("GroundContainer");

		var playerRadius = playerPrefab.transform.localScale.x / 2;
		var chainLinkRadius = chainLinkPrefab.transform.localScale.x / 2;

		int numberOfTeams = PersistentConfiguration.Instance.TeamCount;

		for (var teamIndex = 0; teamIndex < numberOfTeams; ++teamIndex)
		{
			// Span between the two players' centers, e.g. player scale 1, link scale 0.2 and 10
			// links give 1 + 2 = 3, so each player sits 1.5 from the pair's center.
			var chainLength = playerRadius * 2 + chainLinkRadius * 2 * numberOfChainLinks;
			Vector3 p = new Vector3();
			Vector3 dir = new Vector3();

            // Teams 0 and 1 stand as vertical pairs left and right of the center, teams 2 and 3 as
            // horizontal pairs above and below it.
            switch (teamIndex)
            {
                case 0:
                    p.x -= playerSpawnPosition;
                    dir.y = chainLength / 2;
                    break;
                case 1:
                    p.x += playerSpawnPosition;
                    dir.y = chainLength / 2;
                    break;
			case 2:
					p.y += playerSpawnPosition;
					dir.x = chainLength / 2;
					break;
			case 3:
					p.y -= playerSpawnPosition;
					dir.x = chainLength / 2;
					break;
            }

            Player player1 = CreatePlayer(teamIndex, 0, p + dir);
			Player player2 = CreatePlayer(teamIndex, 1, p + dir * -1f);
			
            GameObject[] chainLinks = CreateChain(player1.gameObject, player2.gameObject, numberOfChainLinks, teamIndex);
			player1.ChainLinks = chainLinks;
			player2.ChainLinks = chainLinks;
		}
	}

	HingeJoint CreateHingeJoint (GameObject gameObject, Rigidbody connectedBody = null)
	{
		var newHingeJoint = gameObject.AddComponent<HingeJoint>();
		newHingeJoint.anchor = new Vector3(0, 0, 0);
		// A z axis keeps each joint swinging within the XY plane.
		newHingeJoint.axis = new Vector3(0, 0, 1);
		newHingeJoint.connectedBody = connectedBody;
		return newHingeJoint; 
	}

	GameObject[] CreateChain (GameObject gameObject1, GameObject gameObject2, int linkCount, int teamIndex)
	{
		var playerRadius = gameObject1.transform.localScale.x / 2;
		var chainLinkRadius = chainLinkPrefab.transform.localScale.x / 2;

		var direction = (gameObject2.transform.position - gameObject1.transform.position).normalized;
		// The first link starts touching the first player's surface, and each later one sits one
		// link diameter further along.
		var newPosition = gameObject1.transform.position + direction * (playerRadius + chainLinkRadius);
		
		GameObject[] chainLinks = new GameObject[linkCount];

		for (var i = 0; i < linkCount; ++i)
		{
			var newChainLink = (GameObject)Instantiate(chainLinkPrefab);

			newChainLink.transform.position = newPosition;
			newChainLink.layer += teamIndex;

			MeshRenderer mesh = newChainLink.GetComponent<MeshRenderer>();
			// Each link gets its own material so fading one team's chain leaves the others
			// untouched.
			mesh.material = new Material(mesh.material);

			newPosition += direction * chainLinkRadius*2;

			// Link i is hinged to link i-1, and after the loop the two players are hinged to the
			// first and last link, closing the chain.
			if (i >= 1)
				CreateHingeJoint(newChainLink, chainLinks[i - 1].rigidbody);
			
			chainLinks[i] = newChainLink;
		}

		CreateHingeJoint(gameObject1, chainLinks[0].rigidbody);
		CreateHingeJoint(gameObject2, chainLinks[linkCount - 1].rigidbody);

		return chainLinks;
	}

	public Player CreatePlayer (int teamIndex, int playerIndex, Vector3 position)
	{
		var newPlayer = (GameObject)Instantiate(playerPrefab);
		newPlayer.transform.parent = this.transform.parent; // Assign it to the same parent as 'this'

		MeshRenderer mesh = newPlayer.GetComponentInChildren<MeshRenderer>();
		mesh.material = new Material(mesh.material);
		
		// Two colors per team, indexed from zero: team index 1, player index 1 uses entry 3.
		mesh.material.color = playerColor[teamIndex * 2 + playerIndex];
		newPlayer.layer += teamIndex;

		var controller = newPlayer.GetComponent<Player>();
		// Stored one-based; Player builds input names such as Team1_1H from these.
		controller.teamIndex = teamIndex + 1;
		controller.stickIndex = playerIndex + 1;
		controller.transform.position = position;
		controller.playerLayerStart = playerPrefab.layer;

		players.Add(controller); 

		return controller;
	}

	public void DestroyPlayer (Player player)
	{
		Destroy(player.gameObject);
		// The list removal is immediate while Destroy takes effect later in the frame, so the win
		// check already sees the player gone.
		players.Remove(player);
		
		checkForWinning = true;

		if (playerDies != null)
			AudioSource.PlayClipAtPoint(playerDies, Camera.main.transform.position);
	}

	void CheckForWinningCondition ()
	{
		Player[] allPlayers = players.ToArray();

		if (allPlayers.Length == 0)
		{
			SetGameOver("Congratulations, you all died. I seriously don't know how you managed that.", Color.gray);
			return;
		}
		
		List<Player> equalTeam = new List<Player>();

		foreach (Player player in allPlayers)
		{
			equalTeam.Add(player);
			// Returns as soon as any player is on another team than the first, so a winner exists
			// only when every survivor shares one team.
			if (player.teamIndex != allPlayers[0].teamIndex)
				return; // Not the same team
		}
		
		int winningTeamID = equalTeam[0].teamIndex;
		
		// If it was a team, show the team id
		if (equalTeam.Count == 2)
		{
			// Both members of a team still alive count as a team win only when teamWinsPossible is
			// set; otherwise play goes on.
			if (!teamWinsPossible)
				return;

			SetGameOver("Congratulations Team #" + winningTeamID + "!", Color.gray);
		}
		// Otherwise show the player id
		else
		{
			
			Player winningPlayer = equalTeam[0];
			// The monster number restates the one-based team and stick, e.g. team 2 stick 1 gives
			// 4 + 1 - 2 = 3.
			SetGameOver("Congratulations Monster #" + (winningTeamID * 2 + winningPlayer.stickIndex - 2) + "!", winningPlayer.renderer.material.color);
		}
	}

	void SetGameOver (string message, Color color)
	{
		if (playerWon != null)
			AudioSource.PlayClipAtPoint(playerWon, Camera.main.transform.position);

		gameOver = true;

		Time.timeScale = 0;

		wonText.text = message;
		wonText.renderer.material.color = color;
		wonText.gameObject.SetActive(true);

		restartText.gameObject.SetActive(true);
	}
}
