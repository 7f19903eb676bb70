/*
 * Eases a CanvasGroup's alpha toward a target each frame: Show and Hide only set the target and
 * the input flags, running Initialize first if it has not run, and Update moves the alpha until it
 * snaps. Hide leaves the object active at alpha 0.
 */
using UnityEngine;

/// <summary>
/// A message over the board that fades in on Show and out on Hide through its CanvasGroup.
/// </summary>
public class MessageControl : MyMonoBehaviour
{
    public CanvasGroup canvasGroup;
    public bool isChangeColor;

    protected bool isInitialized;
    private float target;

    public virtual void Initialize()
    {
        SetGameManagerLink();
        canvasGroup = GetComponent<CanvasGroup>();
        isInitialized = true;
    }

    public virtual void Show()
    {
        if (!isInitialized) { Initialize(); }
        gameObject.SetActive(true);
        isChangeColor = true;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        target = 1;
    }

    public virtual void Hide()
    {
        if (!isInitialized) { Initialize(); }
        isChangeColor = true;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        target = 0;
    }

    void Update()
    {
        if (isChangeColor)
        {
            // Each frame closes 5·deltaTime of the gap, about 8% at 60 fps; within 0.05 it snaps
            // to the target and stops.
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, target, 5f * Time.deltaTime);
            if (Mathf.Abs(target - canvasGroup.alpha) < 0.05f)
            {
                isChangeColor = false;
                canvasGroup.alpha = target;
            }
        }
    }
}
