using UnityEngine;
using UnityEngine.UI;

public class DebugText : MonoBehaviour
{
    public static DebugText INSTANCE;

    Text text;

    private void Awake()
    {
        if (INSTANCE == null)
        {
            //If I am the first instance, make me the Singleton
            INSTANCE = this;
            // Survives scene loads; copies in later scenes find INSTANCE set and destroy
            // themselves.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            //If a Singleton already exists and you find
            //another reference in scene, destroy it!
            if (this != INSTANCE)
                Destroy(this.gameObject);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        text = this.GetComponent<Text>();
    }

    public void SetText(string message, bool append)
    {
        // Empty label is overwritten rather than appended, so text never opens with the separator.
        if (append && string.IsNullOrEmpty(text.text) == false)
        {
            text.text = text.text + " / " + message;
        }
        else
        {
            text.text = message;
        }
    }
}
