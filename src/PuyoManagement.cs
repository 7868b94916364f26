/*
 * Animates the GameObject it is attached to. Each method is a coroutine that advances one step per
 * frame and stops if the object is gone. MoveIntraction_Position slides the object 20 units along
 * one axis over five seconds and then destroys it. The two Thinking methods swing position or
 * rotation back and forth, either for a fixed number of swings or without end.
 * DreamColorIntraction cycles a material's colour through phase-shifted cosine waves and can
 * restore the colour afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PuyoManagement : MonoBehaviour
{
    private MeshRenderer _puyoMeshRender;
    private Material _puyoMat;

    // Start is called before the first frame update
    private void Start()
    {
        _puyoMeshRender = this.GetComponent<MeshRenderer>();
    }

    public IEnumerator MoveIntraction_Position(int _case) {

        float maxtime = 5f;
        float len = 20;

        // Cases 1 and 2 move in the negative direction and cases 0 and 3 in the positive one.
        switch (_case) {
            case 1:
                len *= -1;
                break;
            case 2:
                len *= -1;
                break;
        }

            Vector3 pos = this.transform.position;
            // With two keyframes at default tangents the curve eases in and out and holds its end
            // value after maxtime. For example, with pos.y 0, case 0 is at y = 10 after 2.5 s and
            // y = 20 at 5 s.
            AnimationCurve anim_x = new AnimationCurve(
                new Keyframe(0, pos.x ),
                new Keyframe(maxtime, pos.x + len)
            );
            AnimationCurve anim_y = new AnimationCurve(
                new Keyframe(0, pos.y ),
                new Keyframe(maxtime, pos.y + len)
            );
            float time = 0;
            while (true) {
                if (this.gameObject == null) break;
                time += Time.deltaTime;

                // Case 0 moves up, 1 down, 2 left and 3 right. Any other value leaves the object
                // still, but it is still destroyed after five seconds.
                switch (_case) {
                    case 0:
                        this.transform.position = new Vector3(pos.x, anim_y.Evaluate(time), pos.z);
                        break;
                    case 1:
                        this.transform.position = new Vector3(pos.x, anim_y.Evaluate(time), pos.z);
                        break;
                    case 2:
                        this.transform.position = new Vector3(anim_x.Evaluate(time), pos.y, pos.z);
                        break;
                    case 3:
                        this.transform.position = new Vector3(anim_x.Evaluate(time), pos.y, pos.z);
                        break;
                }
                // The object is destroyed at the end, and the break ends the coroutine.
                if (time >= maxtime) {
                    Destroy(this.gameObject);
                    break;
                }
                yield return null;
            }

    } 

    public IEnumerator ThinkingIntraction_Position(bool loop) {
        // ぽよが上下するアニメーション
        float maxtime = 0.5f;
        float len = 0.25f;
        Vector3 pos = this.transform.position;

        AnimationCurve anim_x = new AnimationCurve(
            new Keyframe(0, pos.x + -1 * len),
            new Keyframe(maxtime, pos.x + len)
        );
        AnimationCurve anim_y = new AnimationCurve(
            new Keyframe(0, pos.y + -1 * len ),
            new Keyframe(maxtime, pos.y + len)
        );
        AnimationCurve anim_z = new AnimationCurve(
            new Keyframe(0, pos.z  + -1 * len),
            new Keyframe(maxtime, pos.z + len)
        );
        float time = 0.0f;
        int sign = 1;
        int count = 0;
        while (true) {
            if (this.gameObject == null) break;
            // Time advances by a fixed 0.1 per frame, not by deltaTime, so the swing speed depends
            // on the frame rate. Only x moves, between pos.x - 0.25 and pos.x + 0.25.
            time += sign * 0.1f;
            this.transform.position = new Vector3(anim_x.Evaluate(time), pos.y, pos.z);
            // sign flips to -1 at the right end, so this branch runs once per arrival there. count
            // therefore counts completed swings.
            if (time >= maxtime) {   
                sign = -1;
                if (!loop) {
                    // Without loop the coroutine ends on the sixth arrival at the right end,
                    // leaving the object at pos.x + 0.25.
                    if (++count > 5) {
                        Debug.Log("ThinkEnd");
                        break; 
                    }
                } else {
                    if (++count > 5) {
                        // In loop mode, after a one-second pause the swing recentres on the
                        // current position less the swing's len to the right, where it rests now.
                        yield return new WaitForSeconds(1f);
                        pos = this.transform.position - new Vector3(len, 0, 0);
                        anim_x = new AnimationCurve(
                        new Keyframe(0, pos.x + -1 * len),
                        new Keyframe(maxtime, pos.x + len));
                        count = 0;
                    }
                }
            }
            // Reversing at time 0 bounces the swing back toward the right.
            if (time <= 0.0f) {
                sign = 1;
            }
            yield return null;
        }
    }

    public IEnumerator ThinkingIntraction_Rotate(bool loop) {
        // ぽよが回転するアニメーション
        float maxtime = 0.6f;
        float len = 45f;

        Vector3 angles = this.transform.eulerAngles;

        AnimationCurve anim_x = new AnimationCurve(
            new Keyframe(0, angles.x + -1 * len),
            new Keyframe(maxtime, angles.x + len)
        );
        AnimationCurve anim_y = new AnimationCurve(
            new Keyframe(0, angles.y + -1 * len ),
            new Keyframe(maxtime, angles.y + len)
        );
        AnimationCurve anim_z = new AnimationCurve(
            new Keyframe(0, angles.z  + -1 * len),
            new Keyframe(maxtime, angles.z + len)
        );
        float time = 0.0f;
        int sign = 1;
        int count = 0;
        while (true) {
            if (this.gameObject == null) break;
            // A fixed 0.04 per frame over 0.6 swings all three Euler angles together between 45
            // degrees below and 45 degrees above their starting values.
            time += sign * 0.04f;
            this.transform.eulerAngles = new Vector3(anim_x.Evaluate(time), anim_y.Evaluate(time), anim_z.Evaluate(time));
            if (time >= maxtime) {   
                sign = -1;
                // Without loop the rotation stops on the sixth arrival at the upper end, leaving
                // each angle 45 degrees above where it started. With loop it runs until the object
                // is gone.
                if (!loop) {
                    if (++count > 5) {
                        Debug.Log("ThinkEnd");
                        break; 
                    }
                }
            }
            if (time <= 0.0f) {
                sign = 1;

            }
            yield return null;
        }
    }

    private static IEnumerator DreamColorIntraction(bool loop, Material mat) {
        //夢見るアニメーション
        Material b_mat = new Material(mat);
        float maxtime = 3;
        float time = 0.0f;
        int count = 0;
        while (true) {
            // Each channel is a cosine with three cycles per 3-second period, one cycle per
            // second, offset by 0, 2 and 4 radians so the channels peak at different times.
            mat.color = new Color(
                Mathf.Cos(2.0f * Mathf.PI * 3.0f * time / maxtime + 0.0f),
                Mathf.Cos(2.0f * Mathf.PI * 3.0f * time / maxtime + 2.0f),
                Mathf.Cos(2.0f * Mathf.PI * 3.0f * time / maxtime + 4.0f)
            );
            time += Time.deltaTime;
            if (time >= maxtime){
                time = 0;
                if (!loop) {
                    // count exceeds 0 on the first wrap, so a non-looping run lasts one 3-second
                    // period before the colour is restored.
                    if (++count > 0) {
                        Debug.Log("ColorEnd");
                        mat.color = b_mat.color;
                        break;
                    }
                }
            }
            yield return null;
        }
    }
}
