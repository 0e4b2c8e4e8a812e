using UnityEngine;

/// <summary>
/// The finish menu's button that raises score and stars for a rewarded ad. It is shown only while
/// an ad is ready, and once clicked it hides so the reward is given once.
/// </summary>
public class ScoreIncreaseButton : MonoBehaviour
{
    private void Start()
    {
        LevelManager.INSTANCE.ScoreIncreaseButton = this;
    }

    public void ShowingFinishMenu(bool show)
    {
        gameObject.SetActive(show);
    }

    public void ButtonClick()
    {
        ShowingFinishMenu(false);
        LevelManager.INSTANCE.ScoreIncreaseButtonClicked();
    }
}
