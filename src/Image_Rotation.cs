using UnityEngine;
using UnityEngine.UI;

public class Image_Rotation : MonoBehaviour
{
    /// <summary>
    /// Static so scanners can drive the spinner through START_ROTATION_FLAG alone.
    /// </summary>
    private static RectTransform image_rt;

    private static float rotate;

    public static bool START_ROTATION_FLAG = false;

    // Start is called before the first frame update
    void Start()
    {
        START_ROTATION_FLAG = false;
        image_rt = GetComponent<RectTransform>();
        // The starting z angle, in radians as Rotation_image turns it.
        rotate = image_rt.localEulerAngles.z * Mathf.Deg2Rad;
    }

    private static void Rotation_image(float rad)
    {

        // Only the picture is hidden and shown; the object stays active so FixedUpdate keeps running.
        if (!image_rt.GetComponent<Image>().enabled)
        {
            image_rt.GetComponent<Image>().enabled = true;
        }

        rotate -= rad;

        // EulerAngles takes radians: 0.05 rad per fixed step is about 2.5 rad per second at
        // Unity's default 0.02 s step.
        image_rt.localRotation = Quaternion.EulerAngles(image_rt.localEulerAngles.x * Mathf.Deg2Rad, image_rt.localEulerAngles.y * Mathf.Deg2Rad, rotate);
    }

    private void FixedUpdate()
    {
        if (START_ROTATION_FLAG)
        {
            Rotation_image(0.05f);

        }
        else
        {

            if (image_rt.GetComponent<Image>().enabled)
            {
                image_rt.GetComponent<Image>().enabled = false;
            }
        }
    }
}
