/*
 * Moves one elevator platform between its original position and a point elevatorTravel units above
 * it. Construct must run first: it stores the positions and the two BoxColliders, the first solid
 * and the second a trigger, and works out smaller sizes for both. EngageElevator sets the
 * direction and starts the motion, and FixedUpdate calls MoveElevator while it moves. MoveElevator
 * fades the sound and moves the platform; on arrival it snaps the platform into place, updates the
 * top and bottom flags and reports to ElevatorManager. ResetElevator returns everything to the
 * bottom state.
 */
using UnityEngine;

public class ElevatorController : MonoBehaviour
{
	private ParticleSystem elevatorLocationPFX;
    private AudioSource elevatorAudioSource;
	private int elevatorId;
	private int elevatorTravel;
	private Vector3 originalPosition;
	private Vector3 currentPosition;
	private Vector3 originalPositionLocatorPFX;
	private BoxCollider[] boxColliders;
	private Vector3 originalBoxColliderSize;
	private Vector3 modifiedBoxColliderSize;
    private Vector3 originalTriggerSize;
    private Vector3 modifiedTriggerSize;
	/// <summary>
	/// At most one of elevatorAtTop and elevatorAtBottom is true; when both are false the platform
	/// is between the two ends.
	/// </summary>
	private bool moveElevator = false;
	private bool elevatorUp = false;
	private bool elevatorAtTop = false;
	private bool elevatorAtBottom = true;

	public int ElevatorId
	{
		set
		{
			elevatorId = value;
		}
		get
		{
			return elevatorId;
		}
	}

	public bool ElevatorMoving
	{
		get
        {
            return moveElevator;
        }
	}

	public bool ElevatorAtTop
	{
		get
        {
            return elevatorAtTop;
        }
	}

	public bool ElevatorAtBottom
	{
		get
        {
            return elevatorAtBottom;
        }
	}

    private void Awake()
    {
        elevatorAudioSource = GetComponent<AudioSource>();
    }

    private void FixedUpdate()
	{
		if (moveElevator)
		{
			MoveElevator();
		} 
	}

	public void Construct(int elevatorId, Vector3 originalPos, int elevatorTravel)
	{
		this.elevatorId = elevatorId;
		originalPosition = originalPos;
		this.elevatorTravel = elevatorTravel;
		// Components are used by position: index 0 is the solid collider and index 1 the trigger,
		// so at least two BoxColliders are needed.
		boxColliders = GetComponents<BoxCollider>();
		originalBoxColliderSize = boxColliders[0].size;
		// Only x and z change: the solid collider uses 1 while at the top, and the trigger uses
		// 0.8 while something is inside it.
		modifiedBoxColliderSize = new Vector3(1f, originalBoxColliderSize.y, 1f);
		originalTriggerSize = boxColliders[1].size;
		modifiedTriggerSize = new Vector3(0.8f, originalTriggerSize.y, 0.8f);
	}

    public void EngageElevator(bool triggerEngaged, bool triggerEntered)
	{
        if (triggerEngaged)
		{
            if (triggerEntered)
			{
				boxColliders[1].size = modifiedTriggerSize;
            }
			else
			{
				boxColliders[1].size = originalTriggerSize;
            }
            // With the trigger in use, entering at either end starts travel toward the other end;
            // leaving it mid-travel while moving turns the platform downward.
            if (elevatorAtBottom && triggerEntered)
			{
                elevatorUp = true;
				moveElevator = true;
				elevatorAtBottom = false;
            }
			else if (elevatorAtTop && triggerEntered)
			{
                elevatorUp = false;
				moveElevator = true;
				elevatorAtTop = false;
				// The solid collider gets its full size back when the platform leaves the top.
				boxColliders[0].size = originalBoxColliderSize;
            }
			else if (!elevatorAtBottom && !elevatorAtTop && !triggerEntered && moveElevator)
			{
                elevatorUp = false;
            }

        }
		else
		{
			// Without the trigger each call toggles: from the top it goes down, from the bottom it
			// goes up, and mid-travel it heads up.
			if (elevatorAtTop)
			{
                elevatorUp = false;
                moveElevator = true;
				elevatorAtTop = false;
				boxColliders[0].size = originalBoxColliderSize;
            }
			else if (elevatorAtBottom)
			{
                elevatorUp = true;
                moveElevator = true;
				elevatorAtBottom = false;
            }
            else
			{
                elevatorUp = true;
            }
        }
    }

    private void MoveElevator() 
	{
        if (!elevatorAudioSource.isPlaying)
        {
            elevatorAudioSource.Play();
        }
        if (elevatorUp)
        {
            // The sound rises toward volume 1 and pitch 1.5 within 0.5 of the starting end and
            // fades toward 0 within 0.2 of the destination, the fade at twice the rate; in between
            // it stays as it is.
            if (transform.position.y < originalPosition.y + 0.5f)
            {
                elevatorAudioSource.volume = Mathf.Lerp(elevatorAudioSource.volume, 1, 5 * Time.deltaTime);
                elevatorAudioSource.pitch = Mathf.Lerp(elevatorAudioSource.pitch, 1.5f, 5 * Time.deltaTime);
            }
            else if (transform.position.y > originalPosition.y + elevatorTravel - 0.2f)
            {
                elevatorAudioSource.volume = Mathf.Lerp(elevatorAudioSource.volume, 0, 10 * Time.deltaTime);
                elevatorAudioSource.pitch = Mathf.Lerp(elevatorAudioSource.pitch, 0f, 10 * Time.deltaTime);
            }
        }
        else
        {
            if (transform.position.y > originalPosition.y + elevatorTravel - 0.5f)
            {
                elevatorAudioSource.volume = Mathf.Lerp(elevatorAudioSource.volume, 1, 5 * Time.deltaTime);
                elevatorAudioSource.pitch = Mathf.Lerp(elevatorAudioSource.pitch, 1.5f, 5 * Time.deltaTime);
            }
            else if (transform.position.y < originalPosition.y + 0.2f)
            {
                elevatorAudioSource.volume = Mathf.Lerp(elevatorAudioSource.volume, 0, 10 * Time.deltaTime);
                elevatorAudioSource.pitch = Mathf.Lerp(elevatorAudioSource.pitch, 0f, 10 * Time.deltaTime);
            }
        }

        if (elevatorUp)
		{
			// Moves 1 unit per second along the object's own up axis, while arrival is checked on
			// world y.
			transform.Translate(Vector3.up * Time.deltaTime * 1f);
			if (transform.position.y >= originalPosition.y + elevatorTravel)
			{
                elevatorAudioSource.Stop();
                moveElevator = false;
				// Snaps to the exact end position to remove any overshoot before the flags and the
				// manager are updated.
				transform.position = new Vector3(originalPosition.x, originalPosition.y + elevatorTravel, originalPosition.z);
				elevatorAtTop = true;
				boxColliders[0].size = modifiedBoxColliderSize;
				ElevatorManager.INSTANCE.ElevatorAtTop = true;
            }
        }
		else
		{
            transform.Translate(Vector3.down * Time.deltaTime * 1f);
            if (transform.position.y <= originalPosition.y)
            {
                elevatorAudioSource.Stop();
                moveElevator = false;
                transform.position = new Vector3(originalPosition.x, originalPosition.y, originalPosition.z);
                elevatorAtBottom = true;
				ElevatorManager.INSTANCE.ElevatorAtBottom = true;
				// Only arrival at the bottom restarts the location effect through the manager.
				ElevatorManager.INSTANCE.StartStopLocationPFX(true);
            }
		}
    }

    public void ResetElevator()
	{
		gameObject.layer = 8;
		// Particles in the children are stopped and cleared, then played again once the reset is
		// done.
		GetComponentInChildren<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        moveElevator = false;
        elevatorAtBottom = true;
        elevatorAtTop = false;
        elevatorUp = false;
        transform.position = originalPosition;
		boxColliders[0].size = originalBoxColliderSize;
        boxColliders[1].size = originalTriggerSize;
		GetComponentInChildren<ParticleSystem>().Play();
	}
}
