/*
 * Builds one AudioSetting per volume panel in Start, pairing panel i with the mixer parameter
 * named in mix_name[i]. UI events pass a panel index to ValueChange, the two step buttons or
 * MuteButton, which forward to that panel's AudioSetting. Each AudioSetting keeps an AudioProfile
 * that SaveGame stores under a prefix plus the mixer name. Its constructor, Slider_ValueChange and
 * Slider_Mute end in VolumeImage_Change, which updates the label and icon and then sets the mixer
 * parameter. The mixer and sprites sit in static fields filled at the top of Start, so they must
 * be set before any AudioSetting is built.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using TMPro;

using BayatGames.SaveGameFree;


public class AudioSetting_Canvas : MonoBehaviour
{

    [SerializeField]
    GameObject backbutton;

    [SerializeField]
    GameObject audiosettingbutton;

    [SerializeField]
    GameObject base_panel;

    [SerializeField]
    GameObject[] volume_panels;

    [SerializeField]
    AudioMixer aud_mixer;

    [SerializeField]
    Sprite[] vol_images;

    [SerializeField]
    string[] mix_name;

    AudioSetting[] audiosetting;

    /// <summary>
    /// Static because AudioSetting objects are created with new, so their own serialized fields
    /// stay empty; they read the sprites and the mixer through these.
    /// </summary>
    static Sprite[] volumeimages;

    static AudioMixer audiomixer;

    /// <summary>
    /// Stays false until every AudioSetting exists, so a slider event that arrives while the array
    /// is still being filled does nothing.
    /// </summary>
    bool complete = false;



    // Start is called before the first frame update
    void Start()
    {
        volumeimages = vol_images;
        audiomixer = aud_mixer;
        int num = volume_panels.Length;

        audiosetting = new AudioSetting[num];

        // mix_name needs at least as many entries as volume_panels, or this loop throws.
        for (int i = 0; i < num; i++)
        {
            audiosetting[i] = new AudioSetting(volume_panels[i], i, mix_name[i]);
        }

        complete = true;
    }



    public void ValueChange(int num)
    {
        if (complete)
        {
            Debug.Log("here");
            Debug.Log(audiosetting.Length);
            audiosetting[num].Slider_ValueChange();
        }
    }

    /// <summary>
    /// Unlike ValueChange, the button handlers do not check complete.
    /// </summary>
    public void ValueDown_Button(int num)
    {
        audiosetting[num].Slider_ValueChange_Button(false);
    }

    public void ValueUp_Button(int num)
    {
        audiosetting[num].Slider_ValueChange_Button(true);
    }

    public void MuteButton(int num)
    {
        audiosetting[num].Slider_Mute();
    }


    public void BackButton_Push()
    {
        base_panel.SetActive(false);
        backbutton.SetActive(false);
        audiosettingbutton.SetActive(true);
    }

    public void AudioSettingButton_Push()
    {
        base_panel.SetActive(true);
        backbutton.SetActive(true);
        audiosettingbutton.SetActive(false);
    }




    //Audiosetting_class


    /// <summary>
    /// 音量調整クラス
    /// </summary>
    private class AudioSetting : AudioSetting_Canvas
    {
        private Slider slider { get; set; }

        private TextMeshProUGUI text_tmp { get; set; }

        private Image volume_image { get; set; }

        private const string audioprofile = "AUDIO_PROFILE_";

        private AudioProfile ap;

        // 最小デシベル
        private float min = -80f;
        // 最大デシベル
        private float max = 20;
        // 中央値
        private float center;

        public int my_number { get; private set; }

        // コンストラクタ
        public AudioSetting(GameObject object_, int number, string name_ap)
        {
            slider = object_.GetComponentInChildren<Slider>();
            // Takes the second label and the second image among the panel's children, so the child
            // order of the panel decides which ones are used.
            text_tmp = object_.GetComponentsInChildren<TextMeshProUGUI>()[1];
            volume_image = object_.GetComponentsInChildren<Image>()[1];
            my_number = number;

            // On the first run the slider's current value becomes the saved profile; after that
            // the saved volume is put back on the slider.
            if (SaveGame.Load<AudioProfile>(audioprofile + name_ap) == null)
            {
                ap = new AudioProfile(name_ap, slider.value, false);
                SaveGame.Save<AudioProfile>(audioprofile + ap.mixer_name, ap);
            }
            else
            {
                ap = SaveGame.Load<AudioProfile>(audioprofile + name_ap);
                slider.value = ap.mixer_volume;
            }

            // A muted profile shows 0 on the slider, while mixer_volume keeps the level that
            // unmuting restores.
            if (ap.mixer_mute)
            {
                slider.value = 0;
            }

            VolumeImage_Change(slider.value);


        }

        // スライダー変更
        public void Slider_ValueChange()
        {
            Debug.Log("Slider_Change");
            // While muted, slider moves are not stored, so unmuting returns to the level from
            // before the mute.
            if (!ap.mixer_mute)
            {
                ap.volume_change(slider.value);
            }

            SaveGame.Save<AudioProfile>(audioprofile + ap.mixer_name, ap);
            VolumeImage_Change(slider.value);
        }

        // スライダー下設定
        public void Slider_ValueChange_Button(bool up)
        {
            if (up)
            {
                // Moves 10 per press; the slider's own range limits the result.
                slider.value += 10f;
            }
            else
            {
                slider.value -= 10f;
            }
        }

        // ミュート
        public void Slider_Mute()
        {
            Debug.Log("Mute_" + ap.mixer_mute.ToString());

            if (!ap.mixer_mute)
            {
                ap.flag_change(true);

                // Only the slider is zeroed; mixer_volume keeps the old level for Slider_Mute's
                // unmute branch.
                slider.value = 0;
            }
            else
            {
                ap.flag_change(false);

                slider.value = ap.mixer_volume;
            }

            SaveGame.Save<AudioProfile>(audioprofile + ap.mixer_name, ap);
            VolumeImage_Change(slider.value);
        }

        // 音量画像の変更
        public void VolumeImage_Change(float value)
        {
            text_tmp.text = value.ToString("F0");

            // Splits 0 to 100 into thirds, e.g. 50 picks sprite 2, 20 picks sprite 1 and 0.5 picks
            // sprite 0.
            if (value > 66.6f)
            {
                volume_image.sprite = volumeimages[3];
            }
            else if (value > 33.3f)
            {
                volume_image.sprite = volumeimages[2];
            }
            else if (value >= 0.8f)
            {
                volume_image.sprite = volumeimages[1];
            }
            else
            {
                volume_image.sprite = volumeimages[0];
            }

            MixerValue_Change();
        }

        // エネミー等音量変更
        public void MixerValue_Change()
        {
            // A muted channel stays at 0 whatever the slider shows.
            float set_value = ap.mixer_mute ? 0 : slider.value / 100f;
            // Square root of the 0 to 1 level mapped to decibels: slider 25 gives 0.25, root 0.5,
            // then 0.5 × 80 − 80 = −40 dB; 100 gives 0 dB and 0 or mute gives −80 dB.
            float change = Mathf.Sqrt(set_value) * 80f - 80f;
            Debug.Log("set_value" + set_value);

            bool b = audiomixer.SetFloat(ap.mixer_name, change);
            
            if(b)
            {
                Debug.Log("set_Float:" + b);
            }
            else
            {
                Debug.Log("set_Float:" + b);
                // A failed set is tried once more with the same value; the result is only logged.
                b = audiomixer.SetFloat(ap.mixer_name, change);
                Debug.Log("re_set_Float:" + b);
            }

        }

        //AudioProfile class 宣言

        private class AudioProfile
        {
            public string mixer_name { get; private set; }

            public float mixer_volume { get; private set; }

            public bool mixer_mute { get; private set; }

            /// <summary>
            /// Leaves volume at 0 and mute false.
            /// </summary>
            public AudioProfile(string mixer_name)
            {
                this.mixer_name = mixer_name;
            }

            public AudioProfile(string mixer_name, float mixer_volume, bool mixer_mute)
            {
                this.mixer_name = mixer_name;
                this.mixer_volume = mixer_volume;
                this.mixer_mute = mixer_mute;
            }

            public void volume_change(float value)
            {
                this.mixer_volume = value;
            }

            public void flag_change(bool value)
            {
                this.mixer_mute = value;
            }
        }

    }


}
