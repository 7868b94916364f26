/*
 * Each frame this places the object under the mouse cursor, one unit beyond the camera's near clip
 * plane. Each up-arrow press makes its trail last 0.1 seconds longer.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrailRender : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        Vector3 curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, Camera.main.nearClipPlane + 1);
        this.gameObject.transform.position = Camera.main.ScreenToWorldPoint(curScreenPoint);

        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            this.gameObject.GetComponent<TrailRenderer>().time += 0.1f;
        }
    }
}
