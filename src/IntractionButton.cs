/*
 * A UI button whose role comes from num: num % 3 picks the behaviour and num / 3 the index within
 * that group, both read at the end of the first frame. Roles 0 and 1 switch an IntractionManager
 * flag on or off. They share the static _IB slot, so pressing one clears the last pressed button's
 * flag, and ResetOtherButtons is then called with the case and index. Role 2 toggles on its own;
 * when Int_img is set, it shows or hides Int_col and sends a message through CustomServer.
 * ChangeImage puts one sprite on this button and its linked images.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class IntractionButton : EventTrigger
{
    /// <summary>
    /// Messages are fields separated by '@' and closed by '#'; OnClickButton shows an example.
    /// </summary>
    const char blockSepChar = '#';
    const char wordSepChar = '@';
    const int obj_w = 3;
    const int obj_h = 10;


    Image _thisImg;
    public int num { get; set; }

    public Image Int_img { get; set; }
    public BoxCollider2D Int_col { get; set; }
    public Image cli_img { get; set; }
    public BoxCollider2D cli_col { get; set; }
    private Button _btn;
    private Image _backgroundimg, _img;
    private TextMeshProUGUI _text, _audioNameText;

    /// <summary>
    /// These references are static, so the first button to wake finds them and every later button
    /// reuses them.
    /// </summary>
    private static KeyManager_Game _KMG;
    private static IntractionManager _IM;
    private static CustomServer _CS;
    private static CustomClient _CC;

    /// <summary>
    /// This is the case 0 or 1 button pressed most recently; only its press_flag is cleared when
    /// another of these buttons takes over.
    /// </summary>
    private static IntractionButton _IB;
    private static Color OnColor = new Color(1.0f, 1.0f, 1.0f), OffColor = new Color(0.5f, 0.5f, 0.5f), TransColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);


    private static Color[] linkLineColorArray = {
        new Color(1.0f, 1.0f, 0.0f),
        new Color(0.5f, 0.5f, 0.0f),
        new Color(0.0f, 1.0f, 0.0f),
        new Color(0.0f, 0.5f, 0.0f),
        new Color(0.0f, 1.0f, 1.0f),
        new Color(0.0f, 0.5f, 0.5f),
        new Color(0.0f, 0.0f, 1.0f),
        new Color(0.0f, 0.0f, 0.5f),
        new Color(0.5f, 0.0f, 0.0f),
        new Color(1.0f, 0.0f, 1.0f),
        new Color(0.5f, 0.0f, 0.5f)
    };
    private int _case, _ind;
    public bool press_flag { get; set; }


    void Awake()
        {
            if (_KMG == null)
            {
                _KMG = FindObjectOfType<KeyManager_Game>();
            }
            if (_IM == null)
            {
                _IM = FindObjectOfType<IntractionManager>();
            }
            if (_CS == null)
            {
                _CS = FindObjectOfType<CustomServer>();
            }
            if(_CC == null)
            {
                _CC = FindObjectOfType<CustomClient>();
            }

            _btn = GetComponent<Button>();
            _thisImg = GetComponent<Image>();
            // GetComponentsInChildren includes this object's own Image at index 0, so the
            // hierarchy needs at least two more Images below it and two TextMeshProUGUI texts, in
            // this order.
            _backgroundimg = GetComponentsInChildren<Image>()[1];
            _img = GetComponentsInChildren<Image>()[2];
            _text = GetComponentsInChildren<TextMeshProUGUI>()[0];
            _audioNameText = GetComponentsInChildren<TextMeshProUGUI>()[1];

        StartCoroutine(InitProfile());
        }

        private IEnumerator InitProfile()
        {
            // num is read only after the frame ends, so a value assigned just after instantiation
            // is already in place; in Awake it would still be 0.
            yield return new WaitForEndOfFrame();

            // For example, num 7 gives case 1, index 2, and num 5 gives case 2, index 1.
            _case = num % 3;
            _ind = num / 3;

            _btn.onClick.AddListener(() => {
                OnClickButton();
            });

            press_flag = false;

            _thisImg.color = OffColor;
            _img.color = OffColor;
            _backgroundimg.color = OffColor;

        yield return new WaitForEndOfFrame();
    }


    private void OnClickButton()
    {
        Debug.Log("_case:" + _case + " _ind:" + _ind);
        switch (_case)
        {
            case 0:
                if (press_flag == false)
                {
                    // Only the previous button's press_flag changes here; this method leaves that
                    // button's colours as they are.
                    if (_IB != null) _IB.press_flag = false;
                    _IB = this;
                    press_flag = true;

                    _thisImg.color = OnColor;
                    _img.color = OnColor;
                    _backgroundimg.color = OnColor;

                    _IM.AudioClipParticleNumber_Flag = true;
                    _IM.ResetOtherButtons(_case, _ind);
                }
                else
                {
                    press_flag = false;

                    _thisImg.color = OffColor;
                    _img.color = OffColor;
                    _backgroundimg.color = OffColor;

                    _IM.AudioClipParticleNumber_Flag = false;
                }
                break;
            case 1:
                if (press_flag == false)
                {
                    if (_IB != null) _IB.press_flag = false;
                    _IB = this;
                    press_flag = true;

                    _thisImg.color = OnColor;
                    _img.color = OnColor;
                    _backgroundimg.color = OnColor;

                    _IM.IntractionParticle_Flag = true;
                    _IM.ResetOtherButtons(_case, _ind);
                }
                else
                {
                    press_flag = false;

                    _thisImg.color = OffColor;
                    _img.color = OffColor;
                    _backgroundimg.color = OffColor;

                    _IM.IntractionParticle_Flag = false;
                }
                break;
            case 2:
                if (press_flag == false)
                {
                    press_flag = true;

                    _thisImg.color = OnColor;
                    _img.color = OnColor;
                    _backgroundimg.color = OnColor;
                    if (Int_img != null)
                    {
                        Int_col.gameObject.SetActive(true);
                        // With _ind 2 this builds "Character:on@2@#"; the off message differs only
                        // in the word off.
                        string sendMessage = string.Format("Character:on{0}{1}{0}", wordSepChar, _ind) + blockSepChar;
                        _CS.CustomSendMessageToClient_Method(sendMessage);
                    }
                }
                else
                {
                    press_flag = false;

                    _thisImg.color = OffColor;
                    _img.color = OffColor;
                    _backgroundimg.color = OffColor;
                    if (Int_img != null)
                    {
                        Int_col.gameObject.SetActive(false);
                        string sendMessage = string.Format("Character:off{0}{1}{0}", wordSepChar, _ind) + blockSepChar;
                        _CS.CustomSendMessageToClient_Method(sendMessage);

                    }
                    // Int_col is used here outside the Int_img check, so it must be set on every
                    // case 2 button that can be switched off.
                    Int_col.GetComponent<Image_operate>().BtnCompOFF();
                }
                break;
            default:
                return;
        }
    }



    public override void OnPointerEnter(PointerEventData data)
    {
        // Hover state goes to KeyManager_Game without saying which button is hovered.
        _KMG.mouseEnterButton();
    }

    public override void OnPointerExit(PointerEventData data)
    {
        _KMG.mouseExitButton();
    }

    public void ChangeImage(Sprite sp)
    {
        if (_img == null)
        {
            // Without the image child, the button is disabled and its background is hidden.
            Debug.Log("_img Return");
            _btn.interactable = false;
            _backgroundimg.color = TransColor;
            return;
        }

        if(sp != null)
        {
            _img.sprite = sp;
            RescaleImageObj(_img);
            if(Int_img != null)
            {
                Int_img.sprite = sp;
                RescaleImageObj(Int_img);
            }
            if(cli_img != null)
            {
                cli_img.sprite = sp;
                RescaleImageObj(cli_img);
            }
            _text.text = "";
            _btn.interactable = true;
            // The pressed look is kept, because the child images copy whether this button
            // currently shows OffColor.
            if (_thisImg.color == OffColor)
            {
                _img.color = OffColor;
                _backgroundimg.color = OffColor;
            }
            else {
                _img.color = OnColor;
                _backgroundimg.color = OnColor;
            }
            
        }
        else
        {
            _img.sprite = null;
            if (Int_img != null)
            {
                Int_img.sprite = null;
            }
            if(cli_img != null)
            {
                cli_img.sprite = null;
            }
            // An empty slot shows its one-based number, so _ind 0 shows "1", and it is disabled
            // and transparent.
            _text.text = (_ind + 1).ToString();
            _btn.interactable = false;
            _img.color = TransColor;
            _backgroundimg.color = TransColor;
        }
        
    }

    private void RescaleImageObj(Image img)
    {
        // The longer side stays at 0.85 and the shorter side is scaled by the aspect ratio: 200 by
        // 400 gives (0.425, 0.85), and 400 by 200 gives (0.85, 0.425).
        Vector3 scale = new Vector3(0.85f, 0.85f, 1);
        if (img.sprite.texture.width < img.sprite.texture.height)
        {
            float aspect = (float)img.sprite.texture.width / img.sprite.texture.height;
            img.gameObject.transform.localScale = new Vector3(scale.x * aspect, scale.y, 1);
        }
        else
        {
            float aspect = (float)img.sprite.texture.height / img.sprite.texture.width;
            img.gameObject.transform.localScale = new Vector3(scale.x, scale.y * aspect, 1);
        }
        Debug.Log(this._ind + "::" + img.sprite.texture.width + "::" + img.sprite.texture.height);
    }

    public void ChangeImage_OffColor()
    {
        _thisImg.color = OffColor;
        // An empty slot stays transparent, so turning the button off does not show a blank grey
        // image.
        if (_img.sprite != null)
        {
            _img.color = OffColor;
            _backgroundimg.color = OffColor;
        }
        else {
            _img.color = TransColor;
            _backgroundimg.color = TransColor;
        }
    }

    public void ChangeImage_OnColor()
    {
        _thisImg.color = OnColor;
        _img.color = OnColor;
        _backgroundimg.color = OnColor;
    }

    public void ChangeAudioName(string _name)
    {
        if(_audioNameText == null)
        {
            // The text is looked up again while the cached field is null, using the same child
            // index as Awake.
            _audioNameText = GetComponentsInChildren<TextMeshProUGUI>()[1];
        }
        _audioNameText.text = _name;
    }
}
