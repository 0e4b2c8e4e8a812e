/*
 * Drives a customization menu with nine colour slots, picked on a rotating carousel, and a ball
 * mesh choice. Each slot stores the sibling index of a swatch under colorField. That index is kept
 * in PlayerPrefs under the slot's text key, defaults to standardColors, and is applied through
 * GameManager.ChangeColor. textKeyIndex is the current slot and colorButton its marked swatch;
 * MarkButton scales buttons up or back to show the selection. The reset and randomize buttons tell
 * short presses from long ones through TakeTime and act on the current slot or on every slot.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CustomizationMenu : MonoBehaviour
{
    delegate void TimedClickDelegate(bool longClick);

	[SerializeField] private GameObject ballMeshPanel;
	[SerializeField] private Animator carousselAnimator;
	[SerializeField] private Button carousselRight;
	[SerializeField] private Button carousselLeft;
    [SerializeField] private LocalizedText carousselText0;
    [SerializeField] private LocalizedText carousselText1;
	[SerializeField] private GameObject colorField;
	[SerializeField] private GameObject[] backgroundColorBtns;
    /// <summary>
    /// Default swatch index per slot, in the same order as carousselTextKeys; both arrays and
    /// colorChosenIndexes must each hold nine entries.
    /// </summary>
    private int[] standardColors = { 23, 5, 6, 24, 22, 22, 11, 12, 19 };
    private string[] carousselTextKeys = { "marbleColorA", "marbleColorB", "wallColorA", "wallColorB", "holeColor", "accentColor", "fxColor", "textColor", "backgroundColor" };
	private int ballMeshIndex;
	private GameObject ballMeshButton;
    private int textKeyIndex;
	private int[] colorChosenIndexes = new int[9];
	private GameObject colorButton;
    private bool carousselText0Visible = true;
    /// <summary>
    /// Seconds a press must last to count as a long click.
    /// </summary>
    private float longClickDuration = 0.75f;
    private float time;
    private Coroutine takeTimeCR;
    /// <summary>
    /// Which ball colour slot (0 or 1) was shown last. On bulk changes only that slot's ChangeColor
    /// call gets true as its third argument.
    /// </summary>
    private int lastVisitedBallColorIndex;
    private TimedClickDelegate timedClick;
    private AudioSource buttonClick;

    private void Start()
    {
        for (int i = 0; i < colorChosenIndexes.Length; i++)
        {
            colorChosenIndexes[i] = PlayerPrefs.GetInt(carousselTextKeys[i], standardColors[i]);
            // During startup only slot 0 passes true as the third argument.
            GameManager.INSTANCE.ChangeColor(colorField.transform.GetChild(colorChosenIndexes[i]).gameObject.GetComponent<Image>().color, i, i == 0 ? true : false);
        }
        // Set only after all nine slots have been applied.
        GameManager.INSTANCE.ColorsReady = true;
        ballMeshIndex = PlayerPrefs.GetInt("ballMeshIndex", 0);
        ballMeshButton = ballMeshPanel.transform.GetChild(ballMeshIndex).gameObject;
        MarkButton(true, ballMeshButton);
        GameManager.INSTANCE.ChangeBallMeshButtonColor(GameManager.INSTANCE.BallColorA);
        GameManager.INSTANCE.ChangeBallMesh(ballMeshIndex);
        colorButton = colorField.transform.GetChild(colorChosenIndexes[0]).gameObject;
        carousselText0.Key = carousselTextKeys[0];
        carousselText0.UpdateText();
        MarkButton(true, colorButton);
        buttonClick = GetComponentInParent<AudioSource>();
    }

    public bool Customized()
    {
        // Returns true as soon as any slot or the ball mesh has a stored value, using -1 as the
        // default that marks a missing one.
        for (int i = 0; i < colorChosenIndexes.Length; i++)
        {
            if (PlayerPrefs.GetInt(carousselTextKeys[i], -1) != -1)
            {
                return true;
            }
        }
        if (PlayerPrefs.GetInt("ballMeshIndex", -1) != -1)
        {
            return true;
        }

        return false;
    }

    public void RotateCaroussel(bool rotateRight)
    {
        MarkButton(false, colorButton);
		// Rotating right steps back through the slots and wraps from 0 to 8; rotating left steps
		// forward and wraps from 8 to 0.
		if (rotateRight)
		{
			textKeyIndex--;
			if (textKeyIndex < 0)
			{
				textKeyIndex = carousselTextKeys.Length - 1;
			}
            ChangeCarousselText();
			carousselAnimator.SetTrigger("RotateRight");
        }
		else
		{
			textKeyIndex++;
			if (textKeyIndex > carousselTextKeys.Length - 1)
			{
				textKeyIndex = 0;
            }
            ChangeCarousselText();
			carousselAnimator.SetTrigger("RotateLeft");
        }
		// The background colour buttons are shown only while the last slot is current.
		if (textKeyIndex == carousselTextKeys.Length - 1)
		{
			for (int i = 0; i < backgroundColorBtns.Length; i++)
			{
				backgroundColorBtns[i].SetActive(true);
            }
		}
		else
		{
            for (int j = 0; j < backgroundColorBtns.Length; j++)
            {
                backgroundColorBtns[j].SetActive(false);
            }
        }
        colorButton = colorField.transform.GetChild(colorChosenIndexes[textKeyIndex]).gameObject;
        MarkButton(true, colorButton);
        // Slots 0 and 1 also tint the ball mesh buttons with that ball colour; other slots leave
        // the last tint as it is.
        if (textKeyIndex == 0)
        {
            lastVisitedBallColorIndex = 0;
            GameManager.INSTANCE.ChangeBallMeshButtonColor(GameManager.INSTANCE.BallColorA);
        }
        else if (textKeyIndex == 1)
        {
            lastVisitedBallColorIndex = 1;
            GameManager.INSTANCE.ChangeBallMeshButtonColor(GameManager.INSTANCE.BallColorB);
        }
    }

    private void ChangeCarousselText()
    {
        // The two labels take turns: the label not shown last gets the new key, so the label shown
        // last keeps its text.
        if (carousselText0Visible)
        {
            carousselText1.Key = carousselTextKeys[textKeyIndex];
            carousselText1.UpdateText();
            carousselText0Visible = false;
        }
        else
        {
            carousselText0.Key = carousselTextKeys[textKeyIndex];
            carousselText0.UpdateText();
            carousselText0Visible = true;
        }
    }

	public void SetBallMesh()
	{
        MarkButton(false, ballMeshButton);
        // The clicked button is read from the event system, and its position among its siblings
        // becomes the mesh index that is stored.
        ballMeshButton = EventSystem.current.currentSelectedGameObject;
        ballMeshIndex = ballMeshButton.transform.GetSiblingIndex();
		GameManager.INSTANCE.ChangeBallMesh(ballMeshIndex);
		PlayerPrefs.SetInt("ballMeshIndex", ballMeshIndex);
        MarkButton(true, ballMeshButton);
    }
	
	public void SetColor()
	{
        MarkButton(false, colorButton);
        colorButton = EventSystem.current.currentSelectedGameObject;
        ChangeColor();
        MarkButton(true, colorButton);
    }

	private void ChangeColor()
	{
		GameManager.INSTANCE.ChangeColor(colorButton.GetComponent<Image>().color, textKeyIndex, true);
        colorChosenIndexes[textKeyIndex] = colorButton.transform.GetSiblingIndex();
        PlayerPrefs.SetInt(carousselTextKeys[textKeyIndex], colorChosenIndexes[textKeyIndex]);
    }

    private void MarkButton(bool mark, GameObject button)
    {
        // The ball mesh button is enlarged to 1.2 and any other button to 1.4; unmarking resets
        // the scale to one.
        float scale = (button == ballMeshButton) ? 1.2f : 1.4f;
        if (mark)
        {
            button.transform.localScale = new Vector3(scale, scale, 1f);
        }
        else
        {
            button.transform.localScale = Vector3.one;
        }
    }

    public void ResetColor(bool longClick)
    {
        MarkButton(false, colorButton);
        // In both cases the marked swatch is the current slot's default; after a long click every
        // slot holds its default, so the marked swatch still matches.
        colorButton = colorField.transform.GetChild(standardColors[textKeyIndex]).gameObject;
        if (!longClick)
        {
            ChangeColor();
        }
        else
        {
            for (int i = 0; i < carousselTextKeys.Length; i++)
            {
                GameManager.INSTANCE.ChangeColor(colorField.transform.GetChild(standardColors[i]).GetComponent<Image>().color, i, i == lastVisitedBallColorIndex ? true : false);
                colorChosenIndexes[i] = standardColors[i];
                PlayerPrefs.SetInt(carousselTextKeys[i], colorChosenIndexes[i]);
            }
        }
        MarkButton(true, colorButton);
    }

    public void RandomizeColor(bool longClick)
    {
        MarkButton(false, colorButton);
        int randomNr;
        if (!longClick)
        {
            do
            {
                // Range with ints excludes 30, so values run from 0 to 29; 9, 19 and 29 are drawn
                // again for every slot except the last one (8).
                randomNr = UnityEngine.Random.Range(0, 30);
            }
            while (textKeyIndex != 8 && (randomNr == 9 || randomNr == 19 || randomNr == 29));
            GameManager.INSTANCE.ChangeColor(colorField.transform.GetChild(randomNr).GetComponent<Image>().color, textKeyIndex, textKeyIndex == lastVisitedBallColorIndex ? true : false);
            colorChosenIndexes[textKeyIndex] = randomNr;
            PlayerPrefs.SetInt(carousselTextKeys[textKeyIndex], colorChosenIndexes[textKeyIndex]);
        }
        else
        {
            for (int i = 0; i < carousselTextKeys.Length; i++)
            {
                do
                {
                    randomNr = UnityEngine.Random.Range(0, 30);
                }
                while (i != 8 && (randomNr == 9 || randomNr == 19 || randomNr == 29));
                GameManager.INSTANCE.ChangeColor(colorField.transform.GetChild(randomNr).GetComponent<Image>().color, i, i == lastVisitedBallColorIndex ? true : false);
                colorChosenIndexes[i] = randomNr;
                PlayerPrefs.SetInt(carousselTextKeys[i], colorChosenIndexes[i]);
            }
        }
        // Marks the current slot's swatch again, since the long branch may have changed it as
        // well.
        colorButton = colorField.transform.GetChild(colorChosenIndexes[textKeyIndex]).gameObject;
        MarkButton(true, colorButton);
    }

    /// <summary>
    /// Must run before TakeTime fires a click, because timedClick is called without a null check;
    /// any name other than reset or randomize leaves it unchanged.
    /// </summary>
    public void SetDelegate(string name)
    {
        if (name.Equals("reset"))
        {
            timedClick = new TimedClickDelegate(ResetColor);
        }
        else if (name.Equals("randomize"))
        {
            timedClick = new TimedClickDelegate(RandomizeColor);
        }
    }

    public void TakeTime(bool start)
    {
        // Any running timer is stopped on both press and release, so an early release cancels the
        // pending long click.
        if (takeTimeCR != null)
        {
            StopCoroutine(takeTimeCR);
        }
        if (start)
        {
            takeTimeCR = StartCoroutine(TakeTimeCR());
			return;
        }
        // A release before 0.75 seconds counts as a short click. After that the long click has
        // already fired and the release does nothing more.
        if (time < longClickDuration)
        {
            timedClick(false);
            buttonClick.Play();
        }
    }

    private IEnumerator TakeTimeCR()
    {
        yield return null;
        time = 0f;
        while (time < longClickDuration)
        {
            time += Time.deltaTime;
            yield return null;
        }
        timedClick(true);
        buttonClick.Play();
    }

	public void CloseCustomizationMenu()
	{
		// The customized flag is written only once, the first time the menu closes while any
		// choice is stored.
		if (PlayerPrefs.GetInt("customized", 0) == 0 && Customized())
		{
			PlayerPrefs.SetInt("customized", 1);
			PlayerPrefs.Save();
		}
	}
	
	private void OnDisable()
	{
		// Choices are stored with PlayerPrefs.SetInt as they change, and this writes them out when
		// the menu is disabled.
		PlayerPrefs.Save();
	}
}
