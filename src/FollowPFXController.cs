/*
 * Sets this object's particle start lifetime from the difficulty read once in Start and from
 * sensitivity: a base of 10, 20, 30 or 45 seconds minus a tenth of sensitivity, so Medium with
 * sensitivity 50 gives 15.
 */
using UnityEngine;
public class FollowPFXController : MonoBehaviour
{
    private ParticleSystem pfx;
    private GameManager.EnumDifficulty enumLevelSize;
    private float sensitivity;
    float lifetimeShort = 10.0f, lifetimeMedium = 20.0f, lifetimeLong = 30.0f, lifetimeInsane = 45.0f;
    /// <summary>
    /// Recalculates at once through pfx, which Start assigns, so it must be set after Start has
    /// run.
    /// </summary>
    public float Sensitivity { set { sensitivity = value; CalculateLifetime(); } }
    void Start()
    {
        pfx = GetComponent<ParticleSystem>();
        enumLevelSize = GameManager.INSTANCE.Difficulty;
        CalculateLifetime();
    }
    /// <summary>
    /// Any other difficulty value leaves the lifetime as it was.
    /// </summary>
    private void CalculateLifetime()
    {
        var main = pfx.main;
        if (enumLevelSize.Equals(GameManager.EnumDifficulty.Easy))
            main.startLifetime = lifetimeShort - (sensitivity * 0.1f);
        else if(enumLevelSize.Equals(GameManager.EnumDifficulty.Medium))
            main.startLifetime = lifetimeMedium - (sensitivity * 0.1f);
        else if (enumLevelSize.Equals(GameManager.EnumDifficulty.Hard))
            main.startLifetime = lifetimeLong - (sensitivity * 0.1f);
        else if (enumLevelSize.Equals(GameManager.EnumDifficulty.Insane))
            main.startLifetime = lifetimeInsane - (sensitivity * 0.1f);
    }
}
