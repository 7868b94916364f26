/*
 * Collects time-stamped 2D points for each integer key through the static SetImageMovePlotValue,
 * then draws them as connected segments and writes them to a CSV. Turning the toggle on, or
 * pressing J, starts DrawImageMovePlotDatasManagement. That routine destroys earlier segments,
 * then outlines each key's image in the key's palette colour and draws the key's segments. It then
 * writes the CSV and posts it. drawplot_flag stays raised for the whole pass, so points that
 * arrive meanwhile are dropped. Start must run before any point is added, because it creates both
 * dictionaries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;
using System.Text;
using System.Linq;
using System;

public class ImageTraceManager : MonoBehaviour
{
  const string app_path = @".\YOUR_RECORD";
  private class PlotData{
    public PlotData(float time, float x, float y)
    {
      this.time = time;
      this.x = x;
      this.y = y;
    }
    public float time { get; private set; }
    public float x { get; private set; }
    public float y {get; private set;}
    public Vector2 Plot()
    {
      return new Vector2(x, y);
    }
  }

  [SerializeField]
  private GameObject imageTraceLinkLine_Obj;
  [SerializeField]
  private Transform imageTraceLinkLineCanvas_Transform;
  [SerializeField]
  private IntractionManager _IM;
  [SerializeField]
  private Toggle imageTrace_Toggle;
  static private float imageLinkLineSize = 7.5f;
  static private Color imageLinkLineColor = new Color(1.0f, 0.6f, 0.0f, 1.0f);

  /// <summary>
  /// Keys index this array directly for both outlines and segment colour, so every key must lie in
  /// 0 to 10.
  /// </summary>
  static private Color[] linkLineColorArray = {
    new Color(1.0f, 1.0f, 0.0f),
    new Color(0.5f, 0.5f, 0.0f),
    new Color(0.0f, 1.0f, 0.0f),
    new Color(0.0f, 0.5f, 0.0f),
    new Color(0.0f, 1.0f, 1.0f),
    new Color(0.0f, 0.5f, 0.5f),
    new Color(0.0f, 0.0f, 1.0f),
    new Color(0.0f, 0.0f, 0.5f),
    new Color(0.5f, 0.0f, 0.0f),
    new Color(1.0f, 0.0f, 1.0f),
    new Color(0.5f, 0.0f, 0.5f)
  };

  //リストの時刻を表すための変数
  static private float nowTime = 0.0f;

  /// <summary>
  /// Each key holds its points in arrival order, and segments join neighbouring points in this
  /// order.
  /// </summary>
  static private Dictionary<int, List<PlotData>> imageMovePlotDatas_Dic;
  /// <summary>
  /// The segments made for each key are kept here so that a later pass, or switching the toggle
  /// off, can destroy them.
  /// </summary>
  static private Dictionary<int, List<GameObject>> traceObj_Dic;
  static private bool drawplot_flag = false; //追加 3:53　12/10
  private string csvFileName;

  private void Start()
  {
    imageMovePlotDatas_Dic = new Dictionary<int, List<PlotData>>();
    traceObj_Dic = new Dictionary<int, List<GameObject>>();
    nowTime = 0.0f;

    if (imageTrace_Toggle != null) {

      // isOn is set before the listener is attached, so this reset triggers neither a draw nor a
      // cleanup.
      imageTrace_Toggle.isOn = false;

      imageTrace_Toggle.onValueChanged.AddListener(
        (bool a) => {
          if (imageTrace_Toggle.isOn) StartCoroutine(DrawImageMovePlotDatasManagement());
          else {
            int Key_Num = imageMovePlotDatas_Dic.Keys.Count;
            List<int> im_list = imageMovePlotDatas_Dic.Keys.ToList();
            for (int i = 0; i < Key_Num; i++)
            {
              _IM.Server_IntractionImage_Object[im_list[i]].GetComponent<Image_operate>().OutLineChange(false, linkLineColorArray[im_list[i]]);
            }
            foreach (KeyValuePair<int, List<GameObject>> to_List in traceObj_Dic)
            {
              foreach(GameObject go in to_List.Value)
              {
                Destroy(go);
              }
            }
          }
        }
      );
    }
  }

  private void Update()
  {
    // nowTime counts seconds since Start and stamps each new point.
    nowTime += Time.deltaTime;

    if (Input.GetKeyDown(KeyCode.J))
    {
      StartCoroutine(DrawImageMovePlotDatasManagement());
    }
  }

  private IEnumerator DrawImageMovePlotDatasManagement()
  {
    drawplot_flag = true;
    foreach (KeyValuePair<int, List<GameObject>> to_List in traceObj_Dic)
    {
      foreach (GameObject go in to_List.Value)
      {
        Destroy(go);
      }
    }
    // Destroy takes effect at the end of the frame, so waiting here lets the old segments go
    // before new ones are made.
    yield return new WaitForEndOfFrame();
    int Key_Num = imageMovePlotDatas_Dic.Keys.Count;
    List<int> im_list = imageMovePlotDatas_Dic.Keys.ToList();
    for(int i = 0; i < Key_Num; i++)
    {
      _IM.Server_IntractionImage_Object[im_list[i]].GetComponent<Image_operate>().OutLineChange(true,linkLineColorArray[im_list[i]]);
      // The template's colour is set before each key's segments are instantiated, so every copy
      // takes on that key's colour.
      imageTraceLinkLine_Obj.GetComponent<Image>().color = linkLineColorArray[im_list[i]];
      yield return StartCoroutine(DrawImageMovePlotData(im_list[i]));
    }
    yield return StartCoroutine(WriteCSVFile());
    CSVFilePost.FilePost(@".\YOUR_RECORD\" + csvFileName, csvFileName);
    // Keeping the flag raised for one more frame also drops points that arrive in the frame right
    // after the upload.
    yield return new WaitForEndOfFrame(); //修正 3:53 12/10 追加
    drawplot_flag = false; //修正 3:53 12/10 追加
  }
  private IEnumerator DrawImageMovePlotData(int num)
  {
    int len = imageMovePlotDatas_Dic[num].Count;
    // n points give n - 1 segments, so a key with one point draws nothing.
    for (int i = 1; i < len; i++)
    {
      yield return StartCoroutine(CreateGazeLinkLine(imageMovePlotDatas_Dic[num][i - 1].Plot(), imageMovePlotDatas_Dic[num][i].Plot(),num));
    }
    yield return new WaitForEndOfFrame();
  }

  private IEnumerator CreateGazeLinkLine(Vector2 vec_1, Vector2 vec_2, int num)
  {
    float vec_x = vec_1.x - vec_2.x;
    float vec_y = vec_1.y - vec_2.y;
    // For example, vec_1 (0,0) and vec_2 (100,0) give vec (-100,0), length 100, centre (50,0) and
    // angle Atan2(0,-100) = 180 degrees; either way the bar spans both points.
    float vec_length = Mathf.Sqrt(Mathf.Pow(vec_x, 2) + Mathf.Pow(vec_y, 2));
    // パネル表面Quadを生成
    GameObject tmp_Obj = Instantiate(imageTraceLinkLine_Obj);
    //線がタスクバーで隠れず，他の画像に隠れる（現状ビデオ画像）
    tmp_Obj.transform.SetParent(imageTraceLinkLineCanvas_Transform, false);
    tmp_Obj.transform.SetAsFirstSibling();
    tmp_Obj.GetComponent<RectTransform>().sizeDelta = new Vector2(vec_length, imageLinkLineSize);
    tmp_Obj.transform.position = new Vector3(vec_1.x + -vec_x / 2, vec_1.y + -vec_y / 2, 0);
    tmp_Obj.transform.localEulerAngles = new Vector3(0, 0, Mathf.Atan2(vec_y, vec_x) * 360 / (Mathf.PI * 2));
    if (!traceObj_Dic.ContainsKey(num))
    {
      traceObj_Dic.Add(num, new List<GameObject>());
    }
    traceObj_Dic[num].Add(tmp_Obj);

    yield return null;
  }

  private IEnumerator WriteCSVFile()
  {
    if (!Directory.Exists(app_path))
    {
      Directory.CreateDirectory(app_path);
    }
    string playDate = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
    // The name changes only once per second and the writer appends, so two writes within the same
    // second go into one file.
    csvFileName = "ImageTrace_"+playDate+ ".csv";
    using (StreamWriter sw = new StreamWriter(@".\YOUR_RECORD\" + csvFileName, true, System.Text.Encoding.GetEncoding("UTF-8")))
    {
      // max_len is the point count of the longest key and sets the number of data rows.
      int max_len = 0;
      List<int> PlotDataKeys = imageMovePlotDatas_Dic.Keys.ToList();
      for (int i = 0; i < PlotDataKeys.Count; i++)
      {
        sw.Write("time[s]," + PlotDataKeys[i].ToString() + "[X]," + PlotDataKeys[i].ToString() + "[Y],");
        if (imageMovePlotDatas_Dic[PlotDataKeys[i]].Count > max_len)
        {
          max_len = imageMovePlotDatas_Dic[PlotDataKeys[i]].Count;
          Debug.Log("write[" + i + "] " + max_len);
        }
      }
      sw.Write("\n");

      for (int j = 0; j < max_len; j++)
      {
        for (int i = 0; i < PlotDataKeys.Count; i++)
        {
          if (j < imageMovePlotDatas_Dic[PlotDataKeys[i]].Count)
          {
            Debug.Log("write[" + i + "] " + j + "::" + imageMovePlotDatas_Dic[PlotDataKeys[i]].Count);
            sw.Write(imageMovePlotDatas_Dic[PlotDataKeys[i]][j].time + "," + imageMovePlotDatas_Dic[PlotDataKeys[i]][j].x + "," + imageMovePlotDatas_Dic[PlotDataKeys[i]][j].y + ",");
          }
          else
          {
            // Shorter lists are padded with empty cells: if key 0 has 3 points and key 2 has 1,
            // rows 2 and 3 hold ",,," for key 2.
            sw.Write(",,,");
          }
        }
        sw.Write("\n");
      }
    }
    yield return null;
    Debug.Log("ImageTrace CSV Write Complete");
  }

  public static void SetImageMovePlotValue(int num, float x, float y)
  {
    // Points are ignored while a pass runs, which keeps the lists unchanged while they are
    // iterated and written.
    if (drawplot_flag == false) {
    if (!imageMovePlotDatas_Dic.ContainsKey(num))
    {
      imageMovePlotDatas_Dic.Add(num, new List<PlotData>());
    }
    imageMovePlotDatas_Dic[num].Add(new PlotData(nowTime, x, y));
      }
  }
}
