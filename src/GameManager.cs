/*
 * Lets the player pick the camera background from a row of buttons, stores the chosen index with
 * SaveGame and sends the resulting colour to the connected client through CustomServer. Awake
 * wires the buttons and restores the saved choice; restoring also saves and sends it again. Awake
 * then applies the card colour option. ReceivebackGroundColorData applies a colour received from
 * the other side.
 */
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;
using System.Collections;
using System.Globalization;
using BayatGames.SaveGameFree;

[RequireComponent(typeof(AudioSource))]
public class GameManager : MonoBehaviour
{
    private const char blockSepChar = '#';                  //１ブロックの終わり
    private const char wordSepChar = '@';                   //１ブロック中の単語ごと
    /// <summary>
    /// SaveGame key under which the selected button index is kept.
    /// </summary>
    private const string bgc = "BACKGROUND_COLOR_1";

    [SerializeField]
    private AudioSource SelectSE;
    [SerializeField]
    private Camera _mainCamera;
    [SerializeField]
    private GraidingCardCreater _GCC;
    [SerializeField]
    private CustomServer _CS;

    [SerializeField]
    private Button[] backGround_button;
    [SerializeField]
    private Image userSelect_backGroundButton_image;

    [SerializeField] 
    private GameObject backGroundButtonSelect_obj;

    private void Awake()
    {
        Init_backGroundColorButton();
        _GCC.PixColor_User_Change(OptionManager.CardColor);
    }
    private void Init_backGroundColorButton()
    {
        userSelect_backGroundButton_image.color = OptionManager.BackGroundColor;
        for (int i = 0; i < backGround_button.Length; i++)
        {
            // Copy of i so each listener keeps its own index; capturing the loop variable would
            // give every listener the value it has after the loop ends.
            int n = i;
            backGround_button[i].onClick.AddListener(() =>
            {
                for (int j = 0; j < backGround_button.Length; j++)
                {
                    if (j == n)
                    {
                        // Moves the selection marker horizontally under the clicked button,
                        // keeping the marker's own y and z.
                        backGroundButtonSelect_obj.transform.position = new Vector3(backGround_button[j].gameObject.transform.position.x, backGroundButtonSelect_obj.transform.position.y, backGroundButtonSelect_obj.transform.position.z);
                        ColorSelect_BackGroundButton(n);
                    }
                }
                SelectSE.Play();
            });
        }
        // Defaults to 0, white, when nothing is saved. A saved index outside the button range
        // matches no j, so no colour is applied at all.
        int selectNumber = SaveGame.Load(bgc, 0);
        for (int j = 0; j < backGround_button.Length; j++)
        {
            if (j == selectNumber)
            {
                backGroundButtonSelect_obj.transform.position = new Vector3(backGround_button[j].gameObject.transform.position.x, backGroundButtonSelect_obj.transform.position.y, backGroundButtonSelect_obj.transform.position.z);
                ColorSelect_BackGroundButton(selectNumber);
            }
        }
    }
    private void ColorSelect_BackGroundButton(int num)
    {
        // Indexes 0 to 3 map to white, black, green and the user's option colour. Any other index
        // leaves the camera colour unchanged, yet it is still saved and sent.
        switch (num)
        {
            case 0:
                _mainCamera.backgroundColor = new Color(1f, 1f, 1f);
                break;
            case 1:
                _mainCamera.backgroundColor = new Color(0f, 0f, 0f);
                break;
            case 2:
                // 150/255 ≈ 0.588, a mid green.
                _mainCamera.backgroundColor = new Color(0f, 150f / 255f, 0f);
                break;
            case 3:
                _mainCamera.backgroundColor = OptionManager.BackGroundColor;
                break;
        }
        // Every selection, including the one restored at load, is saved and sent to the client.
        SaveGame.Save(bgc, num);
        SendbackGroundColorData();
    }
    public void SendbackGroundColorData()
    {
        Color c = _mainCamera.backgroundColor;
        // Format: $BackGround@r@g@b@# with components from 0 to 1, e.g. black gives
        // "$BackGround@0@0@0@#". The numbers are culture-invariant, so both PCs read them alike.
        string msg = "$" + "BackGround" + wordSepChar + c.r.ToString(CultureInfo.InvariantCulture) + wordSepChar + c.g.ToString(CultureInfo.InvariantCulture) + wordSepChar + c.b.ToString(CultureInfo.InvariantCulture) + wordSepChar + blockSepChar;
        _CS.CustomSendMessageToClient_Method(msg);
    }
    public IEnumerator SendbackGroundColorData(float waitTime)
    {
        // Waits for the end of the current frame and then waitTime seconds, and only then sends
        // the same message as the overload above.
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(waitTime);
        Color c = _mainCamera.backgroundColor;
        string msg = "$" + "BackGround" + wordSepChar + c.r.ToString(CultureInfo.InvariantCulture) + wordSepChar + c.g.ToString(CultureInfo.InvariantCulture) + wordSepChar + c.b.ToString(CultureInfo.InvariantCulture) + wordSepChar + blockSepChar;
        _CS.CustomSendMessageToClient_Method(msg);
    }

    /// <summary>
    /// data[0] is the tag; data[1..3] are r,g,b from 0 to 1, culture-invariant as sent.
    /// </summary>
    public void ReceivebackGroundColorData(string[] data)
    {
        // Throws on a non-numeric component, or when fewer than four entries arrive.
        _mainCamera.backgroundColor = new Color(float.Parse(data[1], CultureInfo.InvariantCulture), float.Parse(data[2], CultureInfo.InvariantCulture), float.Parse(data[3], CultureInfo.InvariantCulture));
    }

}
