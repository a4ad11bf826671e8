/*
 * Drives one chained player from its own pair of input axes, pushing with force relative to its
 * rotation and placing a direction marker along the stick direction. Holding the team's action
 * button turns off collisions on the shared chain and fades it; releasing restores both.
 */
using UnityEngine;

public class Player : MonoBehaviour 
{
	public int teamIndex = 1;
	public int stickIndex = 1;
    public int speed = 10;
	public GameObject directionMarker;
	private float directionMarkerDistance;


	public int playerLayerStart { get; set; }
	public GameObject[] ChainLinks { get; set; }

    private Transform planeTransform;

	void Start ()
	{
		// Name the player properly in the 'Hierarchy' view.
		name = "Team #" + teamIndex + "-" + stickIndex;

        planeTransform = GetComponentInChildren<MeshRenderer>().transform;
		directionMarker.renderer.material = renderer.material;
		// The marker's distance is read once from its prefab placement, then the marker is moved
		// to the player's center until input arrives.
		directionMarkerDistance = directionMarker.transform.localPosition.magnitude;
		directionMarker.transform.localPosition = Vector3.zero;
	}
	
	void FixedUpdate () 
	{

		var controllerID = "Team" + teamIndex;
		var stickID = controllerID + "_" + stickIndex;
		var actionID = controllerID + "Action";

		float horizontal = Input.GetAxisRaw(stickID + "H");
		float vertical = Input.GetAxisRaw(stickID + "V");

        rigidbody.AddRelativeForce(new Vector3(horizontal, vertical, 0) * speed);
		
		// Zero input normalizes to zero, so an idle stick leaves the marker centered, offset by -1
		// on z.
		directionMarker.transform.localPosition = new Vector3(horizontal, vertical).normalized * directionMarkerDistance + new Vector3(0,0,-1);

        var actionButtonDown = Input.GetButton(actionID);
		var actionButtonUp = !actionButtonDown;
		if (actionButtonDown)
			SetChainCollision(false);
		if (actionButtonUp)
			SetChainCollision(true);
	}

	void SetChainCollision (bool colliding)
	{
		foreach (var chainLink in ChainLinks)
		{
			for (int playerLayer = playerLayerStart; playerLayer < playerLayerStart + 4; ++playerLayer)
			{
				chainLink.rigidbody.detectCollisions = colliding;

				MeshRenderer mesh = chainLink.GetComponent<MeshRenderer>();
				Color color = mesh.material.color;
				color.a = colliding ? 1f : 0.3f;
				mesh.material.color = color;
			}
		}
	}
}
