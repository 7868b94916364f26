/*
 * Lets the user drive the external grading-card helper through an on/off button, a stripe-width
 * dropdown, a position button and a color dropdown, and mirrors each action to network peers.
 * Every command is a line of '@'-separated fields that starts with a cmdProcesKey number and is
 * written to the helper's standard input by one of the InputMethod overloads; the same action goes
 * to clients through _CS as "ParamWPF@key@value@#". Messages from the network are parsed back into
 * the same InputMethod calls, so both sides send the helper matching commands. OutputHandler reads
 * the helper's replies and forwards move results to clients and dwell-card results to the server.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;
using System;
using TMPro;
using Debug = UnityEngine.Debug;

public class GraidingCardWPFManager : MonoBehaviour
{
    const char blockSepChar = '#';
    const char wordSepChar = '@';

    /// <summary>
    /// Appended to Application.dataPath, so the helper sits in a folder beside the data folder.
    /// </summary>
    const string procPath = "\\..\\GraidingCard_Wpf\\GraidingCard_Wpf.exe";
    /// <summary>
    /// Not passed as a process argument; it is the first field of every message sent to network
    /// peers.
    /// </summary>
    const string argment = "ParamWPF";

    /// <summary>
    /// The numeric values are the command codes sent to the helper and the partner; InputMethod
    /// callers pass these as the type code, so order must not change.
    /// </summary>
    enum cmdProcesKey
    {
        enable,
        move,
        create,
        posChange,
        colorChange,
        dwellCardCalc,
        dwellCardData
    }

    /// <summary>
    /// Values are the widths offered in the dropdown and used by the debug keys.
    /// </summary>
    enum graidingCardCpmm
    {
        width32 = 32,
        width16 = 16,
        width8 = 8,
        width4 = 4,
        width2 = 2,
        width1 = 1,
        width0 = 0,
    }


    /// <summary>
    /// Static and created only when null, so several instances share one helper, and OnDestroy of
    /// any one of them kills it for all.
    /// </summary>
    static Process cmdProcess;//別プロセスの起動

    /// <summary>
    /// These tints show whether the controls that depend on the on/off button are active.
    /// </summary>
    static Color onColor = new Color(1, 1, 1);
    static Color offColor = new Color(0.3f, 0.3f, 0.3f);

    [SerializeField]
    CustomServer _CS;
    [SerializeField]
    CustomClient _CC;
    [SerializeField]
    Button enable_Button;//オン・オフ
    [SerializeField]
    Image enableButton_Image;   //表示部分
    [SerializeField]
    Image enableButtonChild_Image;   //子供表示部分
    [SerializeField]
    TMP_Dropdown width_Dropdown;//横縞の描画する簡隔
    [SerializeField]
    Button posChange_Button;//横縞の表示位置
    [SerializeField]
    Image posChangeButton_Image; //表示部分
    [SerializeField]
    Image posChangeButtonChild_Image; //子供表示部分
    [SerializeField]
    TMP_Dropdown color_Dropdown;//"#FFFFFF","#0000FF","#FF0000","#00FF00","#000000"の色を持つ

    /// <summary>
    /// Starts false, matching the disabled controls set in Start.
    /// </summary>
    bool enableWPF_Flag;

    // Start is called before the first frame update
    void Start()
    {
        // The helper is started before any listener can write to it.
        StartProcess();
        enableButton_Image.color = offColor;
        enableButtonChild_Image.color = offColor;
        width_Dropdown.enabled = false;
        posChange_Button.interactable = false;
        posChangeButton_Image.color = offColor;
        posChangeButtonChild_Image.color = offColor;
        color_Dropdown.enabled = false;

        enableWPF_Flag = false;
        enable_Button.onClick.AddListener(
                () =>
                {
                    // The local helper gets enable with a second value of false, while the peer's
                    // message carries True as its last value, so a receiving peer calls
                    // InputMethod(enable, flag, true).
                    enableWPF_Flag = !enableWPF_Flag;

                    this.InputMethod((int)cmdProcesKey.enable, enableWPF_Flag, false);
                    
                    _CS.CustomSendMessageToClient_Method("ParamWPF@" + ((int)cmdProcesKey.enable).ToString() +
                    "@" + enableWPF_Flag.ToString() + "@" + true.ToString()
                    + "@" + "#");

                    if (enableWPF_Flag)
                    {
                        enableButton_Image.color = onColor;
                        enableButtonChild_Image.color = onColor;
                        width_Dropdown.enabled = true;
                        posChange_Button.interactable = true;
                        posChangeButton_Image.color = onColor;
                        posChangeButtonChild_Image.color = onColor;
                        color_Dropdown.enabled = true;

                        // The caption is one of the enum numbers, so it parses; the helper gets
                        // half of it, so 16 becomes "2@8@", while the peer is sent the full 16 and
                        // halves it on receipt.
                        int width = int.Parse(width_Dropdown.captionText.text);
                        this.InputMethod((int)cmdProcesKey.create, width / 2.0f);
                        // A failed send to peers is caught and ignored, so the local card remains
                        // created.
                        try
                        {
                            _CS.CustomSendMessageToClient_Method("ParamWPF@" + ((int)cmdProcesKey.create).ToString() +
                                "@" + width.ToString() + "@" + "#");
                        }
                        catch
                        {

                        }
                    }
                    else
                    {
                        enableButton_Image.color = offColor;
                        enableButtonChild_Image.color = offColor;
                        width_Dropdown.enabled = false;
                        posChange_Button.interactable = false;
                        posChangeButton_Image.color = offColor;
                        posChangeButtonChild_Image.color = offColor;
                        color_Dropdown.enabled = false;
                    }
                }
            );


        // Options are the enum values in descending order, 32 down to 0.
        width_Dropdown.ClearOptions();
        List<string> map_width0 = new List<string>()
        {
            ((int)graidingCardCpmm.width32).ToString(),
            ((int)graidingCardCpmm.width16).ToString(),
            ((int)graidingCardCpmm.width8).ToString(),
            ((int)graidingCardCpmm.width4).ToString(),
            ((int)graidingCardCpmm.width2).ToString(),
            ((int)graidingCardCpmm.width1).ToString(),
            ((int)graidingCardCpmm.width0).ToString(),
        };
        width_Dropdown.AddOptions(map_width0);
        width_Dropdown.onValueChanged.AddListener(
            (int selected) =>
            {
                // The width comes from the visible caption text rather than from the selected
                // index.
                int width = int.Parse(width_Dropdown.captionText.text);
                this.InputMethod((int)cmdProcesKey.create, width / 2.0f);

                try
                {
                    _CS.CustomSendMessageToClient_Method("ParamWPF@" + ((int)cmdProcesKey.create).ToString() +
                    "@" + width.ToString() + "@" + "#");
                }
                catch
                {
                }
            }
            );

        posChange_Button.onClick.AddListener(
                () =>
                {
                    // posChange carries no value: this overload appends nothing for it, so the
                    // helper receives "3@" and the peer "ParamWPF@3@0@#".
                    int posChange_Flag = 0;

                    this.InputMethod((int)cmdProcesKey.posChange, posChange_Flag);

                    try
                    {
                        _CS.CustomSendMessageToClient_Method("ParamWPF@" + ((int)cmdProcesKey.posChange).ToString() +
                            "@" + posChange_Flag.ToString() + "@" + "#");
                    }
                    catch
                    {

                    }
                }
            );


        color_Dropdown.ClearOptions();
        // The index, not the name, is sent, so the helper and peers depend on this order.
        List<string> map_color0 = new List<string>()
        {
            "White","Blue","Red","Green","Black"
        };
        color_Dropdown.AddOptions(map_color0);
        color_Dropdown.onValueChanged.AddListener(
            (int selected) =>
            {
                // color_Dropdown.value equals the selected parameter passed to this listener.
                int value = color_Dropdown.value;

                this.InputMethod((int)cmdProcesKey.colorChange, value);

                try
                {
                    _CS.CustomSendMessageToClient_Method("ParamWPF@" + ((int)cmdProcesKey.colorChange).ToString() +
                    "@" + value.ToString() + "@" + "#");
                }
                catch
                {

                }
            }
            );
    }

    // Update is called once per frame
    void Update()
    {
        // Debug keys: A and S switch the card on and off; D to J send the enum width without
        // halving, so D sends 16 where choosing 16 in the dropdown sends 8; K sends 0.5.
        if (Input.GetKeyDown(KeyCode.A))
        {
            this.InputMethod((int)cmdProcesKey.enable, true, false);
        }

        if (Input.GetKeyDown(KeyCode.S))
        {
            this.InputMethod((int)cmdProcesKey.enable, false, false);
        }

        if (Input.GetKeyDown(KeyCode.D))
        {
            this.InputMethod((int)cmdProcesKey.create, (float)graidingCardCpmm.width16);
        }

        if (Input.GetKeyDown(KeyCode.F))
        {
            this.InputMethod((int)cmdProcesKey.create, (float)graidingCardCpmm.width8);
        }

        if (Input.GetKeyDown(KeyCode.G))
        {
            this.InputMethod((int)cmdProcesKey.create, (float)graidingCardCpmm.width4);
        }

        if (Input.GetKeyDown(KeyCode.H))
        {
            this.InputMethod((int)cmdProcesKey.create, (float)graidingCardCpmm.width2);
        }

        if (Input.GetKeyDown(KeyCode.J))
        {
            this.InputMethod((int)cmdProcesKey.create, (float)graidingCardCpmm.width1);
        }

        if (Input.GetKeyDown(KeyCode.K))
        {
            this.InputMethod((int)cmdProcesKey.create, (float)graidingCardCpmm.width1 / 2);
        }
    }

    private void StartProcess()
    {
        // The null check keeps a later Start from launching a second helper while one is held.
        if (cmdProcess == null)
        {
            cmdProcess = new Process();

            cmdProcess.StartInfo.FileName = UnityEngine.Application.dataPath + procPath;
            cmdProcess.EnableRaisingEvents = true;

            cmdProcess.StartInfo.UseShellExecute = false;
            cmdProcess.StartInfo.RedirectStandardOutput = true;
            cmdProcess.StartInfo.RedirectStandardInput = true;

            cmdProcess.OutputDataReceived += OutputHandler;

            cmdProcess.Start();
            cmdProcess.BeginOutputReadLine();
            // Blocks Start until the helper's message loop is idle; this call throws if the helper
            // has no graphical interface.
            cmdProcess.WaitForInputIdle();
        }
    }

    private void InputMethod(int type)
    {
        // Sends only the type, for example "3@" for posChange.
        string msg = type.ToString() + wordSepChar;

        Debug.Log("wpfMsg::" + msg);
        cmdProcess.StandardInput.WriteLine(msg);
    }
    private void InputMethod<T>(int type, T value)
    {
        // Only create, colorChange and dwellCardCalc append the value; any other type is sent as
        // the bare "type@" and the value is dropped. Create with 8f gives "2@8@".
        string msg = type.ToString() + wordSepChar;

        switch (type)
        {
            case (int)cmdProcesKey.create:
                msg += value.ToString() + wordSepChar;
                break;
            case (int)cmdProcesKey.colorChange:
                msg += value.ToString() + wordSepChar;
                break;
            case (int)cmdProcesKey.dwellCardCalc:
                msg += value.ToString() + wordSepChar;
                break;
        }
        Debug.Log("wpfMsg::" + msg);
        cmdProcess.StandardInput.WriteLine(msg);
    }

    private void InputMethod<T>(int type, T value, T value2)
    {
        string msg = type.ToString() + wordSepChar;

        // Only enable and dwellCardData append both values, for example "0@True@False@" for a
        // local enable.
        switch (type)
        {
            case (int)cmdProcesKey.enable:
                msg += value.ToString() + wordSepChar + value2.ToString() + wordSepChar;
                break;
            case (int)cmdProcesKey.dwellCardData:
                msg += value.ToString() + wordSepChar + value2.ToString() + wordSepChar;
                break;
        }
        Debug.Log("wpfMsg::" + msg);
        cmdProcess.StandardInput.WriteLine(msg);
    }

    private void InputMethod<T>(int type, int num, T value1, T value2)
    {
        string msg = type.ToString() + wordSepChar;

        // Only move writes its fields; null values become empty text, so num 0 with two nulls
        // gives "1@0@@@".
        switch (type)
        {
            case (int)cmdProcesKey.move:
                msg += num.ToString() + wordSepChar + value1?.ToString() + wordSepChar + value2?.ToString() + wordSepChar;
                break;
        }
        Debug.Log("wpfMsg::" + msg);
        cmdProcess.StandardInput.WriteLine(msg);
    }

    void OutputHandler(object sender, DataReceivedEventArgs args)
    {
        // Runs for each helper line on a thread other than Unity's main thread; null or empty
        // lines are skipped.
        if (!string.IsNullOrEmpty(args.Data))
        {
            string data = args.Data.Trim();
            UnityEngine.Debug.Log("Log::" + data);
            // Bare "0", "1" and "StartUp" replies are only logged, and handling stops there.
            switch (data)
            {
                case "0":
                    UnityEngine.Debug.Log("Yes!");
                    return;
                case "1":
                    UnityEngine.Debug.Log("No!");
                    return;
                case "StartUp":
                    UnityEngine.Debug.Log("StartUp!");
                    return;
            }


            // Only the first '#' block is used: for "1@0@12@34#" that block is "1@0@12@34", and
            // clients receive "ParamWPF@1@0@12@34@#". A first field that is not an integer throws
            // FormatException.
            string[] recievedData = data.Split(blockSepChar);
            string[] firstBlcks = recievedData[0].Split(wordSepChar);

            if (int.Parse(firstBlcks[0]) == (int)cmdProcesKey.move)
            {
                string sendData = argment + wordSepChar + recievedData[0] + wordSepChar + blockSepChar;
                Debug.Log("data::" + sendData);
                _CS.CustomSendMessageToClient_Method(sendData);
            }

            // Dwell-card results go the other way, to the server through _CC, where
            // ClientToServerDataRecieveMethod handles them.
            if (int.Parse(firstBlcks[0]) == (int)cmdProcesKey.dwellCardCalc)
            {
                string sendData = argment + wordSepChar + recievedData[0] + wordSepChar + blockSepChar;
                Debug.Log("data::" + sendData);
                _CC.CustomSendMessageToServer_Method(sendData);
            }
        }
    }

    /// <summary>
    /// Forwards a raw move message to clients as "ParamWPF@" + msg + "#"; other types are ignored.
    /// </summary>
    void SepMsg(string msg)
    {
        int key;//送られてきたデータのタイプ（実行要求を司る数字）を取得

        string[] map = msg.Split(wordSepChar);
        key = int.Parse(map[0]);

        if (key == (int)cmdProcesKey.move)
        {
            _CS.CustomSendMessageToClient_Method(argment + wordSepChar + msg + blockSepChar);
        }
    }

    /// <summary>
    /// Kills the helper unless it has already exited, and clears it so a later Start launches it
    /// again.
    /// </summary>
    private void OnDestroy()
    {
        if (!cmdProcess.HasExited)
            cmdProcess.Kill();//process終了
        cmdProcess.Dispose();
        cmdProcess = null;
    }

    /// <summary>
    /// Expects "ParamWPF@key@..."; map[0] is the prefix, so the key is map[1]. The move message
    /// above splits into [ParamWPF, 1, 0, 12, 34, #], and the helper receives "1@0@12@34@".
    /// </summary>
    public void ServerToClientDataRecieveMethod(string msg)
    {
        Debug.Log("ServerToClientDataRecieveMethod::" + msg);

        string[] map = msg.Split(wordSepChar);
        int key = int.Parse(map[1]);

        // Create halves the received width just as the sender did; dwellCardData and unknown keys
        // are ignored.
        switch (key)
        {
            case (int)cmdProcesKey.enable:
                InputMethod((int)cmdProcesKey.enable, bool.Parse(map[2]), bool.Parse(map[3]));
                break;
            case (int)cmdProcesKey.move:
                InputMethod((int)cmdProcesKey.move, int.Parse(map[2]), map[3], map[4]);
                break;
            case (int)cmdProcesKey.create:
                InputMethod((int)cmdProcesKey.create, int.Parse(map[2]) / 2.0f);
                break;
            case (int)cmdProcesKey.posChange:
                InputMethod((int)cmdProcesKey.posChange);
                break;
            case (int)cmdProcesKey.colorChange:
                InputMethod((int)cmdProcesKey.colorChange, int.Parse(map[2]));
                break;
            // map[2] must be "True" or "False" in any letter case, or bool.Parse throws.
            case (int)cmdProcesKey.dwellCardCalc:
                InputMethod((int)cmdProcesKey.dwellCardCalc, bool.Parse(map[2]));
                break;
        }
    }

    public void ClientToServerDataRecieveMethod(string msg)
    {
        try
        {
            Debug.Log("ServerToClientDataRecieveMethod::" + msg);

            string[] map = msg.Split(wordSepChar);
            int key = int.Parse(map[1]);

            if (key == (int)cmdProcesKey.dwellCardCalc)
            {
                InputMethod((int)cmdProcesKey.dwellCardData, float.Parse(map[2]), float.Parse(map[3]));
            }
        }
        catch
        {
            // Any parsing or write failure is rethrown as a plain Exception without the original
            // as inner exception.
            throw new Exception();
        }
    }

}
