// Scene "Main" (build index 1): the observer ("Server") and the player ("Client") in one scene,
// pairing, grading cards, gaze plot and trace, recording, interactions, exam mode and the
// small parts. Cards sit on a camera-facing canvas at z = 90, in world units.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static partial class Scenes
{
    public static void MainScene()
    {
        Camera cam = MainCamera();
        AudioSource se = Sound("SelectSE", "Select");
        AudioSource decision = Sound("DecisionSE", "Decision");
        Canvas uiCanvas = Canvas("UI_Canvas");
        Transform ui = uiCanvas.transform;
        Transform cards = Go("Card_Canvas").transform;
        cards.position = new Vector3(0, 0, 90);

        GameObject bgm = Go("BGM");
        bgm.AddComponent<AudioSource>().loop = true;
        bgm.AddComponent<SetBGM>();

        GameObject recorder = Go("Recorder");
        Transform countdown = Canvas("Countdown_Canvas", true, 0, false, recorder.transform).transform;
        countdown.gameObject.SetActive(false);
        Script<AudioCreateAndMakeMovie>(recorder,
            "_canvas", countdown.gameObject,
            "recoading_tmp", Tmp("Recording_Text", countdown, "Recording"),
            "timeout_tmp", Tmp("Timeout_Text", countdown));

        var server = Go("Server").AddComponent<CustomServer>();
        var client = Go("Client").AddComponent<CustomClient>();
        var creator = Go("GraidingCard").AddComponent<GraidingCardCreater>();
        Set(creator, "_CS", server);
        var interaction = Go("Interaction").AddComponent<IntractionManager>();
        var gameManager = Go("GameManager").AddComponent<GameManager>();
        var trace = Go("GazeTrace").AddComponent<GazeLinkLine_Create>();
        var wpf = creator.gameObject.AddComponent<GraidingCardWPFManager>();
        Go("CSVFilePost").AddComponent<CSVFilePost>();

        // Observer's panel.
        GameObject serverUi = Go("Server_UI", ui);
        Transform s = serverUi.transform;
        Button("Gaze_Button", s).tag = "exe_awake";
        // Asks the gaze-mouse helper (kept from Title) for the eye distance.
        Button("PosZ_Button", ui, () => Object.FindObjectOfType<Exe_Awake>().getEyePosZ());
        GameObject gazePanel = Go("Gaze_Plot_Panel", s);
        Button gazeButton = Button("Gaze_Plot_Button", gazePanel.transform);
        Label("Gaze_Plot_Label", gazeButton.transform, "Start");
        Toggle record = Toggle("Record_Toggle", gazePanel.transform, false);
        Button cardButton = Button("Card_Button", s, server.Click_CardBtm, false);
        var dwell = Slider("Card_Button_Dwell", cardButton.transform, 0, 2, 0);
        Script<ButtonSlider>(cardButton.gameObject, "slider", dwell);
        GameObject level = Go("CardLevel_Button", s);
        Label("CardLevel_Text", level.transform);
        Button("Level_Up", level.transform, server.Click_LevelUp);
        Button("Level_Down", level.transform, server.Click_LevelDown);
        Button followButton = Button("Follow_Button", s, server.Click_FollowBtn, false);
        Button startServer = Button("StartServer_Button", s);
        startServer.onClick.AddPersistentListener(() => cardButton.gameObject.SetActive(true));
        startServer.onClick.AddPersistentListener(() => followButton.gameObject.SetActive(true));
        Transform report = Canvas("Connection_Report", false, 0, false, s).transform;

        Set(server, "m_StartServerButton", startServer);
        Set(server, "m_StartGazeButton", gazeButton);
        Set(server, "m_CloseServerButton", Button("CloseServer_Button", s));
        Set(server, "Gaze_obj", gazePanel);
        Set(server, "m_ClientMousePosText", Label("Mouse_Pos_Text", s));
        Set(server, "Ip_txt", Label("IP_Text", s));
        Set(server, "m_CardButton", cardButton.gameObject);
        Set(server, "m_CardButton_Image", Picture("Card_Button_Image", cardButton.transform));
        Set(server, "Card_Image", new[] { Picture("Card_Image_1", s), Picture("Card_Image_2", s) });
        Set(server, "CardLevel_Button", level);
        Set(server, "TotalTime1_txt", Label("TotalTime1_Text", s));
        Set(server, "Percent1_txt", Label("Percent1_Text", s));
        Set(server, "TotalTime2_txt", Label("TotalTime2_Text", s));
        Set(server, "Percent2_txt", Label("Percent2_Text", s));
        Set(server, "Follow_Button", followButton.gameObject);
        Set(server, "FollowButton_Image", Picture("Follow_Button_Image", followButton.transform));
        Set(server, "Sound_Button", Button("Sound_Button", s, server.Click_SoundBtn).gameObject);
        Set(server, "Fireworks_Button", Button("Fireworks_Button", s, server.Click_Fireworks).gameObject);
        Set(server, "Pin_Button", Button("Pin_Button", s).gameObject);
        Set(server, "connectionCheckReport_Canvas", report.GetComponent<Canvas>());
        Set(server, "connectionCheckReport_Text", Tmp("Report_Text", report));
        Set(server, "Decision_SE", decision);
        Set(server, "Record", record);
        Set(server, "_graidingCardCreater", creator);
        Set(server, "_GLLC", trace);
        Set(server, "_IM", interaction);
        Set(server, "extendUI_toggle", Toggle("ExtendUI_Toggle", s, false));
        Set(server, "_GM", gameManager);
        Set(server, "_GCWPFM", wpf);

        // Grading cards: the observer's two cards and two follow cards, the player's copies.
        var serverCards = new RawImage[2];
        var serverFollow = new RawImage[2];
        var clientCards = new RawImage[2];
        var clientFollow = new RawImage[2];
        for (int i = 0; i < 2; i++)
        {
            Vector3 at = new Vector3(i == 0 ? -3 : 3, 0, 0);
            serverCards[i] = Add<RawImage>("Server_GradingCard_RawImage_" + (i + 1), cards);
            serverFollow[i] = Add<RawImage>("Server_GradingCard_Follow_RawImage_" + (i + 1), cards);
            serverFollow[i].gameObject.AddComponent<CircleCollider2D>();
            serverFollow[i].gameObject.AddComponent<Outline>();
            serverFollow[i].gameObject.AddComponent<Follow_operate>();
            clientCards[i] = Add<RawImage>("Client_GradingCard_RawImage_" + (i + 1), cards);
            clientCards[i].gameObject.AddComponent<CircleCollider2D>();
            clientCards[i].gameObject.AddComponent<Mouse_Over_Time>();
            clientFollow[i] = Add<RawImage>("Client_GradingCard_Follow_RawImage_" + (i + 1), cards);
            clientFollow[i].gameObject.AddComponent<CircleCollider2D>();
            clientFollow[i].gameObject.AddComponent<Mouse_Over_Time>();
            foreach (var card in new[] { serverCards[i], serverFollow[i], clientCards[i], clientFollow[i] }) card.transform.localPosition = at;
        }
        // The dwell counters sit on objects without a collider, so only their Update counts; the
        // cards' pointer enter and exit drive them.
        var time1 = Go("Card_Time_1").AddComponent<Mouse_OnTime1>();
        Hook(clientCards[0].gameObject, EventTriggerType.PointerEnter, () => time1.Change_flag(true));
        Hook(clientCards[0].gameObject, EventTriggerType.PointerExit, () => time1.Change_flag(false));
        var time2 = Go("Card_Time_2").AddComponent<Mouse_OnTime2>();
        Hook(clientCards[1].gameObject, EventTriggerType.PointerEnter, () => time2.Change_flag(true));
        Hook(clientCards[1].gameObject, EventTriggerType.PointerExit, () => time2.Change_flag(false));
        Set(server, "graidingCardObj", serverCards);
        Set(server, "graidingCardFollowObj", serverFollow);

        // Player's panel and pairing.
        GameObject clientUi = Go("Client_UI", ui);
        Transform c = clientUi.transform;
        Set(server, "Client_UI", clientUi);
        GameObject clientImages = Go("Client_Interaction_Images", cards);
        Set(client, "m_StartClientButton", Button("StartClient_Button", c));
        // Close and exit stay on screen once the link is up and Client_UI is hidden.
        Set(client, "m_ExitClientButton", Button("ExitClient_Button", ui));
        Set(client, "m_SendCloseButton", Button("SendClose_Button", ui));
        Set(client, "m_IPInputField", Add<InputField>("IP_Input", c));
        Set(client, "Server_UI", serverUi);
        Set(client, "Client_UI", clientUi);
        Set(client, "m_ClientMousePosText", Label("Client_Mouse_Pos_Text", c));
        Set(client, "Ip_txt", Label("Client_IP_Text", c));
        Set(client, "_clientCharaImageManagement_Obj", clientImages);
        Set(client, "Pin_Button", Button("Client_Pin_Button", c).gameObject);
        Set(client, "Decision_SE", decision);
        Set(client, "_graidingCardCreater", creator);
        Set(client, "graidingCardObj", clientCards);
        Set(client, "graidingCardFollowObj", clientFollow);
        Set(client, "_GM", gameManager);
        Set(client, "_IM", interaction);
        Set(client, "_GCWPFM", wpf);

        Transform pairing = Go("AutoGen_Panel", ui).transform;
        var autoGen = pairing.gameObject.AddComponent<AutoGen_IPAdress>();
        Button("Observer_Button", pairing, autoGen.SeverButton);
        Button("Manual_Button", pairing, autoGen.ManualButton);
        GameObject pairingDialog = Go("Pairing_Dialog", ui, false);
        Tmp("Pairing_Text", pairingDialog.transform);
        Button("Pairing_OK", pairingDialog.transform, () => pairingDialog.SetActive(false));
        Set(autoGen, "masterNotFoundDialog_Panel", pairingDialog);
        Set(autoGen, "keyCode_Input", Add<TMP_InputField>("Code_Input", pairing));
        Set(autoGen, "client_Button", Button("Player_Button", pairing, autoGen.ClientButton));
        Set(autoGen, "keyCode_Text", Tmp("Code_Text", pairing));

        // Grading-card window helper controls.
        Button wpfEnable = Button("WPF_Enable", s);
        Button wpfPosition = Button("WPF_Position", s);
        Set(creator, "ri", Add<RawImage>("GradingCard_RawImage", cards));
        Set(wpf, "_CS", server);
        Set(wpf, "_CC", client);
        Set(wpf, "enable_Button", wpfEnable);
        Set(wpf, "enableButton_Image", wpfEnable.GetComponent<Image>());
        Set(wpf, "enableButtonChild_Image", Picture("WPF_Enable_Icon", wpfEnable.transform));
        Set(wpf, "width_Dropdown", Dropdown("WPF_Width", s));
        Set(wpf, "posChange_Button", wpfPosition);
        Set(wpf, "posChangeButton_Image", wpfPosition.GetComponent<Image>());
        Set(wpf, "posChangeButtonChild_Image", Picture("WPF_Position_Icon", wpfPosition.transform));
        Set(wpf, "color_Dropdown", Dropdown("WPF_Color", s));

        // Gaze plot pictures and gaze trace.
        Script<GazeView>(Go("GazeView"),
            "hm_canvas", Picture("HeatMap_Canvas", ui, false).gameObject,
            "line_canvas", Picture("Line_Canvas", ui, false).gameObject,
            "gazeBtn_Image", gazeButton.GetComponent<Image>());
        Set(trace, "gazeLinkLineCanvas_Transform", Canvas("GazeTrace_Canvas").transform);
        Set(trace, "gazeLinkLine_Obj", Player.Prefab(Picture("GazeLine", null).gameObject));
        GameObject pointer = Player.Prefab(Go("GazePointer"));
        pointer.AddComponent<SpriteRenderer>();
        Set(trace, "gazePointer_Obj", pointer);
        Set(trace, "gazeTrace_Toggle", Toggle("GazeTrace_Toggle", s, false));
        Set(trace, "customServerScript", server);

        // Background colour.
        var backgrounds = new Button[4];
        for (int i = 0; i < 4; i++) backgrounds[i] = Button("Game_Background_" + i, s);
        Set(gameManager, "SelectSE", se);
        Set(gameManager, "_mainCamera", cam);
        Set(gameManager, "_GCC", creator);
        Set(gameManager, "_CS", server);
        Set(gameManager, "backGround_button", backgrounds);
        Set(gameManager, "userSelect_backGroundButton_image", Picture("Game_Background_User", backgrounds[3].transform));
        Set(gameManager, "backGroundButtonSelect_obj", Go("Game_Background_Select", s));

        GameObject interactionButtons = Interactions(interaction, server, client, cards, clientImages, ui, se);
        Set(client, "IntractionManageMentObjs", new[] { interactionButtons });

        // Stand-alone view toggle, keys and dialogs.
        var standAlone = Script<StandAloneManagement>(Go("StandAlone"),
            "ui_text", Label("View_Text", s),
            "ui_toggle", Toggle("UI_Toggle", ui, true),
            "hideObjects", new[] { serverUi, interactionButtons });
        GameObject endDialog = Dialog("Game_End_Dialog", ui);
        Script<KeyManager_Game>(Go("KeyManager"),
            "_CS", server, "_CC", client, "_IM", interaction, "_SAM", standAlone, "selectSE", se,
            "connectCloseDialogPanel", Dialog("Connect_Close_Dialog", ui),
            "gameEndDialogPanel", endDialog,
            "examCloseDialogPanel", Dialog("Exam_Close_Dialog", ui));
        Button("Quit_Button", s, () => endDialog.SetActive(true));

        Exam(uiCanvas, new[] { serverUi, clientUi, pairing.gameObject });

        // Small parts: the sliding side menu, the pointer-following sphere and trail.
        Button menu = Button("Side_Menu_Button", ui);
        var slide = Script<CloseObjectButton>(menu.gameObject,
            "rt", interactionButtons.GetComponent<RectTransform>(),
            "image", menu.GetComponent<Image>(),
            "sprite", Arts("Menu_Open", "Menu_Close"));
        menu.onClick.AddPersistentListener(() => slide.ObjectMove(300));
        GameObject sphere = Go("Sphere");
        sphere.AddComponent<TrailRenderer>();
        Script<Sphere>(sphere, "Change_SE", se);
        GameObject trail = Go("Trail");
        trail.AddComponent<TrailRenderer>();
        trail.AddComponent<TrailRender>();
    }

    /// <summary>A hidden dialog whose first button cancels and second confirms.</summary>
    static GameObject Dialog(string name, Transform parent)
    {
        GameObject dialog = Go(name, parent, false);
        Button("Cancel", dialog.transform);
        Button("OK", dialog.transform);
        return dialog;
    }

    /// <summary>The 3 x 10 interaction setup, the buttons it fills, effects and image trace.</summary>
    static GameObject Interactions(IntractionManager im, CustomServer server, CustomClient client, Transform cards, GameObject clientImages, Transform ui, AudioSource se)
    {
        Canvas setup = Canvas("Interaction_Setup_Canvas", false);
        Transform st = setup.transform;
        Button("Interaction_Setup_Open", ui, () => im.ChangeCanvasState(true));
        Button("Interaction_Setup_Close", st, () => im.ChangeCanvasState(false));

        GameObject slot = Player.Prefab(Go("Interaction_Slot"));
        Tmp("Number", slot.transform);
        Dropdown("Slot_Dropdown", slot.transform);

        GameObject button = Player.Prefab(Button("Interaction_Button", null).gameObject);
        Picture("Background", button.transform);
        Picture("Picture", button.transform);
        Tmp("Number", button.transform);
        Tmp("Audio_Name", button.transform);
        button.AddComponent<IntractionButton>();

        GameObject image = Player.Prefab(Picture("Interaction_Image", null).gameObject);
        image.AddComponent<BoxCollider2D>();
        image.AddComponent<Outline>();
        var operate = image.AddComponent<Image_operate>();
        Transform size = Go("Size", image.transform, false).transform;
        Slider sizeSlider = Slider("Size_Slider", size, 0.5f, 3, 1);
        Hook(sizeSlider.gameObject, EventTriggerType.PointerEnter, operate.SizeSliderPointerOn);
        Hook(sizeSlider.gameObject, EventTriggerType.PointerExit, operate.SizeSliderPointerOff);
        Transform anim = Go("Anim", image.transform).transform;
        Button animButton = Button("Anim_Button", anim);
        Tmp("Anim_Label", animButton.transform, "anim");
        Button target = Button("Move_Target", anim, null, false);
        Hook(target.gameObject, EventTriggerType.BeginDrag, operate.imageMoveOnBeginDrag);
        Hook(target.gameObject, EventTriggerType.Drag, operate.imageMoveOnDrag);
        Hook(target.gameObject, EventTriggerType.EndDrag, operate.imageMoveOnEndDrag);
        Set(operate, "largeButton", Button("Large", size));
        Set(operate, "smallButton", Button("Small", size));
        Set(operate, "sizeSliderObj", size.gameObject);
        Set(operate, "rawimg", Add<RawImage>("Selected", image.transform));
        Set(operate, "outline", image.GetComponent<Outline>());
        Set(operate, "animObject", anim.gameObject);
        Set(operate, "sp", Arts("Target_Off", "Target_On"));
        Set(operate, "animBtn", animButton);
        Set(operate, "resetBtn", Button("Reset_Button", anim, null, false));
        Set(operate, "imageMoveTargetBtn", target);
        Set(operate, "imageMoveTargetImage", target.GetComponent<Image>());
        Set(operate, "imageMoveTarget_tf", target.transform);
        Set(operate, "linkLineImage_rt", Picture("Link_Line", anim, false).rectTransform);

        GameObject clientImage = Player.Prefab(Picture("Client_Interaction_Image", null).gameObject);
        clientImage.AddComponent<BoxCollider2D>();
        clientImage.AddComponent<Mouse_Over_Time>();

        var particles = new ParticleSystem[4];
        string[] effects = { "Fireworks", "Fire", "Circle", "Star" };
        for (int i = 0; i < 4; i++) particles[i] = Player.Prefab(Go(effects[i])).AddComponent<ParticleSystem>();
        GameObject puyo = Player.Prefab(Go("Puyo"));
        puyo.AddComponent<MeshRenderer>();
        puyo.AddComponent<PuyoManagement>();

        GameObject buttons = Go("Interaction_Buttons", ui);
        Transform b = buttons.transform;
        Slider effectInterval = Slider("Effect_Interval", b, 0, 10, 1);
        Slider soundInterval = Slider("Sound_Interval", b, 0, 10, 1);
        Set(im, "selectSE", se);
        Set(im, "loadingState_Obj", Tmp("Loading", ui, "Loading").gameObject);
        Set(im, "defaultSound_Sprite", Art("Sound"));
        Set(im, "defaultIntraction_Sprite", Arts("FireWorks", "Fire", "WavePattern", "Star", "Puyo_Up", "Puyo_Down", "Puyo_Left", "Puyo_Right"));
        Set(im, "IntractionManagement_Canvas", setup);
        Set(im, "IntractionManagement_Obj", slot);
        Set(im, "IntractionManagement_ParentTransform", new[] { Go("Sound_Column", st).transform, Go("Effect_Column", st).transform, Go("Image_Column", st).transform });
        Set(im, "IntractionButton_Obj", button);
        Set(im, "IntractionButtonObj_ParentTransform", Go("Button_Grid", b).transform);
        Set(im, "IntractionImage_Object", image);
        Set(im, "IntractionImageOnj_ParentTranceform", Go("Interaction_Images", cards).transform);
        Set(im, "Client_IntractionImage_Object", clientImage);
        Set(im, "Client_IntractionImageOnj_ParentTranceform", clientImages.transform);
        Set(im, "IntractionParticle_AudioSource", Sound("Effect_Sound", "Effect"));
        Set(im, "Intraction_Particle", particles);
        Set(im, "IntractionParicle_Audioclip", new[] { Clip("SE_Fireworks"), Clip("SE_Fire"), Clip("SE_Circle"), Clip("SE_Star"),
            Clip("SE_Puyo_Up"), Clip("SE_Puyo_Down"), Clip("SE_Puyo_Left"), Clip("SE_Puyo_Right") });
        Set(im, "IntractionParticle_ParentTranceform", Go("Particles", ui).transform);
        Set(im, "IntractionPuyo_Obj", puyo);
        Set(im, "IntractionParticleInterbal_Slider", effectInterval);
        Set(im, "IntractionParticleInterbal_Btn", new[] { Button("Effect_Interval_Plus", b), Button("Effect_Interval_Minus", b) });
        Set(im, "IntractionParticleInterbal_Text", Tmp("Effect_Interval_Text", b));
        Set(im, "IntractionParticleSE_Toggle", Toggle("Effect_SE_Toggle", b, false));
        Set(im, "IntractionAudioClipInterbal_Slider", soundInterval);
        Set(im, "IntractionAudioClipInterbal_Btn", new[] { Button("Sound_Interval_Plus", b), Button("Sound_Interval_Minus", b) });
        Set(im, "IntractionAudioClipInterbal_Text", Tmp("Sound_Interval_Text", b));
        Set(im, "IntractionAudioClip_AudioSource", Sound("Interaction_Sound", "Interaction"));
        Set(im, "_CS", server);
        Set(im, "_CC", client);

        Script<ImageTraceManager>(im.gameObject,
            "imageTraceLinkLine_Obj", Player.Prefab(Picture("TraceLine", null).gameObject),
            "imageTraceLinkLineCanvas_Transform", Canvas("ImageTrace_Canvas").transform,
            "_IM", im,
            "imageTrace_Toggle", Toggle("ImageTrace_Toggle", b, false));
        return buttons;
    }

    /// <summary>Exam mode: four pictures, each with its eye marker, one per screen corner.</summary>
    static void Exam(Canvas uiCanvas, GameObject[] hide)
    {
        Transform exam = Canvas("Exam_Canvas").transform;
        string[] corners = { "Exam_TopLeft", "Exam_TopRight", "Exam_UnderRight", "Exam_UnderLeft" };
        Vector3[] at = { new Vector3(-800, 400, 0), new Vector3(800, 400, 0), new Vector3(800, -400, 0), new Vector3(-800, -400, 0) };
        var objects = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            objects[i] = Go(corners[i], exam, false);
            objects[i].transform.localPosition = at[i];
            objects[i].AddComponent<BoxCollider2D>();
            objects[i].AddComponent<examImageObj>();
            Picture("Eye", objects[i].transform);
            Add<RawImage>("Picture", objects[i].transform);
        }
        Script<ExamManagerInMain>(Go("ExamManagerInMain"),
            "examAudioSource", Sound("Exam_Sound", "Exam"),
            "uiCanvas", uiCanvas,
            "hideObjs", hide,
            "examCanvas", exam.GetComponent<Canvas>(),
            "topLeftImage_Obj", objects[0],
            "topRightImage_Obj", objects[1],
            "underRightImage_Obj", objects[2],
            "underLeftImage_Obj", objects[3]);
    }
}
