/*
 * Every frame, places the target object at the mouse position, a fixed distance in front of the
 * main camera. It then passes that point, converted back to screen coordinates, to the trail
 * drawer found at Start.
 */
using UnityEngine;

public class GazePointObjControler : MonoBehaviour
{
    [SerializeField]
    private GameObject controlTarget_Obj;
    private GazeLinkLine_Create _GLLC;
    /// <summary>
    /// World-space distance from the camera at which the pointer is placed.
    /// </summary>
    private float pos_z = 10f;
    // Start is called before the first frame update
    private void Start()
    {
        _GLLC = FindObjectOfType<GazeLinkLine_Create>();
    }

    // Update is called once per frame
    private void Update()
    {
        //GazePointerをマウスポジションに固定する(GameViewが1440pxで固定されているときの処理)
        Vector3 position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, pos_z));
        controlTarget_Obj.transform.position = position;

        //視線軌跡の生成クラスにポイントを渡す
        Vector3 nowMousePosition = Camera.main.WorldToScreenPoint(position);
        StartCoroutine(_GLLC.GazeLinkLineManager(new Vector2(nowMousePosition.x, nowMousePosition.y)));
    }
}
