using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using System.Threading;

using UnityEngine;
using UnityEngine.Events;

using Debug = UnityEngine.Debug;

/// <summary>
/// Records desktop frames as numbered PNGs and the audio output as a 16-bit stereo WAV into
/// .\YOUR_RECORD\&lt;date&gt;\, then runs ffmpeg to merge them into .\YOUR_RECORD\&lt;date&gt;.mp4
/// and deletes the frame folder.
/// </summary>
public class AudioCreateAndMakeMovie : MonoBehaviour
{
    [DllImport("user32.dll")]
    private static extern IntPtr GetDC(IntPtr hwnd);                              // HDC GetDC( HWND hWnd)

    [DllImport("gdi32.dll")]
    private static extern int BitBlt(IntPtr hDestDC, int x, int y, int nWidth, int nHeight, IntPtr hSrcDC, int xSrc, int ySrc, int dwRop);    // BOOL BitBlt( HDC hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, HDC hdcSrc, int nXSrc, int nYSrc, DWORD dwRop)

    [DllImport("user32.dll")]
    private static extern IntPtr ReleaseDC(IntPtr hwnd, IntPtr hdc);                    // BOOL ReleaseDC( HWND hWnd, HDC hDC)

    [DllImport("user32.dll")]
    private static extern IntPtr GetWindowDC(IntPtr hwnd);      // HDC GetWindowDC( HWND hWnd)

    [DllImport("user32.dll")]
    private static extern IntPtr GetForegroundWindow();         // HWND GetForegroundWindow( void)

    [DllImport("user32.dll")]
    private static extern int GetWindowRect(IntPtr hwnd, ref RECT_1 lpRect);    // BOOL GetWindowRect( HWND hWnd, LPRECT lpRect)

    [StructLayout(LayoutKind.Sequential)]
    private struct RECT_1
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    private bool m_isRecording;
    private int m_outputRate = 44100;
    private readonly int m_headerSize = 44;
    private FileStream m_stream;
    /// <summary>
    /// Holds the first instance; later instances destroy themselves in Start so only one recorder
    /// survives scene loads.
    /// </summary>
    private static GameObject ALtoWav;

    private string date;
    private Vector2 res;
    private IEnumerator screenshot_corutine;

    private const float fps = 30;
    private int countphoto = 0;

    /// <summary>
    /// Raster operation code for a plain source copy in BitBlt.
    /// </summary>
    private const int SRCCOPY = 13369376;   // 0xCC0020
    private const int CAPTUREBLT = 1073741824;//0x40000000

    /// <summary>
    /// Static so a second StartManager call while recording is ignored; reset in Awake and once
    /// the movie has been made, not in EndManager.
    /// </summary>
    public static bool use_recording_flag = false;

    [SerializeField]
    private GameObject _canvas;

    // 以下演出変更用変数
    [SerializeField]
    private TMPro.TextMeshProUGUI recoading_tmp;



    [SerializeField]
    private TMPro.TextMeshProUGUI timeout_tmp;

    Color yellow = Color.yellow;
    Color white = Color.white;




    public static bool CreateRecord_Flag = false;


    private float calc_gametime;
    private bool Record;
   
    /// <summary>
    /// Count of audio blocks queued for writing; audio_async_end counts finished ones. The header
    /// is written only once they match.
    /// </summary>
    private int audio_async_num;
    private int audio_async_end;
    /// <summary>
    /// Held while a block is written and while recording starts or stops, so no block goes to a
    /// stream that is not open yet or no longer.
    /// </summary>
    private readonly object m_lock = new object();
    private int num;
    private int callback_num;

    private float[] wave = new float[1024];

    private Camera _camera;

    /// <summary>
    /// Returns tg unchanged: both format slots are filled with empty strings.
    /// </summary>
    static public class PNC
    {
        /// <summary>
        /// PathNameConverter(パス変換クラス)
        /// </summary>
        /// <param name="tg"></param>
        /// <returns></returns>
        static public string PathNameConverter(string tg)
        {
            return string.Format(@"{0}" + tg + "{1}", "", "");
        }
    }

    private void Awake()
    {
        use_recording_flag = false;
        CreateRecord_Flag = false;
        Record = false;
    }

    // Start is called before the first frame update
    void Start()
    {

        if (ALtoWav == null)
        {
            ALtoWav = this.gameObject;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
    /// <summary>
    /// Resets the counters and the game-time clock and starts the directory, audio and capture,
    /// only when no recording is active or being made into a movie.
    /// </summary>
    public void StartManager(string day_string, int res_x, int res_y)
    {
        if (use_recording_flag == false)
        {
            num = 0;
            countphoto = 0;
            calc_gametime = 0;
            callback_num = 0;
            Record = true;
            use_recording_flag = true;
            res.x = res_x;
            res.y = res_y;
            Debug.Log(res_x.ToString() + ":" + res_y.ToString());
            date = day_string;
            Debug.Log("date : " + date);
            // The folder must exist before the WAV file and frames are opened in it.
            imagePathCheck();
            RecAudio_Start();
            screenshot_corutine = StartScreenShot();
            StartCoroutine(screenshot_corutine);
        }
    }

    /// <summary>
    /// Stops the clock at once; the WAV is closed and the movie built later by coroutines started
    /// from RecAudio_Stop.
    /// </summary>
    public void EndManager()
    {
        Record = false;

        // Only a running recording is stopped; a stopped one has already closed its WAV.
        if (m_isRecording)
        {
            RecAudio_Stop();
        }
    }

    void FixedUpdate()
    {
        if (Record)
        {
            Count_Time();
        }
    }


    void Count_Time()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed step, so this sums fixed steps; the
        // total sets the movie frame rate.
        calc_gametime += Time.deltaTime;
    }


    void OnApplicationQuit()
    {
        if (m_isRecording)
            EndManager();

    }

    /// <summary>
    /// Does nothing if already recording, so an open stream is never replaced.
    /// </summary>
    public void RecAudio_Start()
    {
        // 録音を始める

        if (m_isRecording == false)
        {
            //file create

            string audio_path = @".\YOUR_RECORD\" + date + @"\recTest.wav";

            // Counters reset before m_isRecording is set, so OnAudioFilterRead cannot queue a
            // write that is then cleared.
            audio_async_num = 0;
            audio_async_end = 0;

            Debug.Log("rec started", this);
            // Under the lock, so no block is written before the new stream is open.
            lock (m_lock)
            {
                m_isRecording = true;

                startWriting(PNC.PathNameConverter(audio_path));
            }
        }
    }

    public void RecAudio_Stop()
    {
        // 録音を止める
        // Taken under the lock, so a block being written finishes first and no new one starts.
        lock (m_lock) m_isRecording = false;
        // waits() still holds off until every queued block has finished.
        StartCoroutine(waits());
        Debug.Log("rec stop", this);
    }


    /// <summary>
    /// Polls once per frame until all queued audio writes have finished, then writes the header and
    /// closes the file.
    /// </summary>
    private IEnumerator waits()
    {
        while (true)
        {
            if (audio_async_end >= audio_async_num)
            {
                writeHeader();
                break;
            }
            else
            {
                yield return new WaitForEndOfFrame();
                Debug.Log("Wait" + (audio_async_num - audio_async_end).ToString());
            }
        }
    }

    /// <summary>
    /// Called on the audio thread with interleaved samples for all channels; each block is written
    /// in turn, in the order it comes.
    /// </summary>
    void OnAudioFilterRead(float[] data, int channels)
    {
        // 録音中に呼び出すコードをここに記述する
        lock (m_lock)
        {
            if (!m_isRecording)
                return;
            convertAndWrite_async(data);
        }
    }

    /// <summary>
    /// Reserves 44 zero bytes for the RIFF header, which writeHeader fills in once the data length
    /// is known.
    /// </summary>
    void startWriting(string name)
    {
        // ファイルオープン、ヘッダの確保

        m_stream = new FileStream(name, FileMode.Create);
        byte emptyByte = new byte();

        for (int i = 0; i < m_headerSize; i++)
        {
            m_stream.WriteByte(emptyByte);
        }
    }

    /// <summary>
    /// Version of convertAndWrite_async that checks the stream first; the finally keeps the counters
    /// equal even when the stream cannot be written.
    /// </summary>
    void convertAndWrite(float[] dataSource)
    {
        // 浮動小数点を16ビット整数に変換しながら書き込み

        audio_async_num++;

        short[] intData = new short[dataSource.Length];
        //bytesData: 2 times of the dataSource's length, due to it only has half the resolution of the intData array
        //bytesデータ：データソースの長さの 2 倍。intデータ配列の解像度が半分だけであるため
        byte[] bytesData = new byte[dataSource.Length * 2];

        int rescaleFactor = 32767;  // to convert float to Int16.

        for (int i = 0; i < dataSource.Length; i++)
        {
            intData[i] = (short)(dataSource[i] * rescaleFactor);
            byte[] byteArr = new byte[2];
            byteArr = BitConverter.GetBytes(intData[i]);
            byteArr.CopyTo(bytesData, i * 2);
        }


        Debug.Log("m_stream.CanWrite:" + m_stream.CanWrite.ToString());
        try
        {
            if (m_stream.CanWrite == false)
            {
                Debug.Log("m_stream is Can not Writing");
                return;
            }

            m_stream.Write(bytesData, 0, bytesData.Length);

        }
        finally
        {
            audio_async_end++;
        }
    }

    /// <summary>
    /// Writes the block before it returns, so blocks never overlap and stay in order;
    /// audio_async_end shows when they are done.
    /// </summary>
    void convertAndWrite_async(float[] dataSource)
    {
        // 浮動小数点を16ビット整数に変換しながら書き込み

        audio_async_num++;

        short[] intData = new short[dataSource.Length];
        //bytesData: 2 times of the dataSource's length, due to it only has half the resolution of the intData array
        //bytesデータ：データソースの長さの 2 倍。intデータ配列の解像度が半分だけであるため
        byte[] bytesData = new byte[dataSource.Length * 2];

        int rescaleFactor = 32767;  // to convert float to Int16.

        for (int i = 0; i < dataSource.Length; i++)
        {
            // Scales -1..1 to -32767..32767, e.g. 0.5 becomes 16383. The cast is unchecked, so
            // samples beyond ±1 wrap instead of clipping.
            intData[i] = (short)(dataSource[i] * rescaleFactor);
            byte[] byteArr = new byte[2];
            byteArr = BitConverter.GetBytes(intData[i]);
            // BitConverter uses machine byte order, little-endian on Windows, which matches the
            // WAV sample layout.
            byteArr.CopyTo(bytesData, i * 2);
        }

        m_stream.Write(bytesData, 0, bytesData.Length);
        // Read by waits() on the main thread, so the count goes up atomically.
        Interlocked.Increment(ref audio_async_end);

    }

    /// <summary>
    /// Seeks back to the reserved 44 bytes, writes the PCM header, closes the stream, then starts
    /// building the movie.
    /// </summary>
    void writeHeader()
    {
        // ヘッダの書き込みと、ファイルのクローズ
        // RIFFヘッダを書き出す

        m_stream.Seek(0, SeekOrigin.Begin);

        Byte[] riff = System.Text.Encoding.UTF8.GetBytes("RIFF");
        m_stream.Write(riff, 0, 4);

        // RIFF size is the whole file minus the 8 bytes of "RIFF" and this field. Only the low 4
        // bytes of the long are written.
        Byte[] chunkSize = BitConverter.GetBytes(m_stream.Length - 8);
        m_stream.Write(chunkSize, 0, 4);

        Byte[] wave = System.Text.Encoding.UTF8.GetBytes("WAVE");
        m_stream.Write(wave, 0, 4);

        Byte[] fmt = System.Text.Encoding.UTF8.GetBytes("fmt ");
        m_stream.Write(fmt, 0, 4);

        Byte[] subChunk1 = BitConverter.GetBytes(16);
        m_stream.Write(subChunk1, 0, 4);

        // The header declares 2 channels of 16-bit PCM at 44100 Hz, so the data must be stereo at
        // that rate for it to play right.
        UInt16 two = 2;
        UInt16 one = 1;

        Byte[] audioFormat = BitConverter.GetBytes(one);
        m_stream.Write(audioFormat, 0, 2);

        Byte[] numChannels = BitConverter.GetBytes(two);
        m_stream.Write(numChannels, 0, 2);




        Byte[] sampleRate = BitConverter.GetBytes(m_outputRate);
        // Fixed little-endian bytes for 44100, replacing the value derived from m_outputRate.
        sampleRate = new byte[] { 0x44, 0xAC, 0x00, 0x00 };
        m_stream.Write(sampleRate, 0, 4);

        // 44100 × 2 channels × 2 bytes = 176400 bytes per second.
        Byte[] byteRate = BitConverter.GetBytes(m_outputRate * 2 * sizeof(short));
        m_stream.Write(byteRate, 0, 4);

        // Block align: 2 channels × 2 bytes = 4 bytes per sample frame.
        Byte[] blockAlign = BitConverter.GetBytes((ushort)(two * 2));
        m_stream.Write(blockAlign, 0, 2);

        Byte[] bitPerSample = BitConverter.GetBytes((ushort)16);
        m_stream.Write(bitPerSample, 0, 2);

        Byte[] dataString = System.Text.Encoding.UTF8.GetBytes("data");
        m_stream.Write(dataString, 0, 4);

        Byte[] subChunk2 = BitConverter.GetBytes(m_stream.Length - m_headerSize);
        m_stream.Write(subChunk2, 0, 4);



        m_stream.Flush();
        m_stream.Close();
        m_stream.Dispose();



        foreach (byte b in riff)
        {
            Debug.Log("RIFF : " + b.ToString());
        }
        foreach (byte b in chunkSize)
        {
            Debug.Log("chunksize : " + b.ToString());
        }
        foreach (byte b in wave)
        {
            Debug.Log("wave : " + b.ToString());
        }
        foreach (byte b in fmt)
        {
            Debug.Log("fmt : " + b.ToString());
        }
        foreach (byte b in subChunk1)
        {
            Debug.Log("subChunk1 : " + b.ToString());
        }
        foreach (byte b in audioFormat)
        {
            Debug.Log("audioFormat : " + b.ToString());
        }
        foreach (byte b in numChannels)
        {
            Debug.Log("numChannels : " + b.ToString());
        }
        foreach (byte b in sampleRate)
        {
            Debug.Log("sampleRate : " + b.ToString());
        }
        foreach (byte b in byteRate)
        {
            Debug.Log("byteRate : " + b.ToString());
        }
        foreach (byte b in blockAlign)
        {
            Debug.Log("blockAlign : " + b.ToString());
        }
        foreach (byte b in bitPerSample)
        {
            Debug.Log("bitPerSample : " + b.ToString());
        }
        foreach (byte b in dataString)
        {
            Debug.Log("dataString : " + b.ToString());
        }
        foreach (byte b in subChunk2)
        {
            Debug.Log("subChunk2 : " + b.ToString());
        }




        // Started only after the stream is closed, so ffmpeg reads a finished WAV.
        StartCoroutine(WaitCallback());


    }

    /// <summary>
    /// Starts one capture about every 1/30 s; captures run on the thread pool and may finish out of
    /// order.
    /// </summary>
    IEnumerator StartScreenShot()
    {
        _camera = Camera.main;

        float fps_wait = 1.0f / fps;

        string path = @".\YOUR_RECORD\" + date + @"\";
        while (true)
        {
            // The frame number is passed by value, so each capture keeps its own file name even
            // though num goes up right after.
            TestAscnc(num, path, CorutineCallback);
            Interlocked.Increment(ref num);



            yield return new WaitForSeconds(fps_wait);

        }
    }



    /// <summary>
    /// Captures the whole desktop on a worker thread, saves it as PNG and reports the frame number
    /// when the file exists, or when the capture failed.
    /// </summary>
    async void TestAscnc(int num, string path, UnityEngine.Events.UnityAction<int> callback)
    {
        path = path + num.ToString("00000") + ".png";

        try
        {
            await Task.Run(() =>
            {
                System.Drawing.Image img = CaptureDesktop();

                img.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                // Busy-waits on the worker thread until the saved file is visible.
                while (true)
                {

                    if (System.IO.File.Exists(path))
                    {
                        break;
                    }

                }
                img.Dispose();

                return;
            }).ConfigureAwait(false);
        }
        finally
        {
            // Every capture reports once, in whatever order they end, so the count reaches num.
            callback(num);
        }

    }

    /// <summary>
    /// Coroutine version of the capture that runs on the main thread and checks for the file once
    /// per frame.
    /// </summary>
    IEnumerator TakeScreenShot(int num, string path, UnityEngine.Events.UnityAction<int> callback)
    {


        path = path + num.ToString("00000") + ".png";
        var bmp = CaptureDesktop();
        bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);

        while (true)
        {

            if (System.IO.File.Exists(path))
            {
                break;
            }

            yield return null;

        }
        callback(num);

    }

    /// <summary>
    /// Renders _camera into a new RenderTexture and saves it as PNG. It must run on the main
    /// thread; the RenderTexture is not released here.
    /// </summary>
    void CaptureScreenShot_RenderTexture(string filePath)
    {


        // RenderTexture生成
        var renderTexture = new RenderTexture(_camera.pixelWidth, _camera.pixelHeight, 24);

        // 撮影用Cameraへ生成したRenderTextureを適用
        var currentTexture = _camera.targetTexture;
        _camera.targetTexture = renderTexture;

        // 対象Cameraを実行
        _camera.Render();

        // 後処理
        _camera.targetTexture = currentTexture;

        // ReadPixels reads from RenderTexture.active, so the new texture must be active first.
        RenderTexture.active = renderTexture;

        // 新しいTexture2Dを生成
        var texture2D = new Texture2D(_camera.pixelWidth, _camera.pixelHeight, TextureFormat.RGB24, false);
        // 作成したTexture2Dに、現在(RenderTexture.active)の画面全体の大きさで、
        // ピクセル情報を読み込み
        texture2D.ReadPixels(new Rect(0, 0, texture2D.width, texture2D.height), 0, 0);
        // テクスチャを適用
        texture2D.Apply();

        // PNGファイルに変換。
        var bytes = texture2D.EncodeToPNG();
        UnityEngine.Object.Destroy(texture2D);

        File.WriteAllBytes(filePath, bytes);
    }

    /// <summary>
    /// Copies the foreground window's pixels into a bitmap with BitBlt; the bitmap is not saved or
    /// returned.
    /// </summary>
    void CaptureScreenShot_CopyWindow(string filePath)
    {
        IntPtr foreWindow = GetForegroundWindow();
        IntPtr foreWindowDc = GetWindowDC(foreWindow);
        RECT_1 rc = new RECT_1();
        GetWindowRect(foreWindow, ref rc);
        var bitmap = new System.Drawing.Bitmap(rc.right - rc.left, rc.bottom - rc.top);
        var g = System.Drawing.Graphics.FromImage(bitmap);
        IntPtr destDc = g.GetHdc();
        BitBlt(destDc, 0, 0, bitmap.Width, bitmap.Height, foreWindowDc, 0, 0, SRCCOPY);
        g.ReleaseHdc(destDc);
        g.Dispose();

        ReleaseDC(foreWindow, foreWindowDc);
    }

    public static System.Drawing.Image CaptureDesktop()
    {

        return CaptureWindow(GetDesktopWindow());
    }

    public static System.Drawing.Bitmap CaptureActiveWindow()
    {

        return CaptureWindow(GetForegroundWindow());
    }

    /// <summary>
    /// Copies the screen region under the window's rectangle. Covered areas show whatever is on
    /// top, not the window itself.
    /// </summary>
    public static System.Drawing.Bitmap CaptureWindow(IntPtr handle)
    {
        var rect = new Rect_2();
        GetWindowRect(handle, ref rect);
        var bounds = new System.Drawing.Rectangle(rect.Left, rect.Top,
           rect.Right - rect.Left, rect.Bottom - rect.Top);
        var result = new System.Drawing.Bitmap(bounds.Width, bounds.Height);

        using (var gfx = System.Drawing.Graphics.FromImage(result))
        {

            gfx.CopyFromScreen(new System.Drawing.Point(bounds.Left, bounds.Top),
               System.Drawing.Point.Empty, bounds.Size);
        }

        return result;
    }

    [DllImport("user32.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public static extern IntPtr GetDesktopWindow();

    [StructLayout(LayoutKind.Sequential)]
    private struct Rect_2
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    [DllImport("user32.dll")]
    private static extern IntPtr GetWindowRect(IntPtr hWnd, ref Rect_2 rect);


    /// <summary>
    /// Counts the captures that have ended; they end on pool threads, so atomically.
    /// </summary>
    void CorutineCallback(int num)
    {
        Interlocked.Increment(ref callback_num);
    }

    /// <summary>
    /// Stops new captures, waits until every capture started has reported, then picks a thumbnail
    /// and runs ffmpeg.
    /// </summary>
    IEnumerator WaitCallback()
    {
        StopCoroutine(screenshot_corutine);

        while (true)
        {
            Debug.Log("collback_num:" + callback_num.ToString() + " num:" + num.ToString());
            // num is the count of captures started.
            if (callback_num == num)
            {
                yield return CountScreenShotData();
                FFmpeg_Converter();
                break;
            }
            else
            {
                yield return null;
            }
        }

    }

    /// <summary>
    /// Counts every file in the session folder, PNGs and the WAV. The minus one drops the WAV,
    /// giving the frame count.
    /// </summary>
    IEnumerator CountScreenShotData()
    {

        DirectoryInfo delete_directory = new DirectoryInfo(@".\YOUR_RECORD\" + date);
        countphoto = 0;

        foreach (FileInfo file in delete_directory.EnumerateFiles())
        {
            countphoto++;
        }
        countphoto--;
        // The middle frame is copied out as <date>.png, e.g. 301 frames gives 00150.png.
        CopyOneScreenShot(countphoto/2);
        yield return null;
    }


    /// <summary>
    /// Creates the root folder and then the per-session folder. Directory.CreateDirectory would
    /// also create the parent on its own.
    /// </summary>
    void imagePathCheck()
    {
        string path = @".\YOUR_RECORD\";

        if (Directory.Exists(path))
        {
            Debug.Log("The path exists");
        }
        else
        {
            Directory.CreateDirectory(path);
            Debug.Log("CreateFolder: " + path);
        }

        path = @"./YOUR_RECORD/" + date + @"/";

        if (Directory.Exists(path))
        {
            Debug.Log("The path exists");
        }
        else
        {
            Directory.CreateDirectory(path);
            Debug.Log("CreateFolder: " + path);
        }
        return;


    }

    private void ProcessErrorDataReceived(System.Object sender, DataReceivedEventArgs e)
    {
        print("process_ErrorDataReceived");
    }


    private void ProcessOutputDataReceived(System.Object sender, DataReceivedEventArgs e)
    {
        print("ProcessOutputDataReceived");

    }
    private void ProcessExited(System.Object sender, System.EventArgs e)
    {
        ((Process)sender).Dispose();

        print("ProcessExited");
        Debug.Log("ProcessEnd");
    }
    /// <summary>
    /// Runs ffmpeg on a worker thread and shows the timeout countdown. Both deletes remove the
    /// frame folder whether or not encoding succeeded.
    /// </summary>
    public async void FFmpeg_Converter()
    {



        string delete_dir = @".\YOUR_RECORD\" + date;   // DeleteFolder


        string path = @".\YOUR_RECORD\" + date + @"\";
        Debug.Log("path" + path);

        string ffmpegExePath = Application.streamingAssetsPath + @"\ffmpeg\ffmpeg.exe";

        Debug.Log("Converter");
        Debug.Log("Count_framerate" + countphoto.ToString());
        Debug.Log("calc_gametime " + calc_gametime.ToString());
        // Frame rate equals frames over the seconds played, e.g. 300 frames over 10.9 s gives
        // 27.52 fps, so the movie lasts as long as the sound.
        float gametime = calc_gametime;
        float f = countphoto / gametime;
        Debug.Log(gametime);

        string force = " -y";
        string loglevel = " -v error";
        string framerate = " -framerate " + f.ToString("F2");
        string format = " -f mp4";
        // Reading starts at 00001.png, so frame 00000 is left out of the movie.
        string startnum = " -start_number 1";
        string inputpath = " -i \"" + path + "%05d.png\"";
        string wave = " -i \"" + PNC.PathNameConverter(path + @"recTest.wav") + "\"";
        string codec = " -vcodec libx264";
        string ar = " -ar 44100";
        string pixfmt = " -pix_fmt yuv420p";
        string rate = " -r " + f.ToString("F2");
        string mergename = " \"" + PNC.PathNameConverter(@".\YOUR_RECORD\" + date + @".mp4") + "\"";
        string scale = " -s " + res.x.ToString() + @"x" + res.y.ToString();
        string option = " -threads 0"
            + force + loglevel + framerate + startnum + inputpath + wave
            + format + codec + ar + rate + scale + pixfmt +
            " -vsync 1 -preset veryfast -crf 35" + mergename;
        System.IO.Directory.GetCurrentDirectory();


        //timer
        _canvas.SetActive(true);//TimerView
        CreateRecord_Flag = true;

        // 180000 ms, also shown to the player as a 180 s countdown.
        int timeout_value = 180000;
        IEnumerator cor = TimeOutCount(timeout_value / 1000);
        StartCoroutine(cor);

        await Task.Run(() =>
        {

            using (Process ffmpeg = new Process())
            using (var ctoken = new CancellationTokenSource())
            {
                ffmpeg.EnableRaisingEvents = true;
                ffmpeg.StartInfo = new ProcessStartInfo()
                {
                    FileName = PNC.PathNameConverter(ffmpegExePath),
                    Arguments = option
                };
                ffmpeg.StartInfo.CreateNoWindow = true;
                ffmpeg.StartInfo.UseShellExecute = false;

                ffmpeg.StartInfo.RedirectStandardError = true;
                ffmpeg.StartInfo.RedirectStandardInput = true;
                ffmpeg.StartInfo.RedirectStandardOutput = true;

                ffmpeg.ErrorDataReceived += ErroerDataRecived_2;
                ffmpeg.OutputDataReceived += DataRecived_2;

                // The Exited handler releases the wait below. If ffmpeg never exits, WaitOne
                // blocks the worker thread with no limit.
                ffmpeg.Exited += (o, e) =>
                {
                    print("P_end");
                    ctoken.Cancel();
                };
                ffmpeg.Start();
                ffmpeg.BeginErrorReadLine();
                ffmpeg.BeginOutputReadLine();

                // WaitForExit then flushes the redirected output after Exited has fired.
                ctoken.Token.WaitHandle.WaitOne();
                //wait　TIME

                ffmpeg.WaitForExit(timeout_value);

                Debug.Log(delete_dir);
                //delete binary file
                try
                {
                    System.IO.Directory.Delete(delete_dir, true);

                }
                catch (System.Exception e)
                {
                    Debug.Log(e);
                }



            }


        });

        // Back on the captured context after the await, so UI objects can be changed here.
        StopCoroutine(cor);
        _canvas.SetActive(false);//TimerView
        CreateRecord_Flag = false;
        use_recording_flag = false;

        if (Directory.Exists(delete_dir))
        {

            //delete binary file
            try
            {
                System.IO.Directory.Delete(delete_dir, true);
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
            }

        }
    }



    /// <summary>
    /// Shows the seconds left and fades the recording label from white to yellow each second, using
    /// time % 1 along the curves.
    /// </summary>
    IEnumerator TimeOutCount(float timeout)
    {
        AnimationCurve ani_r = new AnimationCurve(
            new Keyframe(0f, white.r),
            new Keyframe(1f, yellow.r)
        );

        AnimationCurve ani_g = new AnimationCurve(
            new Keyframe(0f, white.g),
            new Keyframe(1f, yellow.g)
        );
        AnimationCurve ani_b = new AnimationCurve(
             new Keyframe(0f, white.b),
             new Keyframe(1f, yellow.b)
         );

        float time = 0;

        while (true)
        {
            time += Time.deltaTime;
            timeout_tmp.text = "Timeout Countdown: " + (timeout - time).ToString("F0");

            recoading_tmp.color = new Color(ani_r.Evaluate(time % 1), ani_g.Evaluate(time % 1), ani_b.Evaluate(time % 1));

            if (time >= timeout)
            {
                break;
            }

            yield return null;
        }




    }






    /// <summary>
    /// Copies frame number num to .\YOUR_RECORD\&lt;date&gt;.png and overwrites any older copy.
    /// </summary>
    public void CopyOneScreenShot(int num)
    {
        string targetname = @".\YOUR_RECORD\" + date + @"\" + (num).ToString("00000") + ".png";

        string changename = @".\YOUR_RECORD\" + date + ".png";

        System.IO.File.Copy(PNC.PathNameConverter(targetname), PNC.PathNameConverter(changename), true);
    }


    /// <summary>
    /// sw is never assigned in this class, so ffmpeg output is dropped unless something else sets
    /// it.
    /// </summary>
    private static void ErroerDataRecived_2(object o, DataReceivedEventArgs e)
    {
        if (sw != null)
        {
            sw.WriteLine(e.Data);
        }
    }
    private static void DataRecived_2(object o, DataReceivedEventArgs e)
    {
        if (sw != null)
        {
            sw.WriteLine(e.Data);
        }
    }

    private static StreamWriter sw;
}
