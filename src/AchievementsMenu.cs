/*
 * Fills the achievement grid. For each slot it asks GameManager for the achievement's progress and
 * completion value. A finished achievement shows its own sprite fully opaque. An unfinished one
 * shows a shared locked sprite at 30% alpha with a progress fill. UpdateAchievements reruns the
 * same refresh on demand.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementsMenu : MonoBehaviour
{
    [SerializeField]
    Sprite[] achievementSprites;

    [SerializeField]
    Image[] achievementImgs = new Image[34];
    [SerializeField]
    Image[] progressImgs = new Image[34];

    Color semiTransparent = new Color(1, 1, 1, 0.3f);
    Color opaque = new Color(1, 1, 1, 1);

    void Start()
    {
        SetContent();
    }

    void SetContent()
    {
        for (int i = 0; i < achievementImgs.Length; i++)
        {
            if (GameManager.INSTANCE.AchievementProgress(GameManager.INSTANCE.AchievementGPGSId(i)) >= GameManager.INSTANCE.AchievementCompletionValue(GameManager.INSTANCE.AchievementGPGSId(i)))
            {
                achievementImgs[i].sprite = achievementSprites[i];
                achievementImgs[i].color = opaque;
                // A finished achievement empties the progress overlay so it no longer covers the
                // sprite.
                progressImgs[i].fillAmount = 0f;
            }
            else
            {
                // Index 34 is the shared locked sprite, so achievementSprites needs one entry more
                // than the number of slots.
                achievementImgs[i].sprite = achievementSprites[34];
                achievementImgs[i].color = semiTransparent;
                // The fill equals progress divided by the completion value, so 3 of 10 gives 0.3.
                progressImgs[i].fillAmount = 1f / GameManager.INSTANCE.AchievementCompletionValue(GameManager.INSTANCE.AchievementGPGSId(i)) * GameManager.INSTANCE.AchievementProgress(GameManager.INSTANCE.AchievementGPGSId(i));
            }
        }
    }

    public void UpdateAchievements()
    {
        SetContent();
    }
}
