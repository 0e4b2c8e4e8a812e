using UnityEngine;
using TMPro;

public class InlineSprites : MonoBehaviour
{
    private TextMeshProUGUI tmpUGUI;    //Reference to the UGUI component

    private string pickup100 = "<pickup100>";   //Text to swap for index 26
    private string pickup500 = "<pickup500>";   //Text to swap for index 33
    private string pickup2x = "<pickup2x>";   //Text to swap for 25,27,28
    private string pickupPostHole = "<pickupPostHole>";   //Text to swap 30,32
    private string finish = "<finish>";   //Text to swap 10, 19, 24
    private string elevator = "<elevator>";   //Text to swap for index 29
    private string exit = "<exit>";   //Text to swap for index 34
    private string arrow = "<arrow>";   //Text to swap for ArrowCCW
    private string menu = "<menu>";   //Text to swap for index 11
    private string help = "<help>";   //Text to swap for index 8

    /// <summary>
    /// Needs a TextMeshProUGUI on this object and a GameManager instance; colours are read at call
    /// time.
    /// </summary>
    public void InsertSprites()
    {
        tmpUGUI = GetComponent<TextMeshProUGUI>();    //Assign the reference to the UGUI component

        // Without rich text the sprite tags would show as literal text.
        if (!tmpUGUI.richText)  //If the text component is not using rich text, force usage of it as we are using it anyway
        {
            tmpUGUI.richText = true;
        }

        // The tags are replaced in the text itself, so a second call finds none left and a later
        // theme change is not picked up.
        string s = tmpUGUI.text;  //Assign the text to the temp variable

        if (s.Contains(pickup100))    //Check to see if the temp text contains the designated string
        {
            s = s.Replace(pickup100, "<sprite=\"Icons\" index=26 " + GetColor(GameManager.INSTANCE.FxColor) + ">" );  //Replace the designated string with the appropriate sprite
        }
        if (s.Contains(pickup500))    //Check to see if the temp text contains the designated string
        {
            s = s.Replace(pickup500, "<sprite=\"Icons\" index=33 " + GetColor(GameManager.INSTANCE.FxColor) + ">");  //Replace the designated string with the appropriate sprite
        }
        if (s.Contains(pickup2x))    //Check to see if the temp text contains the designated string
        {
            // One tag expands to three adjacent icons, each tinted from a different theme colour.
            s = s.Replace(pickup2x, "<sprite=\"Icons\" index=25 " + GetColor(GameManager.INSTANCE.FxColor) + "><sprite=\"Icons\" index=27 " + GetColor(GameManager.INSTANCE.BallColorA) + "><sprite=\"Icons\" index=28 " + GetColor(GameManager.INSTANCE.BallColorB) + ">");
        }
        if (s.Contains(pickupPostHole))    //Check to see if the temp text contains the designated string
        {
            s = s.Replace(pickupPostHole, "<sprite=\"Icons\" index=30 " + GetColor(GameManager.INSTANCE.HoleColor) + "><sprite=\"Icons\" index=32 " + GetColor(GameManager.INSTANCE.FxColor) + ">");
        }
        if (s.Contains(finish))    //Check to see if the temp text contains the designated string
        {
            // Only the first icon follows the theme; the other two are fixed white and black.
            s = s.Replace(finish, "<sprite=\"Icons\" index=10 "+ GetColor(GameManager.INSTANCE.BallColorA) + "><sprite=\"Icons\" index=19 color=#ffffff><sprite=\"Icons\" index=24 color=#000000>");
        }
        if (s.Contains(elevator))    //Check to see if the temp text contains the designated string
        {
            s = s.Replace(elevator, "<sprite=\"Icons\" index=29 " + GetColor(GameManager.INSTANCE.AccentColor) + ">");
        }
        if (s.Contains(exit))    //Check to see if the temp text contains the designated string
        {
            s = s.Replace(exit, "<sprite=\"Icons\" index=34 " + GetColor(GameManager.INSTANCE.FxColor) + ">");
        }
        if (s.Contains(arrow))    //Check to see if the temp text contains the designated string
        {
            // This uses its own sprite asset, so its index 0 is unrelated to the Icons indices.
            s = s.Replace(arrow, "<sprite=\"ArrowCCW\" index=0 " + GetColor(GameManager.INSTANCE.TextColor) + ">");
        }
        if (s.Contains(menu))    //Check to see if the temp text contains the designated string
        {
            s = s.Replace(menu, "<sprite=\"Icons\" index=11 " + GetColor(GameManager.INSTANCE.TextColor) + ">");
        }
        if (s.Contains(help))    //Check to see if the temp text contains the designated string
        {
            s = s.Replace(help, "<sprite=\"Icons\" index=8 " + GetColor(GameManager.INSTANCE.TextColor) + ">");
        }

        tmpUGUI.text = s; //Push the updated string with the replaced sprites to the actual component
    }

    private string GetColor(Color32 color)
    {
        string redColor;
        // A zero byte formats as "0" under "x", so the trailing "0" pads it to two digits; nonzero
        // bytes use "x2". Example: (0, 128, 255) gives "color=#0080ff".
        if (color.r == 0)
        {
            redColor = color.r.ToString("x") + "0";
        }
        else
        {
            redColor = color.r.ToString("x2");
        }
        string greenColor;
        if (color.g == 0)
        {
            greenColor = color.g.ToString("x") + "0";
        }
        else
        {
            greenColor = color.g.ToString("x2");
        }
        string blueColor;
        if (color.b == 0)
        {
            blueColor = color.b.ToString("x") + "0";
        }
        else
        {
            blueColor = color.b.ToString("x2");
        }
        // Returns the whole attribute, not just the hex, so callers splice it straight into a
        // sprite tag; alpha is dropped.
        return "color=#" + redColor + greenColor + blueColor;
    }

}
