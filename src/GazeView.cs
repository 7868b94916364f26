/*
 * Records gaze samples in static lists. On request it writes them to a CSV log, hands that file to
 * CSVFilePost, passes the samples to Calc_Class, and loads the _HM and _Line PNG files that share
 * the log's base name onto two canvases. Init must run first, since it allocates Eyepos_x and
 * Eyepos_y, stamps playDate and restarts the button blink. CreateHeatMap runs EyeLog, the upload,
 * the calculation and DelayMethod strictly in order through awaited coroutines. HeatMapReject
 * hides both canvases and frees their textures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using HeatMap_Calc;
using TMPro;

public class GazeView : MonoBehaviour
{

    [SerializeField]
    public GameObject hm_canvas;
    [SerializeField]
    public GameObject line_canvas;


    public static List<string> PlayData = new List<string>();

    string playTime;
    int see;

    bool debugBool;
    int heatmap_flag;
    public bool createPrimitive;
    public string playDate { get; private set; }
    private const string app_path = "/../YOUR_RECORD";
    string panelNum;

    public Camera camera;
    private Vector3[] positionArray;

    public static bool Reset_Data = false;


    //リスト追加
    public static List<float> GameTime = new List<float>();
    /// <summary>
    /// These hold screen-space gaze coordinates, and index i of Eyepos_x, Eyepos_y and GameTime
    /// describes one sample; the position lists stay null until Init runs.
    /// </summary>
    public static List<int> Eyepos_x;
    public static List<int> Eyepos_y;
    public static int count;


    float timer;
    string filename;
    string fileDate;
    int time;

    int countend;
    int countstop;

    public static int stagenum = 0;

    void Awake()
    {
        camera = GameObject.Find("Main Camera").GetComponent<Camera>();
    }

    public void Init()
    {
        Reset_Data = false;
        // The CSV, the heat map and the line image of one run all share this stamp, so calling
        // Init again starts a new set of files.
        playDate = DateTime.Now.ToString("yyyyMMdd_HHmmss");

        playTime = DateTime.Now.ToString("yyyyMMdd HH:mm");


        debugBool = false;

        hm_canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
        line_canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);

        heatmap_flag = 0;
        count = 0;

        timer = 0;

        countstop = 0;


        GameTime.Clear();
        Eyepos_x = new List<int>();
        Eyepos_y = new List<int>();
        _ti = 0;

        gazeBtnImage_Flag = true;
    }


    [SerializeField] private Image gazeBtn_Image;
    private Color on_color = new Color(1, 1, 1);
    private Color off_color = new Color(0.5f, 0.5f, 0.5f);
    bool gazeBtnImage_Flag;
    float _ti;

    void FixedUpdate()
    {
        //計測のボタンアニメーション
        if (gazeBtnImage_Flag)
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the colour flips on
            // the first step after one second has accumulated, and then _ti restarts from zero.
            _ti += Time.deltaTime;

            if (_ti > 1)
            {
                if (gazeBtn_Image.color == on_color)
                {
                    gazeBtn_Image.color = off_color;
                }
                else
                {
                    gazeBtn_Image.color = on_color;
                }

                _ti = 0;
            }
        }
    }
    

    public void HeatMapReject()
    {
        hm_canvas.SetActive(false);
        line_canvas.SetActive(false);

        // The loaded pictures are released with the sprites that show them.
        Destroy(hm_canvas.GetComponent<Image>().sprite?.texture);
        Destroy(line_canvas.GetComponent<Image>().sprite?.texture);
        hm_canvas.GetComponent<Image>().sprite = null;
        line_canvas.GetComponent<Image>().sprite = null;
    }

    int datacount;
    int[,] pos_calc;
    int[] resolution;

    ////ヒートマップ計算
    public void HeatMapCreating()
    {
        //計測中止
        {
            StartCoroutine(CreateHeatMap());

            gazeBtnImage_Flag = false;
            gazeBtn_Image.color = on_color;
        }
    }


    //ライン以外のデータをとる
    IEnumerator CreateHeatMap()
    {
        countend = count;

        countstop = 1;
        yield return null;

        Debug.Log("eyepos_c" + GazeView.Eyepos_x.Count.ToString());
        // datacount is fixed here, before EyeLog runs, and sizes pos_calc; resolution holds the
        // screen width and then the height, in pixels.
        datacount = Eyepos_x.Count;
        pos_calc = new int[datacount, 2];
        resolution = new int[2];

        resolution[0] = Screen.width;
        resolution[1] = Screen.height;

        yield return StartCoroutine(EyeLog());

        CSVFilePost.FilePost(Application.dataPath + "/../YOUR_RECORD\\" + csvFileName, csvFileName);

        for (int i = 0; i < datacount; i++)
        {
            pos_calc[i, 0] = Eyepos_x[i];
            pos_calc[i, 1] = Eyepos_y[i];
        }
        // DelayMethod must come after the calculation because it reads the _HM and _Line files
        // with the same base name from disk.
        yield return StartCoroutine(HeatMap_Calc_Method());
        yield return StartCoroutine(DelayMethod());
    }

    string csvFileName;

    //ログデータ書式
    IEnumerator EyeLog()
    {
        string appPath = Application.dataPath + app_path;
        if (!System.IO.Directory.Exists(appPath))
        {
            System.IO.Directory.CreateDirectory(appPath);
        }

        System.Text.Encoding enc = System.Text.Encoding.GetEncoding("UTF-8");
        csvFileName = "EyeMoT3D_Vision_" + playDate + ".csv";
        // The writer appends, so a second EyeLog call with the same playDate adds another block to
        // the same file.
        StreamWriter sw = new StreamWriter(appPath + "/EyeMoT3D_Vision_" + playDate + ".csv", true, enc);
        PlayData.Add(playDate);

        Debug.Log(count.ToString() + ":" + CustomServer.Object_Dictionary.Count.ToString());

        float distsum = 0;

        for (int i = 0; i < Eyepos_x.Count - 1; i++)
        {
            // Each step length is truncated to an int before summing: (0,0) to (3,4) adds 5, while
            // (0,0) to (1,1) adds 1, not 1.414.
            distsum += (int)Mathf.Sqrt(Mathf.Pow(Eyepos_x[i + 1] - Eyepos_x[i], 2) + Mathf.Pow(Eyepos_y[i + 1] - Eyepos_y[i], 2));

        }

        sw.WriteLine("#Date,TotalDistance,");
        sw.WriteLine(playTime + "," + distsum.ToString() + ",");

        sw.WriteLine("#");
        sw.WriteLine("");

        sw.WriteLine("#Screen_X(px),Screen_Y(px),GazeDataCount");
        // The written count is datacount - 1, which matches the rows below, since they stop before
        // the last sample.
        sw.WriteLine(Screen.width.ToString() + "," + Screen.height.ToString() + "," + (datacount - 1).ToString());

        sw.WriteLine("#GameTime,Gaze_X,Gaze_Y,");

        for (int i = 0; i < Eyepos_x.Count - 1; i++)
        {

            sw.Write(GameTime[i].ToString("f3"));
            sw.Write(",");

            sw.Write(Eyepos_x[i]);
            sw.Write(",");

            sw.Write(Eyepos_y[i]);
            sw.Write(",");

            sw.WriteLine("");
        }



        sw.Flush();
        sw.Close();



        yield return null;
    }


    IEnumerator HeatMap_Calc_Method()
    {
        Calc_Class C = new Calc_Class();


        // The three calls pass the same samples, the same resolution, 30 and the same base name;
        // only which boolean flag is true changes.
        C.Calc(pos_calc, resolution, datacount, 30, true, false, false, "EyeMoT3D_Vision_" + playDate, "");
        C.Calc(pos_calc, resolution, datacount, 30, false, true, false, "EyeMoT3D_Vision_" + playDate, "");
        C.Calc(pos_calc, resolution, datacount, 30, false, false, true, "EyeMoT3D_Vision_" + playDate, "");
        heatmap_flag = 1;

        yield return null;
    }

    IEnumerator DelayMethod()
    {
        // A missing PNG makes FileStream with FileMode.Open throw, so both files must exist before
        // this runs.
        Texture2D heat = ReadPng(Application.dataPath + "/../YOUR_RECORD/" + "EyeMoT3D_Vision_" + playDate + "_HM.png");
        Texture2D line = ReadPng(Application.dataPath + "/../YOUR_RECORD/" + "EyeMoT3D_Vision_" + playDate + "_Line.png");


        //テクスチの作成
        Sprite heatmap = Sprite.Create(heat, new Rect(0, 0, heat.width, heat.height), Vector2.zero);
        Sprite linemap = Sprite.Create(line, new Rect(0, 0, line.width, line.height), Vector2.zero);


        hm_canvas.SetActive(true);
        line_canvas.SetActive(true);
        hm_canvas.GetComponent<Image>().sprite = heatmap;
        line_canvas.GetComponent<Image>().sprite = linemap;
        yield return null;
    }

    public static Texture2D ReadPng(string path)
    {
        byte[] readBinary = ReadPngFile(path);

        // In the PNG layout, bytes 16 to 23 are the IHDR width and height as big-endian 4-byte
        // integers, so bytes 00 00 07 80 give 1920.
        int pos = 16; // 16バイトから開始

        int width = 0;
        for (int i = 0; i < 4; i++)
        {
            width = width * 256 + readBinary[pos++];
        }

        int height = 0;
        for (int i = 0; i < 4; i++)
        {
            height = height * 256 + readBinary[pos++];
        }

        // The width and height only size the first texture; LoadImage decodes the PNG and resizes
        // the texture to the image it reads.
        Texture2D texture = new Texture2D(width, height);
        texture.LoadImage(readBinary);

        return texture;
    }

    private static Byte[] ReadPngFile(string path)
    {
        FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
        BinaryReader bin = new BinaryReader(fileStream);
        byte[] values = bin.ReadBytes((int)bin.BaseStream.Length);

        bin.Close();

        return values;
    }
}
