using System.IO;
using UnityEngine;

namespace HeatMap
{
    /// <summary>
    /// Colour of a heat value from 0 (cold, blue) through cyan, green and yellow to 1 (hot, red).
    /// </summary>
    public static class ColorScale
    {
        public static Color Of(float t)
        {
            t = Mathf.Clamp01(t) * 4;
            if (t < 1) return new Color(0, t, 1);
            if (t < 2) return new Color(0, 1, 2 - t);
            if (t < 3) return new Color(t - 2, 1, 0);
            return new Color(1, 4 - t, 0);
        }
    }
}

namespace HeatMap_Calc
{
    /// <summary>
    /// Turns gaze samples (screen pixels, origin bottom left) into screen-sized PNG pictures under
    /// Application.dataPath/../YOUR_RECORD: the heat map (name_HM.png), the gaze path as lines
    /// (name_Line.png) and the samples as dots (name_Plot.png).
    /// </summary>
    public class Calc_Class
    {
        private static readonly Color lineColor = new Color(1f, 0f, 0f, 1f);
        private static readonly Color plotColor = new Color(0f, 0f, 1f, 1f);

        /// <summary>
        /// pos holds count samples as [i, 0] = x and [i, 1] = y; resolution is the screen width and
        /// height. The heat map counts the samples in square cells of cellSize pixels, so a cell's
        /// colour grows with the time the gaze spent in it. Each flag writes its own picture.
        /// </summary>
        public void Calc(int[,] pos, int[] resolution, int count, int cellSize, bool heatMap, bool line, bool plot, string name, string suffix)
        {
            int width = resolution[0];
            int height = resolution[1];
            string dir = Application.dataPath + "/../YOUR_RECORD";
            Directory.CreateDirectory(dir);

            var pix = new Color[width * height];
            string kind;
            if (heatMap)
            {
                kind = "_HM";
                DrawHeatMap(pix, pos, count, width, height, cellSize);
            }
            else if (line)
            {
                kind = "_Line";
                for (int i = 1; i < count; i++)
                {
                    DrawLine(pix, width, height, pos[i - 1, 0], pos[i - 1, 1], pos[i, 0], pos[i, 1]);
                }
            }
            else if (plot)
            {
                kind = "_Plot";
                for (int i = 0; i < count; i++)
                {
                    Dot(pix, width, height, pos[i, 0], pos[i, 1], 2, plotColor);
                }
            }
            else
            {
                return;
            }

            var tex = new Texture2D(width, height, TextureFormat.ARGB32, false);
            tex.SetPixels(pix);
            tex.Apply();
            File.WriteAllBytes(dir + "/" + name + suffix + kind + ".png", tex.EncodeToPNG());
        }

        private static void DrawHeatMap(Color[] pix, int[,] pos, int count, int width, int height, int cellSize)
        {
            int cols = (width + cellSize - 1) / cellSize;
            int rows = (height + cellSize - 1) / cellSize;
            var cells = new int[cols, rows];
            int max = 0;
            for (int i = 0; i < count; i++)
            {
                int x = pos[i, 0], y = pos[i, 1];
                if (x < 0 || y < 0 || x >= width || y >= height)
                {
                    continue;
                }
                int n = ++cells[x / cellSize, y / cellSize];
                if (n > max)
                {
                    max = n;
                }
            }
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int n = cells[x / cellSize, y / cellSize];
                    if (n > 0)
                    {
                        Color c = HeatMap.ColorScale.Of((float)n / max);
                        c.a = 0.6f;
                        pix[y * width + x] = c;
                    }
                }
            }
        }

        /// <summary>
        /// Bresenham's line, drawn 3 pixels wide.
        /// </summary>
        private static void DrawLine(Color[] pix, int width, int height, int x0, int y0, int x1, int y1)
        {
            int dx = System.Math.Abs(x1 - x0), dy = -System.Math.Abs(y1 - y0);
            int sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1;
            int err = dx + dy;
            while (true)
            {
                Dot(pix, width, height, x0, y0, 1, lineColor);
                if (x0 == x1 && y0 == y1)
                {
                    break;
                }
                int e2 = 2 * err;
                if (e2 >= dy)
                {
                    err += dy;
                    x0 += sx;
                }
                if (e2 <= dx)
                {
                    err += dx;
                    y0 += sy;
                }
            }
        }

        private static void Dot(Color[] pix, int width, int height, int cx, int cy, int r, Color color)
        {
            for (int y = cy - r; y <= cy + r; y++)
            {
                for (int x = cx - r; x <= cx + r; x++)
                {
                    if (x >= 0 && y >= 0 && x < width && y < height)
                    {
                        pix[y * width + x] = color;
                    }
                }
            }
        }
    }
}
