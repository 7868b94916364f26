/*
 * Runs the observer side of a two-machine gaze session on top of the inherited Server connection.
 * Button handlers and the UI toggle send text commands to one client; each command is a block
 * ending in '#', with fields split by '@'. Incoming text reaches ServerLog (or StandAloneLog with
 * no network). Each block is routed through HandleBlock, which parses gaze points, object dwell
 * records, timing totals and liveness replies. Parsed samples go into static collections
 * (Object_Dictionary, Data_List and GazeView's lists) that other scripts read. Awake wires the UI
 * and picks an address, Start builds the dictionary, CustomStartServer starts the server and the
 * liveness loop, and CloseServer ends that loop.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using System.Net;
using System.Net.NetworkInformation;
using TMPro;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Debug = UnityEngine.Debug;
using System.Threading; 

public class CustomServer : Server
{
    /// <summary>
    /// Separators of the text protocol: '#' ends a block (one command or sample) and '@' splits the
    /// fields inside it. Every outgoing string ends in blockSepChar, and incoming text is split on
    /// both. Changing either breaks parsing on the other side.
    /// </summary>
    private const char blockSepChar = '#';
    private const char wordSepChar = '@';

    [Header("UI References")]

    [SerializeField] private Button m_StartServerButton;
    [SerializeField] private Button m_StartGazeButton;
    [SerializeField] private Button m_CloseServerButton;
    [SerializeField] private GameObject Gaze_obj;
    [SerializeField] private Text m_ClientMousePosText;
    [SerializeField] private GameObject Client_UI;

    /// <summary>
    /// Address the server starts on. GetIPAdress_PlanDNS fills it in Awake, and the dropdown
    /// handler can replace it. If neither finds an address, the inspector value stays.
    /// </summary>
    [SerializeField] private string _ipAddress;
    [SerializeField]
    private string _priorityIntafaceName;
    [SerializeField]
    private Dropdown _selectNetworkInterfaceDropdown;
    [SerializeField] private Text Ip_txt;
    //Cardボタン ======================================================>
    [Space(15f)][SerializeField] private GameObject m_CardButton;
    [SerializeField] private Image m_CardButton_Image;
    [SerializeField] private Sprite[] Card;
    [SerializeField] private Image[] Card_Image;
    /// <summary>
    /// Card_on is true while the two static grading cards are shown. Card_flag flips between 0 and
    /// 1 each time they are switched on, which swaps which side gets the acuity card.
    /// </summary>
    private bool Card_on;
    [SerializeField] private GameObject CardLevel_Button;
    private int Card_type;
    private int Card_flag;
    [SerializeField] private Text TotalTime1_txt;
    [SerializeField] private Text Percent1_txt;
    private float Server_TotalTime1;
    [SerializeField] private Text TotalTime2_txt;
    [SerializeField] private Text Percent2_txt;
    private float Server_TotalTime2;
    //Followボタン ====================================================> 
    [Space(15f)][SerializeField] private GameObject Follow_Button;
    [SerializeField] private Image FollowButton_Image;
    [SerializeField] private Image[] Follow_Image;
    private bool Follow_on;
    //Plane Pos==============================>
    public float clientPosX;
    public float clientPosY;
    /// <summary>
    /// Three-state gaze recording cycle used by GazePlot: 0 idle ("Start"), 1 recording ("Stop"), 2
    /// finished with a heat map ("Clear").
    /// </summary>
    private int Gaze_on;
    //Character =============================================================>
    [Space(15f)][SerializeField] private GameObject[] Character_Button;
    [SerializeField] private GameObject[] Character_SizeButton;  //0: 大　1:小
    [SerializeField] private Image[] CharacterBtn_Image;  //0: Image, 1:正面　2:側面　3:背面
    [SerializeField] private Image[] Character_Image;
    /// <summary>
    /// Extra images whose screen positions are sampled with each gaze block; it stays null until
    /// CharactorObjImage_Method is first called.
    /// </summary>
    private List<Image> CharactorObj_Image = null;
    /// <summary>
    /// Registers an image for sampling and gives it dictionary key Count + 4, so the first image
    /// gets 4, the next 5, and so on. Must run after Start, because Start creates Object_Dictionary
    /// and would replace any keys added earlier. Adding a key that already exists makes
    /// Dictionary.Add throw.
    /// </summary>
    public void CharactorObjImage_Method(Image img)
    {
        if(CharactorObj_Image == null){
            CharactorObj_Image = new List<Image>();
        }
        Object_Dictionary.Add(CharactorObj_Image.Count + 4, new List<Vector3>());
        CharactorObj_Image.Add(img);
    } 
    /// <summary>
    /// Sized 6. Awake writes one slot per Character_Button, so that array must not be longer than
    /// six.
    /// </summary>
    public static bool[] Chara_on = new bool[6]; //true: On, false: Off
    public static int Character_type;
    //======================================================================>
    public static Dictionary<int, List<Vector3>> Object_Dictionary;
    public string this_ip { get; set; }
    //Server側のMapの設定＝＝＝＝＝＝＝＝=^＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝>
    public static List<Data> Data_List;
    /// <summary>
    /// One dwell record: the tag text and the dwell value, both taken from fields of an "ObjT"
    /// block.
    /// </summary>
    public class Data
    {
        public string Tag { get; set; }
        public float Dwell { get; set; }
        public Data(string Tag, float Dwell)
        {
            this.Tag = Tag;
            this.Dwell = Dwell;
        }
    }
    /// <summary>
    /// Running time stamp added to GazeView.GameTime per sample. It grows by Time.deltaTime for
    /// every sample, so two samples handled in one 0.016 s frame raise it by 0.032. GazePlot resets
    /// it to 0 when recording starts.
    /// </summary>
    private float timer;
    //= = = ==  = = = == = = = = = == = = = = = = = = = == = = > 
    //新規
    [Space(15f)][SerializeField] private GameObject Sound_Button;
    [Space(15f)][SerializeField] private GameObject Fireworks_Button;
    [SerializeField] private GameObject Fireworks_Particle;
    [SerializeField] private AudioSource Fireworks_SE;
    private bool Fireworks_on;
    private float Fire_count;
    [SerializeField] private GameObject Pin_Button;
    /// <summary>
    /// Liveness flag: cleared by the monitor just before each wait and set by HandleBlock whenever
    /// any block arrives.
    /// </summary>
    private bool connectionCheckFlag;
    /// <summary>
    /// True between CustomStartServer and CloseServer; the monitor loop runs only while it holds.
    /// </summary>
    private bool Server_flag;
    //==================================================
    [SerializeField] private Canvas connectionCheckReport_Canvas;
    [SerializeField] private TextMeshProUGUI connectionCheckReport_Text;
    //====================================================
    [SerializeField] private AudioSource Decision_SE;
    [SerializeField] private Toggle Record;
    //===================================================
    [SerializeField] private GraidingCardCreater _graidingCardCreater;
    [SerializeField] private RawImage[] graidingCardObj;
    [SerializeField] private RawImage[] graidingCardFollowObj;
    private Texture2D plain_graidingCard_Tex;
    //==================================================
    [SerializeField] private GazeLinkLine_Create _GLLC;
    [SerializeField] private IntractionManager _IM;
    /// <summary>
    /// Set once the first block arrives after a client address is known, so the address label and
    /// dropdown mirror run one time. Only Awake clears it.
    /// </summary>
    private bool client_connect_flag;
    //===================================================
    [SerializeField] private Toggle extendUI_toggle;
    //==========================
    [SerializeField] private GameManager _GM;
    [SerializeField] private GraidingCardWPFManager _GCWPFM;
    /// <summary>
    /// Captured in Awake, which Unity runs on the main thread. StandAlone_GazePoint posts to it so
    /// that work from other threads reaches Unity objects on that thread.
    /// </summary>
    SynchronizationContext main_thread = null;
    private Vector2 eyePosZ = new Vector2();
    private List<EyePosData> eyePosDataList;
    private List<HeadPosData> headPosDataList;
    private List<HeadRotData> headRotDataList;

    /// <summary>
    /// Acuity holds the labels, and card_SightValue the same numbers as floats, index by index.
    /// Card_type indexes both and is kept in 0..5 by the level buttons.
    /// </summary>
    string[] Acuity = { "0.009", "0.018", "0.036", "0.072", "0.15", "0.29" };
    float plane_card_SightValue = 0.58f;
    float[] card_SightValue = { 0.009f, 0.018f, 0.036f, 0.072f, 0.15f, 0.29f };

    List<NetworkInterfaceData> _networkInterfaces = new List<NetworkInterfaceData>();
    /// <summary>
    /// Resets all toggles and hidden objects before the first frame, then picks the server address
    /// and wires the three server buttons. Card_type is 0 here, so the level button reads the first
    /// label, "0.009", and the card creator gets 0.009f.
    /// </summary>
    protected virtual void Awake()
    {
        Gaze_on = 0;
        Follow_on = false;
        Fireworks_on = false;
        Record.isOn = false; //标本文件录制功能
        Gaze_obj.SetActive(false); //gaze图
        CardLevel_Button.GetComponentInChildren<Text>().text = "視力\n" + Acuity[Card_type];
        //pin按钮
        Pin_Button.SetActive(false);
        Pin_Button.GetComponent<Image>().color = new Color(1, 1, 1);
        //Follow按钮
        Follow_Button.SetActive(false);
        // The follow cards start hidden with their colliders and outlines off, so they cannot be
        // hit or highlighted until Click_FollowBtn enables them.
        for (int i = 0; i < graidingCardFollowObj.Length; i++)
        {
            graidingCardFollowObj[i].enabled = false;
            graidingCardFollowObj[i].GetComponent<CircleCollider2D>().enabled = false;
            graidingCardFollowObj[i].GetComponent<Outline>().enabled = false;
        }
        //三个按钮
        Sound_Button.SetActive(false);
        Fireworks_Button.SetActive(false);
        // Character_SizeButton and Character_Image are indexed by Character_Button's index, so
        // each needs at least as many items.
        for (int i = 0; i < Character_Button.Length; i++)
        {
            Character_Button[i].SetActive(false);
            Character_SizeButton[i].SetActive(false);
            Character_Image[i].enabled = false;
            Character_Image[i].GetComponent<BoxCollider2D>().enabled = false;
            Character_Image[i].GetComponent<Outline>().enabled = false;
            Chara_on[i] = false;
        }
        //Mapping初期状態
        TotalTime1_txt.text = "";
        TotalTime2_txt.text = "";
        Percent1_txt.text = "";
        Percent2_txt.text = "";
        Server_TotalTime1 = 0;
        Server_TotalTime2 = 0;
        Server_flag = false;
        //代表カード
        for (int i = 0; i < graidingCardObj.Length; i++)
        {
            graidingCardObj[i].enabled = false;
        }
        Card_on = false;
        Card_flag = 0;
        //IPAddressの球り方
        GetIPAdress_PlanDNS();
        Ip_txt.text = "IP Address: " + _ipAddress;
        this_ip = _ipAddress;
        client_connect_flag = false;
        //=================================================================================
        //ボタンメソッド
        m_StartServerButton.interactable = true;
        // Only the start button is usable at first. Gaze is enabled by CustomStartServer or
        // Init_StandAlone, and Close only after a client connection closes.
        m_StartServerButton.onClick.AddListener(CustomStartServer);
        m_StartGazeButton.interactable = false;
        m_CardButton.SetActive(false);
        m_StartGazeButton.onClick.AddListener(GazePlot);
        m_CloseServerButton.interactable = false;
        m_CloseServerButton.onClick.AddListener(CloseServer);

        _graidingCardCreater.selectedSight = card_SightValue[Card_type];
        Init_ExtendUIToggle();

        //MainThreadメモ
        main_thread = SynchronizationContext.Current;
    }
    /// <summary>
    /// Rebuilds the static collections each time this component starts. That drops data from any
    /// earlier instance and adds keys 0..Card_Image.Length-1 and 2..graidingCardFollowObj.Length+1.
    /// </summary>
    void Start()
    {
        Object_Dictionary = new Dictionary<int, List<Vector3>>();
        Data_List = new List<Data>();
        for (int i = 0; i < Card_Image.Length; i++)
        {
            Object_Dictionary.Add(i, new List<Vector3>());
        }
        for (int i = 0; i < graidingCardFollowObj.Length; i++)
        {
            Object_Dictionary.Add(i + 2, new List<Vector3>());
        }
        // The plain card texture is made one second later. Until then plain_graidingCard_Tex is
        // null, so a card or follow click before that shows an empty slot.
        StartCoroutine(SetGraidingCard());
    }

    void Init_CheckConnectionState()
    {
        CheckConnectionState();
    }

    /// <summary>
    /// Waits one second before asking the creator for the plain card at plane_card_SightValue, then
    /// keeps that texture for every later card and follow display.
    /// </summary>
    IEnumerator SetGraidingCard()
    {
        yield return new WaitForSeconds(1);
        plain_graidingCard_Tex = _graidingCardCreater.CreateGradingCard(plane_card_SightValue);
    }
    void Init_ExtendUIToggle()
    {
        // isOn is set before the listener is added, so this first change sends nothing. After
        // that, each change sends "UI@True@#" or "UI@False@#", using bool.ToString.
        extendUI_toggle.isOn = true;
        extendUI_toggle.onValueChanged.AddListener((a) =>
        {
            string str = string.Format("UI@{0}@", extendUI_toggle.isOn) + blockSepChar;
            CustomSendMessageToClient(str);
        });
    }
    /// <summary>
    /// Polls every 100 ms, but only after the server has started. About every 3 s (30 ticks of 0.1)
    /// it sends "Output" and waits 2 s for any reply. If none arrives, the pin turns red and a ping
    /// check runs, and the pin turns green again only if that check reports 1. The loop ends once
    /// the server is closed; starting it again starts a new loop.
    /// </summary>
    async void CheckConnectionState()
    {
        // time counts up in 0.1 steps with each 100 ms pass. It is reset only when a check is
        // sent, so the 2 s wait and any ping check add to the interval. A healthy link therefore
        // sends about every 5 s.
        float time = 0;
        float flashTime = 3f;
        const int PING_WAIT_TIME = 2000;
        while (true)
        {
            if (Server_flag)
            {
                time += 0.1f;
                if (time > flashTime)
                {
                    time = 0;
                    string str = "Output" + blockSepChar;

                    CustomSendMessageToClient(str);
                    connectionCheckFlag = false;
                    // connectionCheckFlag is cleared just before this wait. HandleBlock sets
                    // it again on any incoming block.
                    await Task.Delay(PING_WAIT_TIME);
                    if (!connectionCheckFlag)
                    {
                        Pin_Button.GetComponent<Image>().color = new Color(1, 0, 0);
                        if (await checkConnection() == 1)
                        {
                            Pin_Button.GetComponent<Image>().color = new Color(0.3f, 1, 0.3f);
                        }
                    }
                    else
                    {
                        Pin_Button.GetComponent<Image>().color = new Color(0.3f, 1, 0.3f);
                    }
                }
                await Task.Delay(100);
                continue;
            }

            // The server was closed: this loop ends, and a new start starts a new one.
            break;
        }
    }

    /// <summary>
    /// Runs when a liveness reply is missing: sends another "Output" and pings the client on a
    /// worker thread. The echo result is read from connectionCheckFlag after the ping, so a reply
    /// that came during the ping counts. Returns 1 only for that echo; the ping result shows in the
    /// report text but does not change the return value.
    /// </summary>
    private async Task<int> checkConnection()
    {
        int connectionState = 0;
        string extendText = "echo ";
        try
        {
            // "None" is what the inherited ClientIPAddress returns when no client is known. The
            // early return still runs the finally block, so the caller waits the full 5 s.
            string c_ip = ClientIPAddress();
            if (c_ip == "None")
            {
                return connectionState;
            }
            string str = "Output" + blockSepChar;
            CustomSendMessageToClient(str);
            // The ping output is text; a reply line containing "TTL" is taken as a ping success in
            // the report.
            string _echo = await Task.Run(() => CmdProcess.PingProc(c_ip));
            connectionCheckReport_Canvas.enabled = true;
            if (connectionCheckFlag)
            {
                extendText += "OK";
                connectionState = 1;
            }
            else
            {
                extendText += "NO";
            }
            extendText += "\nping ";
            if (_echo.Contains("TTL"))
            {
                extendText += "OK";
            }
            else
            {
                extendText += "NO";
            }
            connectionCheckReport_Text.text = extendText;
            // Stores the raw ping output, with an empty error and exit code 0, through WriteData.
            WriteData(_echo, "", 0);

        }
        catch
        {
            extendText += "\nping NO";
            connectionCheckReport_Text.text = extendText;
        }
        finally
        {
            // Keeps the report visible for 5 s. The monitor loop awaits this whole method, so its
            // next check is delayed by the ping plus these 5 s.
            await Task.Delay(5000);
            connectionCheckReport_Canvas.enabled = false;
        }
        return connectionState;
    }
    /// <summary>
    /// Rewrites PingData.txt under streamingAssetsPath on each call, because append is false. It
    /// holds three lines: echo, error and exit code. Any I/O error is logged and not rethrown.
    /// </summary>
    void WriteData(string echo, string error, int exitCode)
    {
        try
        {
            string _fileName = "PingData";
            StreamWriter sw = new StreamWriter(
            Application.streamingAssetsPath + "\\" + _fileName + ".txt", false);
            sw.WriteLine(echo);
            sw.WriteLine(error);
            sw.WriteLine(exitCode);

            sw.Close();
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex);
        }
    }
    //花火 ================================================>
    public void CreateFireWorks()
    {
        // Spawns fireworks where the mouse is and sends the same world point to the client. Does
        // nothing unless Fireworks_on is set.
        if (Fireworks_on)
        {
            //変更点============================>
            Vector3 this_place = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            string str = string.Format(CultureInfo.InvariantCulture, "Fireworks@{0}@{1}@", this_place.x, this_place.y) + blockSepChar;
            CustomSendMessageToClient(str);
            GameObject Fireworks = Instantiate(Fireworks_Particle);
            Fireworks.transform.position = new Vector3(this_place.x, this_place.y, 0);
            Fireworks_SE.PlayOneShot(Fireworks_SE.clip);
        }
    }
    /// <summary>
    /// While Follow_operate reports dragging, every physics step outlines only the selected follow
    /// card, draws it on top, and sends its position. The send rate therefore follows the fixed
    /// timestep.
    /// </summary>
    void FixedUpdate()
    {
        if (Follow_operate.Follow_on)
        {
            for (int i = 0; i < graidingCardFollowObj.Length; i++)
            {
                if (i == Follow_operate.Follow_type)
                    graidingCardFollowObj[i].GetComponent<Outline>().enabled = true;
                else
                    graidingCardFollowObj[i].GetComponent<Outline>().enabled = false;
            }
            graidingCardFollowObj[Follow_operate.Follow_type].GetComponent<RectTransform>().SetAsLastSibling();
            string strw = string.Format(CultureInfo.InvariantCulture, "Follow@{0}@{1}@{2}@", Follow_operate.Follow_type, Follow_operate.Image_position.x, Follow_operate.Image_position.y) + blockSepChar;
            CustomSendMessageToClient(strw);
        }

    }


    /// <summary>
    /// Start-button handler. It calls the base StartServer directly, so the StartServer override
    /// below is not used on this path; this method disables the button itself.
    /// </summary>
    public void CustomStartServer()
    {
        Decision_SE.PlayOneShot(Decision_SE.clip);
        // Copies the chosen address into the inherited ipAddress before the base start runs.
        ipAddress = _ipAddress;
        base.StartServer();
        m_StartServerButton.interactable = false;
        m_StartGazeButton.interactable = true;
        Client_UI.SetActive(false);
        Gaze_obj.SetActive(true);
        Pin_Button.SetActive(true);
        // Server_flag must be true before the loop starts, or its first pass sees false and the
        // loop ends at once.
        Server_flag = true;
        Ip_txt.text = "IP Address Observer:" + _ipAddress;
        // Starts the monitor loop, which ends when the server is closed.
        Init_CheckConnectionState();
    }
    /// <summary>
    /// One button steps through Gaze_on 0→1→2→0 and sends "GazePlot:on" or "GazePlot:off" to the
    /// client. Stopping builds the heat map and, if Record was on, ends the movie. Clear rejects
    /// the heat map.
    /// </summary>
    private void GazePlot()
    {
        Decision_SE.PlayOneShot(Decision_SE.clip);
        // Starting also clears the four timing labels and the heat map and line canvases, and
        // zeroes timer, so each recording begins empty.
        if (Gaze_on == 0)
        {
            //変更点=============================
            string str = "GazePlot:on" + blockSepChar;
            CustomSendMessageToClient(str);
            Gaze_on = 1;
            m_StartGazeButton.GetComponentInChildren<Text>().text = "Stop";

            GazeView gazeView = FindObjectOfType<GazeView>();
            // Init sets playDate, which names both the CSV and the movie.
            gazeView.Init();
            if (Record.isOn)
            {
                FindObjectOfType<AudioCreateAndMakeMovie>().StartManager("EyeMoT3D_Vision_" + gazeView.playDate, Screen.width, Screen.height);
            }
            TotalTime1_txt.text = "";
            TotalTime2_txt.text = "";
            Percent1_txt.text = "";
            Percent2_txt.text = "";
            gazeView.hm_canvas.SetActive(false);
            gazeView.line_canvas.SetActive(false);
            timer = 0;
        }
        else if (Gaze_on == 1)
        {
            //変更点=========================================
            string str = "GazePlot:off" + blockSepChar;
            // The movie is ended only if Record is still on, so turning Record off during a
            // recording skips EndManager.
            CustomSendMessageToClient(str);
            Gaze_on = 2;
            m_StartGazeButton.GetComponentInChildren<Text>().text = "Clear";
            if (Record.isOn)
            {
                FindObjectOfType<AudioCreateAndMakeMovie>().EndManager();
            }
            FindObjectOfType<GazeView>().HeatMapCreating();
        }
        else if (Gaze_on == 2)
        {
            Gaze_on = 0;
            m_StartGazeButton.GetComponentInChildren<Text>().text = "Start";
            FindObjectOfType<GazeView>().HeatMapReject();
        }
    }
    /// <summary>
    /// Toggles the two static grading cards. Turning them on forces follow mode off (sending
    /// "Foff") and hides the level button. Turning them off sends "Coff" and shows the level button
    /// again, so card and follow displays are never on together.
    /// </summary>
    public void Click_CardBtm()
    {
        Decision_SE.PlayOneShot(Decision_SE.clip);
        if (!Card_on)
        {
            // Card_flag flips before it is read, so successive openings alternate. The first
            // opening sets 1, the card appears in slot 0 and the message is "Card@type@6@"; the
            // next opening uses slot 1.
            if (Card_flag == 0)
            {
                Card_flag = 1;
            }
            else if (Card_flag == 1)
            {
                Card_flag = 0;
            }
            if (Card_flag == 0)
            {
                //変更点======================================                
                //---------------- Man--------------------->
                string str = string.Format("Card@{0}@{1}@", 6, Card_type) + blockSepChar;
                // The slot showing the plain texture is sent as 6; the other field carries
                // Card_type. With Card_type 2 this block is "Card@6@2@#".
                CustomSendMessageToClient(str);
                // The plain texture is made once in SetGraidingCard.
                graidingCardObj[0].texture = plain_graidingCard_Tex;
                // A fresh acuity texture is made on every opening at the current Card_type.
                graidingCardObj[1].texture = _graidingCardCreater.CreateGradingCard(card_SightValue[Card_type]);
            }
            if (Card_flag == 1)
            {
                //変更点=================================
                //--------------- Woman------------------------->
                string str = string.Format("Card@{0}@{1}@", Card_type, 6) + blockSepChar;
                CustomSendMessageToClient(str);
                graidingCardObj[1].texture = plain_graidingCard_Tex;
                graidingCardObj[0].texture = _graidingCardCreater.CreateGradingCard(card_SightValue[Card_type]);

            }
            for (int i = 0; i < graidingCardObj.Length; i++)
            {
                graidingCardObj[i].enabled = true;
            }

            Card_on = true;
            CardLevel_Button.SetActive(false);
            m_CardButton.GetComponent<Image>().color = new Color(1, 1, 1);
            m_CardButton_Image.color = new Color(1, 1, 1);
            // When follow mode is on, it is switched off here the same way Click_FollowBtn does
            // it, without showing the level button again.
            if (Follow_on)
            {
                //変更点============================
                string str = "Foff" + blockSepChar;
                CustomSendMessageToClient(str);
                for (int i = 0; i < graidingCardFollowObj.Length; i++)
                {
                    graidingCardFollowObj[i].enabled = false;
                    graidingCardFollowObj[i].GetComponent<CircleCollider2D>().enabled = false;
                }
                Follow_on = false;
                Follow_Button.GetComponent<Image>().color = new Color(0.5f, 0.5f, 0.5f);
                FollowButton_Image.color = new Color(0.5f, 0.5f, 0.5f);
            }
        }
        else if (Card_on)
        {
            //変更点==========================
            string str = "Coff" + blockSepChar;
            // Closing the cards clears the two images; the textures stay assigned until the next
            // opening replaces them.
            CustomSendMessageToClient(str);
            //-----------------------------------
            for (int i = 0; i < graidingCardObj.Length; i++)
            {
                graidingCardObj[i].enabled = false;
            }
            Card_on = false;
            CardLevel_Button.SetActive(true);
            m_CardButton.GetComponent<Image>().color = new Color(0.5f, 0.5f, 0.5f);
            m_CardButton_Image.color = new Color(0.5f, 0.5f, 0.5f);
        }
    }
    /// <summary>
    /// Raises the acuity index by one, up to 5, the last index of Acuity and card_SightValue. It
    /// updates the label and the creator's selectedSight. The cards on screen keep their texture
    /// until they are reopened.
    /// </summary>
    public void Click_LevelUp()
    {
        Decision_SE.PlayOneShot(Decision_SE.clip);
        if(Card_type < 5){
            Card_type += 1;
            CardLevel_Button.GetComponentInChildren<Text>().text = "視力\n" + Acuity[Card_type];
            Debug.Log("視力：" + Acuity[Card_type]);

            _graidingCardCreater.selectedSight = card_SightValue[Card_type];
        }

    }
    /// <summary>
    /// Lowers the index by one, down to 0, with the same label and creator updates as
    /// Click_LevelUp.
    /// </summary>
    public void Click_LevelDown()
    {
        Decision_SE.PlayOneShot(Decision_SE.clip);
        if(Card_type > 0)
        {
            Card_type -= 1;
            CardLevel_Button.GetComponentInChildren<Text>().text = "視力\n" + Acuity[Card_type];
            Debug.Log("視力：" + Acuity[Card_type]);
            _graidingCardCreater.selectedSight = card_SightValue[Card_type];
        }
    }
    /// <summary>
    /// Toggles follow mode. Turning it on sends "Fon@type@#", puts the acuity card in follow slot 0
    /// and the plain card in slot 1, enables their colliders for dragging, and switches static
    /// cards off with "Coff". Turning it off sends "Foff" and shows the level button again.
    /// </summary>
    public void Click_FollowBtn()
    {
        Decision_SE.PlayOneShot(Decision_SE.clip);
        if (!Follow_on)
        {
            //変更点===========================
            string str = string.Format("Fon@{0}@", Card_type) + blockSepChar;
            // With Card_type 3 the block is "Fon@3@#".
            CustomSendMessageToClient(str);
            //------------------------------------
            graidingCardFollowObj[0].texture = _graidingCardCreater.CreateGradingCard(card_SightValue[Card_type]);
            graidingCardFollowObj[1].texture = plain_graidingCard_Tex;
            for (int i = 0; i < graidingCardFollowObj.Length; i++)
            {
                graidingCardFollowObj[i].enabled = true;
                graidingCardFollowObj[i].GetComponent<CircleCollider2D>().enabled = true;
            }
            //代表カードのオフ
            CardLevel_Button.SetActive(false);
            Follow_on = true;
            Follow_Button.GetComponent<Image>().color = new Color(1, 1, 1);
            FollowButton_Image.color = new Color(1, 1, 1);
            // The same str variable is reused for the card-off command sent to the client.
            if (Card_on)
            {
                //変更点=========================
                str = "Coff" + blockSepChar;
                CustomSendMessageToClient(str);
                //------------------------------------------
                for (int i = 0; i < graidingCardObj.Length; i++)
                {
                    graidingCardObj[i].enabled = false;
                }
                Card_on = false;
                m_CardButton.GetComponent<Image>().color = new Color(0.5f, 0.5f, 0.5f);
                m_CardButton_Image.color = new Color(0.5f, 0.5f, 0.5f);
            }
        }
        else
        {
            //変更点==========================
            string str = "Foff" + blockSepChar;
            CustomSendMessageToClient(str);
            for (int i = 0; i < graidingCardFollowObj.Length; i++)
            {
                graidingCardFollowObj[i].enabled = false;
                graidingCardFollowObj[i].GetComponent<CircleCollider2D>().enabled = false;
            }
            CardLevel_Button.SetActive(true);
            Follow_on = false;
            Follow_Button.GetComponent<Image>().color = new Color(0.5f, 0.5f, 0.5f);
            FollowButton_Image.color = new Color(0.5f, 0.5f, 0.5f);
        }
    }
    public void Click_CharacterBtn()
    {

    }
    public void Change_Character(int prime)
    {

    }
    public void Click_LargeBtm()
    {

    }
    public void Click_SmallBtn()
    {

    }
    public void Click_SoundBtn()
    {

    }
    public void Click_Fireworks()
    {

    }

    /// <summary>
    /// Disables the start button after the base start. CustomStartServer calls base.StartServer
    /// directly, so this override runs only when StartServer is called through this class.
    /// </summary>
    protected override void StartServer()
    {
        base.StartServer();
        m_StartServerButton.interactable = false;
    }

    /// <summary>
    /// Single path for all outgoing commands. Callers pass a block that already ends in
    /// blockSepChar.
    /// </summary>
    void CustomSendMessageToClient(string newMsg)
    {
        SendMessageToClient(newMsg);
    }

    /// <summary>
    /// Lets the operator close the server once the client connection has closed.
    /// </summary>
    protected override void CloseClientConnection()
    {
        base.CloseClientConnection();
        m_CloseServerButton.interactable = true;
    }

    /// <summary>
    /// Clearing Server_flag ends the liveness loop after its current pass, because the loop checks
    /// the flag only at the top of each pass. The start button is enabled again for a new session.
    /// </summary>
    protected override void CloseServer()
    {
        base.CloseServer();
        Server_flag = false;
        m_StartServerButton.interactable = true;
        m_CloseServerButton.interactable = false;
    }

    protected override string ClientIPAddress()
    {
        return base.ClientIPAddress();
    }

    protected override void ServerLog(string msg)
    {
        base.ServerLog(msg);
    }

    /// <summary>
    /// Hook for incoming text: after the base logging, the text is split on '#' and each block is
    /// handled in order. A trailing '#' leaves a last empty block, which matches no tag but still
    /// runs the checks at the end of HandleBlock.
    /// </summary>
    protected override void ServerLog(string msg, Color color)
    {
        base.ServerLog(msg, color);
        // None keeps empty blocks, so one receive with several blocks is handled block by block.
        string[] blocks = msg.Split(blockSepChar, System.StringSplitOptions.None);
        for (int i = 0; i < blocks.Length; i++)
        {
            HandleBlock(blocks[i]);
        }
    }

    /// <summary>
    /// Parses one block by its tags. The first chain is exclusive: a block with '!' never reaches
    /// the plain "ObjT" or "Time" branches. The later checks all run on every block. Each sample
    /// pushes a screen point to GazeView's lists and to every Object_Dictionary entry, so all those
    /// lists grow together, one item per sample.
    /// </summary>
    void HandleBlock(string msg)
    {
        //Tobii Data Analysis
        if (msg.Contains("!"))
        {
            // tobiiP is the part before the first '!', and Sub the part between the first and
            // second '!'. Field indexes below count '@' fields across the whole block, including
            // the part after '!'.
            string tobiiP = msg.Split('!')[0];
            string Sub = msg.Split('!')[1];
            if (tobiiP.Contains("Mouse Pos"))
            {
                // Field 0 is the "Mouse Pos" label, so X and Y sit at indexes 1 and 2. Numbers
                // cross the link culture-invariant, so both sides read them alike.
                clientPosX = float.Parse(msg.Split(wordSepChar)[1], CultureInfo.InvariantCulture);
                clientPosY = float.Parse(msg.Split(wordSepChar)[2], CultureInfo.InvariantCulture);
                Vector3 checkPos = Camera.main.WorldToScreenPoint(new Vector3(clientPosX, clientPosY, 0));
                m_ClientMousePosText.text = 
                    "Viewpoint coordinates　X=" + checkPos.x.ToString("N0") + ", Y=" + checkPos.y.ToString("N0");
                StartCoroutine(_GLLC.GazeLinkLineManager(new Vector2(checkPos.x, checkPos.y)));
            }
            // Dwell sample in the '!' form: fields 4 and 5 are tag and dwell, and 6 and 7 are the
            // world X and Y. A short block throws IndexOutOfRangeException here.
            if (Sub.Contains("ObjT"))
            {
                timer += Time.deltaTime;
                GazeView.GameTime.Add(timer);
                // Dwell and positions are parsed culture-invariant, so "1.5" reads as 1.5 on any
                // system locale.
                Data_List.Add(new Data(msg.Split(wordSepChar)[4], float.Parse(msg.Split(wordSepChar)[5], CultureInfo.InvariantCulture)));
                clientPosX = float.Parse(msg.Split(wordSepChar)[6], CultureInfo.InvariantCulture);
                clientPosY = float.Parse(msg.Split(wordSepChar)[7], CultureInfo.InvariantCulture);
                Vector3 chec = Camera.main.WorldToScreenPoint(new Vector3(clientPosX, clientPosY, 0));
                m_ClientMousePosText.text = "Viewpoint coordinates　X=" + chec.x.ToString("N0") + ", Y=" + chec.y.ToString("N0");
                StartCoroutine(_GLLC.GazeLinkLineManager(new Vector2(chec.x, chec.y)));

                GazeView.Eyepos_x.Add((int)chec.x);
                GazeView.Eyepos_y.Add((int)chec.y);
                GazeView.count += 1;
                // Records where each grading card, follow card and registered image was on screen
                // at this sample. That lets later analysis match the gaze point to objects, even
                // while they move.
                for (int i = 0; i < graidingCardObj.Length; i++)
                {
                    Object_Dictionary[i].Add(Camera.main.WorldToScreenPoint(graidingCardObj[i].transform.position));
                }
                for (int i = 0; i < graidingCardFollowObj.Length; i++)
                {
                    Object_Dictionary[i + 2].Add(Camera.main.WorldToScreenPoint(graidingCardFollowObj[i].transform.position));
                }
                // CharactorObj_Image is read here without a null check, so this path expects at
                // least one call to CharactorObjImage_Method first.
                for(int i = 0; i < CharactorObj_Image.Count; i ++)
                {
                    Object_Dictionary[i + 4].Add(Camera.main.WorldToScreenPoint(CharactorObj_Image[i].transform.position));
                }
            }


        }
        //Tobii Data Analyasis
        else if (msg.Contains("ObjT"))
        {
            timer += Time.deltaTime;
            GazeView.GameTime.Add(timer);
            Data_List.Add(new Data(msg.Split(wordSepChar)[1], float.Parse(msg.Split(wordSepChar)[2], CultureInfo.InvariantCulture)));
            clientPosX = float.Parse(msg.Split(wordSepChar)[3], CultureInfo.InvariantCulture);
            clientPosY = float.Parse(msg.Split(wordSepChar)[4], CultureInfo.InvariantCulture);
            Vector3 chec = Camera.main.WorldToScreenPoint(new Vector3(clientPosX, clientPosY, 0));
            m_ClientMousePosText.text = "Viewpoint coordinates　X=" + chec.x.ToString("N0") + ", Y=" + chec.y.ToString("N0");
            StartCoroutine(_GLLC.GazeLinkLineManager(new Vector2(chec.x, chec.y)));
            
            GazeView.Eyepos_x.Add((int)chec.x);
            GazeView.Eyepos_y.Add((int)chec.y);
            GazeView.count += 1;
            for (int i = 0; i < graidingCardObj.Length; i++)
            {
                Object_Dictionary[i].Add(Camera.main.WorldToScreenPoint(graidingCardObj[i].transform.position));
            }
            for (int i = 0; i < graidingCardFollowObj.Length; i++)
            {
                Object_Dictionary[i + 2].Add(Camera.main.WorldToScreenPoint(graidingCardFollowObj[i].transform.position));
            }
            for(int i = 0; i < CharactorObj_Image.Count; i ++)
            {
                Object_Dictionary[i + 4].Add(Camera.main.WorldToScreenPoint(CharactorObj_Image[i].transform.position));
            }
        }
        //Timeの計算 
        else if (msg.Contains("Time"))
        {
            // Timing totals are only shown while the static cards are on; at other times the block
            // is ignored. Fields 1 and 2 are the two totals in seconds.
            if (Card_on)
            {
                Server_TotalTime1 = float.Parse(msg.Split(wordSepChar)[1], CultureInfo.InvariantCulture);
                Server_TotalTime2 = float.Parse(msg.Split(wordSepChar)[2], CultureInfo.InvariantCulture);
                TotalTime1_txt.text = Server_TotalTime1.ToString("N2") + "[s]";
                TotalTime2_txt.text = Server_TotalTime2.ToString("N2") + "[s]";
                // Percent = part / (part1 + part2) * 100. For example, 3 s and 1 s give 75.0% and
                // 25.0%. While both totals are 0 the percentages are left as they are.
                if (Server_TotalTime1 + Server_TotalTime2 > 0)
                {
                    Percent1_txt.text = ((Server_TotalTime1 / (Server_TotalTime1 + Server_TotalTime2)) * 100).ToString("N1") + "[%]";
                    Percent2_txt.text = ((Server_TotalTime2 / (Server_TotalTime1 + Server_TotalTime2)) * 100).ToString("N1") + "[%]";
                }
            }
        }
        //新規Ping送信
        if (msg.Contains("Input")) //変更点
        {
            connectionCheckFlag = true;
        }

        if (msg.Contains("DropDown") && msg.Contains("Check"))//Check Value
        {
            StartCoroutine(_IM.IntractionDropDownValue_CheckRecive(msg));
        }

        //Distance Check Client 
        if (msg.Contains("mDistance"))
        {
            // Fields 1 and 2 are stored as eyePosZ and logged. They are parsed with the current
            // culture, unlike the other numbers.
            eyePosZ = new Vector2(float.Parse(msg.Split(wordSepChar)[1]), float.Parse(msg.Split(wordSepChar)[2]));
            Debug.Log("eyePosZ" + eyePosZ);
        }
        //Tobii Log Data
        if (msg.Contains("EyeMoTMouse"))
        {
            // Field 1 selects the log type; a block with this tag but no '@' throws
            // IndexOutOfRangeException.
            string type = msg.Split(wordSepChar)[1];
            switch (type)
            {
                //HeatMap
                case "EyePos": break;
                //eye movement
                case "HeadPos": break;
                case "HeadRot": break;
            }
        }
        // The whole block is passed to the WPF manager, which does its own parsing.
        if (msg.Contains("ParamWPF"))
        {
            _GCWPFM.ClientToServerDataRecieveMethod(msg);
        }

        // Runs once, on the first block after the base class reports a client address. It shows
        // both addresses and sends all dropdown values to the client so both sides start in sync.
        if (!client_connect_flag)
        {
            if (ClientIPAddress() != "None")
            {
                Ip_txt.text = "IP Address Observer:" + _ipAddress + ", Observed:" + ClientIPAddress();
                StartCoroutine(_IM.IntractionDropdownValueAll_MirrorSend());
                client_connect_flag = true;
            }
        }

        // Any block, whatever its tag, counts as proof the client is alive for the current
        // liveness wait.
        if (!connectionCheckFlag)
        {
            connectionCheckFlag = true;
        }
    }
    /// <summary>
    /// Creates the three empty log lists for eye position, head position and head rotation.
    /// </summary>
    void Init_TobiiDataManage()
    {
        eyePosDataList = new List<EyePosData>();
        headPosDataList = new List<HeadPosData>();
        headRotDataList = new List<HeadRotData>();
    }
    /// <summary>
    /// Splits on '#' exactly as ServerLog does and hands each block to TobiiDataManage.
    /// </summary>
    void TobiiDataSepManage(string msg)
    {
        string[] blocks = msg.Split(blockSepChar, System.StringSplitOptions.None);
        for (int i = 0; i < blocks.Length; i++)
        {
            TobiiDataManage(blocks[i]);
        }
    }
    void TobiiDataManage(string msg)
    {
        // Field 1 is the log type; a block without '@', such as the empty block after a trailing
        // '#', throws IndexOutOfRangeException here.
        string type = msg.Split(wordSepChar)[1];
        switch (type)
        {
            //HeatMap
            case "EyePos": break;
            //eye movement
            case "HeadPos":
                break;
            case "HeadRot":
                break;
        }
    }
    //節目
    private class EyePosData
    {
        public string timeStamp { get; }
        public string eyeValidityLeft { get; }
        public string eyeValidityRight { get; }
        public int leftEyePosX { get; }
        public int leftEyePosY { get; }
        public int leftEyePosZ { get; }
        public int rightEyePosX { get; }
        public int rightEyePosY { get; }
        public int rightEyePosZ { get; }
        /// <summary>
        /// Timestamp and validity are kept as text, and the six coordinates are parsed as whole
        /// numbers with int.Parse. Text such as "12.5" or an empty field throws FormatException.
        /// </summary>
        public EyePosData(string timeStamp, string lv, string rv, string lx, string ly, string lz, string rx, string ry, string rz)
        {
            this.timeStamp = timeStamp;
            eyeValidityLeft = lv;
            eyeValidityRight = rv;
            leftEyePosX = int.Parse(lx);
            leftEyePosY = int.Parse(ly);
            leftEyePosZ = int.Parse(lz);
            rightEyePosX = int.Parse(rx);
            rightEyePosY = int.Parse(ry);
            rightEyePosZ = int.Parse(rz);
        }
    }
    private class HeadPosData
    {
        public string timeStamp { get; }
        public string headValidity { get; }
        public int headPosX { get; }
        public int headPosY { get; }
        public int headPosZ { get; }
        /// <summary>
        /// Validity stays text, and x, y and z must be whole-number text or int.Parse throws.
        /// </summary>
        public HeadPosData(string timeStamp, string hv, string x, string y, string z)
        {
            this.timeStamp = timeStamp;
            headValidity = hv;
            headPosX = int.Parse(x);
            headPosY = int.Parse(y);
            headPosZ = int.Parse(z);
        }
    }

    private class HeadRotData
    {
        public string timeStamp { get; }
        public string headValidity { get; }
        public int headRotX { get; }
        public int headRotY { get; }
        public int headRotZ { get; }
        /// <summary>
        /// Same parsing rules as HeadPosData: whole-number text only.
        /// </summary>
        public HeadRotData(string timeStamp, string hv, string x, string y, string z)
        {
            this.timeStamp = timeStamp;
            headValidity = hv;
            headRotX = int.Parse(x);
            headRotY = int.Parse(y);
            headRotZ = int.Parse(z);
        }
    }
    //===================================================================>
    void GetIpAddress()
    {
        // Both lists are cleared and then filled in the same order, so dropdown index n always
        // names _networkInterfaces[n]. OnUpdatedSelectInterfaceDropdownValue relies on this.
        _selectNetworkInterfaceDropdown.options.Clear();
        _networkInterfaces.Clear();

        var interfaces = NetworkInterface.GetAllNetworkInterfaces();
        bool flagPriorityInterface = false;
        foreach (NetworkInterface i in interfaces)
        {
            foreach (UnicastIPAddressInformation ip in i.GetIPProperties().UnicastAddresses)
            {
                // Loopback and tunnel interfaces are skipped for every address they carry.
                if (i.NetworkInterfaceType == NetworkInterfaceType.Loopback || i.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                {//Loopbackとvertual
                    continue;
                }
                // Only IPv4 addresses are kept, and interfaces named "lo" or "lo0" are skipped as
                // well.
                if (ip.Address.AddressFamily.ToString() == "InterNetwork" && i.Name != "lo" && i.Name != "lo0")
                {//loはloopback
                    // Any address text containing "169.254" is skipped, which drops link-local
                    // addresses.
                    if (ip.Address.ToString().IndexOf("169.254") != -1)
                    {//169.254はリンクローカルアドレス
                        continue;
                    }
                    _networkInterfaces.Add(new NetworkInterfaceData(i.Name, ip.Address));
                    _selectNetworkInterfaceDropdown.options.Add(new Dropdown.OptionData(_networkInterfaces[_networkInterfaces.Count - 1].InterfaceName));
                    // When the preferred interface name matches, its address becomes _ipAddress
                    // and it is selected. If several addresses match, the last one wins.
                    if (i.Name == _priorityIntafaceName)
                    {
                        _ipAddress = ip.Address.ToString();
                        _selectNetworkInterfaceDropdown.value = _selectNetworkInterfaceDropdown.options.Count - 1;
                        flagPriorityInterface = true;
                    }
                    _selectNetworkInterfaceDropdown.RefreshShownValue();
                }
            }
        }
        // The fallback to the first entry applies only while _ipAddress is still empty. An address
        // set earlier, by DNS or the inspector, is kept even when the preferred interface is
        // missing.
        if (!flagPriorityInterface)
        {//指定のインターフェースが見つからない場合optionsの0番を設定
            if (_selectNetworkInterfaceDropdown.options.Count > 0 && _ipAddress == string.Empty)
            {
                _selectNetworkInterfaceDropdown.value = 0;
                _ipAddress = _networkInterfaces[0].IpAddress.ToString();
            }
        }
    }

    /// <summary>
    /// Dropdown handler: maps the selected index straight into _networkInterfaces. It throws if the
    /// list is empty or has not been filled by GetIpAddress.
    /// </summary>
    public void OnUpdatedSelectInterfaceDropdownValue()
    {
        UnityEngine.Debug.Log("Select interface : " + _networkInterfaces[_selectNetworkInterfaceDropdown.value].InterfaceName);
        _ipAddress = _networkInterfaces[_selectNetworkInterfaceDropdown.value].IpAddress.ToString();
    }

    /// <summary>
    /// Resolves this machine's own host name and keeps the last IPv4 address in the list. With two
    /// IPv4 addresses, the second one is used. With none, _ipAddress is left as it was.
    /// </summary>
    private void GetIPAdress_PlanDNS()
    {
        foreach (IPAddress address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
        {
            if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                System.Console.WriteLine("IP Address = {0}", address);
                _ipAddress = address.ToString();
            }
        }
    }
    /// <summary>
    /// Public entry so UI or other scripts can close the server through the override above.
    /// </summary>
    public void StopServerConnect()
    {
        CloseServer();
    }

    /// <summary>
    /// Public entry so other scripts can send a block through the same path as this class.
    /// </summary>
    public void CustomSendMessageToClient_Method(string msg)
    {
        CustomSendMessageToClient(msg);
    }
    //Stand alone===========================================> 
    public void Init_StandAlone()
    {
        // Stand-alone mode: enables gaze recording and the gaze display without starting the
        // server or the liveness loop.
        m_StartGazeButton.interactable = true;
        Gaze_obj.SetActive(true);
    }
    /// <summary>
    /// Takes a screen-space gaze point, possibly from another thread, and posts the work to the
    /// main thread captured in Awake. The point goes to world space and back through HandleBlock,
    /// which updates the label and link line. While recording (Gaze_on 1), the raw screen point and
    /// a time stamp are also added to GazeView's lists.
    /// </summary>
    public void StandAlone_GazePoint(
        Vector2 Gazepos
        )
    {
        try{
         main_thread.Post(_ => 
        {
            Vector3 Screenpos = new Vector3(Gazepos.x, Gazepos.y, 0);
            Vector3 Worldpos = Camera.main.ScreenToWorldPoint(Screenpos);
            // The message is built in the '!' format so that HandleBlock takes its "Mouse Pos"
            // path. With no '#' split, the block ends with "sub#", which does not match "ObjT".
            string msg = (string.Format(CultureInfo.InvariantCulture, "Mouse Pos@{0}@{1}@", Worldpos.x, Worldpos.y)+'!'+"sub")+blockSepChar;
            HandleBlock(msg);
            Debug.Log("Here");
            // The '!'-form block does not reach the "ObjT" branch, so during recording the sample
            // is added to GazeView here instead. Object_Dictionary and Data_List get no entry on
            // this path.
            if (Gaze_on == 1)
            {
                timer += Time.deltaTime;
                GazeView.GameTime.Add(timer);
                GazeView.Eyepos_x.Add((int)Screenpos.x);
                GazeView.Eyepos_y.Add((int)Screenpos.y);
                GazeView.count += 1;
            }

    }, null);
    } catch (System.Exception e) {Debug.Log("SA::" + e); }
    }
    /// <summary>
    /// Stand-alone counterpart of ServerLog: same '#' split and per-block HandleBlock, with no base
    /// logging.
    /// </summary>
    public void StandAloneLog(string msg)
    {
        string[] blocks = msg.Split(blockSepChar, System.StringSplitOptions.None);
        for (int i = 0; i < blocks.Length; i++)
        {
            HandleBlock(blocks[i]);
        }
    }
}
