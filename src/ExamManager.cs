/*
 * Collects a player's name, age and sex on an entry screen into static fields, which outlive the
 * scene change, then loads the Main scene with ExamStartFlag set. Name and age are copied as raw
 * text on every edit, with no checks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using TMPro;

public class ExamManager : MonoBehaviour
{

    public static string PlayerName;
    public static string PlayerAge;
    public static string PlayerSex;

    public static bool ExamStartFlag;


    [SerializeField]
    private TMP_InputField name_InputField;
    [SerializeField]
    private TMP_InputField age_InputField;

    [SerializeField]
    private TMP_Dropdown sex_Dropdown;

    [SerializeField]
    private Button examStart_Button;

    // Start is called before the first frame update
    void Start()
    {
        // Reset on each visit to this screen, so the flag is true only after the start button has
        // been pressed.
        ExamStartFlag = false;

        name_InputField.onValueChanged.AddListener((a) => { 
            PlayerName = name_InputField.text;
        });

        age_InputField.onValueChanged.AddListener((a) => { 
            PlayerAge = age_InputField.text;
        });

        //ドロップダウンの初期化
        sex_Dropdown.ClearOptions();

        List<string> list = new List<string>();
        // The options are male and female; captionText shows the chosen one, and its text becomes
        // PlayerSex.
        list.Add("男");
        list.Add("女");

        sex_Dropdown.AddOptions(list);
        // PlayerSex follows the selection, and is taken again at start for a kept first option.
        sex_Dropdown.onValueChanged.AddListener((a) =>
        {
            PlayerSex = sex_Dropdown.captionText.text;
        });

        //スタートボタンのリスナ
        examStart_Button.onClick.AddListener(() =>
        {
            ExamStartFlag = true;
            PlayerSex = sex_Dropdown.captionText.text;
            SceneManager.LoadScene("Main");
        });
    }
}
