/*
 * Finds which serial port has a vibration device, keeps that port open in VibemanState.vibe_port
 * and shows the device's channel count and the port list. A scan starts from VibeManSerch_Button,
 * on the first Start or on the F key: it cancels any older scan, waits for scanTask, probes each
 * port on a worker task and posts the result to the main thread. Picking a port in the dropdown
 * probes only that one through ComIsVibeman. Static fields keep the result across scene loads, so
 * later Starts rebuild the labels without probing, and Image_Rotation.START_ROTATION_FLAG is on
 * while a probe runs.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO.Ports;
using TMPro;
using UnityEngine.UI;
using System.Threading;
using System.Threading.Tasks;

using BayatGames.SaveGameFree;

public class VibemanManager_20210716 : MonoBehaviour
{
    #region Declaration

    //COM検索
    [SerializeField]
    private TextMeshProUGUI text_tmp;

    //シリアルポート関係
    private int StringCoumt;
    /// <summary>
    /// 0 until a probe matches, then 1; once it is 1, a scan skips every later port.
    /// </summary>
    private int vibeFoundFlag;


    /// <summary>
    /// Ports handled so far by the scan loop; after a scan, number - 1 is the index of the matching
    /// port, or of the last port when none matched.
    /// </summary>
    private int number = 0;
    private int number_save = 0;
    private int allnumber = 0;
    /// <summary>
    /// Matched port name, or the text NotFound_VibeMan when no port matched; the UI step compares
    /// against that text.
    /// </summary>
    private static string _portname;
    private static int _portnum;

    [SerializeField]
    private TextMeshProUGUI time_tmp;

    /// <summary>
    /// Static, so it outlives scene loads: false makes Start probe, true makes it rebuild the UI
    /// from the stored results.
    /// </summary>
    private static bool once_run = false;
    /// <summary>
    /// Vibration time in milliseconds, kept in SaveGame under vibetime; Start reloads it with a
    /// default of 200.
    /// </summary>
    public static int vibe_time = 200;

    //リストドロップダウン
    private List<string> dropdown_list_B1 = new List<string>(1) { "β1 + 振動まくら"};
    private List<string> dropdown_list_B2 = new List<string>(2) { "β2 + 振動まくら", "β2 + スイッチ機器(任意時間)" };

    public static int dropdown_value = 0;

    [SerializeField]
    private Image dropdown_raycastimage;

    //バージョン
    private static string vibeman_ver = "";


    [SerializeField]
    private TextMeshProUGUI bata_tmp;

    [SerializeField]
    private Image image;

    [SerializeField]
    private Toggle toggle;

    [SerializeField]
    private TMP_Dropdown com_dropdown_tmp;

    /// <summary>
    /// Dropdown index of the probed port, applied by Start on later scene loads.
    /// </summary>
    public static int comdropdownvalue = 0;


    //キャンセルトークン

    CancellationTokenSource tokenSource = null;
    /// <summary>
    /// The port loop of the last scan; a new scan or probe waits for it, as they share the counters
    /// and the port.
    /// </summary>
    Task scanTask = Task.CompletedTask;

    [SerializeField]
    private GameObject vibeman_states;

    private static GameObject VibeMan_Stats;

    #endregion

    // Start is called before the first frame update
    void Start()
    {

        // The toggle state is applied before the listener is added, so the call below applies it
        // once by hand; later changes save and apply it through the listener.
        toggle.isOn = BayatGames.SaveGameFree.SaveGame.Load<bool>("relay_toggle", false);
        ToggleValueChange();
        toggle.onValueChanged.AddListener((_) =>
        {
            BayatGames.SaveGameFree.SaveGame.Save<bool>("relay_toggle", toggle.isOn);
            ToggleValueChange();
        });

        if (!once_run)
        {
            // The finally starts the scan even if creating vibeman_states or listing ports throws.
            try
            {
                Instantiate(vibeman_states, new Vector3(transform.position.x, transform.position.y, transform.position.z), transform.rotation);

                com_dropdown_tmp.ClearOptions();

                foreach (string port in SerialPort.GetPortNames())
                {
                    com_dropdown_tmp.options.Add(new TMP_Dropdown.OptionData(port));
                }
                com_dropdown_tmp.value = 0;
            }
            finally
            {
                VibeManSerch_Button();
            }
        }
        else
        {
            // vibeman_ver is tested for 1, then 4, then 8, so the first digit in that order picks
            // the label: 01 gives 1ch, 48 gives 4ch.
            if (vibeman_ver.Contains("1"))
            {
                image.sprite = null;

                bata_tmp.text = "1ch";
            }
            else if (vibeman_ver.Contains("4"))
            {
                image.sprite = null;

                bata_tmp.text = "4ch";
            }
            else if (vibeman_ver.Contains("8"))
            {
                image.sprite = null;

                bata_tmp.text = "8ch";
            }
            else
            {
                bata_tmp.text = "None";
            }

            com_dropdown_tmp.ClearOptions();

            foreach (string port in SerialPort.GetPortNames())
            {
                com_dropdown_tmp.options.Add(new TMP_Dropdown.OptionData(port));
            }
            com_dropdown_tmp.value = comdropdownvalue;


        }

        //振動時間
        if (time_tmp != null)
        {
            // ChangeTimeValue(0) adds nothing; it only writes the loaded value to the label and
            // saves it back.
            vibe_time = SaveGame.Load<int>("vibetime", 200);
            ChangeTimeValue(0);
        }
    }

    /// <summary>
    /// value is a step added to vibe_time; a negative step taken at exactly 0 becomes 0, so the
    /// time stays at 0.
    /// </summary>
    public void ChangeTimeValue(int value)
    {
        if (vibe_time == 0 && value < 0)
        {
            value = 0;
        }

        vibe_time += value;
        time_tmp.text = vibe_time.ToString() + "ms";
        SaveGame.Save<int>("vibetime", vibe_time);
    }

    /// <summary>
    /// Clearing once_run and cancelling the old token before making a new one means a running scan
    /// stops at its next port check, and only the newest scan's token stays live.
    /// </summary>
    public void VibeManSerch_Button()
    {
        bata_tmp.text = "";
        once_run = false;
        if (tokenSource != null)
        {
            // 停止させる前に、既に走っている非同期メソッドを止める
            tokenSource.Cancel();
            tokenSource.Dispose();
            tokenSource = null;
        }
        tokenSource = new System.Threading.CancellationTokenSource();

        CancellationToken token = tokenSource.Token;

        VibeManSerch(token);
    }

    async void VibeManSerch(CancellationToken cancelToken)
    {
        Image_Rotation.START_ROTATION_FLAG = true;
        // Captured while still on the Unity main thread; results are posted back through it after
        // the method resumes elsewhere.
        System.Threading.SynchronizationContext main_thread = System.Threading.SynchronizationContext.Current;

        // A scan still probing a port ends first; one cancelled meanwhile does not start.
        await scanTask.ContinueWith(_ => { });
        if (cancelToken.IsCancellationRequested) return;
        vibeFoundFlag = 0;

        Debug.Log("Run");

        #region シリアルポート操作
        List<string> _portList = new List<string>();
        // The names are copied once into a local list used by both the worker loop and the
        // dropdown refill, so the dropdown order matches the probe order.
        _portList.AddRange(SerialPort.GetPortNames());

        allnumber = _portList.Count;

        number = 0;
        _portname = "NotFound_VibeMan";
        
        // A port kept from an earlier match is closed first, so the probe below can open it again.
        if(VibemanState.vibe_port != null)
        {
            VibemanState.SelialPort_Close();
        }

        vibeman_ver = "";
        // The port loop runs on the thread pool, so its blocking reads with 2 s timeouts do not
        // hold up frames.
        scanTask = Task.Run(async () =>
        {
            foreach (string _portName in _portList)
            {
                // Cancellation is checked only between ports, so a probe under way finishes first:
                // a silent port takes about 5.5 s, a 2 s β1 read timeout plus the 1.5 s wait and a
                // 2 s β2 read timeout.
                if (cancelToken.IsCancellationRequested)
                {
                    Debug.Log("Canceled");
                    cancelToken.ThrowIfCancellationRequested();
                }

                if (vibeFoundFlag == 0)
                {
                    #region β1機器探索
                    // The \\.\ prefix is the Windows device path form of the port name; the line
                    // runs at 9600 baud, 8 data bits, no parity, one stop bit.
                    SerialPort port = new SerialPort(@"\\.\" + _portName, 9600, Parity.None, 8, StopBits.One);
                    try
                    {
                        port.Handshake = Handshake.None;
                        port.ReadTimeout = 2000;
                        port.RtsEnable = true;
                        port.DtrEnable = true;
                        StringCoumt = 0;
                        port.Open();
                        // β1 test: read at most 255 bytes and count commas, the fifth comma being
                        // a match; each byte waits up to 2 s, and a timeout throws into the catch,
                        // ending the test.
                        for (int i = 0; i < 255; i++)
                        {
                            char c = (Char)port.ReadByte();
                            if (c == ',')
                            {
                                StringCoumt++;
                            }
                            if (StringCoumt == 5)
                            {
                                Debug.Log("Arduino Find");
                                VibemanState.vibe_port = port;
                                port.ReadTimeout = 1;
                                vibeFoundFlag = 1;
                                port.DiscardInBuffer();

                                _portname = _portName;

                                _portnum = number;
                                vibeman_ver = "01";
                                // This break leaves only the byte loop, so a β1 match still goes
                                // through the β2 probe on the same open port; the flag keeps it
                                // from being closed.
                                break;
                            }
                        }

                        port.DiscardInBuffer();
                        port.DiscardOutBuffer();
           
                    }
                    catch (Exception e)
                    {
                        Debug.Log("Exception" + e);
                        Debug.Log("Vibeman B1 Not Find ");
                    }
                    finally
                    {
                        Debug.Log("_portName" + _portName);
                        Debug.Log("Vibeman B1 Not Find ");
                    }
                    #endregion

                    #region β2機器探索
                    // β2 test on the same SerialPort object: after 1.5 s it sends areyouvibeman
                    // and reads up to two lines; a line whose text before the first '-' is
                    // iamvibeman2 matches, and the next part becomes vibeman_ver.
                    try
                    {
                        port.Handshake = Handshake.None;
                        port.ReadTimeout = 2000;
                        port.WriteTimeout = 500;
                        port.RtsEnable = true;
                        port.DtrEnable = true;
                        StringCoumt = 0;
                        port.NewLine = "\n";
                        await Task.Delay(1500);
                        port.WriteLine("areyouvibeman");

                        Debug.Log("write");
                        string rl = port.ReadLine();
                        string[] split_rl = rl.Split('-');
                        Debug.Log("rl" + rl);

                        if (split_rl[0] == "iamvibeman2")
                        {
                            Debug.Log("Arduino Find");
                            VibemanState.vibe_port = port;
                            port.ReadTimeout = 1;
                            vibeFoundFlag = 1;
                            _portname = _portName;

                            _portnum = number;
                            vibeman_ver = split_rl[1];
                            // This break leaves the port loop; the finally below still runs and
                            // counts the port.
                            break;
                        }

                        Debug.Log("read1");

                        // A non-matching first line gets one more read before the port is given
                        // up.
                        rl = port.ReadLine();
                        Debug.Log("rl" + rl);

                        split_rl = rl.Split('-');
                        if (split_rl[0] == "iamvibeman2")
                        {
                            Debug.Log("Arduino Find");
                            VibemanState.vibe_port = port;
                            port.ReadTimeout = 1;
                            vibeFoundFlag = 1;
                            _portname = _portName;

                            _portnum = number;
                            vibeman_ver = split_rl[1];
                            break;
                        }

                        Debug.Log("read2");
                        port.DiscardInBuffer();
                        port.DiscardOutBuffer();
                    }
                    catch (Exception e)
                    {
                        Debug.Log("Exception" + e);
                    }
                    finally
                    {
                        Debug.Log("vibefoundflag" + vibeFoundFlag);
                        // Only a port that did not match is closed; a matched one stays open in
                        // VibemanState.vibe_port.
                        if (vibeFoundFlag == 0 && port.IsOpen)
                        {
                            port.Close();
                            port.Dispose();
                        }
                        // A kept port reads with the 1 ms timeout, also after a β1 match went
                        // through the β2 probe.
                        if (vibeFoundFlag == 1)
                        {
                            port.ReadTimeout = 1;
                        }
                        // Counted for matched and unmatched ports alike, so number ends one past
                        // the matched index.
                        number++;
                    }
                    #endregion
                }
            }
        });
        // A cancelled scan ends here; the scan or probe that cancelled it updates the UI.
        await scanTask.ContinueWith(_ => { }).ConfigureAwait(false);
        if (scanTask.IsCanceled) return;
        #endregion

        try
        {
            // ConfigureAwait(false) above lets the method resume off the main thread, so Unity UI
            // work is posted to the captured context; the finally below can run before this
            // callback does.
            main_thread.Post(_ =>
            {
                if (_portname != "NotFound_VibeMan")
                {
                    if (vibeman_ver.Contains("1"))
                    {
                        image.sprite = null;

                        bata_tmp.text = "1ch";
                    }
                    else if (vibeman_ver.Contains("4"))
                    {
                        image.sprite = null;

                        bata_tmp.text = "4ch";
                    }
                    else if (vibeman_ver.Contains("8"))
                    {
                        image.sprite = null;

                        bata_tmp.text = "8ch";
                    }
                    else
                    {
                        bata_tmp.text = "None";
                    }

                    Debug.Log("SetVibeManPort : " + vibeman_ver);
                }
                else
                {
                    image.sprite = null;

                    bata_tmp.text = "None";

                }
                //リスト更新
                com_dropdown_tmp.ClearOptions();
                com_dropdown_tmp.AddOptions(_portList);
                Debug.Log("_portList.IndexOf(_portname) " + _portList.IndexOf(_portname));
                Debug.Log("number " + (number - 1));

                // Example: ports COM1, COM3, COM4 with the device on COM3 leave number at 2, as
                // later ports are skipped, so the value is 1, COM3; with no match number is 3 and
                // the last port is shown.
                com_dropdown_tmp.value = number - 1;
                comdropdownvalue = (number - 1);


            }, null);
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        finally
        {
            // Set even when nothing matched, so later scene loads skip the automatic scan.
            once_run = true;

            Image_Rotation.START_ROTATION_FLAG = false;

            // Only this scan's own source; a newer scan's stays usable.
            if (tokenSource != null && tokenSource.Token == cancelToken)
            {
                tokenSource.Dispose();
                tokenSource = null;
            }
        }

        Image_Rotation.START_ROTATION_FLAG = false;
    }

    private static void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
    {
        Debug.Log("data" + ((SerialPort)sender).ReadLine());
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.F))
        {
            Debug.Log("F");
            VibeManSerch_Button();
        }
        if (number_save != number)
        {
            number_save = number;
        }
    }
    private void OnApplicationQuit()
    {
        // Stops any scan at its next port check, then closes the kept port; an exception from the
        // close is logged.
        if (tokenSource != null)
        {
            // 停止させる前に、既に走っている非同期メソッドを止める
            tokenSource.Cancel();
            tokenSource.Dispose();
            tokenSource = null;
        }
        try
        {
            if (VibemanState.vibe_port.IsOpen)
            {
                VibemanState.vibe_port.Close();
                VibemanState.vibe_port.Dispose();

            }
        }
        catch (Exception e)
        {
            Debug.Log("error:" + e);
        }
    }

    public void DropDownValueChange()
    {

    }

    public void ToggleValueChange()
    {
        // dropdown_value is 0 with the toggle on and 1 with it off, and dropdown_raycastimage is
        // enabled only while it is on.
        if (toggle.isOn)
        {
            dropdown_value = 0;

            dropdown_raycastimage.enabled = true;

        }
        else
        {
            dropdown_value = 1;
            dropdown_raycastimage.enabled = false;

        }
    }

    public void COMport_DropDownChange()
    {
        // Stops a running scan at its next port check, then probes only the port named in the
        // dropdown caption.
        if (tokenSource != null)
        {
            // 停止させる前に、既に走っている非同期メソッドを止める
            tokenSource.Cancel();
            tokenSource.Dispose();
            tokenSource = null;
        }
        ComIsVibeman(com_dropdown_tmp.captionText.text);
        comdropdownvalue = com_dropdown_tmp.value;

        
    }

    /// <summary>
    /// Probes one named port with the same β1 and β2 tests as the scan, but without a worker task:
    /// after each await it resumes on the caller's context, and it updates the UI directly.
    /// </summary>
    async void ComIsVibeman(string _portName)
    {
        // A local that shadows the static _portname, so a match here leaves the static name from
        // the last scan unchanged.
        string _portname = "NotFound_VibeMan";
        SerialPort port = new SerialPort(@"\\.\" + _portName, 9600, Parity.None, 8, StopBits.One);

        Image_Rotation.START_ROTATION_FLAG = true;
        // A scan still probing a port ends first, as it may hold this port.
        await scanTask.ContinueWith(_ => { });
        #region シリアルポート操作

        if (VibemanState.vibe_port != null)
        {
            VibemanState.SelialPort_Close();
        }

        vibeman_ver = "";
        #region β1機器探索
        try
        {
            port.Handshake = Handshake.None;
            port.ReadTimeout = 2000;
            port.RtsEnable = true;
            port.DtrEnable = true;
            StringCoumt = 0;
            port.Open();
            // Unlike the scan, this byte loop has no break: after a match it reads on with the new
            // 1 ms timeout until 255 bytes are read or a timeout throws into the catch, and the
            // match stays recorded.
            for (int i = 0; i < 255; i++)
            {
                char c = (Char)port.ReadByte();
                if (c == ',')
                {
                    StringCoumt++;
                }
                if (StringCoumt == 5)
                {
                    Debug.Log("Arduino Find");
                    VibemanState.vibe_port = port;
                    port.ReadTimeout = 1;
                    vibeFoundFlag = 1;
                    port.DiscardInBuffer();

                    _portname = _portName;

                    _portnum = number;
                    vibeman_ver = "01";
                }
            }

            port.DiscardInBuffer();
            port.DiscardOutBuffer();

        }
        catch (Exception e)
        {
            Debug.Log("Exception" + e);
            Debug.Log("Vibeman B1 Not Find ");
        }
        finally
        {
            Debug.Log("_portName" + _portName);
            Debug.Log("Vibeman B1 Not Find ");
        }
        #endregion
        #region β2機器探索
        // β2 runs after a β1 match too and restores the 2 s read timeout; if the query gets no
        // reply, the read times out into the catch and the β1 result stands.
        try
        {
            port.Handshake = Handshake.None;
            port.ReadTimeout = 2000;
            port.WriteTimeout = 500;
            port.RtsEnable = true;
            port.DtrEnable = true;
            StringCoumt = 0;
            port.NewLine = "\n";
            await Task.Delay(1500);
            port.WriteLine("areyouvibeman");

            Debug.Log("write");
            string rl = port.ReadLine();
            string[] split_rl = rl.Split('-');
            Debug.Log("rl" + rl);

            if (split_rl[0] == "iamvibeman2")
            {
                Debug.Log("Arduino Find");
                VibemanState.vibe_port = port;
                port.ReadTimeout = 1;
                vibeFoundFlag = 1;
                _portname = _portName;

                _portnum = number;
                vibeman_ver = split_rl[1];
            }
            else
            {
                Debug.Log("read1");

                rl = port.ReadLine();
                Debug.Log("rl" + rl);

                split_rl = rl.Split('-');
                if (split_rl[0] == "iamvibeman2")
                {
                    Debug.Log("Arduino Find");
                    VibemanState.vibe_port = port;
                    port.ReadTimeout = 1;
                    vibeFoundFlag = 1;
                    _portname = _portName;

                    _portnum = number;
                    vibeman_ver = split_rl[1];
                }

                Debug.Log("read2");
            }

            port.DiscardInBuffer();
            port.DiscardOutBuffer();

        }
        catch (Exception e)
        {
            Debug.Log("Exception" + e);

        }
        finally
        {
            Debug.Log("vibefoundflag" + vibeFoundFlag);
            // A kept port reads with the 1 ms timeout, also after a β1 match.
            if (_portname != "NotFound_VibeMan")
            {
                port.ReadTimeout = 1;
            }
        }
        #endregion
        #endregion

        #region ドロップダウンUI更新
        try
        {

            // The local _portname decides: a match keeps the port open and labels the channels,
            // and no match closes the port opened above.
            if (_portname != "NotFound_VibeMan")
            {
                if (vibeman_ver.Contains("1"))
                {
                    image.sprite = null;

                    bata_tmp.text = "1ch";
                }
                else if (vibeman_ver.Contains("4"))
                {
                    image.sprite = null;

                    bata_tmp.text = "4ch";
                }
                else if (vibeman_ver.Contains("8"))
                {
                    image.sprite = null;

                    bata_tmp.text = "8ch";
                }
                else
                {
                    bata_tmp.text = "None";
                }

                Debug.Log("SetVibeManPort : " + vibeman_ver);

            }
            else
            {
                image.sprite = null;

                bata_tmp.text = "None";

                if (port.IsOpen)
                {
                    port.Close();
                    port.Dispose();
                }

            }
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        finally
        {
            once_run = true;

            Image_Rotation.START_ROTATION_FLAG = false;
            comdropdownvalue = com_dropdown_tmp.value;
            Debug.Log(comdropdownvalue);
        }
        #endregion
    }
}
