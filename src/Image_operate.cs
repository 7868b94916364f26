/*
 * Drives a draggable character picture on the server side. Dragging moves it, sends its position
 * to the client through CustomServer, feeds ImageTraceManager, and starts particles and sounds
 * from IntractionManager at their set intervals. Buttons and a slider change its size and send
 * matching messages. An anim mode lets the user drag a target marker, which a stretched line links
 * to the picture, and then click the marker to glide the picture there. Handlers return early
 * while IntractionManager.IntractionManagementCanvasOpen_Flag is set, and press, drag and release
 * also wait while profileSettingFlag is set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class Image_operate : MonoBehaviour
{
    private Vector3 screenPoint;
    private Vector3 offset;

    public static Vector3 Image_position;

    public static bool Character_on;

    public int _ind { get; set; }

    /// <summary>
    /// OutLineChange puts this colour back on the outline when it is called with false.
    /// </summary>
    static Color outlineColor;

    //Log
    const char blockSepChar = '#';
    const char wordSepChar = '@';
    public static Vector3 Log_pos;

    /// <summary>
    /// These are shared by all instances. Awake searches the scene only while a reference is still
    /// null, so only the first instance to wake does each search.
    /// </summary>
    private static CustomServer _CS = null;
    private static KeyManager_Game _KMG = null;
    private static IntractionManager _IM = null;

    [SerializeField] private Button largeButton = null;
    [SerializeField] private Button smallButton = null;

    [SerializeField] private GameObject sizeSliderObj = null;
    [SerializeField] private RawImage rawimg = null;
    [SerializeField] private Outline outline = null;

    /// <summary>
    /// Drag time in seconds since the last particle (dragTimeI) and since the last sound
    /// (dragTimeA). Each counter is compared with its own interval.
    /// </summary>
    private float dragTimeI = 0;
    private float dragTimeA = 0;

    void Awake()
    {
        Character_on = false;

        if (_KMG == null)
        {
            _KMG = FindObjectOfType<KeyManager_Game>();
        }
        if (_CS == null)
        {
            _CS = FindObjectOfType<CustomServer>();
        }
        if (_IM == null)
        {
            _IM = FindObjectOfType<IntractionManager>();
        }

        largeButton.onClick.AddListener(() => Click_LargeBtn());
        smallButton.onClick.AddListener(() => Click_SmallBtn());

        Slider slider = sizeSliderObj.GetComponentInChildren<Slider>();
        // The listener ignores the value it is passed and reads slider.value directly.
        slider.onValueChanged.AddListener((float a) => SizeSlider_ValueChange(slider));
        baseProfilePosition = sizeSliderObj.transform.localPosition;

        dragTimeI = 0;
        dragTimeA = 0;

        // This has to run in Awake so that the anim, reset and target buttons have listeners
        // before any click.
        Init_ImageMove();
    }

    public void OnMouseDown()
    {
        if (IntractionManager.IntractionManagementCanvasOpen_Flag == true) return;
        if (profileSettingFlag == true) return;

        screenPoint = Camera.main.WorldToScreenPoint(transform.position);
        offset = transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));

        Debug.Log("OnMouseDown");
        string ObName = this.gameObject.name;

        // The six fixed names map to Character_type 0 to 5. Any other name needs an integer after
        // its first underscore, so "Chara_7" gives 7. A name with no underscore throws
        // IndexOutOfRangeException, and a part that is not a number throws FormatException.
        switch (ObName)
        {
            case "Server CharaImage (1)":
                CustomServer.Character_type = 0;
                break;
            case "Server CharaImage (2)":
                CustomServer.Character_type = 1;
                break;
            case "Server CharaImage (3)":
                CustomServer.Character_type = 2;
                break;
            case "Server CharaImage (4)":
                CustomServer.Character_type = 3;
                break;
            case "Server CharaImage (5)":
                CustomServer.Character_type = 4;
                break;
            case "Server CharaImage (6)":
                CustomServer.Character_type = 5;
                break;
            default:
                CustomServer.Character_type = int.Parse(ObName.Split('_')[1]);
                Debug.Log("Mouse_ON");
                break;
        }

        // Only one picture shows its frame and slider at a time. The shared statics hold the last
        // selected picture, and its frame and slider are hidden before this one is shown.
        if (oldRawImage != null)
        {
            oldRawImage.enabled = false;
            oldSizeSliderObj.SetActive(false);
        }

        rawimg.enabled = true;
        sizeSliderObj.gameObject.SetActive(true);

        oldRawImage = rawimg;
        oldSizeSliderObj = sizeSliderObj.gameObject;

        // Moving the picture last among its siblings makes it draw on top of the other pictures.
        GetComponent<RectTransform>().SetAsLastSibling();
    }

    void OnMouseOver()
    {

    }

    public void OnMouseDrag()
    {
        Debug.Log("OnMouseDrag"); 
        if (IntractionManager.IntractionManagementCanvasOpen_Flag == true) return;
        if (profileSettingFlag == true) return;
        // onMove_flag is set while the target marker is being dragged, so that drag does not also
        // move the picture.
        if (onMove_flag == true) return;

        Vector3 curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
        Vector3 curPosition = Camera.main.ScreenToWorldPoint(curScreenPoint);
        transform.position = curPosition + offset;

        Image_position = curPosition + offset;
        // InvariantCulture always writes '.' as the decimal point, so a ',' decimal in some
        // locales cannot be confused with the message fields.
        string message = string.Format(CultureInfo.InvariantCulture, "CharacterImage{0}{1}{2}{3}{4}{5}{0}",
                                            wordSepChar,
                                            _ind,
                                            wordSepChar,
                                            Image_position.x,
                                            wordSepChar,
                                            Image_position.y)
                                            + blockSepChar;

        _CS.CustomSendMessageToClient_Method(message);

        // The trace plot takes screen coordinates, while the client receives world coordinates.
        Vector3 ScreenPos = Camera.main.WorldToScreenPoint(this.transform.position);

        ImageTraceManager.SetImageMovePlotValue(_ind, ScreenPos.x, ScreenPos.y);

        // OnMouseDrag runs once per frame while the button is held. For example, with a 0.5 s
        // interval at 60 fps, a particle starts about every 31 frames and the counter then
        // restarts from zero.
        dragTimeI += Time.deltaTime;
        dragTimeA += Time.deltaTime;

        if (dragTimeI > _IM.IntractionParticleInterbal_float)
        {
            dragTimeI = 0;
            StartCoroutine(_IM.CreateParticle());
        }

        if (dragTimeA > _IM.AudioClipParticleInterbal_float)
        {
            dragTimeA = 0;
            StartCoroutine(_IM.PushSoundButton());
        }
    }

    public void OnMouseUp()
    {
        if (IntractionManager.IntractionManagementCanvasOpen_Flag == true) return;
        if (profileSettingFlag == true) return;

        Debug.Log("OnMouseUp");
    }

    public void OnMouseEnter()
    {
        Debug.Log("OnMouseEnter");
        if (IntractionManager.IntractionManagementCanvasOpen_Flag == true) return;
        // Hover enter and exit go to KeyManager_Game even while the slider is in use. Only the
        // open canvas blocks them.
        _KMG.mouseEnterButton();
    }

    public void OnMouseExit()
    {
        Debug.Log("OnMouseExit");
        if (IntractionManager.IntractionManagementCanvasOpen_Flag == true) return;
        _KMG.mouseExitButton();
    }

    private void Click_LargeBtn()
    {
        if (IntractionManager.IntractionManagementCanvasOpen_Flag == true) return;

        // Clicks compound: two large clicks give 1.5 × 1.5 = 2.25 times the size, and one small
        // click divides by 1.5 again. The message carries only the index, so the client applies
        // its own step.
        this.transform.localScale *= 1.5f;
        string message = string.Format("SizeUp{0}{1}{0}", wordSepChar, _ind) + blockSepChar;
        _CS.CustomSendMessageToClient_Method(message);
    }

    private void Click_SmallBtn()
    {
        if (IntractionManager.IntractionManagementCanvasOpen_Flag == true) return;

        this.transform.localScale /= 1.5f;
        string message = string.Format("SizeDown{0}{1}{0}", wordSepChar, _ind) + blockSepChar;
        _CS.CustomSendMessageToClient_Method(message);
    }

    /// <summary>
    /// Set while the pointer is on the size slider or the target marker is being dragged. While it
    /// is set, presses, drags and releases on the picture are ignored.
    /// </summary>
    bool profileSettingFlag = false;
    public void SizeSliderPointerOn()
    {
        profileSettingFlag = true;
    }

    public void SizeSliderPointerOff()
    {
        profileSettingFlag = false;
    }

    /// <summary>
    /// These statics are shared by every picture so that selecting one can hide the previous
    /// selection.
    /// </summary>
    static RawImage oldRawImage = null;
    static GameObject oldSizeSliderObj = null;
    Vector3 baseProfilePosition = default;
    void SizeSlider_ValueChange(Slider slider)
    {
        if (IntractionManager.IntractionManagementCanvasOpen_Flag == true) return;

        // The slider value becomes the absolute x and y scale. It replaces any scale reached with
        // the buttons.
        this.transform.localScale = new Vector3(slider.value, slider.value, 1);
        // Child objects are counter-scaled so that they keep their on-screen size. For example, at
        // picture scale 2 the slider and anim object get scale 0.5.
        sizeSliderObj.transform.localScale = new Vector3(1f / transform.localScale.x, 1f / transform.localScale.y, 1f);

        //anim
        animObject.transform.localScale = new Vector3(1f / transform.localScale.x, 1f / transform.localScale.y, 1f);

        string message = string.Format(CultureInfo.InvariantCulture, "Size{0}{1}{0}{2}{0}", wordSepChar, _ind, slider.value) + blockSepChar;
        _CS.CustomSendMessageToClient_Method(message);
    }

    public void BtnCompOFF()
    {
        rawimg.enabled = false;
        sizeSliderObj.gameObject.SetActive(false);
    }

    /// <summary>
    /// true shows the selection frame in the given colour. false restores the stored outline colour
    /// and hides both the frame and the slider.
    /// </summary>
    public void OutLineChange(bool which, Color color)
    {
        if (which)
        {
            outline.effectColor = color;
            rawimg.enabled = true;
        }
        else
        {
            outline.effectColor = outlineColor;
            rawimg.enabled = false;
            sizeSliderObj.gameObject.SetActive(false);
        }
    }

    //画像移動
    [SerializeField] private GameObject animObject = null;

    [SerializeField] private Sprite[] sp = null;

    [SerializeField] private Button animBtn = null;
    [SerializeField] private Button resetBtn = null;
    [SerializeField] private Button imageMoveTargetBtn = null;

    [SerializeField] private Image imageMoveTargetImage = null;
    [SerializeField] private Transform imageMoveTarget_tf = null;
    [SerializeField] private RectTransform linkLineImage_rt = null;

    /// <summary>
    /// onMove_flag is true while the target marker is dragged. imageMoveTargetSet_flag is true once
    /// a drop is confirmed and no move has started since.
    /// </summary>
    bool onMove_flag = false;
    bool imageMoveTargetSet_flag = false;
    /// <summary>
    /// This is the world position of the dropped target. During a move the marker is reset to it
    /// every frame, so it stays put while the picture travels.
    /// </summary>
    Vector3 imageMoveTargetSetPos;
    private void Init_ImageMove()
    {
        imageMoveTargetSet_flag = false;

        // The reset button's active state serves as the mode flag. Leaving the mode hides the
        // marker and line, shows the unset sprite and cancels any pending target.
        animBtn.onClick.AddListener(() =>
        {
            if (resetBtn.gameObject.activeSelf == false)
            {
                resetBtn.gameObject.SetActive(true);
                imageMoveTarget_tf.gameObject.SetActive(true);
                linkLineImage_rt.gameObject.SetActive(true);

                animBtn.GetComponentInChildren<TextMeshProUGUI>().text = "back";
            }
            else
            {
                resetBtn.gameObject.SetActive(false);
                imageMoveTarget_tf.gameObject.SetActive(false);
                linkLineImage_rt.gameObject.SetActive(false);

                // Throughout this file, sp[0] marks an unset target and sp[1] a dropped one.
                imageMoveTargetImage.sprite = sp[0];
                imageMoveTargetSet_flag = false;

                animBtn.GetComponentInChildren<TextMeshProUGUI>().text = "anim";
            }
        });

        resetBtn.onClick.AddListener(() =>
        {
            // Reset puts the marker back on the picture's local origin, which draws a zero-length
            // line.
            imageMoveTarget_tf.localPosition = new Vector3(0, 0);
            StartCoroutine(CreateLinkLine(new Vector2(0, 0), imageMoveTarget_tf.localPosition));

            imageMoveTargetImage.sprite = sp[0];
            imageMoveTargetSet_flag = false;
        });

        imageMoveTargetBtn.onClick.AddListener(() =>
        {
            // This only runs once a target has been dropped, because SetImageMoveTarget() sets the
            // flag after the drag ends.
            if (imageMoveTargetSet_flag)
            {
                Debug.Log("move");
                // Cleared at once, so a click while the picture moves starts no second move.
                imageMoveTargetSet_flag = false;
                StartCoroutine(MoveTargetButtonPos(imageMoveTarget_tf.position, 1f));
            }
        });
    }

    public void imageMoveOnBeginDrag()
    {
        onMove_flag = true;
        // This sets profileSettingFlag so the picture's own mouse handlers stay idle during the
        // marker drag.
        SizeSliderPointerOn();
    }
    public void imageMoveOnDrag()
    {
        // The cursor is converted at depth 1 in front of the camera. The line is then redrawn from
        // the picture's origin to the marker's local position.
        Vector3 ws = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 1f));

        imageMoveTarget_tf.position = ws;
        StartCoroutine(CreateLinkLine(new Vector2(0, 0), imageMoveTarget_tf.localPosition));
    }
    public void imageMoveOnEndDrag()
    {
        onMove_flag = false;
        imageMoveTargetImage.sprite = sp[1];
        SizeSliderPointerOff();
        
        // The target counts as set, and its world position is read, only once this frame has
        // finished.
        StartCoroutine(SetImageMoveTarget());
    }

    private IEnumerator SetImageMoveTarget()
    {
        yield return new WaitForEndOfFrame();

        imageMoveTargetSet_flag = true;

        imageMoveTargetSetPos = imageMoveTarget_tf.transform.position;
    }

    /// <summary>
    /// Stretches a 5-unit-high bar between two local points: its width is the distance, its centre
    /// the midpoint, and its z rotation the direction converted to degrees. For example, from (0,0)
    /// to (30,40): dx = -30, dy = -40, width 50, centre (15,20), angle about -126.87°. That lies
    /// 180° from 53.13°, which draws the same bar. The work runs at once when the coroutine starts,
    /// and the coroutine then ends after one frame.
    /// </summary>
    private IEnumerator CreateLinkLine(Vector2 vec_1, Vector2 vec_2)
    {
        float dx = vec_1.x - vec_2.x;
        float dy = vec_1.y - vec_2.y;

        float distance = Mathf.Sqrt(Mathf.Pow(dx, 2f) + Mathf.Pow(dy, 2f));

        Debug.Log("dist::" + dx + "::" + dy);

        linkLineImage_rt.sizeDelta = new Vector2(distance, 5);
        linkLineImage_rt.transform.localPosition = new Vector3(vec_1.x + ((-dx) / 2), vec_1.y + ((-dy) / 2));
        linkLineImage_rt.transform.localEulerAngles = new Vector3(0f, 0f, Mathf.Atan2(dy, dx) * 360 / (Mathf.PI * 2));

        yield return null;
    }

    /// <summary>
    /// Each two-key curve built with Keyframe(time, value) has zero tangents, so x and y ease in
    /// and out between the start position and the target.
    /// </summary>
    private IEnumerator MoveTargetButtonPos(Vector3 targetPos, float maxTime)
    {
        AnimationCurve anim_x = new AnimationCurve(
                                   new Keyframe(0, this.transform.position.x),
                                   new Keyframe(maxTime, targetPos.x)
                                    );

        AnimationCurve anim_y = new AnimationCurve(
                                   new Keyframe(0, this.transform.position.y),
                                   new Keyframe(maxTime, targetPos.y)
                                    );

        AnimationCurve anim_alpha = new AnimationCurve(
                                   new Keyframe(0, 1.0f),
                                   new Keyframe(maxTime, 0.0f)
                                    );
        float time = 0.0f;
        // Each step sets the position, pins the marker, reports to the trace and the client, and
        // redraws the line. The loop ends on the first step where time passes maxTime. At that
        // point the curves clamp to their last key, so the picture finishes exactly on the target.
        while (true)
        {
            this.transform.position = new Vector3(
                                         anim_x.Evaluate(time),
                                         anim_y.Evaluate(time),
                                         this.transform.position.z
                                   );

            imageMoveTarget_tf.transform.position = imageMoveTargetSetPos;

            Vector3 ScreenPos = Camera.main.WorldToScreenPoint(this.transform.position);
            ImageTraceManager.SetImageMovePlotValue(_ind,ScreenPos.x, ScreenPos.y);

            string message = string.Format(CultureInfo.InvariantCulture, "CharacterImage{0}{1}{2}{3}{4}{5}{0}",
                                                wordSepChar,
                                                _ind,
                                                wordSepChar,
                                                this.transform.position.x,
                                                wordSepChar,
                                                this.transform.position.y)
                                                + blockSepChar;

            _CS.CustomSendMessageToClient_Method(message);


            yield return StartCoroutine(CreateLinkLine(new Vector2(0, 0), new Vector2(imageMoveTarget_tf.localPosition.x, imageMoveTarget_tf.localPosition.y)));

            if (time > maxTime)
            {
                // This restores the unset state, so a new drop is needed before the next move.
                imageMoveTargetSet_flag = false;
                imageMoveTargetImage.sprite = sp[0];
                break;
            }
            yield return null;
            time += Time.deltaTime;
        }
    }
}
