/*
 * Runs the client side of a two-machine session: it connects to a server, streams the local
 * pointer position, and mirrors the server's commands on screen. Outgoing and incoming text uses
 * blocks ended by '#', with fields split by '@'. Awake prefills the address box from this
 * machine's IPv4 address and hooks the start/close buttons and connection callbacks. Each received
 * message goes through ClientLog, which cuts it into blocks for HandleBlock to dispatch.
 * FixedUpdate either sends plain pointer positions or, once the server turns gaze plotting on,
 * per-object gaze times, and HandleBlock's GazePlot blocks switch between the two.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

public class CustomClient : Client
{
    // 色々な機能
    const char blockSepChar = '#';
    /// <summary>
    /// Splits a block into fields; field 0 names the command, and the rest are its arguments, read
    /// by position.
    /// </summary>
    const char wordSepChar = '@';
    [Header("UI References")]
    [SerializeField] private Button m_StartClientButton;
    [SerializeField] private Button m_ExitClientButton;
    [SerializeField] private Button m_SendCloseButton;
    [SerializeField] private InputField m_IPInputField;
    [SerializeField] private GameObject Server_UI;
    [SerializeField] private GameObject Client_UI;
    [SerializeField] private Text m_ClientMousePosText;

    [SerializeField] private string _ipAddress;
    [SerializeField] private string _priorityIntafaceName;
    [SerializeField] private Dropdown _selectNetworkInterfaceDropdown;
    /// <summary>
    /// Filled in step with the dropdown's options, so a dropdown index also indexes this list.
    /// </summary>
    List<NetworkInterfaceData> _networkInterfaces = new List<NetworkInterfaceData>();
    public bool m_clientFlag { get; private set; }

    // 追加機能
    private int[] SplitIP;
    [SerializeField] private Text Ip_txt;
    [SerializeField, Space(15)] private Sprite[] Card;
    [SerializeField] Image[] Card_Image;
    int sprite_type1, sprite_type2;
    float Client_TotalTime1;
    float Client_TotalTime2;
    [SerializeField, Space(15)] private Image[] Follow_Image;   // フォロー表示用
    [SerializeField, Space(15)] private Image[] Character_Image;   // キャラ表示用
    List<GameObject> CharactorObj_Image;
    List<int> CharaObjImageExisted_Flag;
    /// <summary>
    /// Registers a character image; its position in the list is the number that Character,
    /// CharacterImage and Size blocks use to address it, so registration order must match the
    /// server's numbering.
    /// </summary>
    public void CharactorObjImage_Method(GameObject img)  {
        if (CharactorObj_Image == null)
        {
            CharactorObj_Image = new List<GameObject>();
        }
        if (CharaObjImageExisted_Flag == null)
        {
            CharaObjImageExisted_Flag = new List<int>();
        }
        CharactorObj_Image.Add(img);
        CharaObjImageExisted_Flag.Add(0);
    }
    [SerializeField] private GameObject _clientCharaImageManagement_Obj;
    [SerializeField, Space(15)] private AudioSource[] Sound;
    [SerializeField] private GameObject Fireworks_Particle;
    [SerializeField] private AudioSource Fireworks_SE;
    bool Gaze_on;
    bool Card_on;
    /// <summary>
    /// Accumulated gaze seconds per object index, 15 slots, filled by FixedUpdate while gaze
    /// plotting is on.
    /// </summary>
    public static float[] Gaze_Time;
    public static int Obj_type;
    // 情報共有の為のボタン配置とタイマー
    [SerializeField] private GameObject Pin_Button;
    float counter = 0f;
    int Count_flag = 0;
    [SerializeField] private AudioSource Decision_SE;

    // グレーディングカード
    [SerializeField] private GraidingCardCreater _graidingCardCreater;
    [SerializeField] private RawImage[] graidingCardObj;
    [SerializeField] private RawImage[] graidingCardFollowObj;
    private float plane_card_SightValue = 0.58f;
    /// <summary>
    /// Six sight values, each about twice the one before, chosen by indices 0 to 5 in Card and Fon
    /// blocks; index 6 in Card blocks means the plain card instead.
    /// </summary>
    private float[] card_SightValue = { 0.009f, 0.018f, 0.036f, 0.072f, 0.15f, 0.29f };
    Texture2D plain_graidingCard_Tex;

    // 画像・音・particle
    [SerializeField] private GameObject[] IntractionManageMentObjs;
    [SerializeField] GameManager _GM;
    [SerializeField] IntractionManager _IM;
    [SerializeField] GraidingCardWPFManager _GCWPFM;
    private void Awake()
    {
        // サーバー関連
        Gaze_on = false;
        Card_on = false;
        Obj_type = 0;
        // Fixed at 15 slots; FixedUpdate logs rather than indexes when the hovered object number
        // reaches this length.
        Gaze_Time = new float[15];

        for (int i = 0; i < graidingCardObj.Length; i++)
        {
            graidingCardObj[i].enabled = false;
            graidingCardObj[i].GetComponent<CircleCollider2D>().enabled = false;
        }

        Client_TotalTime1 = 0.0f;
        Client_TotalTime2 = 0.0f;

        Pin_Button.SetActive(false);
        Pin_Button.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f);
        Count_flag = 0;

        for (int i = 0; i < graidingCardFollowObj.Length; i++)
        {
            graidingCardFollowObj[i].enabled = false;
            graidingCardFollowObj[i].GetComponent<CircleCollider2D>().enabled = false;
        }

        for (int i = 0; i < Character_Image.Length; i++)
        {
            Character_Image[i].enabled = false;
            Character_Image[i].GetComponent<BoxCollider2D>().enabled = false;
        }

        // Must run before the split below, because that split needs _ipAddress to hold a dotted
        // IPv4 string.
        GetIPAdress_PlanDNS();

        SplitIP = new int[3];
        for (int i = 0; i < SplitIP.Length; i++)
        {
            SplitIP[i] = 0;
            SplitIP[i] = int.Parse(_ipAddress.Split('.')[i]);
        }
        m_IPInputField.text = SplitIP[0].ToString() + "." + SplitIP[1].ToString() + "." + SplitIP[2].ToString() + ".";

        m_ExitClientButton.interactable = false;
        m_StartClientButton.onClick.AddListener(CustomStartClient);
        m_SendCloseButton.interactable = false;
        m_SendCloseButton.onClick.AddListener(SendCloseToServer);

        m_clientFlag = false;
        // On a successful start, the server/client setup panels are hidden and the close button is
        // enabled; that enabled button is one of the conditions FixedUpdate checks before it
        // streams pointer positions.
        OnClientStarted = () =>
        {
            m_SendCloseButton.interactable = true;
            m_StartClientButton.interactable = false;
            m_ExitClientButton.interactable = true;
            Server_UI.SetActive(false);
            Client_UI.SetActive(false);
            m_ClientMousePosText.gameObject.SetActive(false);
            Ip_txt.text = "";
            m_clientFlag = true;

            // 実験で使わないので非表示
            
            foreach (GameObject IMO in IntractionManageMentObjs)
            {
                IMO.SetActive(false);
            }
        };
        OnClientClosed = () =>
        {
            m_StartClientButton.interactable = true;
            m_SendCloseButton.interactable = false;
        };
    }
    void Start()
    {
        StartCoroutine(SetGraidingCard());
    }
    /// <summary>
    /// Waits one second before asking the card creator for the card size and the plain texture;
    /// until then plain_graidingCard_Tex is unset, so Card blocks with value 6 and Fon blocks
    /// depend on this having run.
    /// </summary>
    IEnumerator SetGraidingCard()
    {
        yield return new WaitForSeconds(1.0f);
        Vector2 _sizeDelta = _graidingCardCreater.GradingCard_sizeDelta();
        graidingCardObj[0].rectTransform.sizeDelta = _sizeDelta;
        graidingCardObj[1].rectTransform.sizeDelta = _sizeDelta;

        plain_graidingCard_Tex = _graidingCardCreater.CreateGradingCard(plane_card_SightValue);
    }

    //CustomStartClient
    void CustomStartClient()
    {
        Decision_SE.PlayOneShot(Decision_SE.clip);
        // Copies the box text into the base class address field that StartClient connects to.
        ipAddress = m_IPInputField.text;
        StartClient();
    }
    /// <summary>
    /// Lets other code start the connection with a given address; it writes the address into the
    /// input box first, so the box and the connection stay in agreement.
    /// </summary>
    public void CustomStartClient(string ip)
    {
        Debug.Log(ip);
        m_IPInputField.text = ip;
        CustomStartClient();
        
    }
    /// <summary>
    /// Time.deltaTime read inside FixedUpdate is the fixed step, so the counter and gaze timers
    /// advance by that step each call.
    /// </summary>
    void FixedUpdate()
    {
        // マウスの位置をサーバ側に送信(!subはいらない絶対、2020/02/13)
        Vector3 mousePos = Input.mousePosition;
        mousePos.z = 0;
        Vector3 resultPos = Camera.main.ScreenToWorldPoint(mousePos);

        if (m_Client != null)
        {
            // Pointer streaming stops once Close is sent, because SendCloseToServer disables the
            // close button, and while gaze plotting is on, when ObjT blocks carry the position
            // instead.
            if (m_Client.Connected && m_SendCloseButton.interactable && !Gaze_on)
            {
                string msg = string.Format(CultureInfo.InvariantCulture, "Mouse Pos{0}{1}{0}{2}{0}!sub", wordSepChar, resultPos.x, resultPos.y) + blockSepChar;
                CustomSendMessageToServer(msg);

                // 一定間隔でポイントを送信
            }
        }
        // A one-shot 5-second timer: once Count_flag is 1, the pin button's colour is reset to
        // white after five seconds and the flag returns to 0.
        if (Count_flag == 1)
        {
            counter += Time.deltaTime;
            if(counter >= 5)
            {
                Pin_Button.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f);
                counter = 0;
                Count_flag = 0;
            }
        }
        if (Gaze_on)
        {
            // The hovered object number indexes Gaze_Time; only numbers below 15 are timed and
            // sent.
            if (Mouse_Over_Time.MouseOver_flag < Gaze_Time.Length)
            {
                if (Mouse_Over_Time.Over)
                {
                    Gaze_Time[Mouse_Over_Time.MouseOver_flag] += Time.deltaTime;
                }
                string msg = string.Format(CultureInfo.InvariantCulture, "ObjT{0}{1}{0}{2}{0}{3}{0}{4}{0}", wordSepChar, Mouse_Over_Time.MouseOver_flag, Gaze_Time[Mouse_Over_Time.MouseOver_flag], resultPos.x, resultPos.y) + blockSepChar;
                CustomSendMessageToServer(msg);
            }
            else
            {
                Debug.Log("Over Array [GazeTime] ::" + Mouse_Over_Time.MouseOver_flag.ToString());
            }
        }
    }
    void OnGUI()
    {
    }

    void CustomSendMessageToServer(string newMsg)
    {
        SendMessageToServer(newMsg);
    }
    void SendCloseToServer()
    {
        // Sent without a trailing '#', unlike the command blocks.
        SendMessageToServer("Close");
        m_SendCloseButton.interactable = false;
    }

    protected override void ClientLog(string msg, Color color)
    {
        base.ClientLog(msg, color);
        // A message ending in '#' yields a final empty block, which matches no command in
        // HandleBlock.
        string[] blocks = msg.Split(blockSepChar);
        for (int i = 0; i < blocks.Length; i++)
        {
            // カード
            HandleBlock(blocks[i]);
        }
    }
    /// <summary>
    /// Dispatches one block by substring tests, not exact matches, and the checks are independent
    /// ifs, so one block runs every branch whose keyword it contains; the else-if chains below
    /// exist where one keyword is part of another.
    /// </summary>
    void HandleBlock(string msg)
    {
        // Client起動中の処理
        if (msg.Contains("Card"))
        {
            Card_on = true;
            // "Card@a@b" sets the left and right cards; e.g. "Card@2@6" gives the left card a
            // texture from sight value 0.036 and the right the plain texture.
            sprite_type1 = int.Parse(msg.Split(wordSepChar)[1]);
            sprite_type2 = int.Parse(msg.Split(wordSepChar)[2]);
            if (sprite_type1 == 6)
            {
                graidingCardObj[0].texture = plain_graidingCard_Tex;
            }
            else
            {
                graidingCardObj[0].texture = _graidingCardCreater.CreateGradingCard(card_SightValue[sprite_type1]);
            }
            if (sprite_type2 == 6)
            {
                graidingCardObj[1].texture = plain_graidingCard_Tex;
            }
            else
            {
                graidingCardObj[1].texture = _graidingCardCreater.CreateGradingCard(card_SightValue[sprite_type2]);
            }

            for (int i = 0; i < graidingCardObj.Length; i++)
            {
                graidingCardObj[i].enabled = true;
                graidingCardObj[i].GetComponent<CircleCollider2D>().enabled = true;
            }
        }
        if (msg.Contains("Coff"))
        {
            Card_on = false;
            for (int i = 0; i < graidingCardObj.Length; i++)
            {
                graidingCardObj[i].enabled = false;
                graidingCardObj[i].GetComponent<CircleCollider2D>().enabled = false;
            }
        }
        if (msg.Contains("GazePlot:on"))
        {
            Gaze_on = true;
            // Resets the two card hover timers only while cards are shown, so the times reported
            // at GazePlot:off cover just this gaze period.
            if (Card_on)
            {
                Mouse_OnTime1.Mouse_Time1 = 0.0f;
                Mouse_OnTime2.Mouse_Time2 = 0.0f;
            }
        }
        if (msg.Contains("GazePlot:off"))
        {
            Gaze_on = false;
            if (Card_on)
            {
                Client_TotalTime1 = Mouse_OnTime1.Mouse_Time1;
                Client_TotalTime2 = Mouse_OnTime2.Mouse_Time2;
                // Reply format: "Time@t1@t2@#". Both times are written culture-invariant, as
                // every number that crosses the link is.
                string reply = string.Format(CultureInfo.InvariantCulture, "Time{0}{1}{0}{2}{0}", wordSepChar, Client_TotalTime1, Client_TotalTime2) + blockSepChar;
                CustomSendMessageToServer(reply);
            }
        }
        // "Fon@n" shows the follow cards: the first with sight value n (0 to 5), the second always
        // plain.
        if (msg.Contains("Fon"))
        {
            int sight_type;
            sight_type = int.Parse(msg.Split(wordSepChar)[1]);
            graidingCardFollowObj[0].texture = _graidingCardCreater.CreateGradingCard(card_SightValue[sight_type]);
            graidingCardFollowObj[1].texture = plain_graidingCard_Tex;
            for (int i = 0; i < graidingCardFollowObj.Length; i++)
            {
                graidingCardFollowObj[i].enabled = true;
                graidingCardFollowObj[i].GetComponent<CircleCollider2D>().enabled = true;
            }
        }
        if (msg.Contains("Foff"))
        {
            for (int i = 0; i < graidingCardFollowObj.Length; i++)
            {
                graidingCardFollowObj[i].enabled = false;
                graidingCardFollowObj[i].GetComponent<CircleCollider2D>().enabled = false;
            }
        }
        if (msg.Contains("Follow"))
        {
            int Which_inputPage;

            float Target_x, Target_y;
            Which_inputPage = int.Parse(msg.Split(wordSepChar)[1]);
            Target_x = float.Parse(msg.Split(wordSepChar)[2], CultureInfo.InvariantCulture);
            Target_y = float.Parse(msg.Split(wordSepChar)[3], CultureInfo.InvariantCulture);

            // Moving it to last sibling draws it above the other UI elements; z is fixed at 90 and
            // only x and y come from the server.
            graidingCardFollowObj[Which_inputPage].GetComponent<RectTransform>().SetAsLastSibling();
            graidingCardFollowObj[Which_inputPage].transform.position = new Vector3(Target_x, Target_y, 90.0f);
        }
        if (msg.Contains("Sound"))
        {
            int SE_number;
            SE_number = int.Parse(msg.Split(wordSepChar)[1]);
            StartCoroutine(_IM.PushSoundButton_Receive(SE_number));
        }
        if (msg.Contains("Fireworks"))
        {
            float Fireworks_x, Fireworks_y;
            Fireworks_x = float.Parse(msg.Split(wordSepChar)[1], CultureInfo.InvariantCulture);
            Fireworks_y = float.Parse(msg.Split(wordSepChar)[2], CultureInfo.InvariantCulture);

            // Particle kinds are chosen by number: Fireworks 0, FireS 1, Cirlce 2, StarS 3, and
            // PuyoS 4 and up; the number must be set before the coroutine starts, because the
            // coroutine is given only the position.
            _IM.IntractionParticleNumber_Int = 0;
            StartCoroutine(_IM.CreateParticle_Receive(Fireworks_x, Fireworks_y));
        }
        if (msg.Contains("FireS"))
        {
            float Fireworks_x, Fireworks_y;
            Fireworks_x = float.Parse(msg.Split(wordSepChar)[1], CultureInfo.InvariantCulture);
            Fireworks_y = float.Parse(msg.Split(wordSepChar)[2], CultureInfo.InvariantCulture);
            _IM.IntractionParticleNumber_Int = 1;
            StartCoroutine(_IM.CreateParticle_Receive(Fireworks_x, Fireworks_y));
        }
        if (msg.Contains("Cirlce"))
        {
            float Warning_x, Warning_y;
            Warning_x = float.Parse(msg.Split(wordSepChar)[1], CultureInfo.InvariantCulture);
            Warning_y = float.Parse(msg.Split(wordSepChar)[2], CultureInfo.InvariantCulture);
            _IM.IntractionParticleNumber_Int = 2;
            StartCoroutine(_IM.CreateParticle_Receive(Warning_x, Warning_y));
        }
        if (msg.Contains("StarS"))
        {
            float Fireworks_x, Fireworks_y;
            Fireworks_x = float.Parse(msg.Split(wordSepChar)[1], CultureInfo.InvariantCulture);
            Fireworks_y = float.Parse(msg.Split(wordSepChar)[2], CultureInfo.InvariantCulture);
            _IM.IntractionParticleNumber_Int = 3;
            StartCoroutine(_IM.CreateParticle_Receive(Fireworks_x, Fireworks_y));
        }
        if (msg.Contains("PuyoS"))
        {
            float Puyo_x, Puyo_y;
            string firstWord = msg.Split(wordSepChar)[0];
            Puyo_x = float.Parse(msg.Split(wordSepChar)[1], CultureInfo.InvariantCulture);
            Puyo_y = float.Parse(msg.Split(wordSepChar)[2], CultureInfo.InvariantCulture);
            _IM.IntractionParticleNumber_Int = 4 + int.Parse(firstWord.Split('%')[1]);
            StartCoroutine(_IM.CreateParticle_Receive(Puyo_x, Puyo_y));
        }
        if (msg.Contains("Character:on"))
        {
            int image_Num;
            image_Num = int.Parse(msg.Split(wordSepChar)[1]);

            // The index must already be registered through CharactorObjImage_Method, otherwise the
            // list lookup throws.
            CharactorObj_Image[image_Num].gameObject.SetActive(true);

            VibemanState.Write_Messeage("9");
        }
        if (msg.Contains("Character:off"))
        {
            int imageNum;
            imageNum = int.Parse(msg.Split(wordSepChar)[1]);

            CharactorObj_Image[imageNum].gameObject.SetActive(false);
        }
        if (msg.Contains("CharacterImage"))
        {
            int image_Num;
            float Target_x, Target_y;
            image_Num = int.Parse(msg.Split(wordSepChar)[1]);
            Target_x = float.Parse(msg.Split(wordSepChar)[2], CultureInfo.InvariantCulture);
            Target_y = float.Parse(msg.Split(wordSepChar)[3], CultureInfo.InvariantCulture);

            CharactorObj_Image[image_Num].GetComponent<RectTransform>().SetAsLastSibling();
            CharactorObj_Image[image_Num].transform.position = new Vector3(Target_x, Target_y, 90.0f);
        }
        // Large and Small send a step, applied as on the observer.
        if (msg.Contains("SizeUp"))
        {
            CharactorObj_Image[int.Parse(msg.Split(wordSepChar)[1])].transform.localScale *= 1.5f;
        }
        else if (msg.Contains("SizeDown"))
        {
            CharactorObj_Image[int.Parse(msg.Split(wordSepChar)[1])].transform.localScale /= 1.5f;
        }
        else if (msg.Contains("Size"))
        {
            int image_Num;
            float image_Value;
            image_Num = int.Parse(msg.Split(wordSepChar)[1]);
            image_Value = float.Parse(msg.Split(wordSepChar)[2], CultureInfo.InvariantCulture);

            // "Size@n@v" sets an absolute scale, overwriting any earlier steps; z stays 1.
            CharactorObj_Image[image_Num].transform.localScale = new Vector3(image_Value, image_Value, 1);
        }
        if (msg.Contains("Output"))
        {
            // Answers the server's "Output" probe with a single "Input#" block.
            string reply = "Input" + blockSepChar;
            CustomSendMessageToServer(reply);
        }
        if (msg.Contains("BackGround"))
        {
            string[] messages = msg.Split(wordSepChar);
            // Passes every field, keyword included, so the receiver reads its values from index 1
            // on.
            _GM.ReceivebackGroundColorData(messages);
        }
        // The observer's check carries all its values; the player answers with its own, and the
        // observer resends the slots that differ.
        if (msg.Contains("DropDown_Check"))
        {
            _IM.IntractionDropDownValue_CheckSend();
        }
        else if (msg.Contains("DropDown"))
        {
            string[] messages = msg.Split(wordSepChar);
            // "DropDown@a@b@c" carries three integers, handed on in order.
            _IM.IntractionDropdownValue_Mirror(int.Parse(messages[1]), int.Parse(messages[2]), int.Parse(messages[3]));
        }
        if (msg.Contains("ParamWPF"))
        {
            _GCWPFM.ServerToClientDataRecieveMethod(msg);
        }
        // Any block containing "UI" comes here, and field 1 must parse as "True" or "False".
        if (msg.Contains("UI"))
        {
            string[] messages = msg.Split(wordSepChar);
            StartCoroutine(ExtendUI_Management(bool.Parse(messages[1])));
        }
        // FEC : 音声誘導の誘導時のSE(サーバーフォルダ)_ONOFFの切替コマンド
        if (msg.Contains("InteractionSE"))
        {
            string[] message = msg.Split(wordSepChar);
            _IM.IntractionParticleSE_Flag = bool.Parse(message[1]);
        }
    }
    protected override void ClientLog(string msg)
    {
        base.ClientLog(msg);
    }

    /// <summary>
    /// ネットワークインタフェースの情報を取得する
    /// </summary>
    private void GetIpAddress()
    {
        _selectNetworkInterfaceDropdown.options.Clear();
        _networkInterfaces.Clear();

        //自身のコンピュータのネットワークインタフェース情報を取得
        NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

        var flagPriorityInterface = false;

        //ネットワークインタフェース情報を一つずつ処理する
        foreach (var networkInterface in networkInterfaces)
        {
            //インタフェースのIPアドレス情報を取得
            foreach (var unicastIpAddressInformation in networkInterface.GetIPProperties().UnicastAddresses)
            {
                // These type checks sit in the inner loop, so loopback and tunnel interfaces are
                // skipped one address at a time; the result is the same as skipping the interface.
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel) continue;

                //IPv4アドレスかつloではない、0.0.0.0ではない場合はリストに追加。
                if (unicastIpAddressInformation.Address.AddressFamily.ToString() == "InterNetwork" && networkInterface.Name != "lo" && networkInterface.Name != "lo0" && unicastIpAddressInformation.Address.ToString().IndexOf("169.254") == -1)
                {
                    _networkInterfaces.Add(new NetworkInterfaceData(networkInterface.Name, unicastIpAddressInformation.Address));
                    _selectNetworkInterfaceDropdown.options.Add(new Dropdown.OptionData(_networkInterfaces[_networkInterfaces.Count - 1].InterfaceName));

                    // A match with the configured interface name wins: its address is used and it
                    // becomes the selected option.
                    if (networkInterface.Name == _priorityIntafaceName)
                    {
                        _ipAddress = unicastIpAddressInformation.Address.ToString();
                        _selectNetworkInterfaceDropdown.value = _selectNetworkInterfaceDropdown.options.Count - 1;
                        flagPriorityInterface = true;
                    }

                    _selectNetworkInterfaceDropdown.RefreshShownValue();
                }
            }
        }

        if (!flagPriorityInterface)
        {
            // Falls back to the first listed interface only when no address is set yet, so a value
            // already in _ipAddress is kept.
            if (_selectNetworkInterfaceDropdown.options.Count > 0 && _ipAddress == string.Empty)
            {
                _selectNetworkInterfaceDropdown.value = 0;
                _ipAddress = _networkInterfaces[0].IpAddress.ToString();
            }
        }
    }

    public void OnUpdatedSelectInterfaceDropdownValue()
    {
        Debug.Log("Select interface : " + _networkInterfaces[_selectNetworkInterfaceDropdown.value].InterfaceName);
        // Works because options and _networkInterfaces were appended together in GetIpAddress, so
        // equal indices name the same interface.
        _ipAddress = _networkInterfaces[_selectNetworkInterfaceDropdown.value].IpAddress.ToString();
    }

    /// <summary>
    /// IPアドレスを取得する(二つ以上のネットワークインタフェースがある場合は別の方法を使用)
    /// </summary>
    private void GetIPAdress_PlanDNS()
    {
        // Every IPv4 entry overwrites _ipAddress, so the last one in the host's address list is
        // kept; with none, the earlier value stays.
        foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                System.Console.WriteLine("IP Address = " + ip.ToString());
                _ipAddress = ip.ToString();
            }
        }
    }
    /// <summary>
    /// Written as a coroutine but completes in its first step after setting the panel's visibility
    /// from the flag.
    /// </summary>
    private IEnumerator ExtendUI_Management(bool which)
    {
        if (!which)
        {
            _clientCharaImageManagement_Obj.SetActive(false);
        }
        else
        {
            _clientCharaImageManagement_Obj.SetActive(true);
        }

        yield return null;
    }
    /// <summary>
    /// Public entry point for other components to send a block; callers must add the '#' terminator
    /// themselves, as the messages built in this file do.
    /// </summary>
    public void CustomSendMessageToServer_Method(string msg)
    {
        CustomSendMessageToServer(msg);
    }
}
