/*
 * Pairs a server and a client either through a web relay or by typing an address directly. On
 * Start it probes the relay: if the probe succeeds, NetConnectFlag is set and the input expects a
 * 4-character pairing code; otherwise it expects a raw IP address. The server button posts the
 * local CustomServer address and shows the code the relay returns. The client button sends the
 * code and starts CustomClient with the address the relay returns. Each request runs as a
 * coroutine whose last yielded string, read back through Current, is either the response body or
 * the sentinel "Error".
 */
using System;
using System.Collections;
using BayatGames.SaveGameFree;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.PlayerLoop;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Net.NetworkInformation;
using TMPro;
using Random = UnityEngine.Random;

public class AutoGen_IPAdress : MonoBehaviour
{
    private const string AutoGenAddress = "https://www.autogen-service.example/AutoGen_20210908/"; //サーバーのアドレス
    private const string AutoGenWrite = "AutoGenWrite.php"; //post用のphpデータ
    private const string AutoGenRead = "AutoGenRead.php"; //get用のphpデータ
    private const string NetConnectionCheck = "AutoGen_NetConnectionCheck.php"; //サイトに繋がるか確認するphpデータ
   
    /// <summary>
    /// Seconds CheckTimeOut waits before giving up. A request still running after that is reported
    /// as "Error" by the reader and writer, and leaves the probe's flag at false.
    /// </summary>
    private const float timeoutsec = 3f; //規定のタイムオーバー時間（触らない方がいい）
    
    [SerializeField] private GameObject masterNotFoundDialog_Panel;
    [SerializeField] private TMP_InputField keyCode_Input;
    [SerializeField] private Button client_Button;
    
    [SerializeField] private TextMeshProUGUI keyCode_Text;

    //化石データ
    private bool NetConnectFlag;
    /// <summary>
    /// Sent as the ipAddress field by AutoGenReader; the client paths set it to an empty string or
    /// "keyCheck" before each read.
    /// </summary>
    private string ipAddress;

    // Start is called before the first frame update
    private void Start()
    {
        // Re-evaluates the client button on every edit, including the truncation that
        // KeyCodeValueChange itself performs.
        keyCode_Input.onValueChanged.AddListener(a => { KeyCodeValueChange(); });

        // The probe finishes some frames later, so until then the flag is false and the input
        // behaves in IP-address mode.
        StartCoroutine(NetConnectionCheck_Manager());

        // In stand-alone mode the panel hides itself at once; deactivating the GameObject also
        // stops the probe coroutine just started.
        if (StandAloneManagement.StandAloneFlagment)
        {
                ManualButton();
        }
    }

    private IEnumerator NetConnectionCheck_Manager()
    {
        WWWForm form = new WWWForm();

        WWW www = new WWW(AutoGenAddress + NetConnectionCheck, form);
        yield return StartCoroutine(CheckTimeOut(www, timeoutsec));

        if (www.error != null)
        {
            Debug.Log("HttpPost NG: " + www.error);
            // Yielding a string only makes Unity wait one frame, so the flag and texts below are
            // set a frame later.
            yield return "Error";
            NetConnectFlag = false;
            keyCode_Text.text = "Displayed on the observer's PC";
            keyCode_Input.placeholder.GetComponent<TextMeshProUGUI>().text = "IP Address";
        }
        else if (www.isDone)
        {
            Debug.Log("HttpPost OK: " + www.text);
            yield return www.text;
            NetConnectFlag = true;
            keyCode_Text.text = "Displayed on the observer's PC";
            keyCode_Input.placeholder.GetComponent<TextMeshProUGUI>().text = "Pairing Code";
        }
    }

    /// <summary>
    /// With the relay reachable, the button enables only at exactly 4 characters, and a longer
    /// entry is cut to its first 4. That cut fires onValueChanged again, which then enables the
    /// button: typing "12345" becomes "1234". Without the relay, any non-empty text (an IP address)
    /// enables it and empty text disables it.
    /// </summary>
    private void KeyCodeValueChange()
    {
        if (NetConnectFlag)
        {
            if (keyCode_Input.text.Length == 4)
            {
                client_Button.interactable = true;
            }
            else if (keyCode_Input.text.Length > 4)
            {
                keyCode_Input.text = keyCode_Input.text.Substring(0, 4);
            }
            else if (client_Button.interactable)
            {
                client_Button.interactable = false;
            }
        }
        else if (keyCode_Input.text.Length < 1)
        {
            if (client_Button.interactable)
            {
                client_Button.interactable = false;
            }
        }
        else if (!client_Button.interactable)
        {
            client_Button.interactable = true;
        }
        
        Debug.Log("ValueChange");
    }
    
    /// <summary>
    /// Posts the given address to the write script. The last yielded value is the response body,
    /// used as the pairing code, or "Error" on failure or timeout.
    /// </summary>
    private IEnumerator AutoGenWriter(string ipAddress)
    {
        WWWForm form = new WWWForm();
        form.AddField("ipAddress", ipAddress);

        WWW www = new WWW(AutoGenAddress + AutoGenWrite, form);
        yield return StartCoroutine(CheckTimeOut(www, timeoutsec));

        if (www.error != null)
        {
            Debug.Log("HttpPost NG: " + www.error);
            yield return "Error";
        }
        else if (www.isDone)
        {
            Debug.Log("HttpPost OK: " + www.text);
            yield return www.text;
        }
        else
        {
            yield return "Error";
        }
    }

    /// <summary>
    /// Posts the typed code plus the ipAddress field to the read script; the caller reads the last
    /// yielded string, either the response body or "Error".
    /// </summary>
    private IEnumerator AutoGenReader()
    {
        WWWForm form = new WWWForm();
        form.AddField("code", keyCode_Input.text);
        form.AddField("ipAddress", ipAddress);

        WWW www = new WWW(AutoGenAddress + AutoGenRead, form);
        yield return StartCoroutine(CheckTimeOut(www, timeoutsec));
        
        if (www.error != null)
        {
            Debug.Log("HttpPost NG: " + www.error);
            yield return "Error";
        }
        else if (www.isDone)
        {
            Debug.Log("HttpPost OK: " + www.text);
            yield return www.text;
        }
        else
        {
            yield return "Error";
        }
    }

    /// <summary>
    /// Polls once per frame until the request is done or timeout seconds of Time.time have passed.
    /// It does not cancel the request, so callers check error and isDone themselves.
    /// </summary>
    IEnumerator CheckTimeOut(WWW www, float timeout)
    {
        var requestTime = Time.time;
        
        while (!www.isDone)
        {
            //Time.timeから始動した時間に関するリクエストした時間引いた値が規定の値より高かったらタイムアウト
            if (Time.time - requestTime < timeout)
            {
                yield return null;
            }
            else
            {
                Debug.Log("TimeOut"); 
                break; 
            }
        }

        yield return null;
    }

    public void SeverButton() //サーバー用ボタン
    {
        StartCoroutine(AutoGenWrite_Manager());
    }

    public void ClientButton() //クライアント用ボタン
    {
        StartCoroutine(AutoGenReader_Manager());
    }

    //Serverボタン周り
    private IEnumerator AutoGenWrite_Manager()
    {
        if (NetConnectFlag)
        {
            CustomServer CS = FindObjectOfType<CustomServer>();

            Debug.Log($"CS._ipAddress:{CS.this_ip}");
            IEnumerator cor= AutoGenWriter(CS.this_ip);
            yield return StartCoroutine(cor); //ipアドレスを飛ばして、４桁の文字を取得する
            
            // After the nested coroutine ends, Current still holds the last value AutoGenWriter
            // yielded, which is how its string result is passed back.
            string writer_cor = (string) cor.Current;
            if (writer_cor != "Error")
            {
                
                // The server is started only after the relay has accepted its address and returned
                // a code.
                CS.CustomStartServer();
            
                Debug.Log("code:" + writer_cor);
                masterNotFoundDialog_Panel.GetComponentInChildren<TextMeshProUGUI>().text =
                    "Pairing Code \"" + writer_cor + "\"";

                StartCoroutine(MasterNotFoundDialog());
            
                // Pressing the dialog's button hides this pairing panel.
                masterNotFoundDialog_Panel.GetComponentInChildren<Button>().onClick.AddListener(() =>
                {
                    ManualButton();
                });
            }
            else
            {
                masterNotFoundDialog_Panel.GetComponentInChildren<TextMeshProUGUI>().text =
                    "Error";
                StartCoroutine(MasterNotFoundDialog());
            }
        }
        else
        {
                // Without the relay, the server starts at once and clients must type its address
                // by hand.
                CustomServer CS = FindObjectOfType<CustomServer>();

            Debug.Log($"CS._ipAddress:{CS.this_ip}");
            CS.CustomStartServer();
            
            ManualButton();
        }
    }
    
    //Clientボタン周り
    IEnumerator AutoGenKeyCode_Manager()
    {
        // Sends the code with the ipAddress field set to "keyCheck" and reacts only to failure; a
        // successful response is not used.
        ipAddress = "keyCheck";
        
        IEnumerator cor = AutoGenReader();

        yield return StartCoroutine(cor); //４桁の文字を入力して、ipアドレスを取得する

        //4桁の文字を取りだし通信（クライアント）
        var reader_cor = (string) cor.Current;
        if (reader_cor == "Error")
        {
                masterNotFoundDialog_Panel.GetComponentInChildren<TextMeshProUGUI>().text =
                    "Pairing Code is incorrect.";
                StartCoroutine(MasterNotFoundDialog());
        }
    }
    private IEnumerator AutoGenReader_Manager()
    {
        
        if (NetConnectFlag)
        {
            // On the normal client lookup, an empty ipAddress field accompanies the code.
            ipAddress = "";
            
            IEnumerator cor = AutoGenReader();

            yield return StartCoroutine(cor); //４桁の文字を入力して、ipアドレスを取得する

            //4桁の文字を取りだし通信（クライアント）
            var reader_cor = (string) cor.Current;
            if (reader_cor != "Error")
            {
                // The relay's response body is taken as the server address for the client.
                FindObjectOfType<CustomClient>().CustomStartClient(reader_cor);
                ManualButton();
            }
            else
            {
                masterNotFoundDialog_Panel.GetComponentInChildren<TextMeshProUGUI>().text =
                    "Pairing Code is incorrect.";
                StartCoroutine(MasterNotFoundDialog());
            }
        }
        else
        {
            // Offline, the typed text is itself the server address.
            FindObjectOfType<CustomClient>().CustomStartClient(keyCode_Input.text);
            
            ManualButton();
        }
    }

    public void ManualButton()
    {
        // Deactivating the GameObject also stops any coroutine still running on this component.
        this.gameObject.SetActive(false);
    }

    private IEnumerator MasterNotFoundDialog()
    {
        masterNotFoundDialog_Panel.SetActive(true);

        yield return null;
    }
}
