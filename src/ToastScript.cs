/*
 * Shows a toast through one Animator: the one-argument Show fills the simple title, the
 * two-argument Show fills the detailed title and body, and each fires its own trigger.
 */
using UnityEngine;
using TMPro;

public class ToastScript : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    [Header("Simple Toast")]
    [SerializeField]
    private TextMeshProUGUI stTitle;

    [Header("Detailed Toast")]
    [SerializeField]
    private TextMeshProUGUI dtTitle;
    [SerializeField]
    private TextMeshProUGUI dtText;

    public void Show(string title)
    {
        stTitle.text = title;
        animator.SetTrigger("ShowSimple");
    }

    public void Show(string title, string text)
    {
        dtTitle.text = title;
        dtText.text = text;
        animator.SetTrigger("ShowDetailed");
    }
}
