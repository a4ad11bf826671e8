/*
 * Empty behaviour whose Awake, Start and Update do nothing.
 */
using UnityEngine;

public class Template : MonoBehaviour 
{
	void Awake () 
	{
	}
	
	void Start () 
	{
	}
	
	void Update () 
	{
	}

}
