/*
 * Draws a fading gaze trail. Each new point is joined to the previous one by a stretched UI image,
 * and each segment is filed in a dictionary under the half-second bucket of the timer when it was
 * made. FixedUpdate advances the timer from the first point on. Once the timer passes the
 * interval, it destroys the bucket made that long ago, so old segments vanish in half-second
 * steps. Turning the trace off destroys everything, and Start, a coroutine also rerun by
 * StateReset_Method, reloads options and clears old segments.
 */
using HeatMap;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Exe_Awake;

public class GazeLinkLine_Create : MonoBehaviour
{
    /// <summary>
    /// Width of one bucket in seconds, and also the setup delay in Start.
    /// </summary>
    private const float gazeLinkLineRejectTime = 0.5f;                              //初期化

    [SerializeField]
    private Transform gazeLinkLineCanvas_Transform;                                 //CreateされるCanvasオブジェクト
    [SerializeField]
    private GameObject gazeLinkLine_Obj;                                            //GazeLinkLineのオブジェクトを受け取る変数
    [SerializeField]
    private GameObject gazePointer_Obj;
    [SerializeField]
    private Toggle gazeTrace_Toggle;                                                //視線入力フラグ用トグル
    [SerializeField]
    private GameObject gazeTraceValueChangeCover_Obj;                               //トグルのクリック化防止用カバー

    [SerializeField]
    private CustomServer customServerScript;
    //------------複数回のGazeLink保持用--------------
    private Dictionary<float, List<GameObject>> gazeLinkLineObj_Dic;                //視線軌道オブジェクトの保持
    private List<List<GameObject>> gazeLinkLineObj_List_List;                       //視線軌道オブジェクトの保持
    /// <summary>
    /// Static, like the flag, colour and size, so these values are shared by all instances and
    /// outlive scene loads.
    /// </summary>
    private static float gazeLinkLineInterval = 3f;                                 //保持する軌道の長さ
    private float gazeLinkLineTimer;                                                //起動してからのタイマー
    private int loops;                                                              //次の軌道を何回持っていくかどうか
    private static bool gazeLinkLineFlag = false;                                   //オン・オフを判定する
    private static Color gazeLinkLineColor = new Color(1f, 0f, 0f);
    private static float gazeLinkLineSize = 5f;
    private GameObject g_obj;
    private IEnumerator traceCreateCoroutine;
    private Vector2 _oldGazePoint = new Vector2(-1f, -1f);
    private void Awake()
    {
        if (gazeTrace_Toggle != null)
        {
            gazeTrace_Toggle.isOn = OptionManager.GazeTrace_Flag;
            // isOn is set before the listener is added, so that first assignment does not trigger
            // it.
            gazeTrace_Toggle.onValueChanged.AddListener((bool isOn) =>
            {
                gazeLinkLineFlag = gazeTrace_Toggle.isOn;
            });
        }
    }
    // Start is called before the first frame update
    private IEnumerator Start()
    {
        if(gazeTraceValueChangeCover_Obj != null)
        {
            gazeTraceValueChangeCover_Obj.SetActive(true);
        }
        // Held off during the setup delay, so points arriving then are ignored.
        gazeLinkLineFlag = false;
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(gazeLinkLineRejectTime);
        gazeLinkLineInterval = OptionManager.GazeTrace_Time;
        gazeLinkLineFlag = OptionManager.GazeTrace_Flag;
        gazeLinkLine_Obj.GetComponent<Image>().color = OptionManager.GazeTrace_Color;
        gazeLinkLineSize = OptionManager.GazeTrace_Width;

        // Outside the scene with build index 1, a pointer object is kept but its sprite is hidden;
        // it is created only once and reused on later runs.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex != 1)
        {
            if(g_obj == null)
                g_obj = Instantiate(gazePointer_Obj);
            g_obj.GetComponent<SpriteRenderer>().enabled = false;
        }
        loops = -1;
        // The first run makes the dictionary; later runs, e.g. from StateReset_Method, destroy the
        // old segments and empty it.
        if (gazeLinkLineObj_Dic == null)
        {
            gazeLinkLineObj_Dic = new Dictionary<float, List<GameObject>>();
        }
        else
        {
            //シーン移行時にオブジェクトが消えてなかったら
            gazeLinkLineTimer = 0f;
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

        yield return new WaitForEndOfFrame();
        gazeLinkLineFlag = OptionManager.GazeTrace_Flag;
        // The cover stays up, blocking the toggle, when tracing ends up off.
        if (gazeTraceValueChangeCover_Obj != null && gazeLinkLineFlag == true)
        {
            gazeTraceValueChangeCover_Obj.SetActive(false);
        }
    }


    //視線軌道のオブジェクトを作成するのに必要な情報を取る(１行は必ず行う)
    //視線勝地が前の取った座標から移動しているかどうか(１行は必ず行う)
    public IEnumerator GazeLinkLineManager(Vector2 point)
    {
        if (gazeLinkLineFlag == false) yield break;
        // Bucket of the current timer, e.g. timer 1.2 s gives (int)(1.2 / 0.5) = 2.
        int bucket = (int)(gazeLinkLineTimer / gazeLinkLineRejectTime);
        //（初回向け）前のポイントが更新されていない場合
        if (_oldGazePoint.x == -1f)
        {
            // The first point only sets the start; no segment is drawn until a second point
            // arrives.
            _oldGazePoint = point;
        }
        else if (traceCreateCoroutine == null)
        {
            // While one segment is being made, further points are dropped rather than queued, and
            // the previous point stays as it was.
            traceCreateCoroutine = CreateGazeLinkLine(_oldGazePoint, point, bucket);
            yield return StartCoroutine(traceCreateCoroutine);
            _oldGazePoint = point;
            traceCreateCoroutine = null;
        }

    }

    public void StateReset_Method()
    {
        StartCoroutine(Start());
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
                // Bucket made one interval ago. With interval 3, reaching timer 4.0 gives (4.0 −
                // 3) / 0.5 = 2, so segments made between 1.0 and 1.5 s are destroyed, each after
                // 2.5 to 3 s.
                int bucket = (int)((gazeLinkLineTimer - gazeLinkLineInterval) / gazeLinkLineRejectTime);
                //仮想的な残り時間をキーにしている
                if (loops != bucket)
                {
                    loops = bucket;
                    // The int key is widened to float, matching the float keys added in
                    // CreateGazeLinkLine.
                    if (gazeLinkLineObj_Dic.ContainsKey(loops))
                    {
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
                // When turned off, every segment is destroyed and the state and dictionary reset.
                gazeLinkLineTimer = 0f;
                loops = -1;
                _oldGazePoint = new Vector2(-1f, -1f);
                foreach (KeyValuePair<float, List<GameObject>> kvp in gazeLinkLineObj_Dic)
                {
                    foreach (GameObject g in kvp.Value)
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
        // Example: old point (100, 100) and new point (40, 20) give a 100-long segment centred at
        // (70, 60), rotated atan2(80, 60) ≈ 53.13°.
        GameObject createObj = Instantiate(gazeLinkLine_Obj);
        createObj.name = time.ToString();
        createObj.transform.SetParent(gazeLinkLineCanvas_Transform, false);
        // First sibling, so it is drawn before, and therefore behind, the other children of the
        // canvas.
        createObj.transform.SetAsFirstSibling();
        createObj.GetComponent<RectTransform>().sizeDelta = new Vector2(distance,gazeLinkLineSize);
        createObj.transform.position = new Vector3(vec_1.x - distance_x / 2, vec_1.y - distance_y / 2, 0f);
        // 360 / (2π) converts the radian result of Atan2 to degrees.
        createObj.transform.localEulerAngles = new Vector3(0, 0, (Mathf.Atan2(distance_y, distance_x) * (360 / (2 * Mathf.PI))));
        if (!gazeLinkLineObj_Dic.ContainsKey(time))
        {
            // The list for a bucket is created on its first segment.
            gazeLinkLineObj_Dic.Add(time, new List<GameObject>());
        }
        gazeLinkLineObj_Dic[time].Add(createObj);
        

        yield return null;
    }
}
