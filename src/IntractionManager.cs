/*
 * Loads user pictures and sounds from folders beside the app into static lists, converting mp3
 * files to wav first, then builds a 3×10 grid of dropdowns that assign a sound, an effect or a
 * picture to each of ten rows. Choices persist through SaveGame keys and are pushed onto 30
 * buttons laid out in interleaved order, where button k has row k/3 and category k%3. Clicking a
 * sound or effect button stores a data index. PushSoundButton and CreateParticle then act at the
 * mouse position, send a message built from '@' fields ending in '#' through _CS, and log time and
 * position for the CSV export. Start must run loading, dropdown creation and button creation in
 * that order, because each step reads what the previous one built.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using NAudio.Wave;
using System.IO;
using System;
using System.Linq;
using BayatGames.SaveGameFree;
using System.Threading;
using System.Threading.Tasks;

public class IntractionManager : MonoBehaviour
{
    //char
    private const char blockSepChar = '#';
    private const char wordSepChar = '@';
    /// <summary>
    /// SaveGame keys for the two interval sliders. Intraction_Init loads both with a default of 1.0
    /// and saves them whenever a slider moves.
    /// </summary>
    private const string IIF = "INTRACTIONINTERBAL_FLOAT";
    private const string AIF = "AUDIOCLIPINTERBAL_FLOAT";

    [SerializeField]
    AudioSource selectSE;


    [SerializeField]
    GameObject loadingState_Obj;

    #region UserData
    /// <summary>
    /// Not const because LoadUserResourcesData_CoroutineImage replaces it with a path built on
    /// Application.dataPath before any sound is loaded. Images keep the relative UserImagePath.
    /// </summary>
    private static String UserSoundPath = @".\YOUR_RESOURCES\SOUNDS";

    [SerializeField]
    Sprite defaultSound_Sprite;

    [SerializeField]
    Sprite[] defaultIntraction_Sprite;

    const String UserImagePath = @".\YOUR_RESOURCES\IMAGES";  //ユーザー任意の顔画像フォルダパス(アプリと同じフォルダパスのYOUR_RESOURCESフォルダ内)

    /// <summary>
    /// Holds one picture from the image folder. The sprite is filled in later by a callback posted
    /// to the main thread, so it stays null for a while after construction and whatever reads it
    /// early gets null.
    /// </summary>
    public class UserImage
    {
        public String name { get; private set; }
        public Sprite sprite { get; private set; }

        public UserImage(String spritePath)
        {
            // Keeps the text before the first dot, so "face.png" becomes "face". This is the
            // option text matched against saved dropdown captions.
            this.name = spritePath.Split('.')[0];
            // The constructor does not wait for the async method, so construction returns before
            // any file is read.
            CreateSprite(UserImagePath+"\\" +spritePath);
        }

        /// <summary>
        /// The worker task only chooses the branch and, for other formats, reads the bytes. Texture
        /// and sprite creation is posted back to the captured main-thread context, because Unity
        /// objects must be made there. For bmp and gif the file reading is posted as well.
        /// </summary>
        async void CreateSprite(String path)
        {
            // Takes the text after the last dot: the path starts with ".\", and the caller admits
            // only names with exactly one dot, so this is the extension.
            String format = path.Substring(path.LastIndexOf('.') + 1);
            // Captured before Task.Run, since on a pool thread SynchronizationContext.Current no
            // longer refers to Unity's main-thread context.
            var main_thread = SynchronizationContext.Current;
            await Task.Run(() =>
            {
                // Only all-lowercase or all-uppercase extensions match here. "Bmp" falls through
                // to the LoadImage branch.
                if (format == "bmp" || format == "BMP")
                {
                    main_thread.Post(__ =>
                    {
                        byte[] bytes = System.IO.File.ReadAllBytes(path);
                        var bmpLoader = new B83.Image.BMP.BMPLoader();
                        var tex = bmpLoader.LoadBMP(bytes).ToTexture2D();
                        // Compress(true) is the high-quality compression. Apply(false, true)
                        // uploads without mipmaps and frees the CPU copy, so the texture can't be
                        // read or changed afterwards.
                        tex.Compress(true);
                        tex.Apply(false, true);
                        // Vector2.zero as the pivot puts the sprite's origin at its bottom-left
                        // corner.
                        sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
                    }, null);

                }
                else if (format == "gif" || format == "GIF")
                {
                    main_thread.Post(__ =>
                    {
                        // Only the first GIF frame is used. It is saved as a temporary PNG and
                        // reloaded, because Texture2D.LoadImage reads PNG or JPG data.
                        var gifDecorder = new Gif.Components.GifDecoder();
                        gifDecorder.Read(path);

                        var frame_tex = gifDecorder.GetFrame(0);
                        // bitmap を png で一時保存
                        string _savePath = ".\\YOUR_RESOURCES\\" + name + "_conv.png";
                        frame_tex.Save(_savePath, System.Drawing.Imaging.ImageFormat.Png);
                        frame_tex.Dispose();
                        gifDecorder.GetImage().Dispose();
                        // Spins on the main thread until the saved PNG is visible on disk, so the
                        // read below finds the file.
                        do
                        {

                        } while (!System.IO.File.Exists(_savePath));
                        // 書き込んだpngを読み込み
                        System.IO.FileStream stream = new System.IO.FileStream(_savePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        System.IO.BinaryReader bin = new System.IO.BinaryReader(stream);
                        byte[] bytes = bin.ReadBytes((int)bin.BaseStream.Length);
                        bin.Close();
                        stream.Close();
                        var tex = new Texture2D(1, 1);
                        // LoadImage replaces the 1x1 texture with the decoded size, so the Rect
                        // below uses the real width and height. It comes before the texture is
                        // made unreadable.
                        tex.LoadImage(bytes);
                        tex.Compress(true);
                        tex.Apply(false, true);
                        sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
                        // 終わったら削除
                        System.IO.File.Delete(_savePath);

                    }, null);
                }
                else
                {
                    // Any extension other than bmp or gif, for example png or jpg, is read on the
                    // worker thread. Only the texture work is posted to the main thread.
                    System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    System.IO.BinaryReader bin = new System.IO.BinaryReader(stream);
                    byte[] bytes = bin.ReadBytes((int)bin.BaseStream.Length);
                    bin.Close();
                    stream.Close();
                    main_thread.Post(__ =>
                    {
                        var tex = new Texture2D(1, 1);
                        tex.LoadImage(bytes);
                        tex.Compress(true);
                        tex.Apply(false, true);
                        sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
                    }, null);
                }
            });
        }
    }

    /// <summary>
    /// Pairs a loaded clip with the file stem. For a converted mp3 the path passed in is already
    /// "stem.wav", so the name is still the stem.
    /// </summary>
    public class UserAudio : MonoBehaviour
    {
        public string _name { get; private set; }
        public AudioClip clip { get; private set; }
        public UserAudio(String audioPath,AudioClip audioclip)
        {
            this._name = audioPath.Split('.')[0];
            clip = audioclip;


        }
    }

    
    /// <summary>
    /// Static so other classes can reach it. Option k in the picture dropdowns is entry k-1 here,
    /// in the order the files were enumerated.
    /// </summary>
    public static List<UserImage> UserImageData_List;

    /// <summary>
    /// Holds only clips that finished loading. Sound option k and the sound index in network
    /// messages both mean entry k-1 or entry k here, so a failed file moves every later index down
    /// by one.
    /// </summary>
    public static List<UserAudio> UserAudioData_List;

    /// <summary>
    /// Effect names in the fixed order set in LoadUserResourcesData. Index 0 to 7 here is the
    /// effect number that CreateParticle switches on, and the index into defaultIntraction_Sprite.
    /// </summary>
    public static List<String> UserIntractionData_List;



    /// <summary>
    /// Resets both media lists, fills the fixed effect names, then loads pictures before sounds.
    /// The order matters because the picture coroutine sets UserSoundPath, which the sound
    /// coroutine uses.
    /// </summary>
    IEnumerator LoadUserResourcesData()
    {

        UserImageData_List = new List<UserImage>();


        UserAudioData_List = new List<UserAudio>();

        

        List<String> intractionNames = new List<string>();




        // Indices 0-3 are particle effects. Indices 4-7 are the Puyo moves up, down, left and
        // right, which CreateParticle turns into direction 0-3 with num-4.
        intractionNames.Add("FireWorks");


        intractionNames.Add("Fire");


        intractionNames.Add("WavePattern");


        intractionNames.Add("Star");
        intractionNames.Add("Puyo:Move up");


        intractionNames.Add("Puyo:Move Down");


        intractionNames.Add("Puyo:Move Left");


        intractionNames.Add("Puyo:Move Right");
        UserIntractionData_List = intractionNames;

        yield return StartCoroutine(LoadUserResourcesData_CoroutineImage());

        yield return StartCoroutine(LoadUserResourcesData_CoroutineAudio());

        Debug.Log("UserAudioData_List.Count::" + UserIntractionData_List.Count);


    }

    IEnumerator LoadUserResourcesData_CoroutineImage()
    {
        // This is the value the sound coroutine reads. It resolves against Application.dataPath
        // and ignores the working directory.
        UserSoundPath = Application.dataPath + "\\..\\YOUR_RESOURCES\\SOUNDS";

        // Only files directly in the folder are listed. A missing folder throws
        // DirectoryNotFoundException, which ends the Start chain before the loading indicator is
        // hidden.
        var _userImageData =new DirectoryInfo(UserImagePath).EnumerateFiles("*",SearchOption.TopDirectoryOnly);
        foreach (var _imageData in _userImageData)
        {
            // Accepts names with exactly one dot. "face.png" passes, "my.face.png" and "README"
            // are skipped.
            if(_imageData.Name.Split('.').Length==2)
            {
                UserImage image = new UserImage(_imageData.Name);
                UserImageData_List.Add(image);
            }


        }
        // Waits one frame so Start's chain resumes on the next frame.
        yield return null;
    }


    IEnumerator LoadUserResourcesData_CoroutineAudio()
    {

        var _userAudioData = new DirectoryInfo(UserSoundPath).EnumerateFiles("*", SearchOption.TopDirectoryOnly);
        foreach (var _audioData in _userAudioData)
        {
            if (_audioData.Name.Split('.').Length == 2)
            {

                // Sounds load one at a time, each finishing before the next file is looked at, so
                // the list order follows enumeration order minus failures.
                yield return StartCoroutine(LoadUserAudio(_audioData.Name, _audioData.Name.Split('.')[0]));

            }
            
        }
        yield return null;
    }

    IEnumerator LoadUserAudio(string audioPath,string name)
    {
        // The test is case-sensitive: "song.mp3" is converted, "song.MP3" goes straight to the
        // loader.
        if(audioPath.Split('.')[1]=="mp3" )
        {
            yield return StartCoroutine(Convert_mp3_to_wav(name));
            yield return new WaitForEndOfFrame();
            // The wav written by the conversion is loaded instead. The mp3 is deleted, so on later
            // launches the wav is found directly.
            audioPath = name + ".wav";
        }
        string url = UserSoundPath + "\\" + audioPath;
        Debug.Log("path::" + url);
            using (var www = new WWW(url))
            {
                // Polls once per frame until the request finishes.
                while (!www.isDone)
                {
                    yield return null;
                    
                }
                // Makes a 2D clip (threeD false) that streams its data (stream true).
                var _audioClip = www.GetAudioClip(false, true);
                // Clips not reporting Loaded are only logged and never added, so they do not
                // appear in any dropdown.
                if (_audioClip.loadState != AudioDataLoadState.Loaded)
                {
                    Debug.Log("Failed to load AudioClip.");
                    yield return null;
                }
                else
                {

                    UserAudio audio = new UserAudio(audioPath, _audioClip);
                    UserAudioData_List.Add(audio);
                }


            

        }
    }

    /// <summary>
    /// Decodes stem.mp3 and writes stem.wav next to it as 44.1 kHz, 16-bit mono PCM, then removes
    /// the mp3. The conversion runs synchronously inside this frame; the only yield comes at the
    /// end.
    /// </summary>
    IEnumerator Convert_mp3_to_wav(string name)
    {
        var fmt = new WaveFormat(44100, 16, 1);
        Debug.Log("audioPath::" + UserSoundPath + "\\" + name + ".mp3");
        // The reader is closed before the delete below; a failed delete is only logged.
        using (var reader = new Mp3FileReader(UserSoundPath + "\\" + name + ".mp3"))
        using (var converter = new WaveFormatConversionStream(fmt, reader))
        {
            WaveFileWriter.CreateWaveFile(UserSoundPath + "\\" + name + ".wav", converter);

        }
        try
        {
            File.Delete(UserSoundPath + "\\" + name + ".mp3");
        }
        catch(Exception ex)
        {
            Debug.Log(ex);
        }
        yield return new WaitForEndOfFrame();
    }
    #endregion


    #region IntractionManagement

    /// <summary>
    /// Key prefix for saved dropdown choices. The full key is the prefix plus the dropdown index
    /// 0-29, for example "IMDV12", and the stored value is the option text.
    /// </summary>
    private const string IntractionManagementDropdownValue_SavePath = "IMDV";

    [SerializeField]
    Canvas IntractionManagement_Canvas;
    [SerializeField]
    GameObject IntractionManagement_Obj;
    [SerializeField]
    Transform[] IntractionManagement_ParentTransform;
    /// <summary>
    /// Set by ChangeCanvasState. While it is true, PushSoundButton and CreateParticle return
    /// without acting.
    /// </summary>
    public static bool IntractionManagementCanvasOpen_Flag=false;

    /// <summary>
    /// Index is column*obj_h + row: 0-9 are sound dropdowns, 10-19 effect dropdowns and 20-29
    /// picture dropdowns.
    /// </summary>
    List<TMP_Dropdown> IntractionManagementDropdown_List;

    /// <summary>
    /// obj_w columns (sound, effect, picture) times obj_h rows gives the 30 dropdowns and 30
    /// buttons.
    /// </summary>
    const int obj_w = 3;
    const int obj_h = 10;

    /// <summary>
    /// Key is the column 0-2. Each list holds the option texts in the same order as that column's
    /// dropdown options, so IndexOf on a saved text gives the dropdown value to select.
    /// </summary>
    Dictionary<int, List<string>> name_datas;

    IEnumerator CreateIntractionManagementObj()
    {
        IntractionManagementDropdown_List = new List<TMP_Dropdown>();



        name_datas = new Dictionary<int, List<string>>();
        name_datas.Add(0, new List<string>());

        //sound
        List<TMP_Dropdown.OptionData> list_sound = new List<TMP_Dropdown.OptionData>();

        // "None" always takes option 0, so value 0 means nothing is assigned and value k means
        // data index k-1. Every reader subtracts 1 for this reason.
        list_sound.Add(new TMP_Dropdown.OptionData("None", null));
        name_datas[0].Add("None");

        for (int i = 0; i < UserAudioData_List.Count; i++)
        {
            list_sound.Add(new TMP_Dropdown.OptionData(UserAudioData_List[i]._name, defaultSound_Sprite));
            name_datas[0].Add(UserAudioData_List[i]._name);

        }

        //動作


        name_datas.Add(1, new List<string>());

        List<TMP_Dropdown.OptionData> list_intraction = new List<TMP_Dropdown.OptionData>();


        list_intraction.Add(new TMP_Dropdown.OptionData("None", null));
        name_datas[1].Add("None");

        for (int i = 0; i < UserIntractionData_List.Count; i++)
        {
            // defaultIntraction_Sprite must have at least as many entries as there are effect
            // names, or this index goes out of range.
            list_intraction.Add(new TMP_Dropdown.OptionData(UserIntractionData_List[i], defaultIntraction_Sprite[i]));

            name_datas[1].Add(UserIntractionData_List[i]);

        }

        //image

        name_datas.Add(2, new List<string>());

        List<TMP_Dropdown.OptionData> list_image = new List<TMP_Dropdown.OptionData>();



        list_image.Add(new TMP_Dropdown.OptionData("None", null));
        name_datas[2].Add("None");

        for (int i=0;i< UserImageData_List.Count;i++)
        {

            // The sprite can still be null here if the picture's posted callback has not run yet.
            list_image.Add(new TMP_Dropdown.OptionData(UserImageData_List[i].name, UserImageData_List[i].sprite));
            name_datas[2].Add(UserImageData_List[i].name);
        }


        for (int w = 0; w < obj_w; w++)
        {
            for (int h = 0; h < obj_h; h++)
            {
                int num = h;
                int dropdownIndex = h + w * obj_h;
                // Equals w. For w=2, h=4, dropdownIndex is 24 and _case is 2, the picture column.
                int _case = (h + w * obj_h) / obj_h;


                GameObject _obj = Instantiate(IntractionManagement_Obj);


                // IntractionManagement_ParentTransform needs obj_w entries, one parent per column.
                _obj.transform.SetParent(IntractionManagement_ParentTransform[w], false);

                TextMeshProUGUI _text = _obj.GetComponentInChildren<TextMeshProUGUI>();
                // Rows are labelled from 1 for the user.
                _text.text = (h + 1).ToString();

                TMP_Dropdown drp = _obj.GetComponentInChildren<TMP_Dropdown>();
                drp.ClearOptions();


                switch (_case)
                {
                    case 0:
                        drp.AddOptions(list_sound);
                        break;

                    case 1:
                        drp.AddOptions(list_intraction);
                        break;
                    case 2:
                        drp.AddOptions(list_image);
                        break;

                }

                {
                    // A missing key yields "None", which leads to the default choice below.
                    string _v = SaveGame.Load<string>(IntractionManagementDropdownValue_SavePath + dropdownIndex.ToString(), "None");
                    Debug.Log("_v::" + _v);

                    // Restoring happens before the listener is added, so setting drp.value here
                    // neither saves through the change handler nor sends to the client. A saved
                    // name that is not "None" is selected again. A saved "None" or an unknown name
                    // gets option row+1 when it exists. With three sounds (options None,a,b,c),
                    // rows 0-2 get a,b,c and rows 3-9 get None.
                    if (name_datas[_case].Contains(_v))
                    {
                        if (_v != "None")
                        {
                            drp.value = name_datas[_case].IndexOf(_v);

                        }
                        else
                        {
                            if (num + 1 < drp.options.Count)
                            {
                                drp.value = num + 1;
                                // The caption text is stored, as IntractionManagement_DrpdownValueChange
                                // stores it once buttons exist.
                                SaveGame.Save<string>(IntractionManagementDropdownValue_SavePath + dropdownIndex.ToString(), drp.captionText.text);
                            }
                            else
                            {
                                drp.value = 0;
                                SaveGame.Save<string>(IntractionManagementDropdownValue_SavePath + dropdownIndex.ToString(), "None");
                            }
                        }
                    }
                    else
                    {
                        if (num + 1 < drp.options.Count)
                        {
                            drp.value = num + 1;
                            SaveGame.Save<TMP_Text>(IntractionManagementDropdownValue_SavePath + dropdownIndex.ToString(), drp.captionText);
                        }
                        else
                        {
                            drp.value = 0;
                            SaveGame.Save<string>(IntractionManagementDropdownValue_SavePath + dropdownIndex.ToString(), "None");
                        }
                    }

                }

                // dropdownIndex and _case are per-iteration locals, so each listener keeps its own slot.
                // The loop variables h and w would be shared across closures.
                drp.onValueChanged.AddListener((_int) =>
                {
                    // Forwards the dropdown index and new option to the change handler. The side
                    // that is not the client also sends "DropDown@column@index@value@#", for
                    // example "DropDown@1@13@2@#".
                    IntractionManagement_DrpdownValueChange(dropdownIndex, drp.value);

                    if (!_CC.m_clientFlag)
                    {
                        //サーバー
                        string s = "DropDown" + wordSepChar + _case.ToString() + wordSepChar + dropdownIndex.ToString() + wordSepChar + drp.value.ToString() + wordSepChar + blockSepChar.ToString();
                        _CS.CustomSendMessageToClient_Method(s);
                    }

                });
                // Appended in column-major order, so the list position equals dropdownIndex.
                IntractionManagementDropdown_List.Add(drp);

            }
        }

        yield return null;
    }
    

    /// <summary>
    /// Applies dropdown num's option to its button and saves the option text. It returns early
    /// until all 30 buttons exist, so calls made while buttons are still being built change
    /// nothing. CreateIntractionButton later repeats the call for every dropdown.
    /// </summary>
    void IntractionManagement_DrpdownValueChange(int num,int value)
    {
        Debug.Log("num:" + num + ":" + value);
        if(!(IntractionButtonObj_List.Count == obj_w*obj_h))
        {
            //生成が間に合わなかった場合
            return;
        }

        // Converts the option to a data index, where -1 stands for "None".
        value -= 1;

        //0 sound 1 partcle 2 image
        int _case = num / obj_h;
        //動作なのか，画像なのか，サウンドなのか
        int _num = (num % obj_h) * 3 + _case;

        // "None" clears the button's image, and for a sound button also its label, then saves
        // "None" and skips the shared save below.
        if(value==-1)
        {
            IntractionButton _intraction = IntractionButtonObj_List[_num].GetComponent<IntractionButton>();

            _intraction.ChangeImage(null);

            if (_case == 0)
            {
                _intraction.ChangeAudioName("");
            }

            SaveGame.Save<string>(IntractionManagementDropdownValue_SavePath + (num).ToString(), "None");

            return;
        }


        switch(_case)
        {
            
            case 0:
                IntractionButton _sound = IntractionButtonObj_List[_num].GetComponent<IntractionButton>();

                _sound.ChangeImage(defaultSound_Sprite);

                string caption = IntractionManagementDropdown_List[num].captionText.text;


                // The label shows at most three characters, so "explosion" becomes "exp" and "ab"
                // stays "ab".
                if (caption.Length >= 3)
                {
                    _sound.ChangeAudioName(IntractionManagementDropdown_List[num].captionText.text.Substring(0, 3));
                }
                else
                {
                    _sound.ChangeAudioName(IntractionManagementDropdown_List[num].captionText.text.Substring(0, caption.Length));
                }
                break;

            case 1:

                IntractionButtonObj_List[_num].GetComponent<IntractionButton>().ChangeImage(defaultIntraction_Sprite[value]);
                break;
            case 2:
                
                // Uses the same k-1 mapping into the picture list. The image is null if that
                // picture has not finished loading.
                IntractionButtonObj_List[_num].GetComponent<IntractionButton>().ChangeImage(UserImageData_List[value].sprite);
                break;
        }

        // The caption already shows the new option when the listener runs, so the saved text is
        // the option's name.
        SaveGame.Save<string>(IntractionManagementDropdownValue_SavePath + (num).ToString(), IntractionManagementDropdown_List[num].captionText.text);
        Debug.Log("captionText::" + num + "::" + IntractionManagementDropdown_List[num].captionText.text);

    }


    #region Interaction
    [SerializeField]
    GameObject IntractionButton_Obj;

    [SerializeField]
    Transform IntractionButtonObj_ParentTransform;

    /// <summary>
    /// One server-side picture object per row, added in row order as the picture buttons are built.
    /// </summary>
    public List<GameObject> Server_IntractionImage_Object { get; set; }  //サーバー側のインタラクションオブジェクト格納用

    [SerializeField]
    GameObject IntractionImage_Object;

    [SerializeField]
    Transform IntractionImageOnj_ParentTranceform;


    [SerializeField]
    GameObject Client_IntractionImage_Object;  //挙動ミラーリングされるサーバーのキャンバスが完耐していることが条件

    [SerializeField]
    Transform Client_IntractionImageOnj_ParentTranceform;  //挙動ミラーリングされるサーバーのキャンバスが完耐していることが条件


    /// <summary>
    /// Button list whose position equals the button's num. Category is num%3 and row is num/3.
    /// </summary>
    List<GameObject> IntractionButtonObj_List;

    [SerializeField]
    AudioSource IntractionParticle_AudioSource;

    /// <summary>
    /// Only entries 0-3 are used directly. Effects 4-7 create IntractionPuyo_Obj instead.
    /// </summary>
    [SerializeField]
    ParticleSystem[] Intraction_Particle;

    /// <summary>
    /// Sound effect per effect index. CreateParticle_Receive plays it only when the index is below
    /// this array's length.
    /// </summary>
    [SerializeField]
    AudioClip[] IntractionParicle_Audioclip;

    [SerializeField]
    Transform IntractionParticle_ParentTranceform;

    [SerializeField]
    GameObject IntractionPuyo_Obj;

    //スライダー
    [SerializeField]
    Slider IntractionParticleInterbal_Slider;
    [SerializeField]
    Button[] IntractionParticleInterbal_Btn;
    [SerializeField]
    TextMeshProUGUI IntractionParticleInterbal_Text;

    [SerializeField]
    Toggle IntractionParticleSE_Toggle;

    /// <summary>
    /// Effect data index picked by the last effect button click, or -1 for "None". It starts at 0.
    /// </summary>
    public int IntractionParticleNumber_Int { get; set; }

    public bool IntractionParticle_Flag { get; set; }

    public float IntractionParticleInterbal_float { get; set; }

    public bool IntractionParticleSE_Flag { get; set; }


    //画像など読み込み
    IEnumerator CreateIntractionButton()
    {



        // Each button's category comes from num%3, not from the loop column, so buttons interleave
        // sound, effect and picture across rows.
        IntractionButtonObj_List = new List<GameObject>();



        Server_IntractionImage_Object = new List<GameObject>();

        for (int w = 0; w < obj_w; w++)
        {
            for (int h = 0; h < obj_h; h++)
            {

                int num = (h) + w*obj_h;


                GameObject Client_Int_Obj;

                GameObject _obj = Instantiate(IntractionButton_Obj);
                _obj.transform.SetParent(IntractionButtonObj_ParentTransform, false);



                IntractionButton _int_obj = _obj.GetComponent<IntractionButton>();
                _int_obj.num = num;


                if (num % 3 == 0)
                {
                    //音
                    _obj.GetComponent<Button>().onClick.AddListener( ()=> 
                    {
                        // Reverses the layout mapping: button num 7 is row 2, column 1, which is
                        // dropdown 1*10+2 = 12. Here 10 is obj_h.
                        AudioClipParticleNumber_Int = IntractionManagementDropdown_List[(num % 3) * obj_h + (num / 3)].value-1;
                        selectSE.Play();
                    });
                }
                else if (num % 3 == 1)
                {
                    //動作
                    _obj.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        // Button 4 (row 1) reads dropdown 1*10+1 = 11, the effect dropdown of row
                        // 1.
                        IntractionParticleNumber_Int = IntractionManagementDropdown_List[(num % 3) * obj_h + (num / 3)].value - 1;
                        selectSE.Play();
                        Debug.Log("IntractionParticleNumber_Int::" + IntractionParticleNumber_Int);

                    });
                }
                else if (num % 3 == 2)
                {
                    //画像

                    _obj.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        selectSE.Play();
                    });


                    // Each picture button also gets a server display object and a client mirror
                    // object, named and indexed by row. Button 5 gives row 1 and
                    // "ServerImageObject(Clone)_1". Both objects start hidden.
                    GameObject I_Obj = Instantiate(IntractionImage_Object);

                    I_Obj.transform.SetParent(IntractionImageOnj_ParentTranceform, false);


                    _int_obj.Int_img = I_Obj.GetComponentInChildren<Image>();
                    _int_obj.Int_col = I_Obj.GetComponent<BoxCollider2D>();
                    I_Obj.GetComponent<Image_operate>()._ind = num / 3;
                    I_Obj.name = "ServerImageObject(Clone)_" + (num / 3);
                    Server_IntractionImage_Object.Add(I_Obj);
                    _CS.CharactorObjImage_Method(_int_obj.Int_img);


                    Client_Int_Obj = Instantiate(Client_IntractionImage_Object);
                    Client_Int_Obj.transform.SetParent(Client_IntractionImageOnj_ParentTranceform, false);

                    _int_obj.cli_img = Client_Int_Obj.GetComponentInChildren<Image>();
                    _int_obj.cli_col = Client_Int_Obj.GetComponent<BoxCollider2D>();

                    Client_Int_Obj.name = "ClientImageObject(Clone)_" + (num / 3);
                    _CC.CharactorObjImage_Method(Client_Int_Obj);


                    I_Obj.SetActive(false);
                    Client_Int_Obj.SetActive(false);
                }

                IntractionButtonObj_List.Add(_obj);

            }

        }

        // By now IntractionButtonObj_List holds all 30 buttons, so the change handler no longer
        // returns early.
        yield return new WaitForEndOfFrame();

        for (int w = 0; w < obj_w; w++)
        {
            for (int h = 0; h < obj_h; h++)
            {
                int num = (h) + w * obj_h;
               
                Debug.Log("NUM:::" + num);
                
                // Pushes every restored dropdown choice onto its button and saves each one again.
                IntractionManagement_DrpdownValueChange(num,IntractionManagementDropdown_List[num].value);

            }
        }



    }

    /// <summary>
    /// Seconds since Awake reset it, counted in Update. It is the timestamp on every plot entry.
    /// Being static, it is shared by every instance.
    /// </summary>
    static float nowTime=0;
    string csvFileName;

    /// <summary>
    /// The sound is not played here. The method checks the sound flag, a non-negative index and
    /// that the canvas is closed. It then sends "Sound@index@#" and records the mouse position in
    /// screen pixels.
    /// </summary>
    public IEnumerator PushSoundButton()
    {
        


        //ボタンを押した時
        if (!AudioClipParticleNumber_Flag)
        {
            yield break;
        }


        int num = AudioClipParticleNumber_Int;

        if (num<0)
        {
            yield break;
        }



        if (IntractionManagementCanvasOpen_Flag)
        {
            //インタラクション管理キャンバスクリック中
            yield break;
        }

        //サーバー
        string s = "Sound" + wordSepChar + num + wordSepChar + blockSepChar.ToString();
        _CS.CustomSendMessageToClient_Method(s);

        Sound_PlotValue(num, Input.mousePosition.x, Input.mousePosition.y);


        yield break;
    }

    public IEnumerator PushSoundButton_Receive(int value)
    {
        if(value<0)
        {
            yield break;
        }


        // No upper bound is checked, so value must be below the number of loaded clips.
        IntractionAudioClip_AudioSource.PlayOneShot(UserAudioData_List[value].clip);
        yield break;
    }


    /// <summary>
    /// Turns off the highlight of the other nine buttons in one category. For _case 1 and ind 2,
    /// buttons 1, 4, 10, 13 and so on up to 28 are reset, and button 7 is skipped.
    /// </summary>
    public void ResetOtherButtons(int _case, int ind)
    {
        for(int h=0;h< obj_h;h++)
        {
            if(h!=ind)
            {
                IntractionButtonObj_List[3 * h + _case].GetComponent<IntractionButton>().ChangeImage_OffColor();
            }
        }
    }

    /// <summary>
    /// After the gating checks, the chosen effect is created at the mouse, one frame passes, and
    /// then "tag@x@y@#" is sent with world coordinates in invariant culture. The screen position is
    /// then recorded under the effect index.
    /// </summary>
    public IEnumerator CreateParticle()
    {

        




        //ボタンを押した時
        if (!IntractionParticle_Flag)
        {
            yield break;
        }


        int num = IntractionParticleNumber_Int;

        if (num < 0)
        {
            yield break;
        }

        if (IntractionManagementCanvasOpen_Flag)
        {
            //インタラクション管理キャンバスクリック中
            yield break;
        }


        // The tag names the message type the receiver sees. All four Puyo moves share "PuyoS" and
        // get a direction added below.
        string tag = "";
        switch (num)
        {
            case 0:

                tag = "Fireworks";
                break;
            case 1:
                tag = "FireS";
                break;

            case 2:
                tag = "Cirlce";
                break;
            case 3:
                tag = "StarS";
                break;

            case 4:
                tag = "PuyoS";
                break;
            case 5:
                tag = "PuyoS";
                break;
            case 6:
                tag = "PuyoS";
                break;
            case 7:
                tag = "PuyoS";
                break;

        }

        if (num == 0)
        {
            // Effects 0 and 4-7 are placed at the world point with z forced to 0. Effects 1-3 are
            // parented under IntractionParticle_ParentTranceform at raw screen-pixel coordinates,
            // yet every message carries the world x and y.
            var particle_pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            GameObject particle =Instantiate(Intraction_Particle[num].gameObject);
            particle.transform.position = new Vector3(particle_pos.x, particle_pos.y, 0);
            // Yielding a value Unity does not recognise as a wait instruction pauses one frame, so
            // the message goes out on the next frame.
            yield return particle_pos;

            //サーバー
            string s = tag + wordSepChar + particle_pos.x.ToString(CultureInfo.InvariantCulture) + wordSepChar + particle_pos.y.ToString(CultureInfo.InvariantCulture) + wordSepChar +blockSepChar.ToString();
            _CS.CustomSendMessageToClient_Method(s);

        }
        else if(num==1)
        {
            var particle_pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            ParticleSystem particle = Instantiate(Intraction_Particle[num]);
            particle.transform.SetParent(IntractionParticle_ParentTranceform, false);
            particle.transform.position = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0.01f); ;
            yield return particle_pos;

            particle.Play();

            //サーバー
            string s = tag + wordSepChar + particle_pos.x.ToString(CultureInfo.InvariantCulture) + wordSepChar + particle_pos.y.ToString(CultureInfo.InvariantCulture) + wordSepChar +blockSepChar.ToString();
            _CS.CustomSendMessageToClient_Method(s);

        }
        else if(num==2)
        {
            var particle_pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            ParticleSystem particle = Instantiate(Intraction_Particle[num]);
            particle.transform.SetParent(IntractionParticle_ParentTranceform, false);
            particle.transform.position = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0.01f);
            yield return particle_pos;

            particle.Play();

            //サーバー
            string s = tag + wordSepChar + particle_pos.x.ToString(CultureInfo.InvariantCulture) + wordSepChar + particle_pos.y.ToString(CultureInfo.InvariantCulture) + wordSepChar +blockSepChar.ToString();
            _CS.CustomSendMessageToClient_Method(s);

        }
        else if (num == 3)
        {
            var particle_pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            ParticleSystem particle = Instantiate(Intraction_Particle[num]);
            particle.transform.SetParent(IntractionParticle_ParentTranceform, false);
            particle.transform.position = new Vector3(Input.mousePosition.x, Input.mousePosition.y,0.01f);
            yield return particle_pos;

            particle.Play();


            //サーバー
            string s = tag + wordSepChar + particle_pos.x.ToString(CultureInfo.InvariantCulture) + wordSepChar + particle_pos.y.ToString(CultureInfo.InvariantCulture) + wordSepChar +blockSepChar.ToString();
            _CS.CustomSendMessageToClient_Method(s);

        }
        else if(num==4|| num == 5 || num == 6 || num == 7)
        {
            //ぷよぷよ

            //方角
            /*
                0:上 
                1:下
                2:左
                3:右
                */
            int _case = num - 4;
            // Adds the direction, so num 6 sends "PuyoS%2", the left move.
            tag = tag + "%" + _case;


            var particle_pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            GameObject particle = Instantiate(IntractionPuyo_Obj.gameObject);
            particle.transform.position = new Vector3(particle_pos.x, particle_pos.y, 0);
            yield return particle_pos;


            //サーバー
            string s = tag + wordSepChar + particle_pos.x.ToString(CultureInfo.InvariantCulture) + wordSepChar + particle_pos.y.ToString(CultureInfo.InvariantCulture) + wordSepChar +blockSepChar.ToString();
            _CS.CustomSendMessageToClient_Method(s);

            // Runs on this manager, not on the Puyo object.
            StartCoroutine(particle.GetComponent<PuyoManagement>().MoveIntraction_Position(_case));

            Debug.Log("_case:" + _case);


        }


        Intraction_PlotValue(num, Input.mousePosition.x, Input.mousePosition.y);
    }

    /// <summary>
    /// Recreates an effect from received world coordinates. Which effect is shown comes from this
    /// instance's IntractionParticleNumber_Int, not from the arguments. Effects 1-3 convert back to
    /// screen pixels to match how CreateParticle places them. Afterwards the effect's sound plays
    /// when the SE flag is on and a clip exists for the index.
    /// </summary>
    public IEnumerator CreateParticle_Receive(float x, float y)
    {
        yield return new WaitForEndOfFrame();
        int num = IntractionParticleNumber_Int;

        if (num < 0)
        {
            yield break;
        }


        if (num == 0)
        {
            GameObject particle = Instantiate(Intraction_Particle[num].gameObject);
            particle.transform.position = new Vector3((x), (y), 0);
            yield return new Vector3((x), (y), 0);

        }
        else if (num == 1)
        {
            Vector3 pos = Camera.main.WorldToScreenPoint(new Vector3((x), (y), 0.01f));
            ParticleSystem particle = Instantiate(Intraction_Particle[num]);
            particle.transform.SetParent(IntractionParticle_ParentTranceform, false);
            particle.transform.position = new Vector3(pos.x, pos.y, 0.01f); ;
            yield return new Vector3(pos.x, pos.y, 0.01f);


            particle.Play();

        }
        else if (num == 2)
        {
            Vector3 pos = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0.01f));
            ParticleSystem particle = Instantiate(Intraction_Particle[num]);
            particle.transform.SetParent(IntractionParticle_ParentTranceform, false);
            particle.transform.position = new Vector3(pos.x, pos.y, 0.01f);
            yield return new Vector3(pos.x, pos.y, 0.01f);

            particle.Play();


        }
        else if (num == 3)
        {
            Vector3 pos = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0.01f));
            ParticleSystem particle = Instantiate(Intraction_Particle[num]);
            particle.transform.SetParent(IntractionParticle_ParentTranceform, false);
            particle.transform.position = new Vector3(pos.x, pos.y, 0.01f);
            yield return new Vector3(pos.x, pos.y, 0.01f);

            particle.Play();


        }
        else if (num == 4 || num == 5 || num == 6 || num == 7)
        {
            int _case = num - 4;

            GameObject particle = Instantiate(IntractionPuyo_Obj.gameObject);
            particle.transform.position = new Vector3((x), (y), 0);
            yield return new Vector3((x), (y), 0);

            StartCoroutine(particle.GetComponent<PuyoManagement>().MoveIntraction_Position(_case));

            Debug.Log("_case:" + _case);


        }


        //サウンド再生
        if (num < IntractionParicle_Audioclip.Length && IntractionParticleSE_Flag)
        {
            IntractionParticle_AudioSource.PlayOneShot(IntractionParicle_Audioclip[num]);
        }


        VibemanState.Write_Messeage("9");
    }

    public Sprite IntractionButtonImage(int _case,int _num)
    {

        //スプライトをデバイス側へ転送

        TMP_Dropdown dp= IntractionManagementDropdown_List[_num];


        switch(_case)
        {
            
            // Option 0 is "None", so option k is data index k-1.
            case 0:

                // The sound column always shows the shared default sound sprite unless it is
                // "None".
                return dp.value == 0 ? null : defaultSound_Sprite;

            case 1:

                return dp.value == 0 ? null : defaultIntraction_Sprite[dp.value - 1];
            case 2:
                return dp.value == 0 ? null : UserImageData_List[dp.value - 1].sprite;
        }

        return null;
    }
    #region dev

    /// <summary>
    /// Sends the background colour first, then every dropdown value as a "DropDown" message with
    /// end-of-frame gaps between sends. After one second it sends the full check list so the other
    /// side can compare.
    /// </summary>
    public IEnumerator IntractionDropdownValueAll_MirrorSend()
    {
        yield return new WaitForEndOfFrame();

        yield return StartCoroutine(FindObjectOfType<GameManager>().SendbackGroundColorData(0.5f));

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        for (int i = 0; i < IntractionManagementDropdown_List.Count; i++)
        {
            

            yield return new WaitForEndOfFrame();
            int _value = IntractionManagementDropdown_List[i].value;

            // Same format as the listener message: column i/obj_h, dropdown index, option value.
            string s = "DropDown" + wordSepChar + i / obj_h + wordSepChar + i+wordSepChar + _value + wordSepChar + blockSepChar.ToString();
            _CS.CustomSendMessageToClient_Method(s);

            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(1);

        IntractionDropDownValue_CheckSend();

    }

    public void IntractionDropdownValue_Mirror(int _case, int _num,int value)
    {
        // Setting a different value fires the dropdown's listener, which applies it to the button,
        // saves it and, on the server side, sends it again. Setting the same value fires nothing.
        IntractionManagementDropdown_List[_num].value = value;
    }
    /// <summary>
    /// Builds "DropDown_Check@v0@v1@...@v29@#". The client sends it to the server, and the server
    /// sends it to the client.
    /// </summary>
    public void IntractionDropDownValue_CheckSend()
    {
        string s = "DropDown_Check" + wordSepChar;

        for (int i = 0; i < IntractionManagementDropdown_List.Count; i++)
        {
            s += IntractionManagementDropdown_List[i].value.ToString() + wordSepChar;
        }

        s += blockSepChar.ToString();
        if (_CC.m_clientFlag)
        {
            _CC.CustomSendMessageToServer_Method(s);
        }
        else
        {
            _CS.CustomSendMessageToClient_Method(s);
        }
    }

    public IEnumerator IntractionDropDownValue_CheckRecive(String data)
    {
        //mirror
        string[] datas = data.Split(wordSepChar);
        for (int i=0;i< IntractionManagementDropdown_List.Count;i++)
        {

            // Compares as text. A remote "3" against a local 2 resends "DropDown@1@12@2@#" for
            // dropdown 12.
            if(datas[i + 1] != IntractionManagementDropdown_List[i].value.ToString())
            {  //mirror
                string s = "DropDown" + wordSepChar +  i / obj_h + wordSepChar + i + wordSepChar + IntractionManagementDropdown_List[i].value + wordSepChar + blockSepChar.ToString();
                _CS.CustomSendMessageToClient_Method(s);

                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();

                Debug.Log("DropDownCheck NG! ::" + i + "::" + IntractionManagementDropdown_List[i].value.ToString() + "-" + datas[i + 1]);
            }
            else
            {
                Debug.Log("DropDownCheck OK! ::" + i + "::" + datas[i + 1]);
            }
        }
    }
    #endregion
    #endregion
    public void ChangeCanvasState(bool open)
    {
        // Hiding the canvas also clears the flag that blocks sound and effect clicks.
        IntractionManagement_Canvas.enabled = open;
        IntractionManagementCanvasOpen_Flag = open;
    }
    /// <summary>
    /// Writes the recorded plots to a new timestamped CSV, then posts it. Row 1 names each key over
    /// three columns, with sounds and effects split by an empty column. Row 2 gives time/X/Y
    /// headers. Data rows run to the longest list and pad shorter ones with ",,,". Sounds {0:[2
    /// rows]} and effects {4:[3 rows]} give three data rows, the last with ",,," in the sound part.
    /// </summary>
    public IEnumerator WriteCSVFile()
    {
        
        if (!Directory.Exists(app_path))
        {
            Directory.CreateDirectory(app_path);
        }

        string now = DateTime.Now.ToString("yyyyMMdd_HHmmss");


        csvFileName = "Interaction_" + now + ".csv";
        // The name carries seconds, so each call writes its own file even in append mode.
        using (StreamWriter sw = new StreamWriter(app_path + "\\" + csvFileName, true, System.Text.Encoding.GetEncoding("UTF-8")))
        {
            int maxCount = 0;
            List<int> keys_sound = SoundPlotDatas_Dic.Keys.ToList();
            for (int i = 0; i < keys_sound.Count; i++)
            {
                // Sound keys are data indices into the sound list, so the header names the sound
                // that was played.
                sw.Write(UserAudioData_List[keys_sound[i]]._name);
                sw.Write(",,,");
            }
            sw.Write(",");
            List<int> keys = IntractionPlotDatas_Dic.Keys.ToList();
            for (int i = 0; i < keys.Count; i++)
            {
                // Effect plot keys are data indices 0-7 into the effect list, so the header names
                // the effect that was made.
                sw.Write(UserIntractionData_List[keys[i]]);
                sw.Write(",,,");
            }
            sw.Write("\n");


            for (int i = 0; i < keys_sound.Count; i++)
            {
                sw.Write("time[s]," + keys_sound[i] + "[X]," + keys_sound[i] + "[Y],");



                if (SoundPlotDatas_Dic[keys_sound[i]].Count > maxCount)
                {
                    maxCount = SoundPlotDatas_Dic[keys_sound[i]].Count;
                    Debug.Log("write[" + i + "] " + maxCount);
                }
            }
            sw.Write(",");
            for (int i = 0; i < keys.Count; i++)
            {
                sw.Write("time[s]," + keys[i] + "[X]," + keys[i] + "[Y],");



                if (IntractionPlotDatas_Dic[keys[i]].Count > maxCount)
                {
                    maxCount = IntractionPlotDatas_Dic[keys[i]].Count;
                    Debug.Log("write[" + i + "] " + maxCount);
                }
            }
            sw.Write("\n");
            for (int i = 0; i < maxCount; i++)
            {
                for(int j=0;j< keys_sound.Count; j++)
                {
                    if (i < SoundPlotDatas_Dic[keys_sound[j]].Count)
                    {
                        Debug.Log("write[" + j + "] " + i + "::" + SoundPlotDatas_Dic[keys_sound[j]].Count);

                        // Numbers are written with the current culture's format, unlike the
                        // invariant format used in network messages.
                        sw.Write(SoundPlotDatas_Dic[keys_sound[j]][i].time + "," + SoundPlotDatas_Dic[keys_sound[j]][i].x + "," + SoundPlotDatas_Dic[keys_sound[j]][i].y + ",");
                    }
                    else
                    {
                        sw.Write(",,,");
                    }

                }
                sw.Write(",");
                for (int j = 0; j < keys.Count; j++)
                {
                    if (i < IntractionPlotDatas_Dic[keys[j]].Count)
                    {
                        Debug.Log("write[" + j + "] " + i + "::" + IntractionPlotDatas_Dic[keys[j]].Count);

                        sw.Write(IntractionPlotDatas_Dic[keys[j]][i].time + "," + IntractionPlotDatas_Dic[keys[j]][i].x + "," + IntractionPlotDatas_Dic[keys[j]][i].y + ",");
                    }
                    else
                    {
                        sw.Write(",,,");
                    }

                }
                sw.Write("\n");


            }
        }
        yield return null;
        // Runs after the writer is disposed and one frame has passed, so the file is complete.
        CSVFilePost.FilePost(app_path + "\\" + csvFileName, csvFileName);
    }

    private void Update()
    {
        // Scaled time, so pausing with Time.timeScale also pauses the timestamps.
        nowTime += Time.deltaTime;
    }
    void Sound_PlotValue(int num, float x, float y)
    {
        // A sound's list is created the first time that sound is recorded. Keys exist only for
        // sounds actually played.
        if (!SoundPlotDatas_Dic.ContainsKey(num))
        {
            SoundPlotDatas_Dic.Add(num, new List<PlotData>());
        }
        SoundPlotDatas_Dic[num].Add(new PlotData(nowTime, x, y));
    }


    void Intraction_PlotValue(int num, float x, float y)
    {
        if (!IntractionPlotDatas_Dic.ContainsKey(num))
        {
            IntractionPlotDatas_Dic.Add(num, new List<PlotData>());
        }
        IntractionPlotDatas_Dic[num].Add(new PlotData(nowTime, x, y));
    }


    const String app_path = @".\YOUR_RECORD";

    /// <summary>
    /// One recorded click: seconds since Awake and the mouse position in screen pixels.
    /// </summary>
    private class PlotData
    {
        public float time { get; private set; }
        public float x { get; private set; }
        public float y { get; private set; }
        public PlotData(float time, float x, float y)
        {
            this.time = time;
            this.x = x;
            this.y = y;
        }
        public Vector2 Plot()
        {
            return new Vector2(x,y);
        }

    };

    /// <summary>
    /// Both dictionaries are static and recreated in Awake, so records from an earlier instance are
    /// dropped.
    /// </summary>
    static Dictionary<int, List<PlotData>> IntractionPlotDatas_Dic;

    static Dictionary<int, List<PlotData>> SoundPlotDatas_Dic;



    #endregion

    private void Intraction_Init()
    {



        IntractionParticleInterbal_float = SaveGame.Load(IIF, 1.0f);
        // Slider values are set before their listeners are added, so loading does not save them
        // back.
        IntractionParticleInterbal_Slider.value = IntractionParticleInterbal_float;
        IntractionParticleInterbal_Text.text = IntractionParticleInterbal_float.ToString()+"s";

        AudioClipParticleInterbal_float = SaveGame.Load(AIF, 1.0f);
        IntractionAudioClipInterbal_Slider.value = AudioClipParticleInterbal_float;
        IntractionAudioClipInterbal_Text.text = AudioClipParticleInterbal_float.ToString() + "s";

        IntractionParticleInterbal_Slider.onValueChanged.AddListener((a) =>
        {
            IntractionParticleInterbal_Text.text = IntractionParticleInterbal_Slider.value.ToString() + "s"; ;
            IntractionParticleInterbal_float = IntractionParticleInterbal_Slider.value;
            SaveGame.Save(IIF, IntractionParticleInterbal_Slider.value);
        });

        IntractionParticleInterbal_Btn[0].onClick.AddListener(() =>
        {
            // Each button steps the slider by one second. The slider clamps to its own range, and
            // the listener then saves the result.
            IntractionParticleInterbal_Slider.value += 1.0f;
            selectSE.Play();

        });
        IntractionParticleInterbal_Btn[1].onClick.AddListener(() =>
        {
            IntractionParticleInterbal_Slider.value -= 1.0f;
            selectSE.Play();

        });


        IntractionAudioClipInterbal_Slider.onValueChanged.AddListener((a) =>
        {
            IntractionAudioClipInterbal_Text.text = IntractionAudioClipInterbal_Slider.value.ToString() + "s"; ;
            AudioClipParticleInterbal_float = IntractionAudioClipInterbal_Slider.value;
            SaveGame.Save(AIF, IntractionAudioClipInterbal_Slider.value);
        });

        IntractionAudioClipInterbal_Btn[0].onClick.AddListener(() =>
        {
            IntractionAudioClipInterbal_Slider.value += 1.0f;
            selectSE.Play();

        });
        IntractionAudioClipInterbal_Btn[1].onClick.AddListener(() =>
        {
            IntractionAudioClipInterbal_Slider.value -= 1.0f;
            selectSE.Play();

        });

        // The sound-effect toggle always starts on and is not saved. Its listener sends
        // "InteractionSE@True@#" or "InteractionSE@False@#".
        IntractionParticleSE_Flag = true;
        IntractionParticleSE_Toggle.isOn = true;
        IntractionParticleSE_Toggle.onValueChanged.AddListener((_bool) =>
        {
            IntractionParticleSE_Flag = IntractionParticleSE_Toggle.isOn;

            string s = "InteractionSE" + wordSepChar + IntractionParticleSE_Toggle.isOn.ToString() + wordSepChar + blockSepChar.ToString();
            _CS.CustomSendMessageToClient_Method(s);
        });
    }
    #region AudioClipInteraction

    /// <summary>
    /// Sound data index from the last sound button click, or -1 for "None". It starts at 0.
    /// </summary>
    public int AudioClipParticleNumber_Int { get; set; }
    public bool AudioClipParticleNumber_Flag { get; set; }
    public float AudioClipParticleInterbal_float { get; set; }

    //スライダー
    [SerializeField]
    Slider IntractionAudioClipInterbal_Slider;
    [SerializeField]
    Button[] IntractionAudioClipInterbal_Btn;
    [SerializeField]
    TextMeshProUGUI IntractionAudioClipInterbal_Text;


    #endregion

    [SerializeField]
    AudioSource IntractionAudioClip_AudioSource;

    [SerializeField]
    CustomServer _CS;


    [SerializeField]
    CustomClient _CC;


    private void Awake()
    {
        // Runs before Start, so the sliders and toggle are ready before any loading begins.
        Intraction_Init();

        nowTime = 0;
        SoundPlotDatas_Dic = new Dictionary<int, List<PlotData>>();
        IntractionPlotDatas_Dic = new Dictionary<int, List<PlotData>>();
    }


    IEnumerator Start()
    {
        // The indicator stays visible until every step finishes. Dropdowns need the loaded lists,
        // and buttons need the dropdowns. Without an IntractionButton_Obj the buttons are not
        // built.
        loadingState_Obj.SetActive(true);
        yield return StartCoroutine(LoadUserResourcesData());

        yield return StartCoroutine(CreateIntractionManagementObj());
        if (IntractionButton_Obj != null)
        {
            yield return StartCoroutine(CreateIntractionButton());
        }
        loadingState_Obj.SetActive(false);
    }
}
