/*
 * Slides a RectTransform sideways and swaps an Image's sprite, toggling between two positions on
 * each call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CloseObjectButton : MonoBehaviour
{
    [SerializeField] private RectTransform rt;
    [SerializeField] private Image image;
    [SerializeField] private bool start_bool = false;
    [SerializeField] private Sprite[] sprite;
    private float movetime = 0.5f;

    void Start()
    {

    }

    public void ObjectMove(float direct)
    {
        StartCoroutine(Case_X(direct));
    }

    /// <summary>
    /// start_bool picks the direction and is flipped before the move. With direct 100 and
    /// start_bool false, the object moves by -100 and ends showing sprite[0]; the next call moves
    /// by +100 and shows sprite[1].
    /// </summary>
    private IEnumerator Case_X(float vec_x)
    {
        float x;
        if (start_bool)
        {
            x = (vec_x);
        }
        else
        {
            x = -(vec_x);
        }


        start_bool = !start_bool;

        // Two keyframes with flat default tangents ease x from its current value to current + x
        // over movetime (0.5 s).
        AnimationCurve anm = new AnimationCurve(new Keyframe(0, rt.transform.localPosition.x),
                                                new Keyframe(movetime, rt.transform.localPosition.x + x));

        float time = 0;
        while (true)
        {

            time += Time.deltaTime;

            rt.transform.localPosition = new Vector3(anm.Evaluate(time), rt.transform.localPosition.y, rt.transform.localPosition.z);
            if (time >= movetime)
            {
                time = 0;
                // The last frame snaps to the curve's end value, because time usually overshoots
                // movetime.
                rt.transform.localPosition = new Vector3(anm.Evaluate(movetime), rt.transform.localPosition.y, rt.transform.localPosition.z);
                if (start_bool)
                {
                    image.sprite = sprite[0];
                }
                else
                {
                    image.sprite = sprite[1];
                }
                break;

            }

            yield return null;
        }
    }
}
