/*
 * Fills this object's Text with the localized version label and Application.version.
 */
using UnityEngine;

public class Version : MonoBehaviour {

    void Start () {
        GetComponent<UnityEngine.UI.Text>().text = GameManager.instance.localizationManager.GetLocalizedValue("mm_version") + " " + Application.version;    
    }	
}
