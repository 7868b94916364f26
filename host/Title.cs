// Scene "Title" (build index 0): licence agreement, title buttons, options with colour
// palettes, gaze trace settings, volume, background music, vibration device and exam entry.
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

static partial class Scenes
{
    public static void TitleScene()
    {
        MainCamera();
        AudioSource se = Sound("SelectSE", "Select");
        Transform canvas = Canvas("Canvas").transform;

        // Gaze-mouse helper: started once, kept across scenes; the tagged button toggles it.
        Go("EyeMoTMouse").AddComponent<Exe_Awake>();
        Button("Gaze_Button", canvas).tag = "exe_awake";

        var title = Script<TitleManager>(Go("TitleManager"),
            "selectSE", se,
            "titileButton", Button("Title_Button", canvas),
            "aloneButton", Button("Alone_Button", canvas),
            "someoneButton", Button("Someone_Button", canvas),
            "exitButton", Button("Exit_Button", canvas),
            "Ip_txt", Tmp("IP_Text", canvas));
        Script<KeyManager_Title>(title.gameObject, "selectSE", se, "_TM", title);
        title.gameObject.AddComponent<TranslationManager_Title>();

        Transform licence = Canvas("Licence_Canvas", true, 100, true).transform;
        Tmp("Licence_Text", licence, "Licence agreement");
        Script<LicenceAcseptManager>(Go("LicenceManager"),
            "LicenceCanvas", licence.GetComponent<Canvas>(),
            "Y_Btn", Button("Licence_Yes", licence),
            "N_Btn", Button("Licence_No", licence),
            "selectSE", se);

        Options(canvas, se);

        Transform exam = Go("Exam_Panel", canvas).transform;
        Script<ExamManager>(Go("ExamManager"),
            "name_InputField", Add<TMP_InputField>("Exam_Name", exam),
            "age_InputField", Add<TMP_InputField>("Exam_Age", exam),
            "sex_Dropdown", Dropdown("Exam_Sex", exam),
            "examStart_Button", Button("Exam_Start", exam));

        // The gaze trace as the options set it, drawn after the mouse (a preview).
        Transform trace = Canvas("GazeTrace_Canvas").transform;
        GameObject line = Player.Prefab(Picture("GazeLine", null).gameObject);
        GameObject pointer = Player.Prefab(Go("GazePointer"));
        pointer.AddComponent<SpriteRenderer>();
        GameObject gazeTrace = Go("GazeTrace");
        Script<GazeLinkLine_Create>(gazeTrace,
            "gazeLinkLineCanvas_Transform", trace,
            "gazeLinkLine_Obj", line,
            "gazePointer_Obj", pointer);
        Script<GazePointObjControler>(gazeTrace, "controlTarget_Obj", Go("GazePointer_Target"));
    }

    static void Options(Transform canvas, AudioSource se)
    {
        Transform options = Go("Options", canvas).transform;
        var tabs = new Button[3];
        var panels = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            tabs[i] = Button("Option_Tab_" + i, options);
            panels[i] = Go("Option_Panel_" + i, options);
        }
        Transform sound = panels[0].transform, colour = panels[1].transform, gaze = panels[2].transform;

        // Colours: four background and four card buttons; the last of each takes its palette's colour.
        var backgrounds = new Button[4];
        var cards = new Button[4];
        for (int i = 0; i < 4; i++)
        {
            backgrounds[i] = Button("Background_" + i, colour);
            cards[i] = Button("Card_Color_" + i, colour);
        }
        Palette("ColoPaletteSetting_Canvas_B", "BackGround", se,
            Picture("Background_Palette_Color", backgrounds[3].transform), Button("Background_Palette_Open", colour));
        Palette("ColoPaletteSetting_Canvas_C", "Card", se,
            Picture("Card_Palette_Color", cards[3].transform), Button("Card_Palette_Open", colour));

        // Gaze trace: on/off slider, time, width and colour.
        Slider enable = Slider("GazeTrace_Enable", gaze, 0, 1, 1);
        var enableScript = Script<EnableSlider_Management>(enable.gameObject,
            "enable_Slider", enable, "enable_Txt", Tmp("GazeTrace_Enable_Text", gaze));
        enable.onValueChanged.AddPersistentListener(enableScript.Slider_ValueChange);

        // Colour list: its items colour their swatch after their names.
        TMP_Dropdown traceColor = Dropdown("GazeTrace_Color", gaze);
        GameObject template = Go("Template", traceColor.transform, false);
        Transform item = Add<Toggle>("Item", template.transform).transform;
        Picture("Item Background", item);
        Tmp("Item Label", item);
        Picture("Item Swatch", item);
        item.gameObject.AddComponent<GazeTraceDropdownITem>();
        traceColor.template = template.GetComponent<RectTransform>();

        GameObject dialog = Go("Default_Dialog", options, false);
        Button("Default_Cancel", dialog.transform);
        Button("Default_Reset", dialog.transform);

        Script<OptionManager>(Go("OptionManager"),
            "SelectSE", se,
            "OptionTab_Button", tabs,
            "OptionTab_Panel", panels,
            "defalt_Button", Button("Default_Button", options),
            "defalt_dialog_Panel", dialog,
            "backGround_button", backgrounds,
            "card_button", cards,
            "gazeTraceColor_Dropdown", traceColor,
            "gazeTraceTime_Slider", Slider("GazeTrace_Time", gaze, 0, 1, 0),
            "gazeTraceTime_Btn", new[] { Button("GazeTrace_Time_Minus", gaze), Button("GazeTrace_Time_Plus", gaze) },
            "gazeTraceTime_Text", Tmp("GazeTrace_Time_Text", gaze),
            "gazeTraceWidth_Slider", Slider("GazeTrace_Width", gaze, 0, 1, 0),
            "gazeTraceWidth_Btn", new[] { Button("GazeTrace_Width_Minus", gaze), Button("GazeTrace_Width_Plus", gaze) },
            "gazeTraceWidth_Text", Tmp("GazeTrace_Width_Text", gaze),
            "gazeTraceEnable_Slider", enable);

        VolumeSettings(sound);
        Music(sound);
        Vibeman(sound);
    }

    /// <summary>A colour palette canvas: three sliders, the mixed colour and the saved swatches.</summary>
    static void Palette(string name, string dataName, AudioSource se, Image sync, Button open)
    {
        Transform palette = Canvas(name, false).transform;
        GameObject attention = Go("Palette_Attention", palette, false);
        Tmp("Attention_Text", attention.transform);
        Button("Attention_OK", attention.transform);
        GameObject swatch = Player.Prefab(Button("Swatch", null).gameObject);
        swatch.AddComponent<ColorPaletteImagePrefab>();
        Script<ColorPaletteManager>(palette.gameObject,
            "btnAudioSource", se,
            "colorPaletteDataName", dataName,
            "ColorPaletteSyncImage", new[] { sync },
            "paletteSlider", new[] { Slider("Red", palette, 0, 1, 0), Slider("Green", palette, 0, 1, 0), Slider("Blue", palette, 0, 1, 0) },
            "paletteImage", Picture("Palette_Image", palette),
            "paletteColorManagerOpenButton", open,
            "paletteImageSaveButton", Button("Palette_Save", palette),
            "paletteImageDeleteButton", Button("Palette_Delete", palette),
            "paletteImageOkButton", Button("Palette_OK", palette),
            "attentionPanelObj", attention,
            "paletteImageArrayContentTransform", Go("Palette_Swatches", palette).transform,
            "paletteImagePrefabObject", swatch);
    }

    /// <summary>One panel per mixer group: name, value, icon, slider, -10, +10 and mute.</summary>
    static void VolumeSettings(Transform parent)
    {
        var mixer = new AudioMixer { name = "Mixer" };
        Player.Assets.Add(mixer);
        string[] groups = { "Master", "BGM", "SE" };
        var audio = Go("AudioSetting").AddComponent<AudioSetting_Canvas>();
        GameObject basePanel = Go("Audio_Base", parent, false);
        var panels = new GameObject[groups.Length];
        for (int i = 0; i < groups.Length; i++)
        {
            int n = i;
            Transform panel = Picture("Volume_" + groups[i], basePanel.transform).transform;
            Tmp("Name", panel, groups[i]);
            Tmp("Value", panel);
            Picture("Icon", panel);
            Slider("Slider", panel, 0, 100, 80, () => audio.ValueChange(n));
            Button("Down", panel, () => audio.ValueDown_Button(n));
            Button("Up", panel, () => audio.ValueUp_Button(n));
            Button("Mute", panel, () => audio.MuteButton(n));
            panels[i] = panel.gameObject;
        }
        Set(audio, "backbutton", Button("Audio_Back", parent, audio.BackButton_Push, false).gameObject);
        Set(audio, "audiosettingbutton", Button("AudioSetting_Button", parent, audio.AudioSettingButton_Push).gameObject);
        Set(audio, "base_panel", basePanel);
        Set(audio, "volume_panels", panels);
        Set(audio, "aud_mixer", mixer);
        Set(audio, "vol_images", Arts("Volume_Mute", "Volume_Low", "Volume_Middle", "Volume_High"));
        Set(audio, "mix_name", groups);
    }

    /// <summary>Background music: one dropdown entry per scene, in build order.</summary>
    static void Music(Transform parent)
    {
        GameObject entry = Player.Prefab(Go("BGM_Entry"));
        Tmp("Scene", entry.transform);
        Dropdown("BGM_Dropdown", entry.transform);
        AudioSource titleBgm = Sound("TitleBGM", "Title_BGM");
        titleBgm.loop = true;
        Script<Selected_BGM>(Go("SelectedBGM"),
            "sceneBGMEntry", new[] { "Title", "Main" },
            "bgmDefaltClip", new[] { Clip("Title_BGM"), Clip("Main_BGM") },
            "bgmDropdownObj", entry,
            "bgmDropdownObj_Parent", Go("BGM_Content", parent).transform,
            "defaltbgm_audiosource", Sound("DefaultBGM", "Defalt_BGM"),
            "titlebgm_audiosource", titleBgm);
    }

    /// <summary>The vibration device: scan, channel label, port list, vibration time and relay toggle.</summary>
    static void Vibeman(Transform parent)
    {
        var vibe = Go("VibemanManager").AddComponent<VibemanManager_20210716>();
        Set(vibe, "text_tmp", Tmp("Vibeman_Text", parent));
        Set(vibe, "time_tmp", Tmp("VibeTime_Text", parent));
        Set(vibe, "bata_tmp", Tmp("Vibeman_Channel", parent));
        Set(vibe, "dropdown_raycastimage", Picture("Vibeman_Raycast", parent));
        Set(vibe, "image", Picture("Vibeman_Image", parent));
        Set(vibe, "toggle", Toggle("Relay_Toggle", parent, false));
        Set(vibe, "com_dropdown_tmp", Dropdown("COM_Dropdown", parent, vibe.COMport_DropDownChange));
        Button("VibeTime_Minus", parent, () => vibe.ChangeTimeValue(-50));
        Button("VibeTime_Plus", parent, () => vibe.ChangeTimeValue(50));
        Button("Vibeman_Search", parent, vibe.VibeManSerch_Button);
        Picture("Vibeman_Spinner", parent).gameObject.AddComponent<Image_Rotation>();
    }
}
