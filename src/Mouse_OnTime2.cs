/*
 * Adds each frame's duration to the static Mouse_Time2 for as long as the last Change_flag call
 * passed true. Awake resets both statics, which all instances share.
 */
using UnityEngine;

public class Mouse_OnTime2 : MonoBehaviour
{
    public static float Mouse_Time2;

    private static bool MouseOver_flag;
    void Awake()
    {
        Mouse_Time2 = 0;
        MouseOver_flag = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (MouseOver_flag)
        {
            OnMouseOver();
        }
    }

    void OnMouseOver()
    {
        Mouse_Time2 += Time.deltaTime;
    }

    public void Change_flag(bool mouseOver)
    {
        MouseOver_flag = mouseOver;
    }
}
