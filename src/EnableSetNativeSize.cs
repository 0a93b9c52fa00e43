/*
 * Resizes the image to its sprite's native size a tenth of a second after each enable.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class EnableSetNativeSize : MonoBehaviour 
{
    Image image;
	void Awake () {
        image = GetComponent<Image>();
	}

    void OnEnable()
    {
        Invoke("LateSet", 0.1f);
    }

    void LateSet()
    {
        image.SetNativeSize();
    }
}
