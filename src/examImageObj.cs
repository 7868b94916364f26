using UnityEngine;

public class examImageObj : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void OnMouseEnter()
    {
        Debug.Log("examImageObj Enter");
        // Sends "9" whenever the pointer enters this object's collider.
        VibemanState.Write_Messeage("9");
    }

    private void OnMouseOver()
    {
        
    }

    private void OnMouseExit()
    {
        Debug.Log("examImageObj Exit");
    }
}
