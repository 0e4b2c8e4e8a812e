/*
 * Passes effect start and finish to FPSManager.Effects as true and false.
 */
using UnityEngine;

public class EffectsFPSHandler : MonoBehaviour
{
    public void EffectStart()
    {
        FPSManager.INSTANCE.Effects(true);
    }

    public void EffectFinish()
    {
        FPSManager.INSTANCE.Effects(false);
    }
}
