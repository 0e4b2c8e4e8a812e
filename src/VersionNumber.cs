using UnityEngine;
using TMPro;

public class VersionNumber : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Needs a TextMeshProUGUI on the same object.
        GetComponent<TextMeshProUGUI>().text = Application.version;
    }
}
