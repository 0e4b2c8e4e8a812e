/*
 * Tints an attached TextMeshPro text and/or Image with GameManager's theme colors while keeping
 * each element's own alpha. Start caches whichever components exist along with their alpha, then
 * applies the colors. SetColor can be called again later to reapply them.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LocalColor : MonoBehaviour {

    [SerializeField]
    private bool fadePanel;

    [SerializeField]
    private bool useParticleColor, useBallColorA, useBallColorB, useHoleColor;

    private float alpha;
    private TextMeshProUGUI tmpText;
    private Image image;


	private void Start ()
    {
		if(GetComponent<TextMeshProUGUI>())
        {
            tmpText = GetComponent<TextMeshProUGUI>();
            alpha = tmpText.color.a;
        }
        // When both components exist, the Image alpha overwrites the text alpha, so both end up
        // with the Image's alpha.
        if(GetComponent<Image>())
        {
            image = GetComponent<Image>();
            alpha = image.color.a;
        }
        SetColor();
    }

    public void SetColor()
    {
        Color color;
        if(tmpText)
        {
            color = GameManager.INSTANCE.TextColor;
            color.a = alpha;
            tmpText.color = color;
        }
        if(image)
        {
            // A fade panel always takes the hole color; otherwise the first set flag wins in the
            // order particle, ball A, ball B, hole, with the text color as the fallback.
            if(!fadePanel)
            {
                if (useParticleColor)
                {
                    color = GameManager.INSTANCE.FxColor;
                }
                else if (useBallColorA)
                {
                    color = GameManager.INSTANCE.BallColorA;
                }
                else if (useBallColorB)
                {
                    color = GameManager.INSTANCE.BallColorB;
                }
                else if (useHoleColor)
                {
                    color = GameManager.INSTANCE.HoleColor;
                }
                else
                {
                    color = GameManager.INSTANCE.TextColor;
                }
            }
            else
            {
                color = GameManager.INSTANCE.HoleColor;
            }

            color.a = alpha;
            image.color = color;
        }
    }
}
