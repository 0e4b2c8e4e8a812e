/*
 * While a Player-tagged collider is inside this trigger, the first child object is moved to layer
 * 12, collisions between that collider and the parent's BoxCollider are ignored, and the Ball's
 * layer mask is switched. Leaving the trigger puts the child back on layer 8 and undoes both
 * changes.
 */
using UnityEngine;

public class CutoutColliderTrigger : MonoBehaviour
{
	private GameObject cutoutColliders;
	private BoxCollider playfieldCollider;

	private void Start()
	{
		cutoutColliders = transform.GetChild(0).gameObject;
        playfieldCollider = transform.parent.GetComponent<BoxCollider>();
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.tag.Equals("Player"))
		{
            cutoutColliders.layer = 12;
            Physics.IgnoreCollision(other, playfieldCollider, true);
            other.GetComponent<Ball>().ChangeLayermask(true);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.tag.Equals("Player"))
		{
            cutoutColliders.layer = 8;
            Physics.IgnoreCollision(other, playfieldCollider, false);
            other.GetComponent<Ball>().ChangeLayermask(false);
        }
	}
}
