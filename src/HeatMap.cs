using UnityEngine;

//Minimal Inefficient Version
[System.Serializable]
public class HeatMapLayer
{
    public string Name;
    public Texture2D Tex;
    public float Value;
};

public class HeatMap : MonoBehaviour
{
    public HeatMapLayer[] Points;
    public float Ambient;

    public bool FixedRange = false;
    public bool AverageAmbient = false;
    public float Minimum;
    public float Maximum;
    public float ViewMinimum;
    public float ViewMaximum;
    Mesh Msh;
    class UVSet
    {
        public int Vertex;
        public float[] Layers;

        /// <summary>
        /// Makes the weights sum to 1. A total below 1 is topped up by adding the shortfall to the
        /// final (ambient) weight; a total above 1 is scaled down by the multiplier below.
        /// </summary>
        public void Normalise()
        {
            float Total = 0;
            for (int I=0;I<Layers.Length;I++)
                Total += Layers[I];
            if (Total < 1.0f)
            {
                Layers[Layers.Length - 1] += 1.0f - Total;
                Total = 1.0f;
            }
            if (Total!=0)
            {
                float Mul = 1.0f / Total;
                for (int I = 0; I < Layers.Length; I++)
                    Layers[I] *= Mul;
            }
        }
    };

    public bool OnlyUpdateWhenRequired = false;
    bool Changed = true;
    public string Format = "{0} Deg C";

    public void HasChanged()
    {
        Changed = true;
    }
    public string MinimumAsString()
    {
        return string.Format(Format, string.Format("{0:0}", Minimum));
    }
    public string MaximumAsString()
    {
        return string.Format(Format, string.Format("{0:0}", Maximum));
    }

    Vector2[] BackupValues;

    void OnEnable()
    {
    }
    void OnDisable()
    {
        // Puts back the uv2 values saved in Start, so the mesh shows its own data once the heat
        // map is disabled.
        Msh.uv2 = BackupValues;
    }

    HeatMap.UVSet[] Vertexes;

void Start()
    {
        MeshFilter MF = GetComponent<MeshFilter>();
        Msh = MF.mesh;
        Vertexes = new UVSet[Msh.vertexCount];
        BackupValues = new Vector2[Msh.vertexCount];

        for (int I = 0; I < Msh.vertexCount; I++)
        {
            HeatMap.UVSet U = new HeatMap.UVSet();
            // There is one weight per layer plus a final slot that holds the ambient share.
            U.Layers = new float[Points.Length + 1];
            U.Vertex = I;
            Vertexes[I] = U;

            //Backup
            if (Msh.uv2 != null && Msh.uv2.Length > 0)
            BackupValues[I] = Msh.uv2[I];
        }

        int J = -1;
        foreach (HeatMapLayer L in Points)
        {
            J++;
            float W = L.Tex.width;
            float H = L.Tex.height;
            for (int I = 0; I < Msh.vertexCount; I++)
            {
                // Samples the red channel of the layer mask at the vertex's main UV. The texture
                // must be readable, and a UV of exactly 1 lands on the wrap edge.
                Color C = L.Tex.GetPixel((int)(W * Msh.uv[I].x), (int)(H * Msh.uv[I].y));
                Vertexes[I].Layers[J] = C.r;
            }
        }

        for (int I=0;I<Msh.vertexCount;I++)
        {
            //Remainder For Ambient, Normalise To Ensure That Total=1.0
            float Act = 0;
            for (int N = 0; N < Points.Length; N++)
            {
                Act += Vertexes[I].Layers[N];
            }
            // The ambient slot takes whatever weight the layers leave over; for example layer
            // weights 0.3 and 0.5 give an ambient weight of 0.2.
            if (Act < 1.0f)
            {
                Vertexes[I].Layers[Points.Length] = 1.0f - Act;
            }

            Vertexes[I].Normalise();
        }
    }

    // Update is called once per frame
    void Update ()
    {
        if (OnlyUpdateWhenRequired && !Changed)
        {
            return;
        }
        Changed = false;

        MeshFilter MF = GetComponent<MeshFilter>();
        Msh = MF.mesh;

        //MaxMin
        float All = 0;
        // These sentinels assume values lie between -500 and 9999; values outside that range leave
        // the bounds unchanged.
        Maximum = -500;
        Minimum = 9999;

        for (int N = 0; N < Points.Length; N++)
        {
            if (Points[N].Value < Minimum)
                Minimum = Points[N].Value;
            if (Points[N].Value > Maximum)
                Maximum = Points[N].Value;
            All += Points[N].Value;
        }

        if (AverageAmbient)
            Ambient = All / Points.Length;
        if (Ambient < Minimum)
            Minimum = Ambient;
        if (Ambient > Maximum)
            Maximum = Ambient;
        // ViewMaximum holds the span (max minus min) rather than the peak; for example values 20
        // and 30 give ViewMinimum 20 and ViewMaximum 10.
        if (!FixedRange)
        {
            ViewMaximum = Maximum - Minimum;
            ViewMinimum = Minimum;
        }

        Vector2[] Vs = new Vector2[Vertexes.Length];
        int I = -1;
        int Mx = 0;
        int Mn= 0;
        foreach (HeatMap.UVSet V in Vertexes)
        {
            I++;

            All = 0;
            for (int N = 0; N < Points.Length+1; N++)
            {
                if (V == null)
                    continue;
                if (N < Points.Length)
                {
                    if (V.Layers[N] != 0)
                    {
                        All += V.Layers[N] * Points[N].Value;
                    }
                }
                else
                {
                    if (V.Layers[N] != 0)
                    {
                        All += V.Layers[N] * Ambient;
                    }
                }
            }

            // The blended value is normalised to 0..1 over the span; for example a value of 25 in
            // a 20-to-30 range becomes 0.5. A span of zero, when all values are equal, maps to
            // zero.
            Vs[I] = new Vector2(ViewMaximum != 0 ? (All-ViewMinimum)/ViewMaximum : 0, 0);
            if (Vs[I].x > Vs[Mx].x)
                Mx = I;
            if (Vs[I].x < Vs[Mn].x)
                Mn = I;
        }

        //Store
        Msh.uv2 = Vs;
    }
}
