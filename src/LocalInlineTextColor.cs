/*
 * Replaces a color placeholder in a TextMeshPro text with a rich-text color tag built from
 * GameManager's text color. It remembers the inserted tag, so a later SetColor swaps that tag for
 * the current color.
 */
using UnityEngine;
using TMPro;

public class LocalInlineTextColor : MonoBehaviour {

    private TextMeshProUGUI tmpText;

    private string untaggedText;
    private string newColorTag;
    private string oldColorTag = "<colorTag>";


    void Start ()
    {
        GetTextfield();
		SetColor();
	}


	public void SetColor ()
    {
        Color32 color = GameManager.INSTANCE.TextColor;
        // Each channel becomes two lowercase hex digits, so a text color of (255, 128, 0) yields
        // the tag <color=#ff8000>.
        string r = color.r.ToString("x2");
        string g = color.g.ToString("x2");
        string b = color.b.ToString("x2");
        // resulting color is text color with full alpha.
        newColorTag = "<color=#" + r + g + b + ">";

        if (tmpText == null)
        {
            GetTextfield();
        }

        // If the text was replaced, for example by a fresh localized string, the remembered tag is
        // gone, so matching falls back to the placeholder again.
        if(!tmpText.text.Contains(oldColorTag))
            oldColorTag = "<colorTag>";

        if (!newColorTag.Equals(oldColorTag) && tmpText.text.Contains(oldColorTag))
        {
            TagText(oldColorTag, newColorTag);
            oldColorTag = newColorTag;
        }
	}

    private void GetTextfield ()
    {
        if(!tmpText)
        {
            tmpText = GetComponent<TextMeshProUGUI>();
        }  
    }

    private void TagText(string oldTag, string newTag)
    {
        untaggedText = tmpText.text;
        tmpText.text = untaggedText.Replace(oldTag, newTag);
    }
}
