/*
 * Runs the options screen: tab switching, a reset-to-defaults dialog, background and card colour
 * buttons, and gaze-trace settings for enable, duration, width and colour. Each control's listener
 * stores its choice in a public static field that other code can read without a reference to this
 * component, and saves it with SaveGame under its own key. Gaze-trace listeners also call
 * StateReset_Method on the scene's GazeLinkLine_Create. Start attaches the listeners before
 * loading saved values, so pushing a loaded value into a control runs the same listener a user
 * change would.
 */
using System.Collections.Generic;
using BayatGames.SaveGameFree;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class OptionManager : MonoBehaviour
{
    [SerializeField]
    private AudioSource SelectSE;
    [SerializeField]
    private Button[] OptionTab_Button;
    [SerializeField]
    private GameObject[] OptionTab_Panel;
    [SerializeField]
    private Button defalt_Button;
    [SerializeField]
    private GameObject defalt_dialog_Panel;
    
    [SerializeField]
    private Button[] backGround_button;
    [SerializeField]
    private Button[] card_button;
    
    [SerializeField]
    private TMP_Dropdown gazeTraceColor_Dropdown;
    [SerializeField]
    private Slider gazeTraceTime_Slider;
    [SerializeField]
    private Button[] gazeTraceTime_Btn;
    [SerializeField]
    private TextMeshProUGUI gazeTraceTime_Text;
    [SerializeField]
    private Slider gazeTraceWidth_Slider;
    [SerializeField]
    private Button[] gazeTraceWidth_Btn;
    [SerializeField]
    private TextMeshProUGUI gazeTraceWidth_Text;

    [SerializeField]
    private Slider gazeTraceEnable_Slider;
    [SerializeField]
    private Sprite spriteImage;


    /// <summary>
    /// The selected colour button is shown 1.2 times larger in x and y; every other button keeps
    /// normal size.
    /// </summary>
    private Vector3 on_scale = new Vector3(1.2f, 1.2f, 1.0f);
    private Vector3 off_scale = new Vector3(1.0f, 1.0f, 1.0f);

    public static Color BackGroundColor;
    private const string bgc = "BACKGROUND_COLOR_1";
    public static Color CardColor;
    /// <summary>
    /// Save key for the card-colour button index, used alongside bgc for the background.
    /// </summary>
    private const string cc = "CARD_COLOR_1";
    public static float GazeTraceTime;
    private const string gtt = "GAZETRACETIME_1";

    private void Start() 
    {
        TabButton_Init();
        DefaltButton_Init();
        Init_BackGroundButton();
        Init_CardButton();
        GazeTrace_Init();
    }

    private void TabButton_Init(){
        // タブボタンの色を決定する
        Color on_color = new Color (0f, 0f, 0f);
        Color off_color = new Color (0.75f, 0.75f, 0.75f);
        // Both loops pair button i with panel i and count by OptionTab_Panel.Length, so the two
        // arrays must line up by index.
        for (int i = 0; i < OptionTab_Button.Length; i++) {
            // Copying i gives each lambda its own index. Capturing i directly would give every
            // listener the loop's final value.
            int _k = i;
            OptionTab_Button[i].onClick.AddListener(()=> {
                for (int _i = 0; _i < OptionTab_Panel.Length; _i++) {
                    if (_i == _k) {
                        OptionTab_Button[_i].GetComponent<Image>().color = on_color;
                        OptionTab_Panel[_i].SetActive(true);
                    } else {
                        OptionTab_Button[_i].GetComponent<Image>().color = off_color;
                        OptionTab_Panel[_i].SetActive(false);
                    }
                }
                Debug.Log("_k:" + _k.ToString());
                SelectSE.Play();
            });
        }
        // 起動親タブをもとめてそれを表示する
        int _j = 1;
        for (int i = 0; i < OptionTab_Panel.Length; i++) {
            if (i == _j) {
                OptionTab_Button[i].GetComponent<Image>().color = on_color;
                OptionTab_Panel[i].SetActive(true);
            } else {
                OptionTab_Button[i].GetComponent<Image>().color = off_color;
                OptionTab_Panel[i].SetActive(false);
            }
        }
    }

    private void DefaltButton_Init(){
        defalt_Button.onClick.AddListener(()=> {
            defalt_dialog_Panel.SetActive(true);
            SelectSE.Play();
        });
        // As in the other dialogs, child Button 0 cancels and child Button 1 confirms the reset.
        var btns = defalt_dialog_Panel.GetComponentsInChildren<Button>();
        btns[0].onClick.AddListener(()=> {
            defalt_dialog_Panel.SetActive(false);
            SelectSE.Play();
        });
        btns[1].onClick.AddListener(()=> {
            Reset_of_Number();
            defalt_dialog_Panel.SetActive(false);
            SelectSE.Play();
        });
    }

    /// <summary>
    /// Puts back the defaults that the loads below fall back to; each change is saved by its
    /// own listener.
    /// </summary>
    private void Reset_of_Number() {
        // Invoking onClick runs the selection listener as if the button were clicked, so scale,
        // colour and save are all updated. Indices 0 and 1 match the load defaults below.
        backGround_button[0].onClick.Invoke();
        card_button[1].onClick.Invoke();
        // These values equal the defaults passed to SaveGame.Load in GazeTrace_Init; 0 on the
        // enable slider means off.
        gazeTraceEnable_Slider.value = 0;
        gazeTraceTime_Slider.value = 3;
        gazeTraceWidth_Slider.value = 5;
        gazeTraceColor_Dropdown.value = 1;
    }

    private void Init_BackGroundButton() {
        for (int i = 0; i < backGround_button.Length; i++) {
            var _k = i;
            backGround_button[i].onClick.AddListener(()=> {
                for (int _i = 0; _i < backGround_button.Length; _i++) {
                    if (_i == _k){
                        backGround_button[_i].gameObject.transform.localScale = on_scale;
                        ColorSelect_BackGroundButton(_k);
                    } else {
                        backGround_button[_i].gameObject.transform.localScale = off_scale;
                    }
                }
                SelectSE.Play();
            });
        }
        // Index 0 is the default when nothing is saved. An index outside the array leaves every
        // button at off_scale and skips ColorSelect_BackGroundButton, so BackGroundColor keeps its
        // earlier value.
        int num = SaveGame.Load<int>(bgc, 0);
        for (int j = 0; j < backGround_button.Length; j++) {
            if (j == num){
                backGround_button[j].gameObject.transform.localScale = on_scale;
                ColorSelect_BackGroundButton(num);
            } else {
                backGround_button[j].gameObject.transform.localScale = off_scale;
            }
        }
    }

    public void ColorSelect_BackGroundButton(int num) {
        // The colour always comes from the palette canvas's current selection, looked up by name
        // on every call; num is only saved.
        BackGroundColor = GameObject.Find("ColoPaletteSetting_Canvas_B").GetComponent<ColorPaletteManager>().SelectedColor();
        SaveGame.Save<int>(bgc, num);
    }

    private void Init_CardButton() {
        for (int i = 0; i < card_button.Length; i++) {
            var _k = i;
            card_button[i].onClick.AddListener(()=> {
                for (int _i = 0; _i < card_button.Length; _i++) {
                    if (_i == _k){
                        card_button[_i].gameObject.transform.localScale = on_scale;
                        ColorSelect_CardButton(_k);
                    } else {
                        card_button[_i].gameObject.transform.localScale = off_scale;
                    }
                }
                SelectSE.Play();
            });
        }
        // Default index 1 selects black in ColorSelect_CardButton.
        int num = SaveGame.Load<int>(cc, 1);
        for (int j = 0; j < card_button.Length; j++) {
            if (j == num){
                card_button[j].gameObject.transform.localScale = on_scale;
                ColorSelect_CardButton(num);
            } else {
                card_button[j].gameObject.transform.localScale = off_scale;
            }
        }
    }

    public void ColorSelect_CardButton(int num) {
        // Cases 0 to 2 are fixed white, black and red (0xFA/255 ≈ 0.98 red); case 3 takes the
        // palette's selection. Any other number leaves CardColor unchanged but is still saved.
        switch (num) {
            case 0:
                CardColor = new Color(1f, 1f, 1f);
                break;
            case 1:
                CardColor = new Color(0f, 0f, 0f);
                break;
            case 2:
                CardColor = new Color(0xFA/255f, 0x00/255f, 0x00/255f);
                break;
            case 3:
                CardColor = GameObject.Find("ColoPaletteSetting_Canvas_C").GetComponent<ColorPaletteManager>().SelectedColor();
                break;
        }
        SaveGame.Save<int>(cc, num);
    }

    public static float GazeTrace_Time;
    public static bool GazeTrace_Flag;
    public static Color GazeTrace_Color;
    public static float GazeTrace_Width;

    private void GazeTrace_Init() {     
        string gazeTraceEnableKey = "gazeTraceEnable_Key";
        string timeKey = "gazeTraceTime_Key";
        string widthKey = "gazeTraceWidth_Key";
        string colorKey = "gazeTraceColor_Key";
        // gazeColor and color are parallel by index: the dropdown index picks both a label and its
        // colour. For example, default 1 is "Red" with (1, 0, 0).
        string[] gazeColor = new string[] {
            "Black",
            "Red",
            "Yellow",
            "Magenta",
            "Green",
            "Cyan",
            "Blue",
            "White"
        };
        Color[] color = new Color[] {
            new Color(0f, 0f, 0f),
            new Color(1f, 0f, 0f),
            new Color(1f, 1f, 0f),
            new Color(1f, 0f, 1f),
            new Color(0f, 1f, 0f),
            new Color(0f, 1f, 1f),
            new Color(0f, 0f, 1f),
            new Color(1f, 1f, 1f)
        };

        EnableSlider_Management _gazeTraceEnable_Slider = gazeTraceEnable_Slider.GetComponent<EnableSlider_Management>();

        gazeTraceEnable_Slider.onValueChanged.AddListener((float _) => {
            // Any nonzero slider value turns the trace on; 0 turns it off.
            if (gazeTraceEnable_Slider.value == 0) {
                GazeTrace_Flag = false;
            } else {
                GazeTrace_Flag = true;
            }
            Debug.Log("GazeTraace_Flag::" + GazeTrace_Flag.ToString());
            FindObjectOfType<GazeLinkLine_Create>().StateReset_Method();
        });

        // Given the same key that the enable value is loaded with below.
        _gazeTraceEnable_Slider.Slider_Init(gazeTraceEnableKey);

        // The limits are set before the saved value is loaded, so the slider clamps it into 1 to
        // 10; a saved 12, for example, becomes 10.
        gazeTraceTime_Slider.minValue = 1;
        gazeTraceTime_Slider.maxValue = 10;

        gazeTraceTime_Slider.onValueChanged.AddListener((float value) => {
            GazeTrace_Time = gazeTraceTime_Slider.value;
            gazeTraceTime_Text.text = GazeTrace_Time.ToString() + "s";
            SaveGame.Save<float>(timeKey, gazeTraceTime_Slider.value);
            FindObjectOfType<GazeLinkLine_Create>().StateReset_Method();
        });

        gazeTraceTime_Btn[0].onClick.AddListener(() => {
            // At a limit the slider clamps, so the value does not change and no change event
            // fires.
            gazeTraceTime_Slider.value -= 1;
            SelectSE.Play();
        });

        gazeTraceTime_Btn[1].onClick.AddListener(() => {
            gazeTraceTime_Slider.value += 1;
            SelectSE.Play();
        });

        // Width is limited to 1 to 20 and shown in px.
        gazeTraceWidth_Slider.minValue = 1;
        gazeTraceWidth_Slider.maxValue = 20;
        
        gazeTraceWidth_Slider.onValueChanged.AddListener((float value) => {
            GazeTrace_Width = gazeTraceWidth_Slider.value;
            SaveGame.Save<float>(widthKey, gazeTraceWidth_Slider.value);
            gazeTraceWidth_Text.text = GazeTrace_Width.ToString() + "px";
            FindObjectOfType<GazeLinkLine_Create>().StateReset_Method();
        });

        gazeTraceWidth_Btn[0].onClick.AddListener(() => {
            gazeTraceWidth_Slider.value -= 1;
            SelectSE.Play();
        });

        gazeTraceWidth_Btn[1].onClick.AddListener(() => {
            gazeTraceWidth_Slider.value += 1;
            SelectSE.Play();
        });
        
        // The dropdown is rebuilt in gazeColor order, giving exactly eight options (0 to 7) that
        // match the color array.
        gazeTraceColor_Dropdown.ClearOptions();
        List<TMP_Dropdown.OptionData> colors = new List<TMP_Dropdown.OptionData>();
        for (int i = 0; i < gazeColor.Length; i++) {
            colors.Add(new TMP_Dropdown.OptionData(gazeColor[i], spriteImage));
        }
        gazeTraceColor_Dropdown.AddOptions(colors);

        gazeTraceColor_Dropdown.onValueChanged.AddListener((int value) => {
            GazeTrace_Color = color[gazeTraceColor_Dropdown.value];
            SaveGame.Save<int>(colorKey, gazeTraceColor_Dropdown.value);
            FindObjectOfType<GazeLinkLine_Create>().StateReset_Method();
            // The caption image is tinted with the chosen colour as a preview.
            gazeTraceColor_Dropdown.captionImage.color = color[gazeTraceColor_Dropdown.value];
        });

        // Setting each control here fires its listener, which also re-saves the value and rebuilds
        // the trail; if a value matches the current one no event fires, so the lines below set the
        // static fields and texts.
        gazeTraceEnable_Slider.value = SaveGame.Load<int>(gazeTraceEnableKey, 0);
        gazeTraceTime_Slider.value = SaveGame.Load<float>(timeKey, 3);
        gazeTraceWidth_Slider.value = SaveGame.Load<float>(widthKey, 5);
        gazeTraceColor_Dropdown.value = SaveGame.Load<int>(colorKey, 1);
        // Set explicitly because a listener does not run when the loaded value equals the
        // control's current value.
        GazeTrace_Time = gazeTraceTime_Slider.value;
        gazeTraceTime_Text.text = GazeTrace_Time.ToString() + "s";
        GazeTrace_Width = gazeTraceWidth_Slider.value;
        gazeTraceWidth_Text.text = GazeTrace_Width.ToString() + "px";
        GazeTrace_Flag = gazeTraceEnable_Slider.value != 0;
        GazeTrace_Color = color[gazeTraceColor_Dropdown.value];
        gazeTraceColor_Dropdown.captionImage.color = color[gazeTraceColor_Dropdown.value];
    }
}
