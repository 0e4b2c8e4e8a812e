/*
 * Reports the start and end of an animation to FPSManager, keyed by this Animator's instance id
 * and the inGame flag.
 */
using UnityEngine;

public class AnimationFPSHandler : MonoBehaviour
{
    [SerializeField]
    bool inGame;

    int animatorId;    

    void Start()
    {
        animatorId = gameObject.GetComponent<Animator>().GetInstanceID();    
    }

    public void AnimationStart()
    {
        FPSManager.INSTANCE.UiAnimation(true, animatorId, inGame);
    }

    public void AnimationFinish()
    {
        FPSManager.INSTANCE.UiAnimation(false, animatorId, inGame);
    }
}
