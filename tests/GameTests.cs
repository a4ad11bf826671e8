/*
 * Plays the game through Program.Command exactly as console lines would, then inspects the scene
 * through FindSceneObjectsOfType and the scripts' public fields. Load queues a level and runs one
 * empty command so the scene is built and its scripts woken. StartGame then clicks a player-count
 * button on the title. The tests share Engine's static state, so each one starts by loading a
 * scene, which destroys every object not kept, and resets Time.timeScale, which a finished game
 * leaves at 0.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests
{
	static void Run(params string[] commands)
	{
		foreach (var command in commands)
			Program.Command(command);
	}

	static T[] Find<T>() where T : Component
	{
		return (T[])GameObject.FindSceneObjectsOfType(typeof(T));
	}

	static GameObject Named(string name)
	{
		// This finds only live objects, so a destroyed or inactive object gives null.
		return Find<Transform>().FirstOrDefault(t => t.name == name)?.gameObject;
	}

	static void Load(string scene)
	{
		Time.timeScale = 1;
		Application.LoadLevel(scene);
		// The empty command advances one frame, in which Engine builds the pending scene and sends
		// Awake and Start.
		Run("");
	}

	static GameManager StartGame(string button)
	{
		Load("Title");
		// The click frame is followed by two empty frames, after which the caller expects exactly
		// one GameManager.
		Run("click " + button, "", "");
		return Find<GameManager>()[0];
	}

	static GameObject Ball(GameManager manager, float x, float y)
	{
		// The copy is active and in the scene at once, but its scripts wake only on the next
		// frame.
		var ball = (GameObject)GameObject.Instantiate(manager.ballPrefab);
		ball.transform.position = new Vector3(x, y);
		return ball;
	}

	static void Kill(GameManager manager, params string[] monsters)
	{
		foreach (var monster in monsters)
			manager.DestroyPlayer(Named(monster).GetComponent<Player>());
		Run("");
	}

	[Fact]
	public void TitleScreenShowsTheIntroAndStartsTheGame()
	{
		Load("Title");
		var centerText = Named("CenterText").GetComponent<TextMesh>();
		Assert.Contains("Work together and win as a team!\n", centerText.text);
		Assert.Equal(new[] { "4 Players", "6 Players", "8 Players" }, GUI.drawn);
		var title = Find<TitleScreen>()[0];
		title.gameManagerPrefab.teamWinsPossible = false;
		// Instantiate remaps only references inside the copied hierarchy, so the clone still
		// points at the shared CenterText and at the prefab just edited.
		GameObject.Instantiate(title.gameObject);
		Run("");
		Assert.DoesNotContain("Work together", centerText.text);
		Run("click 6 Players", "");
		Assert.Equal(3, PersistentConfiguration.Instance.TeamCount);
		Assert.Single(Find<GameManager>());
		Load("Title");
		// The key is down for exactly one frame, the one that runs the down command.
		Run("down Alpha8", "up Alpha8");
		Assert.Equal(4, PersistentConfiguration.Instance.TeamCount);
		Assert.Single(Find<GameManager>());
		Load("Title");
		Run("down Escape", "up Escape");
		Assert.True(Application.quit);
		// The flag is static, so it is reset here to keep it from stopping later tests or Main.
		Application.quit = false;
	}

	[Fact]
	public void ConfigurationLivesAcrossScenesAndMTogglesTheMusic()
	{
		StartGame("8 Players");
		Assert.Single(Find<PersistentConfiguration>());
		Assert.Equal(8, Find<Player>().Length);
		Run("down M", "up M");
		Assert.True(Camera.main.GetComponent<AudioSource>().mute);
		Load("Title");
		// The mute setting must survive the scene change, though the title builds a new camera.
		Assert.True(Camera.main.GetComponent<AudioSource>().mute);
		Run("down M", "up M");
		Assert.False(Camera.main.GetComponent<AudioSource>().mute);
	}

	[Fact]
	public void CreatePlayersChainsTeamsOfTwo()
	{
		var manager = StartGame("4 Players");
		var monsters = Find<Player>();
		Assert.Equal(new[] { "Team #1-1", "Team #1-2", "Team #2-1", "Team #2-2" }, monsters.Select(p => p.name));
		Assert.Equal(new Vector3(-5, 2.5f), monsters[0].transform.position);
		Assert.Equal(new Vector3(5, -2.5f), monsters[3].transform.position);
		Assert.Equal(manager.playerColor[3], monsters[3].renderer.material.color);
		Assert.Equal(new[] { 8, 8, 9, 9 }, monsters.Select(p => p.gameObject.layer));
		var links = monsters[2].ChainLinks;
		// For the second team's chain, the last link is hinged to monster 3 and each link to the
		// one before it.
		Assert.Equal(10, links.Length);
		Assert.All(links, link => Assert.Equal(1, link.layer));
		Assert.Same(links[9].rigidbody, monsters[3].GetComponent<HingeJoint>().connectedBody);
		Assert.Same(links[8].rigidbody, links[9].GetComponent<HingeJoint>().connectedBody);
	}

	[Fact]
	public void AxesPushMonstersAndActionMakesTheChainPassThrough()
	{
		StartGame("4 Players");
		var monster = Named("Team #2-1").GetComponent<Player>();
		// The axis stays at -1 for all 25 frames of the wait, until the next line sets it back to
		// 0.
		Run("axis Team2_1V -1", "wait 0.5");
		Assert.True(monster.transform.position.y < 2.5f);
		Assert.Equal(5, monster.transform.position.x);
		Assert.Equal(-0.6, monster.directionMarker.transform.localPosition.y, 3);
		Run("axis Team2_1V 0", "down Team2Action");
		Assert.All(monster.ChainLinks, link => Assert.True(!link.rigidbody.detectCollisions && link.renderer.material.color.a == 0.3f));
		Run("up Team2Action");
		Assert.All(monster.ChainLinks, link => Assert.True(link.rigidbody.detectCollisions && link.renderer.material.color.a == 1));
	}

	[Fact]
	public void BallsSpawnEverySpawnFrequencyAwayFromMonsters()
	{
		var manager = StartGame("4 Players");
		// Lowering spawnFrequency to one frame's length (0.02) lets the loop below expect one more
		// ball on every frame.
		manager.spawnFrequency = 0.02f;
		manager.ballSpawnMinDistance = 8;
		Kill(manager, "Team #1-1");
		Run("wait 2.9");
		Assert.Empty(Find<Ball>());
		Run("wait 0.2");
		for (var count = Find<Ball>().Length + 1; count < 20; ++count)
		{
			Run("");
			Assert.Equal(count, Find<Ball>().Length);
			var position = Find<Ball>().Last().transform.position;
			Assert.All(Find<Player>(), p => Assert.True(Vector3.Distance(p.transform.position, position) >= 8));
			Assert.True(Math.Abs(position.x) <= 13 && Math.Abs(position.y) <= 9.5f);
		}
	}

	[Fact]
	public void BallIsDrawnToTheNearestMonsterAndKillsIt()
	{
		var manager = StartGame("4 Players");
		var output = new StringWriter();
		Console.SetOut(output);
		var tied = Ball(manager, -5, 0);
		Run("wait 0.5");
		// Y must stay exactly 0, so the test expects the vertical pulls on this ball to cancel.
		Assert.Equal(0, tied.transform.position.y);
		Assert.True(tied.transform.position.x > -5);
		Assert.Equal(4, Find<Player>().Length);
		// This ball starts 1.2 below Team #1-1, farther than the 0.9 that the two sizes need for a
		// touch, so it must be drawn in before the kill.
		Ball(manager, -5, 1.3f);
		Run("wait 1");
		Assert.Null(Named("Team #1-1"));
		Assert.Equal(3, Find<Player>().Length);
		Assert.Contains("sound: playerDies", output.ToString());
	}

	[Fact]
	public void GroundMovesWhileABallIsInside()
	{
		var manager = StartGame("4 Players");
		var ground = Named("Ground").transform;
		Run("wait 0.2");
		Assert.Equal(0, ground.position.x);
		Ball(manager, 0, -8);
		Run("wait 0.2");
		// At the floor's velocity of 2, ten frames of 0.02 s would move it 0.4.
		Assert.True(ground.position.x > 0.3f);
		Run("wait 1.5");
		var x = ground.position.x;
		Run("wait 0.5");
		// Once the ball has left the trigger, the ground must not move during a further 0.5 s.
		Assert.Equal(x, ground.position.x);
	}

	[Fact]
	public void GameOverNamesTheLastTeamOrMonsterAndRestarts()
	{
		var manager = StartGame("4 Players");
		var output = new StringWriter();
		Console.SetOut(output);
		Kill(manager, "Team #1-1", "Team #1-2");
		Assert.Equal("Congratulations Team #2!", manager.wonText.text);
		Assert.Equal(Color.gray, manager.wonText.renderer.material.color);
		Assert.Equal(0, Time.timeScale);
		Assert.NotNull(Named("RestartText"));
		Assert.Contains("sound: playerWon", output.ToString());
		Run("down Return", "up Return", "");
		Assert.Equal(1, Time.timeScale);
		manager = Find<GameManager>()[0];
		manager.teamWinsPossible = false;
		Kill(manager, "Team #1-1", "Team #1-2");
		// With team wins off, losing one whole team ends nothing, and WonText stays inactive.
		Assert.Null(Named("WonText"));
		Kill(manager, "Team #2-1");
		Assert.Equal("Congratulations Monster #4!", manager.wonText.text);
		Assert.Equal(manager.playerColor[3], manager.wonText.renderer.material.color);
		Run("down mouse 0", "up mouse 0", "");
		manager = Find<GameManager>()[0];
		Kill(manager, "Team #1-1", "Team #1-2", "Team #2-1", "Team #2-2");
		Assert.StartsWith("Congratulations, you all died.", manager.wonText.text);
		// Return, the left mouse button and joystick button 7 each restart the game, which sets
		// timeScale back to 1.
		Run("down joystick button 7", "up joystick button 7", "");
		Assert.Equal(1, Time.timeScale);
		Assert.Equal(4, Find<Player>().Length);
	}

	[Fact]
	public void EscapeAfterGameOverReturnsToTheTitleAndTheNextGameRuns()
	{
		var manager = StartGame("4 Players");
		Kill(manager, "Team #1-1", "Team #1-2", "Team #2-1", "Team #2-2");
		// Escape is held through an empty frame, yet the title must appear without quitting.
		Run("down Escape", "", "up Escape");
		Assert.False(Application.quit);
		Assert.Single(Find<TitleScreen>());
		Run("down Alpha4", "up Alpha4", "wait 3.1");
		Assert.NotEmpty(Find<Ball>());
	}

	[Fact]
	public void TimerShowsTimeLeftRoundedUp()
	{
		var manager = StartGame("4 Players");
		Assert.Equal("60", manager.timer.text);
		manager.timeLeft = 12.3f;
		Run("");
		// 12.3 seconds left rounds up to 13.
		Assert.Equal("13", manager.timer.text);
	}
}
