/*
 * Draws a fading gaze trail from the points it receives. Each pair of successive points becomes a
 * rotated UI image segment, filed under the half-second bucket of the timer at creation, and
 * FixedUpdate destroys buckets once they are an interval old. The width is fixed at 5, and the
 * trace is switched on in Start. Every call starts a new segment, with no check for one already in
 * progress. The flag is per instance. Turning the toggle off destroys every segment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GazeLinkLine_CreateA : MonoBehaviour
{
    private const float gazeLinkLineRejectTime = 0.5f;                              //初期化

    [SerializeField]
    private GameObject gazeLinkLine_Canvas;                                   //CreateされるCanvasオブジェクト
    [SerializeField]
    private GameObject gazeLinkLine_Obj;                                            //GazeLinkLineのオブジェクトを受け取る変数
    [SerializeField]
    private GameObject gazePointer_Obj;
    [SerializeField]
    private CustomServer customServerScript;
    [SerializeField]
    private Toggle gazeTrace_Toggle;
    //------------複数回のGazeLink保持用--------------
    private Dictionary<float, List<GameObject>> gazeLinkLineObj_Dic;                //視線軌道オブジェクトの保持
    private List<List<GameObject>> gazeLinkLineObj_List_List;                       //視線軌道オブジェクトの保持
    private float gazeLinkLineInterval = 2f;                                        //保持する軌道の長さ
    private float gazeLinkLineTimer;                                                //起動してからのタイマー
    private int loops;                                                              //次の軌道を何回持っていくかどうか
    private bool gazeLinkLineFlag;                                                  //オン・オフを判定する
    private Vector2 _oldGazePoint = new Vector2(-1f, -1f);

    // Start is called before the first frame update
    void Start()
    {
        loops = -1;
        gazeLinkLineObj_Dic = new Dictionary<float, List<GameObject>>();
        // Replaces the default of 2 seconds with the option value.
        gazeLinkLineInterval = OptionManager.GazeTraceTime;
        gazeLinkLineFlag = true;
        // Set before the listener is added, so this assignment raises no callback.
        gazeTrace_Toggle.isOn = true;
        gazeTrace_Toggle.onValueChanged.AddListener((bool isOn) =>
        {
            gazeLinkLineFlag = gazeTrace_Toggle.isOn;
        });

    }

    //視線軌道のオブジェクトを作成するのに必要な情報を取る(１行は必ず行う)
    //視線勝地が前の取った座標から移動しているかどうか(１行は必ず行う)
    public IEnumerator GazeLinkLineManager(Vector2 point)
    {
        if (gazeLinkLineFlag == false) yield break;
        // With the timer at 0.7 s the bucket is (int)(0.7 / 0.5) = 1.
        int bucket = (int)(gazeLinkLineTimer / gazeLinkLineRejectTime);
        //（初回向け）前のポイントが更新されていない場合
        if (_oldGazePoint.x == -1f)
        {
            // The first point only becomes the start of the trail; nothing is drawn for it.
            _oldGazePoint = point;
        }
        else
        {
            yield return StartCoroutine(CreateGazeLinkLine(_oldGazePoint, point, bucket));
            _oldGazePoint = point;
        }

    }

    private void FixedUpdate()
    {
        if (gazeLinkLineFlag == true)
        {
            // The timer does not run until the first point has arrived.
            if (_oldGazePoint.x == -1f) return;
            gazeLinkLineTimer += Time.deltaTime;
            if (gazeLinkLineTimer >= gazeLinkLineInterval)
            {
                // With interval 2, reaching timer 2.5 gives bucket 1, so segments made between 0.5
                // and 1.0 s are destroyed, after 1.5 to 2 s each.
                int bucket = (int)((gazeLinkLineTimer - gazeLinkLineInterval) / gazeLinkLineRejectTime);
                //仮想的な残り時間をキーにしている
                if (loops != bucket)
                {
                    Debug.Log("loops:" + bucket);
                    loops = bucket;
                    // The int bucket is widened to float to match the dictionary keys.
                    if (gazeLinkLineObj_Dic.ContainsKey(loops))
                    {
                        Debug.Log("Destroy!");
                        foreach (GameObject g in gazeLinkLineObj_Dic[loops])
                        {
                            Destroy(g);
                        }
                        gazeLinkLineObj_Dic.Remove(loops);
                    }
                }
            }
        }
        else
        {
            //オフになったらそれまでの視線軌道オブジェクトを破棄する
            if (_oldGazePoint.x != -1f)
            {
                // Resetting the old point to −1 also stops the timer until tracing resumes and a
                // new first point arrives.
                gazeLinkLineTimer = 0f;
                loops = -1;
                _oldGazePoint = new Vector2(-1f, -1f);
                foreach (KeyValuePair<float, List<GameObject>> kvp in gazeLinkLineObj_Dic)
                {
                    foreach(GameObject g in kvp.Value)
                    {
                        Destroy(g);
                    }
                }
                gazeLinkLineObj_Dic.Clear();
            }
        }


    }

    private IEnumerator CreateGazeLinkLine(Vector2 vec_1, Vector2 vec_2, int time)
    {
        //2点間の距離を求める
        float distance_x = vec_1.x - vec_2.x;
        float distance_y = vec_1.y - vec_2.y;
        float distance = Mathf.Sqrt(Mathf.Pow(distance_x, 2) + Mathf.Pow(distance_y, 2));
        GameObject createObj = Instantiate(gazeLinkLine_Obj);
        createObj.name = time.ToString();
        createObj.transform.SetParent(gazeLinkLine_Canvas.transform, false);
        createObj.transform.SetAsFirstSibling();
        createObj.GetComponent<RectTransform>().sizeDelta = new Vector2(distance, 5);
        createObj.transform.position = new Vector3(vec_1.x - distance_x / 2, vec_1.y - distance_y / 2, 0f);
        // 360 / (2π) converts radians to degrees; a segment from (0, 0) to (10, 10) gets 45°.
        createObj.transform.localEulerAngles = new Vector3(0, 0, (Mathf.Atan2(distance_y, distance_x) * (360 / (2 * Mathf.PI))));

        if (!gazeLinkLineObj_Dic.ContainsKey(time))
        {
            gazeLinkLineObj_Dic.Add(time, new List<GameObject>());
        }
        gazeLinkLineObj_Dic[time].Add(createObj);


        yield return null;
    }
}
