/*
 * Each frame this moves the object to the client position held by the CustomServer on the object
 * named "Server", at z 10. The arrow keys lengthen or shorten its trail by 0.1 seconds and play a
 * sound.
 */
using UnityEngine;

public class Sphere : MonoBehaviour
{
    CustomServer customServerScript = null;

    [SerializeField]
    AudioSource Change_SE = null;

    private void Start()
    {
        // Start throws if no object is named "Server" or if it has no CustomServer.
        GameObject server = GameObject.Find("Server");
        customServerScript = server.GetComponent<CustomServer>();
    }
    // Update is called once per frame
    void Update()
    {
        Vector3 targetPosition = new Vector3(customServerScript.clientPosX, customServerScript.clientPosY, 10);
        this.gameObject.transform.position = targetPosition;

        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            this.gameObject.GetComponent<TrailRenderer>().time += 0.1f;
            Change_SE.PlayOneShot(Change_SE.clip);
            // Because of this return, when both arrows go down in the same frame only the up arrow
            // is applied.
            return;
        }

        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            this.gameObject.GetComponent<TrailRenderer>().time -= 0.1f;
            Change_SE.PlayOneShot(Change_SE.clip);
        }
    }
}
