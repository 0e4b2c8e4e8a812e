/*
 * Loads the saved sensitivity (default 5) into the slider and shows it one higher as a label. On
 * each change it saves the value and passes it to LevelManager when one exists.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SensitivitySlider : MonoBehaviour
{
	private Slider sensitivitySlider;
	private TextMeshProUGUI tmpText;
	private float sensitivity;

	private void Start()
	{
		sensitivitySlider = gameObject.GetComponent<Slider>();
		tmpText = sensitivitySlider.GetComponentInChildren<TextMeshProUGUI>();

		sensitivity = PlayerPrefs.GetFloat("Sensitivity", 5);
		sensitivitySlider.value = sensitivity;
		// The label is offset by one, so a stored 0 shows as 1 and the default 5 as 6.
		tmpText.text = ((int)sensitivitySlider.value + 1).ToString();

		if (LevelManager.INSTANCE)
		{
			LevelManager.INSTANCE.Sensitivity = sensitivity;
		}
	}
	public void SensitivityChange(float value)
	{
		tmpText.text = (value + 1).ToString();
		PlayerPrefs.SetFloat("Sensitivity", value);
		PlayerPrefs.Save();

		if (LevelManager.INSTANCE)
		{
			LevelManager.INSTANCE.Sensitivity = value;
		}
	}
}
