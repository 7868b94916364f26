/*
 * Makes an object draggable with the mouse and publishes its state through static fields. A press
 * records the grab offset and sets Follow_type from the object's name. Each drag frame moves the
 * object, copies its position to Image_position and sets Follow_on, and a release clears
 * Follow_on. The fields are static, so all instances share them and they hold whichever object was
 * pressed or dragged last.
 */
using UnityEngine;

public class Follow_operate : MonoBehaviour
{
    private Vector3 screenPoint;
    private Vector3 offset;

    public static Vector3 Image_position;

    public static bool Follow_on;

    public static int Follow_type;

    void Awake()
    {
        Follow_on = false;
    }

    void OnMouseDown()
    {
        screenPoint = Camera.main.WorldToScreenPoint(transform.position);
        // The world-space gap between object and cursor is kept so that the object keeps its place
        // under the cursor instead of jumping to it.
        offset = transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));

        string ObName = this.gameObject.name;

        // A name not listed leaves Follow_type unchanged from the previous press.
        switch(ObName)
        {
            case "Server Follow Image (1)":
                Follow_type = 0;
                break;
            case "Server Follow Image (2)":
                Follow_type = 1;
                break;
            case "Server_GradingCard_Follow_RawImage_1":
                Follow_type = 0;
                break;
            case "Server_GradingCard_Follow_RawImage_2":
                Follow_type = 1;
                break;
        }
    }

    void OnMouseDrag()
    {
        Vector3 curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
        Vector3 curPosition = Camera.main.ScreenToWorldPoint(curScreenPoint) + offset;
        transform.position = curPosition;

        Follow_on = true;
        Image_position = curPosition;
    }

    void OnMouseUp()
    {
        Follow_on = false;
    }
}
