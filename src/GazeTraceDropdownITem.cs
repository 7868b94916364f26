/*
 * Colors the swatch of one dropdown row: a digit read from the row's own name picks one of eight
 * fixed colors, which is applied to the last Image found under the row.
 */
using UnityEngine;
using UnityEngine.UI;

public class GazeTraceDropdownITem : MonoBehaviour
{

    private static Color[] eight_colors = {
        new Color(0, 0, 0),
        new Color(1, 0, 0),
        new Color(1, 1, 0),
        new Color(1, 0, 1),
        new Color(0, 1, 0),
        new Color(0, 1, 1),
        new Color(0, 0, 1),
        new Color(1, 1, 1)
    };

    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("item name:" + this.gameObject.name.Split('m')[1].Substring(1, 1));
        // For a row named "Item 3: x", Split('m') gives " 3: x" and Substring(1, 1) gives "3"; a
        // digit of 8 or 9 has no color in the table.
        int colorIndex = int.Parse(this.gameObject.name.Split('m')[1].Substring(1, 1));
        var images = this.GetComponentsInChildren<Image>();
        Debug.Log("item image length: " + images.Length);

        images[images.Length - 1].color = eight_colors[colorIndex];
    }


}
