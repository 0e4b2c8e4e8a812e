/*
 * Keeps one persistent instance that loads a language's key/value texts from a JSON file in
 * streaming assets and serves lookups by key. LoadLocalizedText saves the choice in PlayerPrefs
 * and fills a new dictionary, either directly from disk or through a web-request coroutine. It
 * then sets IsReady, which callers such as the options menu poll and reset themselves.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Collections;

public class LocalizationManager : MonoBehaviour {

    public static LocalizationManager instance;

    private Dictionary<string, string> localizedText;
    private int selectedLanguageIndex;
    private bool isReady;
    private string dataAsJson;
    /// <summary>
    /// Indexed by the language index passed to LoadLocalizedText; an index outside 0 to 3 throws.
    /// </summary>
    private string[] fileNameArray = new string[] { "localization_English.json", "localization_German.json", "localization_French.json", "localization_Spanish.json" };

    public bool IsReady { get { return isReady; } set { isReady = value; } }
    public int SelectedLanguage
    {
        get
        {
            return selectedLanguageIndex;
        }
    }


    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);
    }

    public void LoadLocalizedText(int languageIndex)
    {
        selectedLanguageIndex = languageIndex;
        PlayerPrefs.SetInt("selectedLanguage", languageIndex);
        PlayerPrefs.Save();

        // A fresh dictionary on every load, so keys from the previous language never linger.
        localizedText = new Dictionary<string, string>();
        string filePath = Path.Combine(Application.streamingAssetsPath, fileNameArray[languageIndex]);

        if (File.Exists(filePath))
        {
            dataAsJson = File.ReadAllText(filePath);
            GetValuesFromJson();
        }
        else if (filePath.Contains("://"))
        {
            StartCoroutine(GetValuesForAndroid(filePath));
        }
        else
        {
            // IsReady is still set so pollers stop waiting, and lookups then return empty strings.
            Debug.LogError("Cannot find file!");
            isReady = true;
        }
    }

    private IEnumerator GetValuesForAndroid(string filePath)
    {
        WWW reader = new WWW(filePath);
        yield return reader;
        if(string.IsNullOrEmpty(reader.error))
        {
            dataAsJson = reader.text;
            GetValuesFromJson();
        }     
        else
        {
            // As with a missing file, waiting callers go on without texts.
            isReady = true;
        }

    }

    private void GetValuesFromJson()
    {
        LocalizationData loadedData = JsonUtility.FromJson<LocalizationData>(dataAsJson);
        // Dictionary.Add throws on a repeated key, which would end the load before IsReady is set.
        for (int i = 0; i < loadedData.items.Length; i++)
        {
            localizedText.Add(loadedData.items[i].key, loadedData.items[i].value);
        }

        isReady = true;
    }

    public string GetLocalizedValue(string key)
    {
        string result = string.Empty;
        // A missing key yields an empty string, which LocalizedText treats as a signal to keep its
        // current text.
        if (localizedText.ContainsKey(key))
            result = localizedText[key];
        return result;
    }
}
