/*
 * Syncs the language dropdown with the saved language. On a later change, it loads the new
 * language and, once loading is finished, refreshes every localized text and inline color under
 * the listed canvases.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenu : MonoBehaviour {

    [SerializeField]
    private GameObject[] textContainingCanvases;

    [SerializeField]
    private Dropdown languageDropdown;

    /// <summary>
    /// Setting the dropdown value in Start can invoke LanguageChanged; this flag keeps that call
    /// from reloading the language.
    /// </summary>
    private bool inStart = true;

    void Start ()
    {
        languageDropdown.value = LocalizationManager.instance.SelectedLanguage;
        inStart = false;
    }

    public void LanguageChanged()
    {
        if (!inStart)
        {
            LocalizationManager.instance.LoadLocalizedText(languageDropdown.value);
            StartCoroutine(ReloadTexts());
        }
    }

    IEnumerator ReloadTexts()
    {
        while(!LocalizationManager.instance.IsReady)
        {
            yield return null;
        }
        // Cleared so the next reload waits for its own load instead of passing at once.
        LocalizationManager.instance.IsReady = false;

        for (int i = 0; i < textContainingCanvases.Length; i++)
        {
            LocalizedText[] localizedTexts = textContainingCanvases[i].GetComponentsInChildren<LocalizedText>(true);
            for (int j = 0; j < localizedTexts.Length; j++)
            {
                localizedTexts[j].UpdateText();
            }
            // Inline colors are refreshed after the texts, because a fresh localized string
            // carries the placeholder that SetColor then replaces.
            LocalInlineTextColor[] localInlineTextColors = textContainingCanvases[i].GetComponentsInChildren<LocalInlineTextColor>(true);
            for (int j = 0; j < localInlineTextColors.Length; j++)
            {
                localInlineTextColors[j].SetColor();
            }
        }
    }

}
