/*
 * Opens the serialized link through Unity; an empty link does nothing.
 */
using UnityEngine;

public class LinkButton : MonoBehaviour {

    [SerializeField]
    private string link;


    public void OpenLink()
    {
        if (!string.IsNullOrEmpty(link))
        {
            Application.OpenURL(link);
        }
    }
}
