/*
 * Keeps one instance alive across scene loads to hold the team count and a music switch toggled
 * with M. A later duplicate applies the surviving instance's setting to the new scene's main
 * camera audio, then destroys itself.
 */
using UnityEngine;

public class PersistentConfiguration : MonoBehaviour 
{
	private static PersistentConfiguration instance;

	private bool music;

	[SerializeField] private int teamCount = 2;

	public static PersistentConfiguration Instance
	{ get { return instance; } }
	
	void Awake () 
	{
		if (instance != null && instance != this)
		{
			RefreshMusicActivation ();
			Destroy(gameObject);
			return;
		}
		
		instance = this;
		DontDestroyOnLoad(gameObject);
		Music = true;
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.M))
			Music = !Music;
	}
	
	protected bool Music
	{
		get { return music; }
		set
		{ 
			music = value;
			RefreshMusicActivation ();
		}
	}
	
	public int TeamCount
	{
		get { return teamCount; }
		set { teamCount = value; }
	}
	
	private void RefreshMusicActivation ()
	{
		Camera.main.GetComponent<AudioSource>().mute = !Instance.Music;
	}
}
