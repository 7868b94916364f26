using UnityEngine;

/// <summary>
/// Title-screen keys: M toggles the cursor and Escape goes through the title manager's exit.
/// </summary>
public class KeyManager_Title : MonoBehaviour
{
    [SerializeField]
    private AudioSource selectSE;
    [SerializeField]
    private TitleManager _TM;

    // Start is called before the first frame update
    private void Start()
    {
        
    }

    // Update is called once per frame
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.M)) {
            if (Cursor.visible) {
                Cursor.visible = false;
            } else {
                Cursor.visible = true;
            }
        }
        // Unlike the session screen, no dialog is shown here; ExitButton handles Escape directly.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            _TM.ExitButton();
        }
    }        
}
