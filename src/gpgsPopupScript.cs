/*
 * Passes the player's GPGS choice to GameManager, then fades this popup out.
 */
using UnityEngine;
using UnityEngine.UI;

public class gpgsPopupScript : MonoBehaviour
{
    public void EnableGPGS(bool enable)
    {
        GameManager.INSTANCE.EnableGPGS(enable);
        GetComponent<Animator>().SetTrigger("FadeOut");
    }
}
