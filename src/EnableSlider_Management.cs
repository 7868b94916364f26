/*
 * Drives a two-position on/off slider with a matching label and saves its integer value under a
 * key set by Slider_Init, which should run before Slider_ValueChange.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using BayatGames.SaveGameFree;

public class EnableSlider_Management : MonoBehaviour
{
    [SerializeField]
    private Slider enable_Slider;
    [SerializeField]
    private TextMeshProUGUI enable_Txt;

    public int value { get; private set; }
    private string saveKey = "";

    private void Start()
    {
        enable_Slider.minValue = 0;
        enable_Slider.maxValue = 1;
        enable_Slider.wholeNumbers = true;
    }

    public void Slider_Init(string name)
    {
        this.saveKey = name;
        
        // Always starts at 1 (On); a value saved earlier under this key is not loaded here.
        value = 1;
        enable_Slider.value = value;

        if (value == 1)
        {
            enable_Txt.text = "On";
        }else
        {
            enable_Txt.text = "Off";
        }
    }

    public void Slider_ValueChange()
    {
        if(enable_Slider.value == 1)
        {
            enable_Txt.text = "On";
        }else
        {
            enable_Txt.text = "Off";
        }

        // wholeNumbers keeps the slider at 0 or 1, so the cast loses nothing.
        value = (int)enable_Slider.value;
        SaveGame.Save(saveKey,value);
        Debug.Log("Enable slider Value Change");



    }
}
