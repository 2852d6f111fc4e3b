/*
 * Provides cheap lookups for the scene: a noise sample blended from a serialized width-by-height
 * grid, and sine and cosine read from 200-entry tables that are filled from the editor context
 * menu. Awake stores the component in a static field so other code reaches it through get. The
 * grid and the tables must be filled before Perlin, fSin or fCos are called.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
class FastFunctions : MonoBehaviour
{
    [SerializeField]
    private int perlineHeighGenerate = 16;
         
    [HideInInspector]
    [SerializeField]
    internal float[] noisearray;

    [SerializeField]
    private int width;
    [SerializeField]
    private int height;

    public float[] sin;
    public float[] cos;


    private static FastFunctions _get;

    internal static FastFunctions get
    {
        get
        {
            return _get;
        }
    }

    private void Awake()
    {
        _get = this;
    }

    /// <summary>
    /// Wraps x and y into [0,1), scales them onto the grid and blends the four surrounding cells,
    /// first along y and then along x. With width 16, x = 0.5 scales to 7.5, so columns 7 and 8 are
    /// mixed half and half.
    /// </summary>
    public float Perlin(float x, float y)
    {
        // Adding 1 minus the truncated part makes a negative value positive with the same
        // fraction: -1.25 becomes 0.75.
        if(x < 0)
        { 
            x += 1 - (int)x;
        }
        if(y < 0)
        {
            y += 1 - (int)y;
        }
        x %= 1;
        y %= 1;

        //получаем ячеёку двухмерного массива
        int x_int = (int)(x * (width - 1));
        // The clamp keeps x_int1 inside the row, so the grid needs a width and a height of at
        // least 2.
        if (x_int > width - 2) x_int = width - 2;
        int x_int1 = x_int + 1;
        //получаем х[0;1] внутри двух точек
        float tx = (x * (width - 1) - x_int);


        int y_int = (int)(y * (height - 1));
        if (y_int > height - 2) y_int = height - 2;
        int y_int1 = y_int + 1;
        float ty = (y * (height - 1) - y_int);

        //ищем левый и правый перпендикуляр по y
        float g1 = (noisearray[x_int + y_int1 * width] - noisearray[x_int + y_int * width]) * ty + noisearray[x_int + y_int * width];
        float g2 = (noisearray[x_int1 + y_int1 * width] - noisearray[x_int1 + y_int * width]) * ty + noisearray[x_int1 + y_int * width];
        //прпоорциональное соотноошение меду y точками
        return (g2 - g1) * tx + g1;
    }

    [ContextMenu("calc sin")]
    void calcSin()
    {
        sin = new float[200];
        for (int i = 0; i < 200; i++)
        {
            // Entry i holds sin(i/100 pi), so the table covers one turn from 0 up to just under 2
            // pi.
            sin[i] = (float)System.Math.Sin((i / 100.0f) * Mathf.PI);
        }
    }

    [ContextMenu("calc cos")]
    void calcCos()
    {
        cos = new float[200];
        for (int i = 0; i < 200; i++)
        {
            cos[i] = (float)System.Math.Cos((i / 100.0f) * Mathf.PI);
        }
    }

    /// <summary>
    /// Maps degrees onto the 200 table steps and interpolates between neighbouring entries. For
    /// example, 90 degrees gives step 50, the entry for half pi.
    /// </summary>
    internal virtual float fSin(float degress)
    {
        while (degress < 0)
            degress += 360;

        float prefloat = (degress % 360) / 360f * 200;

        int index = Math.Min(sin.Length - 1, (int)prefloat);
        int index1 = Math.Min(sin.Length - 1, index + 1);

        return (sin[index1] - sin[index]) * (prefloat - index) + sin[index];
    }
    internal virtual float fCos(float degress)
    {
        while (degress < 0)
            degress += 360;

        float prefloat = (degress % 360) / 360f * 200;

        int index = Math.Min(cos.Length - 1, (int)prefloat);
        int index1 = Math.Min(cos.Length - 1, index + 1);

        return (cos[index1] - cos[index]) * (prefloat - index) + cos[index];
    }
}
