/*
 * Shows a licence canvas at startup unless a text file in StreamingAssets records an earlier
 * acceptance. Awake first binds the buttons. Yes writes "OK" followed by the time, user, host and
 * hardware details, then hides the canvas; No writes "No" and quits. Awake then checks the file to
 * decide whether the canvas starts enabled.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class LicenceAcseptManager : MonoBehaviour
{
    private const string LicenceAcceptName = "LicenceAccept";
    /// <summary>
    /// Built once when the class is first used, from the streaming-assets folder and the fixed file
    /// name.
    /// </summary>
    private static string LicencePath = Application.streamingAssetsPath + "\\" + LicenceAcceptName + ".txt";

    [SerializeField]
    private Canvas LicenceCanvas;
    [SerializeField]
    private Button Y_Btn;
    [SerializeField]
    private Button N_Btn;
    [SerializeField]
    private AudioSource selectSE;

    private void Awake() {

        Y_Btn.onClick.AddListener(()=> {
            // Passing false overwrites the file rather than appending, so only the latest answer
            // is kept.
            var sw = new StreamWriter(LicencePath, false);
            sw.WriteLine("OK");
            sw.WriteLine("Date:" + System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));
            sw.WriteLine("UserName:" + System.Environment.UserName);
            sw.WriteLine("Host:" + System.Environment.MachineName);
            sw.WriteLine("OS:" + SystemInfo.operatingSystem.ToString()); 
            sw.WriteLine("CPU:" + SystemInfo.processorType.ToString());
            sw.WriteLine("GPU:" + SystemInfo.graphicsDeviceName.ToString());
            sw.WriteLine("GPU_API:" + SystemInfo.graphicsDeviceType.ToString());
            sw.WriteLine("Memory:" + SystemInfo.systemMemorySize.ToString() + "MB");
            sw.Close();
            LicenceCanvas.enabled = false;
            selectSE.Play();
        });

        N_Btn.onClick.AddListener(()=> {
            var sw = new StreamWriter(LicencePath, false);
            sw.WriteLine("No");
            sw.Close();
            Application.Quit();
            selectSE.Play();
        });

        // Only a first line of exactly "OK" counts as accepted. A "No" file, an empty file
        // (ReadLine returns null) or a missing file all show the canvas.
        if (File.Exists(LicencePath)) {
            string firstLine;
            using (var sr = new StreamReader(LicencePath)) {
                firstLine = sr.ReadLine();
            }
            if  (firstLine != "OK"){
                LicenceCanvas.enabled = true;
            } else {
                LicenceCanvas.enabled = false;
            }
        } else {
            LicenceCanvas.enabled = true;
        }
    }
}
