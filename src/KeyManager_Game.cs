/*
 * Handles keyboard and mouse input in the game scene and wires up three confirmation dialogs.
 * Update polls input each frame. M toggles the cursor; Escape or T opens the exam-close dialog
 * while ExamManager.ExamStartFlag is set, and the connect-close dialog otherwise. A left click
 * starts two _IM coroutines unless the pointer is over a button, and V calls
 * _SAM.UI_ToggleStateChange. Start gives each dialog a cancel button that hides it and a confirm
 * button that runs EscapeButton or Quit_Button, which stop the server connection and wait for the
 * CSV write before loading the Title scene or quitting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class KeyManager_Game : MonoBehaviour
{
    [SerializeField]
    private CustomServer _CS;
    [SerializeField]
    private CustomClient _CC;
    [SerializeField]
    private IntractionManager _IM;
    [SerializeField]
    private StandAloneManagement _SAM;

    [SerializeField]
    private AudioSource selectSE;
    [SerializeField]
    private GameObject connectCloseDialogPanel;
    [SerializeField]
    private GameObject gameEndDialogPanel;
    [SerializeField]
    private GameObject examCloseDialogPanel;

    /// <summary>
    /// Set true by mouseEnterButton and false by mouseExitButton. While it is true, a left click
    /// does not start the _IM particle and sound coroutines.
    /// </summary>
    private bool mouseEnterButton_Flag;

    // Start is called before the first frame update
    private void Start()
    {
        Init_ConnectCloseDialogPanel();
        Init_GameEndDialogPanel();
        Init_ExamCloseDialogPanel();
    }

    // Update is called once per frame
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.M)) {
            selectSE.Play();
            if (Cursor.visible) {
                Cursor.visible = false;
            } else {
                Cursor.visible = true;
            }
        }
        if (Input.GetKeyDown(KeyCode.Escape)) {
            // The return ends Update for this frame, so the T, click and V checks below are
            // skipped on the frame the exam dialog opens.
            if (ExamManager.ExamStartFlag) {
                examCloseDialogPanel.SetActive(true);
                return;
            } else {
                connectCloseDialogPanel.SetActive(true);
            }
            
        }
        // T behaves exactly like Escape.
        if (Input.GetKeyDown(KeyCode.T)) {
            if (ExamManager.ExamStartFlag) {
                examCloseDialogPanel.SetActive(true);
                return;
            } else {
                connectCloseDialogPanel.SetActive(true);
            }    
        }
        // 左クリック
        if (Input.GetMouseButtonDown(0)) {
            if (mouseEnterButton_Flag) return;
            StartCoroutine (_IM.CreateParticle());
            StartCoroutine (_IM.PushSoundButton());
        }

        if (Input.GetKeyDown(KeyCode.K)) {
            Debug.Log("mouseEnterButton_Flag::" + mouseEnterButton_Flag.ToString());
        }

        if (Input.GetKeyDown(KeyCode.V)) {
            _SAM.UI_ToggleStateChange();
        }
    }

    public IEnumerator EscapeButton() {
        selectSE.Play();
        _CS.StopServerConnect();
        // Yielding on the nested coroutine makes the scene load wait until the CSV write has
        // finished, and the server connection is already stopped by then.
        yield return StartCoroutine(_IM.WriteCSVFile());
        UnityEngine.SceneManagement.SceneManager.LoadScene("Title");
    }

    public IEnumerator Quit_Button(){
        selectSE.Play();
        _CS.StopServerConnect();
        // Same order as EscapeButton, but the application quits instead of loading a scene.
        yield return StartCoroutine(_IM.WriteCSVFile());
        Application.Quit();
    }

private void Init_ConnectCloseDialogPanel() {
        // The buttons are taken in hierarchy order: index 0 cancels by hiding the panel and index
        // 1 confirms. The panel needs at least two Button children, or the indexing throws.
        Button[] btn = connectCloseDialogPanel.GetComponentsInChildren<Button>();
        btn[0].onClick.AddListener(()=> {
            selectSE.Play();
            connectCloseDialogPanel.SetActive(false);
        });
        btn[1].onClick.AddListener(()=> {
            selectSE.Play();
            StartCoroutine(EscapeButton());
        });
    }

    private void Init_GameEndDialogPanel() {
        Button[] btn = gameEndDialogPanel.GetComponentsInChildren<Button>();
        btn[0].onClick.AddListener(()=> {
            selectSE.Play();
            gameEndDialogPanel.SetActive(false);
        });
        btn[1].onClick.AddListener(()=> {
            selectSE.Play();
            StartCoroutine(Quit_Button());
        });
    }

    private void Init_ExamCloseDialogPanel() {
        Button[] btn = examCloseDialogPanel.GetComponentsInChildren<Button>();
        btn[0].onClick.AddListener(()=> {
            selectSE.Play();
            examCloseDialogPanel.SetActive(false);
        });
        // Confirming here takes the same return-to-title path as the connect-close dialog.
        btn[1].onClick.AddListener(()=> {
            selectSE.Play();
            StartCoroutine(EscapeButton());
        });
    }

    public void mouseEnterButton() => mouseEnterButton_Flag = true;
    public void mouseExitButton() => mouseEnterButton_Flag = false;
}
