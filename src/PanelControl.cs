using UnityEngine;

/// <summary>
/// Base of every panel. Open and Close go through GameManager.SetPanelTree, which keeps the open
/// panels with the active one first; Activate and Deactivate only show and hide the panel object.
/// </summary>
public class PanelControl : MonoBehaviour
{
    public GameObject panel;

    protected GameManager gm;
    protected bool isInitialized;

    public virtual void Initialize()
    {
        gm = GameManager.instance;
        if (panel == null)
            panel = gameObject;
        isInitialized = true;
    }

    public void Open()
    {
        if (!isInitialized)
            Initialize();
        gm.SetPanelTree(true, this);
    }

    public void Close()
    {
        Deactivate();
        gm.SetPanelTree(false, this);
    }

    public virtual void Activate()
    {
        if (!isInitialized)
            Initialize();
        panel.SetActive(true);
    }

    public virtual void Deactivate()
    {
        if (!isInitialized)
            Initialize();
        panel.SetActive(false);
    }

    // Back closes the panel and returns to the one below it.
    public virtual void EscapePressed()
    {
        Close();
    }
}
