/*
 * Produces a striped grading card for a given visual acuity in two ways: by sending text commands
 * to an external helper process started in Awake, and by drawing the stripes into a Texture2D
 * itself. SightToCardStripesCalc turns an acuity into a stripe width stored in the shared static
 * graidingCard_cpmm, and every card builder reads that field afterwards, so it must be set first.
 * The helper's standard output is watched through an event, and lines tagged "Matrix" are passed
 * on to the CustomServer. Pixel sizes come from the DPI read in Awake, so Awake must run before
 * any drawing or command method.
 */
using static System.Console;

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class GraidingCardCreater : MonoBehaviour
{
    /// <summary>
    /// '#' closes a message block and '@' splits fields inside it; the same characters appear in
    /// the messages forwarded to _CS.
    /// </summary>
    const char blockSepChar = '#';
    const char wordSepChar = '@';


    const float graidingCard_R_mm = 90;//グレイディングカード上に描かれた円のミリメートル単位での直径の1/2
    const float graidingCard_R_inchi = 3.5433f; //グレイディングカード上に描かれた円のインチ単位での直径の1/2
    const double display_inchi = 23.6220472440945;
    /// <summary>
    /// Side length, in RectTransform units, given to the RawImage showing the card, and the upper
    /// clamp for white stripe bounds in CreateCard.
    /// </summary>
    const float grading_value = 290;
    const float gradingCard_Distance_cm = 50;//グレイディングカードと眼球間の距離


    /// <summary>
    /// Acuity used when Space is pressed in Update; other classes can set it, but only this class
    /// reads it.
    /// </summary>
    public float selectedSight
    {
        private get;
        set;
    }

    [SerializeField]
    private RawImage ri;

    /// <summary>
    /// Read once in Awake; Screen.dpi can be 0 on some platforms, and then the Windows default of
    /// 96 is taken.
    /// </summary>
    private float screen_dpi;//スクリーンの解像度

    List<double[]> datalist;

    /// <summary>
    /// Stripe width in millimeters, since it is divided by 25.4 to get inches before conversion to
    /// pixels; static, so it is shared by all instances and overwritten by each create call.
    /// </summary>
    static float graidingCard_cpmm = 8;//グレイディングカードの横縞の感覚



    /// <summary>
    /// Stripe color for CreateCard_NewStyle3; until PixColor_User_Change is called it is the
    /// default Color with all components zero, which is transparent black.
    /// </summary>
    public static Color pix_color_user;//黒点以外の色

    private static Color pix_color_1 = new Color(1, 1, 1, 1); //白色
    private static Color pix_color_2 = new Color(0, 0, 0, 1); //黒色

    public void PixColor_User_Change(Color color)
    {
        pix_color_user = color;
    }

    [SerializeField]
    CustomServer _CS;

    /// <summary>
    /// Static, so all instances share one helper handle; each Awake starts a new helper and
    /// replaces the reference.
    /// </summary>
    static Process cmdprocess;

    void Awake()
    {
        // One row for the display the card is drawn on: [0] is its diagonal in inches.
        datalist = new List<double[]> { new double[] { display_inchi } };
        screen_dpi = Screen.dpi > 0 ? Screen.dpi : 96;
        Debug.Log("ScreenDPI:" + screen_dpi.ToString());

        // The helper runs hidden with stdin and stdout redirected, so commands are written as
        // lines to StandardInput and replies arrive through OutputHandler; BeginOutputReadLine
        // must follow Start for output events to be raised.
        cmdprocess = new Process();
        cmdprocess.StartInfo.FileName = Application.dataPath + "\\..\\GraidingCard_Wpf\\GraidingCard_Wpf.exe";
        cmdprocess.StartInfo.Arguments = "";
        cmdprocess.EnableRaisingEvents = true;

        cmdprocess.StartInfo.UseShellExecute = false;
        cmdprocess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        cmdprocess.StartInfo.RedirectStandardOutput = true;
        cmdprocess.StartInfo.RedirectStandardInput = true;

        cmdprocess.OutputDataReceived += OutputHandler;

        cmdprocess.Start();
        cmdprocess.BeginOutputReadLine();
    }

    public void CreateGradingCard_Process(float sight)
    {
        // The width is stored before it is sent, so a later local CreateCard_NewStyle3 draws the
        // same width; sight 1.0 sends a value of roughly 0.146.
        graidingCard_cpmm = SightToCardStripesCalc(sight);

        cmdprocess.StandardInput.WriteLine("Create:" + graidingCard_cpmm);
        Debug.Log($"process::{graidingCard_cpmm}");

        // Each create also switches the card on, so creating always shows it.
        EnableGradingCard_Process(true);
    }
    public void EnableGradingCard_Process(bool enable)
    {
        cmdprocess.StandardInput.WriteLine("Enable:" + enable);
        Debug.Log($"process::{enable}");
    }
    public void MoveGradingCard_Process(string data)
    {
        // Only the second '@' field is passed on: "X@12" becomes "Move:12"; input without an '@'
        // throws IndexOutOfRangeException.
        var data_array = data.Split(wordSepChar);
        cmdprocess.StandardInput.WriteLine($"Move:{data_array[1]}");
        Debug.Log($"process::{data}");
    }

    /// <summary>
    /// Raised for each line the helper writes, on a thread other than Unity's main thread. Null or
    /// empty lines, including the null that marks the end of output, are skipped. A "Matrix@..."
    /// line is forwarded trimmed, with '#' appended to close the block.
    /// </summary>
    void OutputHandler(object sender, DataReceivedEventArgs args)
    {
        if (!string.IsNullOrEmpty(args.Data))
        {
            string data = args.Data.Trim();
            UnityEngine.Debug.Log("Proc::" + data);

            if (data.Split(wordSepChar)[0] == "Matrix")
            {
                _CS.CustomSendMessageToClient_Method(data + blockSepChar);
            }
        }
    }

    private void OnApplicationQuit()
    {
        // Kill is only attempted while the helper is still running; the handle is then disposed
        // and the static cleared.
        if (!cmdprocess.HasExited)
            cmdprocess.Kill();//process終了
        cmdprocess.Dispose();
        cmdprocess = null;
    }

    private void Update()
    {
        // Space rebuilds the helper's card from selectedSight; if it was never set it is 0, which
        // makes the computed width infinite.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            CreateGradingCard_Process(selectedSight);
        }
    }

    public void CreateGradingCard(RawImage ri, float sight)
    {
        graidingCard_cpmm = SightToCardStripesCalc(sight);

        // datalist's display row, filled in Awake, scales the card.
        float pow = (float)(datalist[0][0] / display_inchi);

        float x = grading_value;//判定カードの大きさ
        x *= pow;

        x = grading_value;

        float y = x;

        Debug.Log($"pow:{pow} x:{x}");
        // Whatever the texture's pixel size, the RawImage shows it as a grading_value square, so
        // the texture is scaled to fit.
        ri.rectTransform.sizeDelta = new Vector2(x, y);
        ri.texture = CreateCard_NewStyle3();
    }

    /// <summary>
    /// Same width update as the RawImage overload, but only returns the texture; sizing its display
    /// and destroying it are left to the caller.
    /// </summary>
    public Texture2D CreateGradingCard(float sight)
    {
        graidingCard_cpmm = SightToCardStripesCalc(sight);

        float pow = (float)(datalist[0][0] / display_inchi);

        float x = grading_value;//判定カードの大きさ
        x *= pow;

        x = grading_value;
        Debug.Log($"pow:{pow} x:{x}");
        return CreateCard_NewStyle3();
    }

    public Vector2 GradingCard_sizeDelta()
    {
        float pow = (float)(datalist[0][0] / display_inchi);

        float x = grading_value;//判定カードの大きさ
        x *= pow;

        x = grading_value;

        float y = x;

        Debug.Log($"pow:{pow} x:{x}");
        // Gives the same grading_value square that the RawImage overload applies, for callers that
        // place the texture themselves.
        return new Vector2(x, y);
    }

    /// <summary>
    /// Draws a white square pw pixels wide with vertical stripes of pix_color_user, each length_p
    /// pixels wide with equal gaps, the first one centered. At 96 DPI, pw = (int)(3.5433 × 96) =
    /// 340, and the default width of 8 gives length_p = 8 / 25.4 × 96 ≈ 30.24.
    /// </summary>
    Texture2D CreateCard_NewStyle3()
    {
        int zoom = 1;

        int pw = pixelCalc(graidingCard_R_inchi) * zoom;
        // This texture only supplies a pixel buffer of the right length; it is destroyed once the
        // output texture is built.
        Texture2D card = new Texture2D(pw, pw);

        card.filterMode = FilterMode.Point;

        float half_x = pw / 2f;
        float half_y = pw / 2f;

        Color[] pix = card.GetPixels();//テクスチャ配列
        Color[] pix_g = new Color[pix.Length];
        pix.CopyTo(pix_g, 0);//ピクセル配列copy

        float length_p = pixelCalc_F(graidingCard_cpmm / 25.4f) * zoom;

        #region Make_Card

        Debug.Log($"length_p:{length_p}");
        Debug.Log($"buffer:{pix_g.Length}");

        //白色描画
        for (float x = half_x - (pw / 2); x < half_x + (pw / 2); x++)
        {
            for (float y = half_y - (pw / 2); y < half_y + (pw / 2); y++)
            {
                // Pixels are indexed row by row from the bottom as x + pw * y, the order GetPixels
                // and SetPixels use.
                pix_g.SetValue(pix_color_1, (int)x + pw * (int)y);
            }
        }

        // With the numbers above, x_s_min = 170 − 15.12 = 154.88, so the center stripe covers
        // columns 154 to 184.
        float x_s_min = half_x - (length_p / 2);
        //黒点描画
        for (float x = x_s_min; x < x_s_min + length_p; x++)
        {
            for (float y = half_y - (pw / 2); y < half_y + (pw / 2); y++)
            {
                pix_g.SetValue(pix_color_user, (int)x + pw * (int)y);
            }
        }

        //縦線をひく

        for (int i = 0; ; i++)
        {
            // Left of center a stripe starts every 2 × length_p, truncated to a whole number:
            // 30.24 gives a step of 60, so the first starts at 94.88. Once a start falls below 0,
            // the part of that stripe inside the texture is filled and the loop ends.
            float x_s = x_s_min - (int)(length_p * ((2 * i) + 2));
            float x_e = x_s + length_p;

            if (x_s < 0)
            {
                float x_ess = 0, x_ees = x_s;

                x_ees += length_p;

                if (x_ees < 0)
                {
                    x_ees = 0;
                }

                for (float x = x_ess; x < x_ees; x++)
                {
                    for (float y = half_y - (pw / 2); y < half_y + (pw / 2); y++)
                    {
                        pix_g.SetValue(pix_color_user, (int)x + pw * (int)y);
                    }
                }

                break;
            }

            for (float x = x_s; x < x_e; x++)
            {
                for (float y = half_y - (pw / 2); y < half_y + (pw / 2); y++)
                {
                    pix_g.SetValue(pix_color_user, (int)x + pw * (int)y);
                }
            }
        }

        for (int i = 0; ; i++)
        {
            // Right of center the first stripe ends at 154.88 + 3 × 30.24 = 245.6 and starts at
            // 215.36; this side steps by the untruncated 2 × length_p. When an end passes pw, the
            // stripe is clipped to pw and the loop stops.
            float x_ss = x_s_min + length_p * (2 * i + 3);
            float x_ee = x_ss - length_p;

            if (x_ss > pw)
            {
                float x_s = pw, x_e = x_ss;

                x_e -= length_p;

                if (x_e > pw)
                {
                    x_e = pw;
                }

                for (float x = x_e; x < x_s; x++)
                {
                    for (float y = half_y - (pw / 2); y < half_y + (pw / 2); y++)
                    {
                        pix_g.SetValue(pix_color_user, (int)x + pw * (int)y);
                    }
                }

                break;
            }

            for (float x = x_ee; x < x_ss; x++)
            {
                for (float y = half_y - (pw / 2); y < half_y + (pw / 2); y++)
                {
                    pix_g.SetValue(pix_color_user, (int)x + pw * (int)y);
                }
            }
        }

        // ARGB32 without mipmaps, plus point filtering, keeps each stripe edge sharp when the
        // texture is scaled.
        Texture2D output_tex = new Texture2D(card.width, card.height, TextureFormat.ARGB32, false);
        output_tex.filterMode = FilterMode.Point;
        output_tex.SetPixels(pix_g);
        output_tex.Apply();
        Destroy(card);

        #endregion Make_Card

        return output_tex;
    }

    /// <summary>
    /// Earlier builder: places black stripes by counting how many stripe widths fit in the 90 mm
    /// radius, working in whole pixels.
    /// </summary>
    Texture2D CreateCard()
    {
        int pw = pixelCalc(graidingCard_R_inchi);
        Texture2D card = new Texture2D(pw, pw);

        card.filterMode = FilterMode.Point;

        int half_x = pw / 2;
        int half_y = pw / 2;

        Color[] pix = card.GetPixels();//テクスチャ配列
        Color[] pix_g = new Color[pix.Length];
        pix.CopyTo(pix_g, 0);//ピクセル配列copy

        // With the default 8, 90 / 8 = 11.25 truncates to 11, already odd; half_a = 11 / 2 = 5,
        // also odd, so five black stripes are made.
        int cicle_len = (int)(graidingCard_R_mm / graidingCard_cpmm);//円の中心から縁までのグレイディングカード上の距離
        if (cicle_len % 2 == 0)//偶数ならば1足して奇数にする
        {
            cicle_len++;
        }
        var stripeRemainder = graidingCard_R_mm % graidingCard_cpmm;//縞に満たない部分を計算

        UnityEngine.Debug.Log("cicle_a(int):" + cicle_len + "(float):" + graidingCard_R_mm / graidingCard_cpmm);//縞に満たない部分を表示


        int half_a = cicle_len / 2;
        if (half_a % 2 == 0)
        {
            half_a += 1;
        }

        UnityEngine.Debug.Log("half_a:" + half_a);

        Vector2[] black_posx = null, white_posx = null;

        // Stripe width in whole pixels: (int)(8 / 25.4 × 96) = 30 at 96 DPI.
        int hpw = pixelCalc(graidingCard_cpmm / 25.4f);//・・・縞の幅

        if (cicle_len % 2 != 0)
        {
            black_posx = new Vector2[half_a];
            white_posx = new Vector2[half_a + 1];

            int rate = 1;

            for (int i = 0; i < black_posx.Length; i++)
            {
                // Offsets alternate sides: i = 0 is the center stripe 155–185, i = 1 moves 60 left
                // to 95–125, i = 2 moves 60 right to 215–245, i = 3 reaches 35–65; Mathf.Pow(-1,
                // i) is ±1.
                int tmp = i + 1;

                rate = (int)Mathf.Pow(-1, i);

                float x = half_x - (hpw / 2) + (hpw * ((2 * (tmp / 2) * rate)));
                float xe = half_x - (hpw / 2) + (hpw) + (hpw * ((2 * (tmp / 2) * rate)));

                if (x < 0.0f)
                {
                    x = 0;
                }

                black_posx[i] = new Vector2(x, xe);
            }

            for (int i = 0; i < white_posx.Length; i++)
            {
                int tmp = i + 1;
                int tmp2 = tmp + 1;

                rate = (int)Mathf.Pow(-1, tmp);

                float xs = half_x + (hpw / 2 * (rate)) + (hpw * (((2 * (tmp2 / 2)) - 1) * (rate)));
                float xe = half_x + (hpw / 2 * (rate)) + (hpw * (((2 * (tmp2 / 2)) - 2) * (rate)));
                if (xs < xe)
                {
                    if (xs < 0)
                    {
                        xs = 0;
                    }
                    if (xe > grading_value)
                    {
                        xe = grading_value;
                    }

                    white_posx[i] = new Vector2(xs, xe);
                }
                else
                {
                    if (xe < 0)
                    {
                        xe = 0;
                    }
                    if (xs > grading_value)
                    {
                        xs = grading_value;
                    }

                    white_posx[i] = new Vector2(xe, xs);
                }
            }
        }
        else
        {
            black_posx = new Vector2[half_a];
            white_posx = new Vector2[half_a];
        }
        UnityEngine.Debug.Log("black:" + black_posx.Length + " white:" + white_posx.Length);

        foreach (var item in black_posx)
        {
            UnityEngine.Debug.Log("black:" + item);
        }

        //白色描画
        for (int x = half_x - (pw / 2); x < half_x + (pw / 2); x++)
        {
            for (int y = half_y - (pw / 2); y < half_y + (pw / 2); y++)
            {
                pix_g.SetValue(pix_color_1, x + pw * y);
            }
        }

        //黒点描画
        foreach (var item in black_posx)
        {
            for (int x = (int)item.x; x < item.y; x++)
            {
                for (int y = half_y - (pw / 2); y < half_y + (pw / 2); y++)
                {
                    pix_g.SetValue(pix_color_2, x + pw * y);
                }
            }
        }

        Texture2D output_tex = new Texture2D(card.width, card.height, TextureFormat.ARGB32, false);
        output_tex.filterMode = FilterMode.Point;
        output_tex.SetPixels(pix_g);
        output_tex.Apply();
        Destroy(card);
        return output_tex;
    }

    /// <summary>
    /// Inches to pixels at screen_dpi, keeping the fraction so stripe edges can fall between
    /// pixels; pixelCalc and inchiCalc truncate instead.
    /// </summary>
    float pixelCalc_F(float inchi)
    {
        float value = inchi * screen_dpi;
        UnityEngine.Debug.Log("Value:" + value);

        return value;
    }

    int pixelCalc(float inchi)
    {
        int value = (int)(inchi * screen_dpi);
        UnityEngine.Debug.Log("Value:" + value);

        return value;
    }

    int inchiCalc(float inchi)
    {
        int value = (int)(inchi * screen_dpi);
        UnityEngine.Debug.Log("Value:" + value);

        return value;
    }

    /// <summary>
    /// Wraps the CreateCard texture in a sprite covering all pw × pw pixels; pw is computed the
    /// same way, so the rectangle matches the texture.
    /// </summary>
    Sprite CreateCard(Vector2 pivot)
    {
        int pw = pixelCalc(graidingCard_R_inchi);
        return Sprite.Create(CreateCard(), new Rect(0.0f, 0.0f, pw, pw), pivot);
    }

    /// <summary>
    /// Acuity to stripe width: sight 1.0 gives a visual angle of 30, a cycle of 50 / (30 × 57.2) ×
    /// 10 ≈ 0.291 and a stripe of ≈ 0.146; halving the sight doubles the width, and sight 0 makes
    /// it infinite.
    /// </summary>
    float SightToCardStripesCalc(float sight)
    {
        float logMAR = 1 / sight;//視力をLogMARチャートの基準にて計算
        float visual_angle = (60 / (logMAR * 2));
        float card_sycle = gradingCard_Distance_cm / (visual_angle * 57.2f) * 10;
        UnityEngine.Debug.Log("card_sprite_sycle (float):" + card_sycle + " (int):" + ((int)card_sycle));

        float card_sprite = card_sycle / 2;
        UnityEngine.Debug.Log("card_sprite (float):" + card_sprite + " (int):" + ((int)card_sprite));
        return card_sprite;
    }

    /// <summary>
    /// Inverse of SightToCardStripesCalc: a stripe of ≈ 0.146 gives back a cycle of ≈ 0.291, a
    /// visual angle of 30 and sight 1.0.
    /// </summary>
    float CardStripesToSightCalc(float card_sprite)
    {
        float card_sycle = card_sprite * 2;//カードの黒線を線対称にするためカードの半心線を加える

        //card_sprite:縞1本の幅
        float visual_angle = (float)((gradingCard_Distance_cm / (57.2 * card_sycle / 10.0)));

        float LogMAR = 60 / (visual_angle * 2);

        float Sight = 1 / LogMAR;
        UnityEngine.Debug.Log("card_sprite:" + card_sprite + " sight:" + Sight);
        return Sight;
    }
}
