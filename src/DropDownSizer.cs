/*
 * Resizes a template rect whose bottom-left corner lies below world y = 2. For example, a bottom
 * at -50 with a height of 300 gives a sizeDelta of (0, 250).
 */
using UnityEngine;

public class DropDownSizer : MonoBehaviour
{
    [SerializeField] private RectTransform templateRect;
    private Vector3[] corners = new Vector3[4];

	private void Start()
	{
        templateRect.GetWorldCorners(corners);
        if (corners[0].y < 2f)
        {
            float changeY = corners[0].y + templateRect.rect.height;
            templateRect.sizeDelta = new Vector2(0f, changeY);
        }
	}
}
