/*
 * Drives the game from console text. The static constructor registers the Title and Game scene
 * builders, which Engine runs by name when a level load is pending. Main passes each input line to
 * Command until input ends or Application.quit is set. Each command changes input or GUI state and
 * then advances one frame, except show, which prints without advancing, and wait, which runs a
 * counted number of frames. The builders assemble all objects in code and fill the scripts'
 * fields, and those scripts wake later in the same Frame.
 */
using System;
using UnityEngine;

public static class Program
{
	static Program()
	{
		Engine.scenes["Title"] = Title;
		Engine.scenes["Game"] = Game;
	}

	public static void Main()
	{
		Application.LoadLevel("Title");
		// The first pass gives Command an empty line, an unknown verb that only advances a frame,
		// so the pending Title scene is built before any console input is read.
		for (var line = ""; line != null && !Application.quit; line = Console.ReadLine())
			Command(line);
		if (Application.quit)
			Console.WriteLine("quit");
	}

	public static void Command(string line)
	{
		// A count of 2 keeps everything after the first space together, so "click 6 Players" gives
		// the verb click and the label "6 Players".
		var words = line.Split(' ', 2);
		var rest = words.Length > 1 ? words[1] : "";
		switch (words[0])
		{
			case "show":
				Show();
				return;
			case "wait":
				// Frames are counted at 0.02 s, the deltaTime at timeScale 1, so "wait 0.5" runs
				// 25 frames; with timeScale 0 the frames still run but game time stands still.
				for (var frames = Math.Round(float.Parse(rest) / 0.02); frames > 0; --frames)
					Engine.Frame();
				return;
			case "down":
			case "up":
				// A press counts as down only for this frame, because Input.Clear empties the down
				// set at the end of each Frame; the held state lasts until the matching up.
				Input.Set(rest, words[0] == "down");
				break;
			case "axis":
				var axis = rest.Split(' ');
				// An axis keeps its value across frames until another axis command changes it.
				Input.axes[axis[0]] = float.Parse(axis[1]);
				break;
			case "click":
				// Input.Clear resets this at the end of the next frame, so a click reaches only
				// that frame's OnGUI.
				GUI.clicked = rest;
				break;
		}
		Engine.Frame();
	}

	static void Show()
	{
		// Only live objects are listed, so inactive prefabs and hidden texts are left out.
		foreach (Transform t in GameObject.FindSceneObjectsOfType(typeof(Transform)))
		{
			var line = t.name + " (" + t.position.x.ToString("0.##") + " " + t.position.y.ToString("0.##") + ")";
			if (t.renderer != null)
				line += " colour " + t.renderer.material.color.r + " " + t.renderer.material.color.g + " " + t.renderer.material.color.b + " " + t.renderer.material.color.a;
			if (t.GetComponent<TextMesh>() != null)
				line += " text " + t.GetComponent<TextMesh>().text;
			if (t.GetComponent<AudioSource>() != null && t.GetComponent<AudioSource>().mute)
				line += " muted";
			Console.WriteLine(line);
		}
		// These are the labels passed to GUI.Button by the last frame's OnGUI calls.
		foreach (var label in GUI.drawn)
			Console.WriteLine("button: " + label);
	}

	static GameObject Shape(string name, float size, Color color, Transform parent = null)
	{
		var shape = new GameObject(name);
		shape.transform.parent = parent;
		// The engine's overlap test takes localScale.x as the diameter, so size also sets how
		// close two shapes must come to touch.
		shape.transform.localScale = new Vector3(size, size, size);
		shape.AddComponent<MeshRenderer>().material = new Material { color = color };
		return shape;
	}

	static GameObject Prefab(string name, float size, Color color)
	{
		var prefab = Shape(name, size, color);
		prefab.AddComponent<Rigidbody>();
		prefab.AddComponent<Collider>();
		// While inactive, the prefab gets no script calls and no physics; Instantiate activates
		// each copy.
		prefab.SetActive(false);
		return prefab;
	}

	static TextMesh Text(string name, float y, bool active = true)
	{
		var text = Shape(name, 1, new Color(1, 1, 1));
		text.transform.position = new Vector3(0, y);
		text.SetActive(active);
		return text.AddComponent<TextMesh>();
	}

	static void CameraAndConfiguration()
	{
		var camera = new GameObject("Main Camera");
		camera.AddComponent<Camera>();
		camera.AddComponent<AudioSource>();
		new GameObject("PersistentConfiguration").AddComponent<PersistentConfiguration>();
	}

	static void Title()
	{
		CameraAndConfiguration();
		var title = new GameObject("TitleScreen").AddComponent<TitleScreen>();
		title.centerText = Text("CenterText", 0);
		title.buttons = new GUISkin();
		var gameManagerPrefab = new GameObject("GameManager");
		gameManagerPrefab.SetActive(false);
		title.gameManagerPrefab = gameManagerPrefab.AddComponent<GameManager>();
		title.gameManagerPrefab.teamWinsPossible = true;
	}

	static void Game()
	{
		CameraAndConfiguration();
		var manager = new GameObject("GameManager").AddComponent<GameManager>();
		manager.teamWinsPossible = true;
		manager.spawnFrequency = 3;
		manager.playerSpawnPosition = 5;
		manager.playerDies = new AudioClip { name = "playerDies" };
		manager.playerWon = new AudioClip { name = "playerWon" };
		manager.playerColor = new[] { new Color(1, 0, 0), new Color(1, 0.5f, 0), new Color(0, 0, 1), new Color(0, 1, 1), new Color(0, 1, 0), new Color(0.5f, 1, 0), new Color(1, 0, 1), new Color(0.5f, 0, 1) };
		manager.timer = Text("Timer", 9);
		manager.wonText = Text("WonText", 2, false);
		manager.restartText = Text("RestartText", -2, false);
		manager.restartText.text = "Press Enter to restart";
		manager.playerPrefab = Prefab("Player", 1, new Color(1, 1, 1));
		manager.playerPrefab.layer = 8;
		var player = manager.playerPrefab.AddComponent<Player>();
		player.directionMarker = Shape("DirectionMarker", 0.2f, new Color(1, 1, 1), manager.playerPrefab.transform);
		player.directionMarker.transform.localPosition = new Vector3(0.6f, 0);
		manager.chainLinkPrefab = Prefab("ChainLink", 0.4f, Color.gray);
		manager.ballPrefab = Prefab("Ball", 0.8f, new Color(1, 0.3f, 0));
		var ball = manager.ballPrefab.AddComponent<Ball>();
		ball.forceTowardsCenter = 0.1f;
		ball.forceTowardsNearestPlayer = 1;
		var ground = new GameObject("Ground");
		ground.transform.position = new Vector3(0, -8);
		var floor = Shape("Floor", 3, new Color(0.4f, 0.3f, 0.2f), ground.transform);
		floor.AddComponent<Ground>().velocity = new Vector3(2, 0);
		// Because this collider is a trigger, overlaps with the floor send OnTriggerEnter and
		// OnTriggerExit instead of OnCollisionEnter.
		floor.AddComponent<Collider>().isTrigger = true;
	}
}
