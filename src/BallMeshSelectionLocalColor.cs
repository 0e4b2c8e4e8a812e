/*
 * Sets the colour of this object's UI Image, fetching the Image on first call.
 */
using UnityEngine;
using UI = UnityEngine.UI;


public class BallMeshSelectionLocalColor : MonoBehaviour {
    UI.Image image;

    public void SetColor(Color color) {
        if (image == null) {
            image = GetComponent<UI.Image>();
        }
        image.color = color;
    }
}
