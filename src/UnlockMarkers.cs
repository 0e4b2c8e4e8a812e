/*
 * Turns on highlight markers over the play, gametype and difficulty buttons, showing each marker's
 * container along with it. DifficultyMarkers holds paired children, index d and d + 4, for each
 * difficulty.
 */
using UnityEngine;

public class UnlockMarkers : MonoBehaviour
{
    [SerializeField]
    private GameObject playBtnMarker;
    [SerializeField]
    private GameObject GametypeMarkers;
    [SerializeField]
    private GameObject DifficultyMarkers;

    public void MarkPlayButton()
    {
        playBtnMarker.SetActive(true);
        playBtnMarker.transform.GetChild(0).gameObject.SetActive(true);

    }

    public void MarkTreadmillButton()
    {
        GametypeMarkers.SetActive(true);
        // The child index is the Treadmill enum value, so the child order must follow
        // EnumGameType.
        GametypeMarkers.transform.GetChild((int)GameManager.EnumGameType.Treadmill).gameObject.SetActive(true);
    }

    public void MarkGametypes(int gametypeIndex)
    {
        GametypeMarkers.SetActive(true);
        GametypeMarkers.transform.GetChild(gametypeIndex).gameObject.SetActive(true);
    }

    /// <summary>
    /// With shortMarker true and difficulty 2, child 2 is switched off and child 6 on; with
    /// shortMarker false, child 6 is switched off and child 2 on.
    /// </summary>
    public void MarkDifficulties(int difficultyIndex, bool activate, bool shortMarker)
    {
        if (activate)
        {
            if(!DifficultyMarkers.activeSelf)
            {
                DifficultyMarkers.SetActive(true);
            }

            // Marking one kind switches off the other kind of the same difficulty.
            DifficultyMarkers.transform.GetChild(shortMarker ? difficultyIndex : difficultyIndex + 4).gameObject.SetActive(false);
            if (shortMarker)
            {
                difficultyIndex += 4; 
            }
            DifficultyMarkers.transform.GetChild(difficultyIndex).gameObject.SetActive(true);
        }
        else
        {
            // Clearing a difficulty clears both its markers, the long and the short.
            DifficultyMarkers.transform.GetChild(difficultyIndex).gameObject.SetActive(false);
            DifficultyMarkers.transform.GetChild(difficultyIndex + 4).gameObject.SetActive(false);

            // The container is hidden only when no child at all is still active.
            bool anyMarkerActive = false;
            for(int i = 0; i < DifficultyMarkers.transform.childCount; i++)
            {
                if (DifficultyMarkers.transform.GetChild(i).gameObject.activeSelf)
                {
                    anyMarkerActive = true;
                    break;
                }
            }
            if(!anyMarkerActive)
                DifficultyMarkers.SetActive(false);
        }
    }
}
