using UnityEngine;

public class TranslationManager_Title : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
      
    }


}
