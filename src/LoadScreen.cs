/*
 * Entering an animator state acts on its tag. LoadLevel and LoadMenu ask GameManager to load a
 * scene, differing only in the first flag, and NewGame starts a new game. Other tags do nothing.
 */
using UnityEngine;

public class LoadScreen : StateMachineBehaviour {

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (stateInfo.IsTag("LoadLevel"))
        {
            GameManager.INSTANCE.LoadScene(false, false);
        }
        else if (stateInfo.IsTag("LoadMenu"))
        {
            GameManager.INSTANCE.LoadScene(true, false);
        }
        else if(stateInfo.IsTag("NewGame"))
        {
            LevelManager.INSTANCE.StartNewGame();
        }
    }
}
