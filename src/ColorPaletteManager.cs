/*
 * Runs a colour picker made of three RGB sliders and a row of saved swatches, with the current
 * colour held in one ColorPalette that sliders, swatch clicks and saved data all write to. Awake
 * restores the last colour and the swatch list from SaveGameFree storage. The keys are suffixed
 * with colorPaletteDataName, so each instance keeps its own data. Each slider move updates the
 * preview images and saves the current colour at once, while the swatch list is saved only in
 * OnDestroy. Clicking a swatch copies its colour into the current one and moves the sliders with
 * their listeners detached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using BayatGames.SaveGameFree;

public class ColorPaletteManager : MonoBehaviour
{
    /// <summary>
    /// Both keys get colorPaletteDataName appended; with the name "SoloGame" the current-colour key
    /// becomes latest_color_paletteSoloGame, which is the key read directly further down.
    /// </summary>
    private const string COLORPALETTE = "color_palette";
    private const string LATESTCOLORPALETTE = "latest_color_palette";
   
    [SerializeField]
    private AudioSource btnAudioSource;

    [SerializeField]
    private string colorPaletteDataName;

    [SerializeField]
    private Image[] ColorPaletteSyncImage;
    [SerializeField]
    private Slider[] paletteSlider;

    [SerializeField]
    private Image paletteImage;

    [SerializeField]
    private Button paletteColorManagerOpenButton;
    [SerializeField]
    private Button paletteImageSaveButton;
    [SerializeField]
    private Button paletteImageDeleteButton;
    [SerializeField]
    private Button paletteImageOkButton;

    [SerializeField]
    private GameObject attentionPanelObj;
    
    [SerializeField]
    private Transform paletteImageArrayContentTransform;
    [SerializeField]
    private GameObject paletteImagePrefabObject;

    /// <summary>
    /// Swatches in creation order; OnDestroy saves their colours in this order and Awake rebuilds
    /// them in the same order.
    /// </summary>
    private List<GameObject> paletteImageObjList;

    private ColorPalette colorPalette;
    private GameObject selectedPaletteObj;



    private void Awake()
    {
        // Ranges are set before the saved values are assigned, because at a Slider's default
        // maximum of 1 a value such as 200 would be clamped to 1.
        Init_Slider();

        colorPalette = SaveGame.Load(LATESTCOLORPALETTE + colorPaletteDataName, new ColorPalette());
        paletteImage.color = colorPalette.ReturnColor();
        foreach (var Image in ColorPaletteSyncImage)
        {
            Image.color = colorPalette.ReturnColor();
        }

        // These values are set before Init_SliderComponent attaches listeners, so restoring them
        // triggers no save.
        paletteSlider[0].value = colorPalette.red;
        paletteSlider[1].value = colorPalette.green;
        paletteSlider[2].value = colorPalette.blue;
        

        Init_SliderComponent();
        Init_ButtonComponent();

        // Replaying the saved swatches reassigns colorPalette, so the colour loaded above is put
        // back as the current one afterwards.
        var latestColorPalette = colorPalette;
        Init_ColorPaletteArray();
        colorPalette = latestColorPalette;
    }

    private void Init_Slider()
    {
        foreach (var slider in paletteSlider)
        {
            slider.maxValue = 255;
            slider.minValue = 0;
            slider.wholeNumbers = true;
        }
    }

    private void Init_SliderComponent()
    {
        // Each listener reads its slider, changes one channel of the current palette and saves it
        // through ChangePaletteImage, so a drag saves once per value change.
        paletteSlider[0].onValueChanged.AddListener((value) =>
        {
            colorPalette.ChangeColor_Red((int)paletteSlider[0].value);
            ChangePaletteImage(colorPalette.ReturnColor());
        });
        paletteSlider[1].onValueChanged.AddListener((value) =>
        {
            colorPalette.ChangeColor_Green((int)paletteSlider[1].value);
            ChangePaletteImage(colorPalette.ReturnColor());
        });
        paletteSlider[2].onValueChanged.AddListener((value) =>
        {
            colorPalette.ChangeColor_Blue((int)paletteSlider[2].value);
            ChangePaletteImage(colorPalette.ReturnColor());
        });
    }

    /// <summary>
    /// Wires each button to its handler plus a click sound; only the open button may be left
    /// unassigned.
    /// </summary>
    private void Init_ButtonComponent()
    {
        //色変えボタンを押したときのイベント
        if (paletteColorManagerOpenButton != null)
        {
            paletteColorManagerOpenButton.onClick.AddListener(() =>
            {
                PaletteColorManagerOpenButton();
                btnAudioSource.PlayOneShot(btnAudioSource.clip);
            });
        }

        //色保存ボタンを押したときのイベント
        paletteImageSaveButton.onClick.AddListener(() =>
        {
            PaletteImageSaveButton();
            btnAudioSource.PlayOneShot(btnAudioSource.clip);
        });
        //色消去ボタンを押したときのイベント
        paletteImageDeleteButton.onClick.AddListener(() =>
        {
            PaletteImageDeleteButton();
            btnAudioSource.PlayOneShot(btnAudioSource.clip);
        });
        //OKボタンを押したときのイベント
        paletteImageOkButton.onClick.AddListener(() =>
        {
            PaletteImageOkButton();
            btnAudioSource.PlayOneShot(btnAudioSource.clip);
        });

        //Attetionのパネルを閉じたときのイベントリスナ
        attentionPanelObj.GetComponentInChildren<Button>().onClick.AddListener(()=>
        {
            attentionPanelObj.SetActive(false);
            btnAudioSource.PlayOneShot(btnAudioSource.clip);
        });


        paletteImageDeleteButton.interactable = false;
    }

    //色変えボタンを押したときのイベント
    private void PaletteColorManagerOpenButton()
    {
        GetComponent<Canvas>().enabled = true;
    }
    //色保存ボタンを押したときのイベント
    private void PaletteImageSaveButton()
    {
        // Init_ColorPaletteArray also calls this to rebuild saved swatches; it copies whatever
        // colorPalette holds at call time, so the caller has to set that first.
        var obj = Instantiate(paletteImagePrefabObject);
        obj.transform.SetParent(paletteImageArrayContentTransform, false);

        var ColorPaletteImgPrefab = obj.GetComponent<ColorPaletteImagePrefab>();
        ColorPaletteImgPrefab.colorPalette.ChangeColor_All(colorPalette.red, colorPalette.green, colorPalette.blue);
        ColorPaletteImgPrefab.thisColorChange();

        obj.GetComponent<Button>().onClick.AddListener(() => 
        {
            // Clicking a swatch makes a copy of its ColorPalette the current one, so later slider
            // moves leave that swatch's stored colour as it is.
            colorPalette = new ColorPalette(ColorPaletteImgPrefab.colorPalette.red, ColorPaletteImgPrefab.colorPalette.green, ColorPaletteImgPrefab.colorPalette.blue);
            ChangePaletteImage(ColorPaletteImgPrefab.colorPalette.ReturnColor());
            StartCoroutine(ChangeSliderValue(ColorPaletteImgPrefab.colorPalette.ReturnValue()));

            selectedPaletteObj = obj;
            paletteImageDeleteButton.interactable = true;

            btnAudioSource.PlayOneShot(btnAudioSource.clip);
        });

        paletteImageObjList.Add(obj);
    }
    //色消去ボタンを押したときのイベント
    private void PaletteImageDeleteButton()
    {
        if(selectedPaletteObj != null)
        {
            paletteImageObjList.Remove(selectedPaletteObj);
            Destroy(selectedPaletteObj);

            // Disabling the button keeps a second press from acting on the destroyed object until
            // another swatch is chosen.
            paletteImageDeleteButton.interactable = false;
        }
    }
    //OKボタンを押したときのイベント
    private void PaletteImageOkButton()
    {
        GetComponent<Canvas>().enabled = false;
    }
    //色配列の初期化 起動時にセーブデータから復旧
    private void Init_ColorPaletteArray()
    {
        paletteImageObjList = new List<GameObject>();

        // When nothing is saved, the empty default list yields no swatches; otherwise each stored
        // palette is made current in turn so that PaletteImageSaveButton copies it into a new
        // swatch.
        foreach (var ColorPal in SaveGame.Load(COLORPALETTE + colorPaletteDataName, new List<ColorPalette>()))
        {
            colorPalette = ColorPal;
            PaletteImageSaveButton();
        }
    }

    //マネージャー内の色の変更
    private void ChangePaletteImage(Color color)
    {
        paletteImage.color = color;
        // Color is a struct, so lowering alpha to 0.8 here affects only the synced images; the
        // main preview keeps the full alpha assigned above.
        color.a = 0.8f;
        foreach (var Image in ColorPaletteSyncImage)
        {
            Image.color = color;
        }

        // Saved on every call, so the latest colour survives a restart even though the swatch list
        // waits for OnDestroy.
        SaveGame.Save(LATESTCOLORPALETTE + colorPaletteDataName, colorPalette);
    }

    private IEnumerator ChangeSliderValue(Vector3 color)
    {
        // Removing the listeners stops the three value changes from running ChangeColor_* and
        // saving once per channel; it also stops Init_SliderComponent at the end from stacking a
        // second copy of each listener.
        paletteSlider[0].onValueChanged.RemoveAllListeners();
        paletteSlider[1].onValueChanged.RemoveAllListeners();
        paletteSlider[2].onValueChanged.RemoveAllListeners();
        yield return null;

        paletteSlider[0].value = color.x;
        paletteSlider[1].value = color.y;
        paletteSlider[2].value = color.z;
        yield return null;

        Init_SliderComponent();
    }

    private bool CheckColorSelected()
    {
        // Compares the last saved colours of the instances named SoloGame and field; when they
        // match, it shows the attention panel asking for the background and paint colours to
        // differ and returns false.
        bool flag = false;
        //BackGraundと被らないかの判定
        if (SaveGame.Load("latest_color_paletteSoloGame", new ColorPalette()).ReturnColor() != SaveGame.Load("latest_color_palettefield", new ColorPalette()).ReturnColor())
        {
            flag = true;
        }

        if(!flag)
        {
            attentionPanelObj.SetActive(true);
            attentionPanelObj.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = "背景色とぬり色は異なるものにしてください";
        }


        return flag;
    }



    /// <summary>
    /// 本家からの帰り値が色になっているので、色の方も引き渡す
    /// </summary>
    /// <returns></returns>
    public Color SelectedColor()
    {
        return colorPalette.ReturnColor();
    }
    public Color SelectedColor_SoloGame()
    {
        // Reads storage rather than a live instance, so it returns what the SoloGame instance
        // saved last, or black when nothing has been saved.
        return SaveGame.Load("latest_color_paletteSoloGame", new ColorPalette()).ReturnColor();
    }

    private void OnDestroy()
    {
        // Only swatches still in the list are saved, so deleted ones drop out; the next Awake
        // rebuilds from this list.
        List<ColorPalette> col_pallet = new List<ColorPalette>();

        foreach (GameObject obj in paletteImageObjList)
        {
            col_pallet.Add(obj.GetComponent<ColorPaletteImagePrefab>().colorPalette);
        }

        SaveGame.Save(COLORPALETTE + colorPaletteDataName, col_pallet);
    }
}
