/*
 * Starts an external tracker executable once per run and talks to it over its redirected standard
 * input and output. A single instance persists across scenes and handles this. Output lines arrive
 * on a background thread in OutputHandler, which sorts them into three paths. Control words log or
 * pull the game window forward. Tracker data lines are posted to the main thread and split into
 * eye, head and screen-gaze records. Any other line goes to the server client or the stand-alone
 * handler. The gaze button and the X key toggle X_Push and send mouse_on or mouse_off, and
 * OnApplicationQuit shuts the process down.
 */
using BayatGames.SaveGameFree;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

/// <summary>
/// hoge.exeのプロセスを開始して、入出力を行うクラス
/// プロセスの終了より先にターミナルが終了すると、WaitForExitで永久ループします。
/// ゲーム終了時に呼び出すと、maxをこえると噛みます
/// C#はプロセスの起動がWindows前提＆出力がエンコード不可なので、できたexeのプロパティを開いて
/// 互換性タブの「管理者権限でこのプログラムを実行する」だけ(だけでいいの？)チェックを入れて
/// それをつくってから実行する必要があります。
/// </summary>

[RequireComponent(typeof(Button))]
public class Exe_Awake : MonoBehaviour
{
    /// <summary>
    /// Signature of the EnumThreadWindows callback; returning true lets the enumeration continue to
    /// the next window.
    /// </summary>
    protected delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);

    private const char blockSepChar = '#';                  //１ブロックの終わり
    private const char wordSepChar = '@';                   //１ブロック中の単語ごと
    /// <summary>
    /// Static, so the on/off state survives scene loads and SerchEyeMoTButtonImage can restore the
    /// button colour from it in each new scene.
    /// </summary>
    public static bool X_Push;                              //視線入力操作のフラグ変数
    /// <summary>
    /// Compared with each trimmed output line in OutputHandler.
    /// </summary>
    private const string MOUSE_ON = "0";                    //視線入力文字列初期化クラス
    private const string MOUSE_OFF = "1";                   //視線入力文字列初期化クラス
    /// <summary>
    /// Last trimmed output line, written on the process output thread; any value needed after the
    /// handler returns is copied to a local first.
    /// </summary>
    private string s;
    //--------データクラスプロパティ---------
    public static Process cmdprocess { get; private set; }
    private GameObject cautionCanvas;
    //------カーソル--------
    public Texture2D CursorImage;
    private Vector2 hotspot;
    //--------------------------------------
    private static GameObject exe_awake;
    private static bool process_flag;
    private Image eye_image;
    private Button eye_button;
    /// <summary>
    /// Captured in Awake, which Unity runs on the main thread; the output handler uses it to post
    /// work that needs Unity APIs.
    /// </summary>
    private System.Threading.SynchronizationContext main_thread;
    private CustomClient _customClient;

    /// <summary>
    /// Filled by TobiiDataManage and replaced with empty lists by Init_TobiiDataManage on every
    /// scene change.
    /// </summary>
    private List<EyePosData> eyePosDataList;
    private List<HeadPosData> headPosDataList;
    private List<HeadRotData> headRotDataList;
    private List<EyeToScreen> eyeToScreenList;

    //ウィンドウを中央に持ってくる
    [DllImport("user32.dll")]
    static extern bool EnumThreadWindows(int dwThreadId, EnumThreadDelegate lpfn, IntPtr lParam);
    [DllImport("Kernel32.dll")]
    static extern int GetCurrentThreadId();
    /// <summary>
    /// First window of the Unity main thread, found once in Awake and brought to the foreground
    /// when the tracker reports "1" or "StartUp".
    /// </summary>
    private static IntPtr unityWindowHandle = IntPtr.Zero;
    [DllImport("user32.dll")]
    static extern bool SetForegroundWindow(IntPtr hWnd);
    [DllImport("user32.dll", SetLastError = true)]
    public static extern IntPtr SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int Y, int cx, int cy, int wFlags);
    [DllImport("user32.dll")]
    public static extern bool SetWindowText(IntPtr hwnd, string lpString);
    /// <summary>
    /// Runs after every scene change because the instance is kept alive. It rebinds to the new
    /// scene's tagged button, drops samples collected so far and picks up that scene's
    /// CustomClient; when there is none, forwarding in OutputHandler is skipped.
    /// </summary>
    private void ChangedActiveScene(Scene current, Scene next)
    {
        Debug.Log("Scenes: " + (current.name ?? "Replaced") + ", " + next.name);
        // The button is looked up again in each scene, and given the click listener once.
        SerchEyeMoTButtonImage();
        Init_TobiiDataManage();
        try
        {
            _customClient = FindObjectOfType<CustomClient>();
        }catch(Exception e)
        {
            Debug.Log(e);
        }
    }
    private void SerchEyeMoTButtonImage()
    {
        // This local hides the static field of the same name, which is left untouched. The scene
        // needs an object tagged exe_awake carrying both Image and Button, or the GetComponent
        // calls fail.
        GameObject exe_awake = GameObject.FindWithTag("exe_awake");
        eye_image = exe_awake.GetComponent<Image>();
        eye_button = exe_awake.GetComponent<Button>();
        // Removed first, so a button kept across scenes does not gather one listener per scene.
        eye_button.onClick.RemoveListener(ClickedGazeBtn);
        eye_button.onClick.AddListener(ClickedGazeBtn);
        // White while gaze control is on and dim grey while off, the same colours ClickedGazeBtn
        // sets.
        if (X_Push)
            eye_image.color = new Color(1f, 1f, 1f, 1f);
        else
            eye_image.color = new Color(0.3f, 0.3f, 0.3f, 1f);
    }
    // Awakeはゲームオブジェクト作成時などに呼び出される
    void Awake()
    {
        //ThreadIDを指定してハンドル取得の動作確認時に使用
        GetUnityWindowHandle();
        //カーソルの色を指定
        hotspot = new Vector2(64, 64);
        // ForceSoftware draws the cursor in software; the hotspot (64, 64) is the texture pixel
        // that acts as the click point.
        UnityEngine.Cursor.SetCursor(CursorImage, hotspot, CursorMode.ForceSoftware);
        //eyemotMouseを動かすexeファイルを起動
        if (exe_awake == null)
        {
            // Both the static object reference and the flag must be unset; on any later load the
            // duplicate object is destroyed.
            if (!process_flag)
            {
                main_thread = System.Threading.SynchronizationContext.Current;
                Process_Start();
                process_flag = true;
                exe_awake = this.gameObject;
                DontDestroyOnLoad(this.gameObject);
                // Subscribed only by the first instance, which is the one kept across loads.
                SceneManager.activeSceneChanged += ChangedActiveScene;
                
                
            }
            else
                Destroy(this.gameObject);
        }
        else
            Destroy(this.gameObject);

    }
    //視線入力システムの立ち上げ
    private void Process_Start()
    {
        //再度目を開いてもOffにするため
        DontDestroyOnLoad(this.gameObject);
        // The process is created at most once per run. A repeated call reuses it and only resends
        // mouse_off.
        if (cmdprocess == null)
        {
            cmdprocess = new Process();
            // Process に EyeMoTMouse を起動するよう設定する
            cmdprocess.StartInfo.FileName = Application.dataPath + @"\..\EyeMoTMouse\EyeMoTMouse.exe";
            cmdprocess.StartInfo.Arguments = "30";
            // 別ウインドウで実行するかどうか
            cmdprocess.EnableRaisingEvents = true;
            // Redirecting the standard streams requires UseShellExecute to be false.
            cmdprocess.StartInfo.UseShellExecute = false;
            cmdprocess.StartInfo.WindowStyle = ProcessWindowStyle.Minimized; // EyeMoTMouse.exe をどのような見た目で実行するか
                     
                                                                          //設定反映
            cmdprocess.StartInfo.RedirectStandardOutput = true;
            cmdprocess.StartInfo.RedirectStandardInput = true;

            //起動したEyeMoTから受け取ったメッセージを表示するためのプロセス作成
            cmdprocess.OutputDataReceived += OutputHandler;

            // Process 起動
            cmdprocess.Start();
            // Starts asynchronous line reading; each line raises OutputDataReceived on a pool
            // thread and is handled by OutputHandler.
            cmdprocess.BeginOutputReadLine();
        }
        // Gaze control starts off, both in the tracker and in X_Push.
        cmdprocess.StandardInput.WriteLine("mouse_off");
        X_Push = false;
    }

    void Update()
    {
        // Pressing X does the same as clicking the button, including the toggle in ClickedGazeBtn;
        // eye_button is assigned in SerchEyeMoTButtonImage.
        if(X_Push == false&&Input.GetKeyDown (KeyCode.X))
        {
            eye_button.onClick.Invoke();
            Debug.Log("X_Push");
        }
        else if(X_Push == true&&Input.GetKeyDown(KeyCode.X))
        {
            eye_button.onClick.Invoke();
            Debug.Log("X_Push");
        }
    }

    //EyeMott.exeから送られてきた文字列をログに表示する
    private void OutputHandler(object sender, DataReceivedEventArgs args)
    {
        // Data 属性が空のときに出力すると、
        // こちらも空行になるので、
        // 空でないときだけ出力する
        if (!string.IsNullOrEmpty(args.Data))
        {
            // Trim removes surrounding whitespace such as a trailing carriage return, so "1\r"
            // still matches MOUSE_OFF.
            s = args.Data.Trim();
            switch(s)
            {
                case MOUSE_ON:
                    Debug.Log("Yes!");
                    return;
                case MOUSE_OFF:
                    Debug.Log("No!"); 
                    SetUnityWindowHandle();
                    return;
                case "StartUp":
                    // The tracker has started: it is told to keep mouse control off, and the game
                    // window is pulled back to the front.
                    cmdprocess.StandardInput.WriteLine("mouse_off");
                    SetUnityWindowHandle();
                    return;
                default:
                    // Tracker data lines are parsed locally, on the main thread where Screen and
                    // the gaze plot can be used, and never forwarded to the server.
                    if(s.Contains("EyeMoTMouse"))
                    {
                        // Copied because the field s can be overwritten by the next output line
                        // before the posted callback runs.
                        string data = s;
                        main_thread.Post(_ => TobiiDataSepManage(data), null);
                        Debug.Log("DataHere::" + s);
                        return;
                    }
                    // Any other line leaves the switch and is forwarded below.
                    break;

            }
            // Everything that is not a control word or tracker data is forwarded to the server, or in
            // stand-alone mode handed to StandAloneManagement on the main thread.
            if (StandAloneManagement.StandAloneFlagment)
            {
                // Copied for the same reason as data above.
                string line = s;
                main_thread.Post(_ => StandAloneManagement.StandAloneDataRecieved(line), null);
            }
            else if (_customClient != null)
            {
                // Sent directly from the output thread, without posting to the main thread.
                _customClient.CustomSendMessageToServer_Method(s);
            }
        }
    }
    //アプリケーションの終了前に呼ばれる
    private void OnApplicationQuit()
    {
        // Asks the tracker to exit and waits at most 1500 ms, killing it if it is still running.
        // Clearing the static afterwards lets a later Process_Start create a fresh process.
        cmdprocess.StandardInput.WriteLine("exit");
        cmdprocess.WaitForExit(1500);
        if (!cmdprocess.HasExited)
            cmdprocess.Kill();
        cmdprocess.Dispose();
        cmdprocess = null;
    }

    
    //----------視線入力システムとのデータの受渡しに関する処理----------------
    public void ClickedGazeBtn()
    {
        // Toggles between on and off and keeps the button colour in step with X_Push.
        if (X_Push == false)
        {
            eye_image.color = new Color(1f, 1f, 1f, 1f);
            // In stand-alone mode turning on sends nothing to the tracker, while turning off still
            // sends mouse_off.
            if(!StandAloneManagement.StandAloneFlagment)
                cmdprocess.StandardInput.WriteLine("mouse_on");
            X_Push = true;
        }
        else if (X_Push == true)
        {
            eye_image.color = new Color(0.3f, 0.3f, 0.3f, 1f);
            cmdprocess.StandardInput.WriteLine("mouse_off");
            X_Push = false;
        }

    }

    /// <summary>
    /// Only writes the request; any reply comes back as an output line through OutputHandler like
    /// every other line.
    /// </summary>
    public void getEyePosZ()
    {
        cmdprocess.StandardInput.WriteLine("PosZ");
    }

    /// <summary>
    /// Called on each scene change, discarding samples from the previous scene.
    /// </summary>
    private void Init_TobiiDataManage()
    {
        eyePosDataList = new List<EyePosData>();
        headPosDataList = new List<HeadPosData>();
        headRotDataList = new List<HeadRotData>();
        eyeToScreenList = new List<EyeToScreen>();
    }

    /// <summary>
    /// Splits a data line into blocks at '#'; for example "a@HeadPos@…#a@HeadRot@…#" gives two
    /// blocks and a trailing empty string. Single-character pieces are skipped. An empty piece
    /// reaches TobiiDataManage, where reading str[1] throws and the catch drops it.
    /// </summary>
    private void TobiiDataSepManage(string msg)
    {
        string[] str = msg.Split(blockSepChar);
        for (int i = 0; i < str.Length; i++)
        {
            if (str[i].Length == 1) continue;
            TobiiDataManage(str[i]);
        }
    }

    /// <summary>
    /// Within a block, word 0 is whatever precedes the first '@' and word 1 names the record kind.
    /// Unknown kinds are ignored. A block with too few words or an unparsable number throws, and
    /// the catch drops it without a trace.
    /// </summary>
    private void TobiiDataManage(string msg)
    {
        try
        {
            string[] str = msg.Split(wordSepChar);
            switch (str[1])
            {
                case "EyePos":
                    // Word order in the message is timestamp, left validity, left x y z, right
                    // validity, right x y z, which is why str[7] is passed as the right validity.
                    EyePosData eyePosData = new EyePosData(str[2], str[3], str[7], str[4], str[5], str[6], str[8], str[9], str[10]);
                    eyePosDataList.Add(eyePosData);
                    break;

                case "HeadPos":
                    // Words are timestamp, validity, then x, y and z of the head position.
                    HeadPosData headPosData = new HeadPosData(str[2], str[3], str[4], str[5], str[6]);
                    headPosDataList.Add(headPosData);
                    break;

                case "HeadRot":
                    // Words are timestamp, three per-axis validities, then the rotations about x,
                    // y and z.
                    HeadRotData headRotData = new HeadRotData(str[2], str[3], str[4], str[5], str[6], str[7], str[8]);
                    headRotDataList.Add(headRotData);
                    break;
                case "EyeToScreen":
                    // Words 2 and 3 are the screen x and y; no timestamp is passed.
                    EyeToScreen eyeToScreen = new EyeToScreen("", str[2], str[3]);
                    eyeToScreenList.Add(eyeToScreen);
                    // This already runs on the main thread via Post, and the point is only handed
                    // on while gaze control is on.
                    if(X_Push)
                        StandAloneManagement.StandAlone_GazePoint(eyeToScreen.eyeX, eyeToScreen.eyeY);
                    break;
            }
        }
        catch (System.Exception)
        {
        }
    }
    /// <summary>
    /// One eye sample: validity flags are kept as raw strings, and coordinates are parsed with
    /// float.Parse under the current culture.
    /// </summary>
    private class EyePosData
    {
        public string timeStamp { get; private set; }
        public string eyeValidityLeft { get; private set; }
        public string eyeValidityRight { get; private set; }
        public float leftEyePosX { get; private set; }
        public float leftEyePosY { get; private set; }
        public float leftEyePosZ { get; private set; }
        public float rightEyePosX { get; private set; }
        public float rightEyePosY { get; private set; }
        public float rightEyePosZ { get; private set; }
        public EyePosData(string timeStamp, string lv, string rv, string lx, string ly, string lz, string rx, string ry, string rz)
        {
            this.timeStamp = timeStamp;
            eyeValidityLeft = lv;
            eyeValidityRight = rv;
            leftEyePosX = float.Parse(lx);
            leftEyePosY = float.Parse(ly);
            leftEyePosZ = float.Parse(lz);
            rightEyePosX = float.Parse(rx);
            rightEyePosY = float.Parse(ry);
            rightEyePosZ = float.Parse(rz);

        }
    }

    private class HeadPosData
    {
        public string timeStamp { get; private set; }
        public string headValidity { get; private set; }
        public float headPosX { get; private set; }
        public float headPosY { get; private set; }
        public float headPosZ { get; private set; }
        public HeadPosData(string timeStamp, string hv, string x, string y, string z)
        {
            this.timeStamp = timeStamp;
            headValidity = hv;
            headPosX = float.Parse(x);
            headPosY = float.Parse(y);
            headPosZ = float.Parse(z);
        }
    }

    private class HeadRotData
    {
        public string timeStamp { get; private set; }
        public string headValidityX { get; private set; }
        public string headValidityY { get; private set; }
        public string headValidityZ { get; private set; }
        public float headRotX { get; private set; }
        public float headRotY { get; private set; }
        public float headRotZ { get; private set; }
        public HeadRotData(string timeStamp, string hvx, string hvy, string hvz, string x, string y, string z)
        {
            this.timeStamp = timeStamp;
            headValidityX = hvx;
            headValidityY = hvy;
            headValidityZ = hvz;
            headRotX = float.Parse(x);
            headRotY = float.Parse(y);
            headRotZ = float.Parse(z);
        }
    }

    private class EyeToScreen
    {
        public string smoothingTimeStamp { get; private set; }
        public float eyeX { get; private set; }
        public float eyeY { get; private set; }
        public EyeToScreen(string smoothingTimeStamp, string x, string y)
        {
            this.smoothingTimeStamp = smoothingTimeStamp;
            // Truncated toward zero, for example "250.9" becomes 250.
            eyeX = (int)float.Parse(x);
            // Flips the vertical axis against the current screen height; with Screen.height 1080,
            // "100.7" gives 1080 − 100 = 980.
            eyeY = (Screen.height - (int)float.Parse(y));

        }
    }

    //SCreen.widthやScreen.heightは、使ってるモニタとは一致しない
    private static IntPtr GetWindowHandle()
    {
        // Enumerates the windows of the calling thread and keeps the first one; the callback keeps
        // returning true, but later windows are ignored. The result is IntPtr.Zero when the thread
        // has no window. Awake calls it on the main thread, so it returns the game's window.
        var returnHwnd = IntPtr.Zero;
        EnumThreadWindows(GetCurrentThreadId(), (hWnd, lParam) =>
        {
            if (returnHwnd == IntPtr.Zero)
            {
                returnHwnd = hWnd;
            }
            return true;
        }, IntPtr.Zero);

        return returnHwnd;
    } 
    private void GetUnityWindowHandle()
    {
        unityWindowHandle = GetWindowHandle();
    }
    private void SetUnityWindowHandle()
    {
        // Called from OutputHandler, so it runs on the process output thread.
        SetForegroundWindow(unityWindowHandle);
    }
}
