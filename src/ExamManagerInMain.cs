/*
 * Runs a timed visual exam in which one image at a time travels clockwise around the screen's four
 * corners, switching off the main UI first and doing nothing unless ExamManager.ExamStartFlag was
 * set before Awake. Start hides the UI, then ExamManageCoroutine plays ten laps, each through a
 * Step manager that activates one corner object and runs its four-second move. Shared fields
 * (intractionNum, rainbowFlag, the colours and VibeFlag) are set between laps and change what the
 * next lap does. Step1 laps only move, Step2 laps add a repeating sound, and Step3 laps add a
 * sound plus a swing or expansion wiggle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ExamManagerInMain : MonoBehaviour
{
    /// <summary>
    /// Set true only during laps that show the eye images; static so code outside this class can
    /// read it.
    /// </summary>
    public static bool VibeFlag;

    /// <summary>
    /// Its clip is replayed with PlayOneShot by the Step2 and Step3 moves.
    /// </summary>
    [SerializeField] AudioSource examAudioSource;
    [SerializeField] Canvas uiCanvas;
    [SerializeField] GameObject [] hideObjs;
    [SerializeField] Canvas examCanvas;
    /// <summary>
    /// Each corner object holds a RawImage and an Image child that Awake looks up.
    /// </summary>
    [SerializeField] GameObject topLeftImage_Obj,topRightImage_Obj,underRightImage_Obj,underLeftImage_Obj;
    
    Image topLeftEye_Image, topRightEye_Image, underRightEye_Image, underLeftEye_Image;
    RawImage topLeft_Image,topRight_Image,underRight_Image,underLeft_Image;
    /// <summary>
    /// Captured in Awake; each corner's move starts here, and the next corner's value is its
    /// target.
    /// </summary>
    Vector3 topLeftDefault_Pos,topRightDefault_Pos,underRightDefault_Pos,underLeftDefault_Pos;
    Vector2 imageSize;

    /// <summary>
    /// Seconds for one corner move, so a four-corner lap takes about 16 seconds.
    /// </summary>
    const float imageMoveTime = 4.0f;
    /// <summary>
    /// Interval between sound plays, and also the wiggle period in expansion mode.
    /// </summary>
    const float sePlayTime = 0.5f;
    /// <summary>
    /// Wiggle period in swing mode, giving four wiggles per second.
    /// </summary>
    const float swingMoveTime = 0.25f;
    const float expansionPlayTime = 0.5f;
    /// <summary>
    /// Seconds for one full cycle of hue in rainbow colouring.
    /// </summary>
    const float gradPlayTime = 1.0f;

    /// <summary>
    /// Holds an IntractionNum value set by ExamManageCoroutine and passed by the Step3 methods.
    /// </summary>
    int intractionNum;
    enum IntractionNum
    {
        swing,
        expansion
    }

    /// <summary>
    /// The swing value is the wiggle amplitude in local position units.
    /// </summary>
    enum IntractionPow
    {
        swing = 10,
        expansion = 2
    }

    /// <summary>
    /// Width marks the top and bottom edges, where travel is horizontal; height marks the right and
    /// left edges.
    /// </summary>
    enum MoveVector
    {
        width,
        height
    }

    /// <summary>
    /// The four corners, in the clockwise order of one lap.
    /// </summary>
    enum Around
    {
        TopLeft,
        TopRight,
        UnderRight,
        UnderLeft
    }


    /// <summary>
    /// While true, Step1 moves recolour the moving image through the hue cycle each frame.
    /// </summary>
    bool rainbowFlag;

    /// <summary>
    /// Created empty by Init_CSVData.
    /// </summary>
    List<string> logDataList;

    /// <summary>
    /// Disabling the component here stops Unity from calling Start, so no exam runs without the
    /// flag.
    /// </summary>
    void Awake()
    {
        if(!ExamManager.ExamStartFlag)
        {
            enabled = false;
            return;
        }

        topLeft_Image = topLeftImage_Obj.GetComponentInChildren<RawImage>();
        topRight_Image = topRightImage_Obj.GetComponentInChildren<RawImage>();
        underLeft_Image = underLeftImage_Obj.GetComponentInChildren<RawImage>();
        underRight_Image = underRightImage_Obj.GetComponentInChildren<RawImage>();
        
        topLeftEye_Image = topLeftImage_Obj.GetComponentInChildren<Image>();
        topRightEye_Image = topRightImage_Obj.GetComponentInChildren<Image>();
        underRightEye_Image = underRightImage_Obj.GetComponentInChildren<Image>();
        underLeftEye_Image = underLeftImage_Obj.GetComponentInChildren<Image>();

        imageSize = topLeftImage_Obj.GetComponent<RectTransform>().sizeDelta;
        imageSize = Vector2.zero;
        
        topLeftDefault_Pos = topLeftImage_Obj.transform.localPosition;
        topRightDefault_Pos = topRightImage_Obj.transform.localPosition;
        underRightDefault_Pos = underRightImage_Obj.transform.localPosition;
        underLeftDefault_Pos = underLeftImage_Obj.transform.localPosition;

        // The eye images stay hidden until ExamManageCoroutine turns them on.
        eyeImageActiveChange(false);
    }

    /// <summary>
    /// Hides the UI between two end-of-frame waits, then runs the whole exam sequence.
    /// </summary>
    IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        hideObjActiveChange(false);
        yield return new WaitForEndOfFrame();

        yield return StartCoroutine(ExamManageCoroutine());
    }

    /// <summary>
    /// Toggles the UI canvas and every object in hideObjs together.
    /// </summary>
    void hideObjActiveChange(bool which)
    {
        uiCanvas.enabled = which;

        foreach(GameObject obj in hideObjs)
        {
            obj.SetActive(which);
        }
    }

    /// <summary>
    /// Leaves exactly one corner object active; a value outside Around changes nothing.
    /// </summary>
    void ImageObjActiveChange(int num)
    {
        if(num == (int)Around.TopLeft)
        {
            topLeftImage_Obj.SetActive(true);
            topRightImage_Obj.SetActive(false);
            underRightImage_Obj.SetActive(false);
            underLeftImage_Obj.SetActive(false);
        }
        else if(num == (int)Around.TopRight)
        {
            topLeftImage_Obj.SetActive(false);
            topRightImage_Obj.SetActive(true);
            underRightImage_Obj.SetActive(false);
            underLeftImage_Obj.SetActive(false);
        }
        else if(num == (int)Around.UnderRight)
        {
            topLeftImage_Obj.SetActive(false);
            topRightImage_Obj.SetActive(false);
            underRightImage_Obj.SetActive(true);
            underLeftImage_Obj.SetActive(false);
        }
        else if(num == (int)Around.UnderLeft)
        {
            topLeftImage_Obj.SetActive(false);
            topRightImage_Obj.SetActive(false);
            underRightImage_Obj.SetActive(false);
            underLeftImage_Obj.SetActive(true);
        }
    }

    /// <summary>
    /// Shows or hides the Image child of all four corners at once.
    /// </summary>
    void eyeImageActiveChange(bool which)
    {
        topLeftEye_Image.enabled = which;
        topRightEye_Image.enabled = which;
        underRightEye_Image.enabled = which;
        underLeftEye_Image.enabled = which;
    }

    /// <summary>
    /// Tints the RawImage of all four corners with one colour.
    /// </summary>
    void ImageColorChange(Color _color)
    {
        topLeft_Image.color = _color;
        topRight_Image.color = _color;
        underLeft_Image.color = _color;
        underRight_Image.color = _color;
    }

    /// <summary>
    /// Maps elapsed time through a linear curve from hue 0 at time 0 to hue 1 at gradPlayTime; the
    /// do-while runs at least one frame.
    /// </summary>
    IEnumerator CreateRainbowGaradCoroutine(RawImage tImage)
    {
        AnimationCurve anim = new AnimationCurve(new Keyframe(0,0),new Keyframe(gradPlayTime,1.0f));
        float time = 0;

        do
        {
            time += Time.deltaTime;
            tImage.color = Color.HSVToRGB(anim.Evaluate(time),1.0f,1.0f);
            Debug.Log("color::" + tImage.color + "::" + anim.Evaluate(time));
            yield return new WaitForEndOfFrame();
        }while(time < gradPlayTime);
    }

    Color getHSVtoRGB(float h)
    {
        double r = 255, g = 255, b = 255, d = r;
        r *= getPercent(h + 240);
        g *= getPercent(h + 120);
        b *= getPercent(h);

        r += (d - r) * 0;
        g += (d - g) * 0;
        b += (d - b) * 0;

        return new Color((int)r, (int)g, (int)b);
    }

    /// <summary>
    /// Wraps the angle into 0 to 360 and returns a channel weight: 0 below 120, a ramp up to 1 by
    /// 180, 1 until 300, then a ramp down to 0. For example, 150 gives (150-120)/60 = 0.5.
    /// </summary>
    double getPercent(double d)
    {
        // C# remainder keeps the sign, so -30 becomes 360 + (-30) = 330 before the second wrap.
        d = d < 0 ? 360 + d % 360 : d;
        d = d % 360;

        if (d >= 0 && d < 120)
        {
            return 0;
        }
        if (d >= 120 && d < 180)
        {
            return (d - 120) / 60;
        }
        if (d >= 300 && d < 360)
        {
            return 1 - (d - 300) / 60;
        }
        return 1;
    }

    /// <summary>
    /// color1 is pure blue and color2 is pure red.
    /// </summary>
    Color color1 = new Color(0,0,1),color2 = new Color(1,0,0);

    void Init_CSVData()
    {
        logDataList = new List<string>();
    }

    /// <summary>
    /// Ten laps in order: swing mode with eyes on (plain, sound, sound plus swing), then eyes off
    /// with a plain lap and a rainbow lap. Expansion mode follows the same pattern, ending with a
    /// red lap. At 16 seconds a lap the sequence lasts about 160 seconds.
    /// </summary>
    IEnumerator ExamManageCoroutine()
    {
        intractionNum = (int)IntractionNum.swing;
        eyeImageActiveChange(true);
        VibeFlag = true;
        ImageColorChange(color1);

        yield return StartCoroutine(Step1_Manager());
        yield return StartCoroutine(Step2_Manager());
        yield return StartCoroutine(Step3_Manager());

        eyeImageActiveChange(false);
        VibeFlag = false;
        yield return StartCoroutine(Step1_Manager());

        rainbowFlag = true;
        yield return StartCoroutine(Step1_Manager());

        // Images keep the last rainbow colour until ImageColorChange below resets them to blue.
        rainbowFlag = false;
        
        intractionNum = (int)IntractionNum.expansion;
        eyeImageActiveChange(true);
        VibeFlag = true;
        ImageColorChange(color1);

        yield return StartCoroutine(Step1_Manager());
        yield return StartCoroutine(Step2_Manager());
        yield return StartCoroutine(Step3_Manager());

        eyeImageActiveChange(false);
        VibeFlag = false;
        yield return StartCoroutine(Step1_Manager());

        ImageColorChange(color2);
        yield return StartCoroutine(Step1_Manager());
    }

    /// <summary>
    /// Shows each corner in turn and waits for its move, so only one image is visible at any time.
    /// </summary>
    IEnumerator Step1_Manager()
    {
        ImageObjActiveChange((int)Around.TopLeft);
        yield return StartCoroutine(Step1_1());

        ImageObjActiveChange((int)Around.TopRight);
        yield return StartCoroutine(Step1_2());

        ImageObjActiveChange((int)Around.UnderRight);
        yield return StartCoroutine(Step1_3());

        ImageObjActiveChange((int)Around.UnderLeft);
        yield return StartCoroutine(Step1_4());
    }

    /// <summary>
    /// Moves top-left toward top-right's start, pulled back by imageSize.x so the image ends short
    /// of that corner.
    /// </summary>
    IEnumerator Step1_1()
    {
        yield return StartCoroutine(Step1_ImageMoveCoroutine(topLeftImage_Obj,topLeft_Image,topLeftDefault_Pos,new Vector3(topRightDefault_Pos.x - imageSize.x,topRightDefault_Pos.y,topRightDefault_Pos.z)));
    }

    IEnumerator Step1_2()
    {
        yield return StartCoroutine(Step1_ImageMoveCoroutine(topRightImage_Obj,topRight_Image,topRightDefault_Pos,new Vector3(underRightDefault_Pos.x,underRightDefault_Pos.y + imageSize.y,underRightDefault_Pos.z)));
    }

    IEnumerator Step1_3()
    {
        yield return StartCoroutine(Step1_ImageMoveCoroutine(underRightImage_Obj,underRight_Image,underRightDefault_Pos,new Vector3(underLeftDefault_Pos.x + imageSize.x,underLeftDefault_Pos.y,underLeftDefault_Pos.z)));
    }

    IEnumerator Step1_4()
    {
        yield return StartCoroutine(Step1_ImageMoveCoroutine(underLeftImage_Obj,underLeft_Image,underLeftDefault_Pos,new Vector3(topLeftDefault_Pos.x,topLeftDefault_Pos.y - imageSize.y,topLeftDefault_Pos.z)));
    }

    /// <summary>
    /// Interpolates each axis from defPos to tPos over imageMoveTime using separate curves.
    /// Positions are not restored afterwards; the object is hidden, and the next lap starts again
    /// at defPos because the curve's first key is defPos.
    /// </summary>
    IEnumerator Step1_ImageMoveCoroutine(GameObject tObj, RawImage tImage, Vector3 defPos, Vector3 tPos)
    {
        Debug.Log("tPos::" + tPos);

        AnimationCurve animX = new AnimationCurve(new Keyframe(0,defPos.x),new Keyframe(imageMoveTime,tPos.x));
        AnimationCurve animY = new AnimationCurve(new Keyframe(0,defPos.y),new Keyframe(imageMoveTime,tPos.y));
        AnimationCurve animZ = new AnimationCurve(new Keyframe(0,defPos.z),new Keyframe(imageMoveTime,tPos.z));

        float time = 0;
        while(true)
        {
            time += Time.deltaTime;

            tObj.transform.localPosition = new Vector3(animX.Evaluate(time),animY.Evaluate(time),animZ.Evaluate(time));

            yield return new WaitForEndOfFrame();
            // The check comes after the frame wait, so the last frame at or past imageMoveTime is
            // drawn before the loop ends.
            if(time >= imageMoveTime)
            {
                break;
            }
            if(rainbowFlag)
            {
                // Hue follows elapsed time modulo one second; at 2.3 seconds the hue is 0.3.
                float gradTime = time % gradPlayTime;
                tImage.color = Color.HSVToRGB(gradTime,1.0f,1.0f);  
            }
        }
    }
   
    IEnumerator Step2_Manager()
    {
        ImageObjActiveChange((int)Around.TopLeft);
        yield return StartCoroutine(Step2_1());

        ImageObjActiveChange((int)Around.TopRight);
        yield return StartCoroutine(Step2_2());

        ImageObjActiveChange((int)Around.UnderRight);
        yield return StartCoroutine(Step2_3());

        ImageObjActiveChange((int)Around.UnderLeft);
        yield return StartCoroutine(Step2_4());
    }

    IEnumerator Step2_1()   //TopLeft
    {
        yield return StartCoroutine(Step2_ImageMoveCoroutine(topLeftImage_Obj,topLeftDefault_Pos,new Vector3(topRightDefault_Pos.x - imageSize.x,topRightDefault_Pos.y,topRightDefault_Pos.z)));
    }
    
    IEnumerator Step2_2()   //TopRight
    {
        yield return StartCoroutine(Step2_ImageMoveCoroutine(topRightImage_Obj,topRightDefault_Pos,new Vector3(underRightDefault_Pos.x,underRightDefault_Pos.y + imageSize.y,underRightDefault_Pos.z)));
    }

    IEnumerator Step2_3()   //UnderRight
    {
        yield return StartCoroutine(Step2_ImageMoveCoroutine(underRightImage_Obj,underRightDefault_Pos,new Vector3(underLeftDefault_Pos.x + imageSize.x,underLeftDefault_Pos.y,underLeftDefault_Pos.z)));
    }

    IEnumerator Step2_4()   //UnderLeft
    {
        yield return StartCoroutine(Step2_ImageMoveCoroutine(underLeftImage_Obj,underLeftDefault_Pos,new Vector3(topLeftDefault_Pos.x,topLeftDefault_Pos.y - imageSize.y,topLeftDefault_Pos.z)));
    }

    /// <summary>
    /// Moves like Step1 but counts a separate timer and replays the clip each time it reaches
    /// sePlayTime.
    /// </summary>
    IEnumerator Step2_ImageMoveCoroutine(GameObject tObj, Vector3 defPos, Vector3 tPos)
    {
        AnimationCurve animX = new AnimationCurve(new Keyframe(0,defPos.x),new Keyframe(imageMoveTime,tPos.x));
        AnimationCurve animY = new AnimationCurve(new Keyframe(0,defPos.y),new Keyframe(imageMoveTime,tPos.y));
        AnimationCurve animZ = new AnimationCurve(new Keyframe(0,defPos.z),new Keyframe(imageMoveTime,tPos.z));

        float time = 0;
        float seTime = 0;
        while(true)
        {
            float deltaTime = Time.deltaTime;
            time += deltaTime;
            seTime += deltaTime;
            tObj.transform.localPosition = new Vector3(animX.Evaluate(time),animY.Evaluate(time),animZ.Evaluate(time));
            yield return new WaitForEndOfFrame();
            if(time >= imageMoveTime)
            {
                break;
            }

            // The timer is reset to zero rather than reduced, so any overshoot past 0.5 seconds is
            // dropped. A four-second move gives about seven plays.
            if(seTime >= sePlayTime)
            {
                examAudioSource.PlayOneShot(examAudioSource.clip);
                seTime = 0;
            }
        }
    }

    IEnumerator Step3_Manager()
    {
        ImageObjActiveChange((int)Around.TopLeft);
        yield return StartCoroutine(Step3_1());

        ImageObjActiveChange((int)Around.TopRight);
        yield return StartCoroutine(Step3_2());

        ImageObjActiveChange((int)Around.UnderRight);
        yield return StartCoroutine(Step3_3());

        ImageObjActiveChange((int)Around.UnderLeft);
        yield return StartCoroutine(Step3_4());
    }

    IEnumerator Step3_1()   //TopLeft
    {
        yield return StartCoroutine(Step3_ImageMoveCoroutine(topLeftImage_Obj,topLeftDefault_Pos,new Vector3(topRightDefault_Pos.x - imageSize.x,topRightDefault_Pos.y,topRightDefault_Pos.z),(int)MoveVector.width,intractionNum));
    }
    
    IEnumerator Step3_2()   //TopRight
    {
        yield return StartCoroutine(Step3_ImageMoveCoroutine(topRightImage_Obj,topRightDefault_Pos,new Vector3(underRightDefault_Pos.x,underRightDefault_Pos.y + imageSize.y,underRightDefault_Pos.z),(int)MoveVector.height,intractionNum));
    }

    IEnumerator Step3_3()   //UnderRight
    {
        yield return StartCoroutine(Step3_ImageMoveCoroutine(underRightImage_Obj,underRightDefault_Pos,new Vector3(underLeftDefault_Pos.x + imageSize.x,underLeftDefault_Pos.y,underLeftDefault_Pos.z),(int)MoveVector.width,intractionNum));
    }

    IEnumerator Step3_4()   //UnderLeft
    {
        yield return StartCoroutine(Step3_ImageMoveCoroutine(underLeftImage_Obj,underLeftDefault_Pos,new Vector3(topLeftDefault_Pos.x,topLeftDefault_Pos.y - imageSize.y,topLeftDefault_Pos.z),(int)MoveVector.height,intractionNum));
    }

    /// <summary>
    /// Adds a periodic wiggle on top of the straight move, plus the same repeating sound as Step2.
    /// </summary>
    IEnumerator Step3_ImageMoveCoroutine(GameObject tObj, Vector3 defPos, Vector3 tPos, int moveVec, int intracionNum)
    {
        AnimationCurve animX = new AnimationCurve(new Keyframe(0,defPos.x),new Keyframe(imageMoveTime,tPos.x));
        AnimationCurve animY = new AnimationCurve(new Keyframe(0,defPos.y),new Keyframe(imageMoveTime,tPos.y));
        AnimationCurve animZ = new AnimationCurve(new Keyframe(0,defPos.z),new Keyframe(imageMoveTime,tPos.z));

        float iTime;
        
        // The period is 0.25 seconds for swing and 0.5 seconds otherwise.
        if(intractionNum == (int)IntractionNum.swing)
        {
            iTime = swingMoveTime;
        }
        else{
            iTime = sePlayTime;
        }

        // One cycle runs 0, -1, 0, +1, 0 at quarter steps of iTime. With iTime 0.25, the curve
        // hits -1 at 0.0625 and +1 at 0.1875 seconds.
        AnimationCurve animI = new AnimationCurve(new Keyframe(0,0),
                                                  new Keyframe(iTime/4,-1),
                                                  new Keyframe(iTime/2,0),
                                                  new Keyframe(iTime*3/4,1),
                                                  new Keyframe(iTime,0));
       
        float time = 0;
        float seTime = 0;
        float intTime = 0;
        while(true)
        {
            float deltaTime = Time.deltaTime;
            time += deltaTime;
            seTime += deltaTime;
            intTime += deltaTime;

            // The wiggle goes across the direction of travel: vertical on horizontal edges and
            // horizontal on vertical edges.
            if(moveVec == (int)MoveVector.width)
            {
                if(intracionNum == (int)IntractionNum.swing)
                {
                    // Adds up to plus or minus 10 units of y to the horizontal move.
                    tObj.transform.localPosition = new Vector3(animX.Evaluate(time),animY.Evaluate(time) + (int)IntractionPow.swing*animI.Evaluate(intTime),animZ.Evaluate(time));
                }
                else if(intracionNum == (int)IntractionNum.expansion)
                {
                    tObj.transform.localPosition = new Vector3(animX.Evaluate(time),animY.Evaluate(time),animZ.Evaluate(time));
                    // Scale swings between 0.5 and 1.5 on x and y, since expansionPlayTime is 0.5
                    // and animI spans -1 to 1; z stays 1. Scale is reset when the move ends.
                    tObj.transform.localScale = new Vector3(1 + expansionPlayTime*animI.Evaluate(intTime),1 + expansionPlayTime*animI.Evaluate(intTime),1);
                }                                       
            }
            else if(moveVec == (int)MoveVector.height)
            {
                if(intracionNum == (int)IntractionNum.swing)
                {
                    // Adds up to plus or minus 10 units of x to the vertical move.
                    tObj.transform.localPosition = new Vector3(animX.Evaluate(time) + (int)IntractionPow.swing*animI.Evaluate(intTime),animY.Evaluate(time),animZ.Evaluate(time));
                }
                else if(intracionNum == (int)IntractionNum.expansion)
                {
                    tObj.transform.localPosition = new Vector3(animX.Evaluate(time),animY.Evaluate(time),animZ.Evaluate(time));
                    tObj.transform.localScale = new Vector3(1 + expansionPlayTime*animI.Evaluate(intTime),1 + expansionPlayTime*animI.Evaluate(intTime),1);
                }
            }
            yield return new WaitForEndOfFrame();
            if(time >= imageMoveTime)
            {
                // Restores unit scale so an expansion wiggle does not leave the image enlarged or
                // shrunk for later laps.
                tObj.transform.localScale = Vector3.one;
                break;
            }

            if(seTime >= sePlayTime)
            {
                examAudioSource.PlayOneShot(examAudioSource.clip);
                seTime = 0;
            }

            // Restarts the wiggle cycle once a full period has passed, again dropping any
            // overshoot.
            if(intTime >= iTime)
            {
                intTime = 0;
            }
        }
    }
}
