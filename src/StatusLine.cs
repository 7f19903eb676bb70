using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class StatusLine : MonoBehaviour {

    public CanvasGroup canvasGroup;
    public bool isChangeColor;

    private float target;
    private bool isInitialized;

    void Initialize() {
        canvasGroup = GetComponent<CanvasGroup>();
        isInitialized = true;
    }
      
    /// <summary>
    /// With autohide, a two-second timer hides the message; each call stops the timer of the one
    /// before, so it cannot hide a later message early.
    /// </summary>
    public void Show(bool isAutohide, string text) {

        if (!isInitialized)
            Initialize();

        GetComponentInChildren<Text>().text = text;

        //	play alpha transition
        isChangeColor = true;

        this.canvasGroup.interactable = true;
        this.canvasGroup.blocksRaycasts = true;

        target = 1;

        StopAllCoroutines();
        if (isAutohide)
            StartCoroutine(AutoHide());
    }

    IEnumerator AutoHide() {
        yield return new WaitForSeconds(2);
        Hide();
    }

    public void Hide() {

        if (!isInitialized)
            Initialize();

        //	play alpha transition
        isChangeColor = true;

        this.canvasGroup.interactable = false;
        this.canvasGroup.blocksRaycasts = false;

        target = 0;
    }

    void Update() {
        if (isChangeColor) {
            // Eases toward target by 5 × deltaTime of the gap each frame: at 60 fps about 8% of
            // the gap closes per frame.
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, target, 5f * Time.deltaTime);
            // Lerp only approaches the target, so it snaps once within 0.05 to end the transition.
            if (Mathf.Abs(target - canvasGroup.alpha) < 0.05) {
                isChangeColor = false;
                canvasGroup.alpha = target;
            }
        }
    }
}
