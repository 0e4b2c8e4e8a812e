/*
 * Finds the pause and finish menu animators by object name at Start. It then fires the MakeVisible
 * trigger on the finish menu if the level's game is finished, otherwise on the pause menu.
 */
using UnityEngine;

public class MakeMenuVisible : MonoBehaviour {


	Animator pauseMenu;
    Animator finishMenu;


	void Start ()
    {
        pauseMenu = GameObject.Find("Pause Menu").GetComponent<Animator>();
		finishMenu = GameObject.Find("Finish Menu").GetComponent<Animator>();
	}

	public void MakeVisible()
    {
        if (LevelManager.INSTANCE.GameFinished)
        {
            finishMenu.SetTrigger("MakeVisible");
        }
        else
        {
            pauseMenu.SetTrigger("MakeVisible");
        }
    }
}
