/*
 * Writes the localized string for its key into the attached TextMeshPro text. This happens at
 * Start, whenever Key is set, and whenever UpdateText is called, for example after a language
 * change.
 */
using UnityEngine;
using TMPro;

public class LocalizedText : MonoBehaviour {

    [SerializeField]
    private string key;

    private TextMeshProUGUI tmpText;

    public string Key { set { key = value; GetTextfield(); UpdateText(); } }

    private void Start()
    {
        GetTextfield();
        UpdateText();
    }

    public void UpdateText()
    {
        string val = LocalizationManager.instance.GetLocalizedValue(key);
        // An empty result, such as for an unknown key, leaves the existing text untouched.
        if (!val.Equals(string.Empty))
        {
            if(tmpText == null)
            {
                GetTextfield();
            }
            
            tmpText.text = val;
        }
        
    }

    private void GetTextfield ()
    {
        if(!tmpText)
        {
            tmpText = GetComponent<TextMeshProUGUI>();
        }  
    }
}
