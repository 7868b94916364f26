/*
 * Gives each instance its own ColorPalette on Awake and, on request, tints the first child Image
 * with the colour that palette returns.
 */
using UnityEngine;

public class ColorPaletteImagePrefab : MonoBehaviour
{
    public ColorPalette colorPalette { get; private set; }

    private void Awake()
    {
       colorPalette = new ColorPalette();
    }

    public void thisColorChange()
    {
        GetComponentInChildren<UnityEngine.UI.Image>().color = colorPalette.ReturnColor();
    }
}
