/*
 * Lets the player pick background music per scene from mp3 files placed in a folder beside the
 * game data. The first Awake in a run converts each mp3 to a mono 16-bit 44.1 kHz wav and deletes
 * the mp3s. It then loads every wav, sorted by name, into static lists and builds one dropdown per
 * scene entry. Later Awakes reuse those lists and only rebuild the dropdowns. Choices are saved by
 * track name with SaveGame and read back statically by SetAudioClip, which SetBGM uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BayatGames.SaveGameFree;
using NAudio.Wave;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Image = UnityEngine.UI.Image;

public class Selected_BGM : MonoBehaviour
{
    private const string bgm_name_data = "bgm_name_data";

    [SerializeField]
    private string[] sceneBGMEntry = default;

    [SerializeField]
    private AudioClip[] bgmDefaltClip = default;

    [SerializeField]
    private GameObject bgmDropdownObj = default;

    [SerializeField]
    private Transform bgmDropdownObj_Parent = default;

    [SerializeField]
    private AudioSource defaltbgm_audiosource = default;

    private const string BGM_PATH = "\\..\\YOUR_RESOURCES\\BGM\\";

    //保存用
    private static List<string> bgmname_list;
    /// <summary>
    /// Runs parallel to bgmname_list: index 0 is the default source's clip under "Defalt_BGM",
    /// followed by one clip per wav, so a dropdown index is also a clip index.
    /// </summary>
    private static List<AudioClip> bgm_clip_list;
    private List<GameObject> bgmDropdownObj_List;
    /// <summary>
    /// Holds one chosen dropdown index per scene slot, in sceneBGMEntry order; 0 means use that
    /// slot's clip from bgmDefaltClip.
    /// </summary>
    private static List<int> bgmDropdownValue_List;
    private static List<AudioClip> bgmDefaltClip_List;
    
    //mp3からwavへ変換ルーチンを一度きりに変更
    private static bool OnlyAwakeLoadBGM = false;

    [SerializeField]
    private AudioSource titlebgm_audiosource = default;

    [SerializeField]
    private Image audio_image = default;

    [SerializeField]
    private Sprite[] audio_sprite = default;

    private void Awake()
    {
        bgmDropdownObj_List = new List<GameObject>();
        // The static flag survives scene reloads, so the files are converted and loaded only once
        // per run.
        if (!OnlyAwakeLoadBGM)
        {
            bgmname_list = new List<string>();
            bgm_clip_list = new List<AudioClip>();
            bgmDropdownValue_List = new List<int>();
            bgmDefaltClip_List = new List<AudioClip>(bgmDefaltClip);
            //最初に始めるタイミング
            bgmname_list.Add("Defalt_BGM");
            bgm_clip_list.Add(defaltbgm_audiosource.clip);
            StartCoroutine(GetBGM());
            OnlyAwakeLoadBGM = true;
        }
        else
        {
            StartCoroutine(CreateBGMEntry());
        }
    }


    private IEnumerator Convert_mp3_to_wav(string name)
    {
        // The output format is 44100 Hz, 16-bit, one channel; the wav is written next to the mp3
        // with the same base name.
        var outFormat = new WaveFormat(44100, 16, 1);

        // mp3ファイルを開く
        using (var mp3Reader = new Mp3FileReader(Application.dataPath + BGM_PATH + name + ".mp3"))

        // パラメータを変換するStreamを開く
        using (var resampler = new WaveFormatConversionStream(outFormat, mp3Reader))
        {
            // 変換して書き出し
            WaveFileWriter.CreateWaveFile(Application.dataPath + BGM_PATH + name + ".wav",
                resampler);
        }

        // The conversion itself is synchronous; this yield only lets a frame pass between files.
        yield return null;
    }

    private IEnumerator GetBGM()
    {
        DirectoryInfo di = new DirectoryInfo(Application.dataPath + BGM_PATH);

        List<FileInfo> fileinfo = new List<FileInfo>();
        fileinfo.AddRange(di.GetFiles("*.mp3"));

        //mp3 -> wavへ
        foreach (FileInfo fi in fileinfo)
        {
            yield return StartCoroutine(Convert_mp3_to_wav(Path.GetFileNameWithoutExtension(fi.Name)));
        }

        //mp3消去
        foreach (FileInfo fi in fileinfo)
        {
            // The read-only bit is cleared first so that Delete does not fail on protected files.
            if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                fi.Attributes = FileAttributes.Normal;
            }

            fi.Delete();
        }

        // 曲リストの取得
        List<FileInfo> wavfileinfo = new List<FileInfo>();
        wavfileinfo.AddRange(di.GetFiles("*.wav"));
        // Sorting by name fixes the track order, and that order decides each track's dropdown
        // index.
        wavfileinfo.Sort((x, y) => x.Name.CompareTo(y.Name));


        foreach (FileInfo fi in wavfileinfo)
        {
            string path = "File://" + fi;

            WWW www = new WWW(path);
            yield return www;

            // GetAudioClip(true, true) requests a 3D, streamed clip, and the name list gets the
            // matching entry with commas removed.
            bgm_clip_list.Add(www.GetAudioClip(true, true));
            bgmname_list.Add(Path.GetFileNameWithoutExtension(path).Replace(",", ""));
        }

        StartCoroutine(CreateBGMEntry());
    }

    private IEnumerator CreateBGMEntry()
    {
        // This copy lets the listeners turn a scene name back into its slot index.
        List<string> scene_name_list = sceneBGMEntry.ToList();
        foreach (string name in sceneBGMEntry)
        {
            GameObject bgmdropobj_instan = Instantiate(bgmDropdownObj);
            bgmdropobj_instan.transform.SetParent(bgmDropdownObj_Parent, false);
            bgmdropobj_instan.GetComponentInChildren<TextMeshProUGUI>().text =
                " " + name;

            TMP_Dropdown drp = bgmdropobj_instan.GetComponentInChildren<TMP_Dropdown>();
            drp.ClearOptions();
            drp.AddOptions(bgmname_list);
            
            yield return null;
        
            // The saved value is a track name, so a choice survives tracks being added or
            // reordered. A name no longer present falls back to index 0, and "Defalt_BGM" is saved
            // again.
            string bgm_set_name = BayatGames.SaveGameFree.SaveGame.Load<string>(bgm_name_data + name, "Defalt_BGM");

            if (bgmname_list.Contains(bgm_set_name))
            {
                drp.value = bgmname_list.IndexOf(bgm_set_name);
            } else
            {
                drp.value = 0;
                BayatGames.SaveGameFree.SaveGame.Save(bgm_name_data + name, "Defalt_BGM");
            }

            drp.onValueChanged.AddListener((int a) =>
            {
                // Saves the caption, which is the chosen track's name, then previews the choice.
                BayatGames.SaveGameFree.SaveGame.Save(bgm_name_data + name, drp.captionText.text);
                Debug.Log("bgm_name_data-> " + drp.captionText.text + ":" +
                          scene_name_list.IndexOf(name).ToString());

                // scene_name_list.IndexOf(name) gives the scene's slot; with duplicate scene names it
                // always resolves to the first one.
                StartCoroutine(TestBGM_Play(scene_name_list.IndexOf(name), drp.value));
            });
            
            // Values are appended in loop order, so slot i here matches sceneBGMEntry[i] and
            // bgmDefaltClip[i].
            bgmDropdownValue_List.Add(drp.value);

            yield return null;
        }

        yield return null;
        
        // Once all entries exist, the title source is switched to slot 0's chosen clip.
        TestBGM_Stop();
    }



    /// <summary>
    /// Records the new choice for slot i, stops both sources and waits a frame. It then plays slot
    /// i's per-scene default for choice 0, or otherwise the chosen track.
    /// </summary>
    private IEnumerator TestBGM_Play(int i, int drp_value)
    {
        bgmDropdownValue_List[i] = drp_value;
            if (titlebgm_audiosource != null)
            {
                titlebgm_audiosource.Stop();
            }

            if (defaltbgm_audiosource.isPlaying)
            {
                defaltbgm_audiosource.Stop();
            }
        
        yield return null;

            if (drp_value == 0)
            {
                defaltbgm_audiosource.clip = SetAudioClip(i);
            }
            else
            {
                defaltbgm_audiosource.clip = bgm_clip_list[drp_value];
            }

            defaltbgm_audiosource.Play();
    }


    /// <summary>
    /// Stops the preview and, if a title source is set, restarts it with slot 0's clip.
    /// </summary>
    public void TestBGM_Stop()
    {
        defaltbgm_audiosource.Stop();
        AudioClip defaltbgm_clip = SetAudioClip(0);
        if (titlebgm_audiosource != null)
        {
            titlebgm_audiosource.Stop();
            titlebgm_audiosource.clip = defaltbgm_clip;
            titlebgm_audiosource.Play();
        }
    }


    /// <summary>
    /// Returns the clip for a slot. Choice 0 gives the inspector default for that slot, and any
    /// other value indexes the loaded tracks: choice 2 returns bgm_clip_list[2], the second wav by
    /// name.
    /// </summary>
    public static AudioClip SetAudioClip(int scene_num)
    {
        Debug.Log("scene_num:" + scene_num);
        if (bgmDropdownValue_List[scene_num] == 0)
        {
            return bgmDefaltClip_List[scene_num];
        }
        else
        {
            return bgm_clip_list[bgmDropdownValue_List[scene_num]];
        }
    }
}
