/*
 * Runs the scene's stand-alone mode, switched on by a static flag set before the scene loads; with
 * the flag off, Start does nothing and every public method returns at once. Start finds the
 * CustomServer and, in a coroutine, has it set itself up, relabels the toggle and makes it show or
 * hide hideObjects. The static methods pass gaze points and received text on to that server.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StandAloneManagement : MonoBehaviour
{
    public static bool StandAloneFlagment = false;

    static CustomServer _CS;
    static Vector2 gazePlot =  new Vector2(0f, 0f);

    [SerializeField]
    private Text ui_text;
    [SerializeField]
    private Toggle ui_toggle;

    [SerializeField]
    private GameObject[] hideObjects;

    private void Start()
    {
        if(StandAloneFlagment)
        {
            _CS = FindObjectOfType<CustomServer>();
            StartCoroutine(Init_StandAlone());
        }
    }

    private void FixedUpdate()
    {
    }

    IEnumerator Init_StandAlone()
    {
        // Holds the server setup until the end of the first frame, after that frame's Start calls.
        yield return new WaitForEndOfFrame();
        _CS.Init_StandAlone();
        ui_text.text = "View [V]";
        ui_toggle.onValueChanged.RemoveAllListeners();
        ui_toggle.onValueChanged.AddListener((_)=>
        {
            foreach(GameObject obj in hideObjects)
            {
                obj.SetActive(ui_toggle.isOn);
            }
        });
    }

    public void UI_ToggleStateChange()
    {
        if(!StandAloneFlagment)
        {
            return;
        }
        // Setting isOn fires onValueChanged, so this also runs the listener added in
        // Init_StandAlone.
        ui_toggle.isOn = !ui_toggle.isOn;
    }

    public static void StandAlone_GazePoint(float x, float y)
    {
        if (!StandAloneFlagment)
        {
            return;
        }

        gazePlot.Set(x, y);

        Debug.Log("gazePlot::" + gazePlot);

        if(_CS != null)
        {
            _CS.StandAlone_GazePoint(gazePlot);
        }
        else
        {
            Debug.Log("None");
        }
    }

    public static void StandAloneDataRecieved(string msg)
    {
        if (!StandAloneFlagment)
        {
            return;
        }
        _CS.StandAloneLog(msg);
    }
}
