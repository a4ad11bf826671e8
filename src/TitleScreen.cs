/*
 * Shows the intro text and lets players pick 2, 3 or 4 teams, either with the three buttons or
 * keys 4, 6 and 8, whose labels count players as two per team. The choice is stored in the
 * persistent configuration, where GameManager reads it when the Game scene creates players.
 */
using UnityEngine;

public class TitleScreen : MonoBehaviour 
{
	public GUISkin buttons;
	public float buttonsYPos = 0.8f;
	public float buttonsWidth = 120;
	public float buttonsHeight = 45;
	public float buttonsOffset = 0.1f;

    public TextMesh centerText;

    public GameManager gameManagerPrefab;

    void Awake()
    {
        // The team-play line appears only when the game manager prefab allows team wins.
        centerText.text = "In the current economy, teamwork is all!\n\n" +
            "The mad scientist's way to find the best monster for the\njob is (obviously) to chain two of them together and throw\n" +
            "them in a pit with fireballs and other monsters.\n\nEach of you is one of these monsters.\n" +
            (gameManagerPrefab.teamWinsPossible ? "Work together and win as a team!\n" : string.Empty) +
            "\nThe winner will be used for further experiments.\nGood... luck, I guess?\n\n";
    }

	void Start () 
	{
	}
	
	void Update () 
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Application.Quit();
			return;
		}

		// Keyboard shortcuts for starting the game
		if (Input.GetKeyDown(KeyCode.Alpha4))
			LoadGame(2);
		if (Input.GetKeyDown(KeyCode.Alpha6))
			LoadGame(3);
		if (Input.GetKeyDown(KeyCode.Alpha8))
			LoadGame(4);
	}

	void LoadGame (int teamCount)
	{
		PersistentConfiguration.Instance.TeamCount = teamCount;
		Application.LoadLevel("Game");
	}

	void OnGUI () 
	{
		GUI.skin = buttons;

		var centerX = Screen.width / 2;
		var buttonsY = buttonsYPos * Screen.height;
		// The gap between buttons scales with screen height: on 800 by 600 with width 120 and
		// offset 0.1 the gap is 60, and the buttons start at x 160, 340 and 520, the middle one
		// centered.
		var buttonsOffset = this.buttonsOffset * Screen.height;
		var twoPlayersRect = new Rect(centerX - buttonsWidth * 3f / 2f - buttonsOffset, buttonsY, buttonsWidth, buttonsHeight);
		var threePlayersRect = new Rect(centerX - buttonsWidth / 2f, buttonsY, buttonsWidth, buttonsHeight);
		var fourPlayersRect = new Rect(centerX + buttonsWidth / 2f + buttonsOffset, buttonsY, buttonsWidth, buttonsHeight);

		var twoPlayers = GUI.Button(twoPlayersRect, "4 Players");
		var threePlayers = GUI.Button(threePlayersRect, "6 Players");
		var fourPlayers = GUI.Button(fourPlayersRect, "8 Players");

		if (twoPlayers)
			LoadGame(2);
		else if (threePlayers)
			LoadGame(3);
		else if (fourPlayers)
			LoadGame(4);
	}
}
