/*
 * Holds one colour as three integer channels and converts it either to a Unity Color scaled to 0–1
 * or to a Vector3 of the raw values, which is used to drive sliders.
 */
using UnityEngine;


//色の構造体
public class ColorPalette
{
    public int red { get; private set; }
    public int green { get; private set; }
    public int blue { get; private set; }

    public ColorPalette()
    {
        red = 0;
        green = 0;
        blue = 0;
    }
    public ColorPalette(int r, int g, int b)
    {
        red = r;
        green = g;
        blue = b;
    }
    /// <summary>
    /// 赤を変更する
    /// </summary>
    /// <param name="r">0~255の範囲</param>
    public void ChangeColor_Red(int r)
    {
        red = r;
    }
    public void ChangeColor_Green(int g)
    {
        green = g;
    }
    public void ChangeColor_Blue(int b)
    {
        blue = b;
    }
    public void ChangeColor_All(int r, int g, int b)
    {
        red = r;
        green = g;
        blue = b;
    }
    public Color ReturnColor()
    {
        // Each channel is divided by 255, so (255, 128, 0) gives (1, 0.502, 0) with alpha 1;
        // values outside 0–255 are not clamped here.
        return new Color((float)red / 255, (float)green / 255, (float)blue / 255);
    }
    public Vector3 ReturnValue()
    {
        return new Vector3(red, green, blue);
    }
}
