/// <summary>
/// Shapes that JsonUtility fills from a localization file: an items array of key/value pairs.
/// </summary>
[System.Serializable]
public class LocalizationData
{
    public LocalizationItem[] items;
}

[System.Serializable]
public class LocalizationItem
{
    public string key;
    public string value;
}
