/*
 * Records which client-side object the cursor is over as an index in the static MouseOver_flag,
 * and records in Over whether it is over one at all. Fixed names map to 0 to 9, and the
 * grading-card names reuse 0 to 3. Entering an object writes "9" through VibemanState. Leaving
 * clears Over but keeps the last index.
 */
using UnityEngine;

public class Mouse_Over_Time : MonoBehaviour
{
    public static int MouseOver_flag;

    public static bool Over;
    void Awake()
    {
        MouseOver_flag = 0;
        Over = false;
    }

    void OnMouseOver()
    {
        string ObName = this.gameObject.name;
        // A name matching no case keeps the index from the previous hover.
        switch (ObName)
        {
            case "Client Card (1)":
                MouseOver_flag = 0;
                break;
            case "Client Card (2)":
                MouseOver_flag = 1;
                break;
            case "Client Follow Image (1)":
                MouseOver_flag = 2;
                break;
            case "Client Follow Image (2)":
                MouseOver_flag = 3;
                break;
            case "Client CharaImage (1)":
                MouseOver_flag = 4;
                break;
            case "Client CharaImage (2)":
                MouseOver_flag = 5;
                break;
            case "Client CharaImage (3)":
                MouseOver_flag = 6;
                break;
            case "Client CharaImage (4)":
                MouseOver_flag = 7;
                break;
            case "Client CharaImage (5)":
                MouseOver_flag = 8;
                break;
            case "Client CharaImage (6)":
                MouseOver_flag = 9;
                break;
            case "Client_GradingCard_RawImage_1":
                MouseOver_flag = 0;
                break;
            case "Client_GradingCard_RawImage_2":
                MouseOver_flag = 1;
                break;
            case "Client_GradingCard_Follow_RawImage_1":
                MouseOver_flag = 2;
                break;
            case "Client_GradingCard_Follow_RawImage_2":
                MouseOver_flag = 3;
                break;
        }

        if(ObName.Contains("ClientImageObject"))
        {
            // This overrides any switch result and uses the number after the first underscore plus
            // 4. For example, "ClientImageObject_2" gives 6. A part that is not an integer throws
            // FormatException.
            MouseOver_flag = int.Parse(ObName.Split('_')[1]) + 4;
        }

        // Over is set again on every frame the cursor stays on the object, not only on entry.
        Over = true;

    }

    private void OnMouseEnter()
    {
        VibemanState.Write_Messeage("9");
    }

    private void OnMouseExit()
    {
        Over = false;
    }

    public void Change_flag(int mouseOverIndex)
    {
        MouseOver_flag = mouseOverIndex;
    }
}
