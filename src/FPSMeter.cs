/*
 * Shows the frame rate in a child Text about ten times a second, counting frames over unscaled
 * time, and persists across scene loads; 6 frames in 0.104 s shows 57.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSMeter : MonoBehaviour
{
    private Text fpsText = default;
    private float frameCount = 0.0f;
    private float time = 0.0f;
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
    void Start()
    {
        fpsText = GetComponentInChildren<Text>();
    }
    void Update()
    {
        ++frameCount;
        time += Time.unscaledDeltaTime;
        if(time > 0.1f)
        {
            fpsText.text = ((int)(frameCount / time)).ToString();
            time = 0.0f;
            frameCount = 0.0f;
        }
    }
}
