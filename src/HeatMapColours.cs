/*
 * Blends per-layer values onto a mesh as vertex colours. Start samples each layer texture's red
 * channel at every vertex's UV to get per-vertex weights, with a final ambient weight taking the
 * remainder. It also keeps the mesh's existing colours so OnDisable can restore them. Each Update,
 * unless skipped while unchanged, recomputes the value range, mixes the layer values by those
 * weights and passes each result through the core's display mode to get the colour written back to
 * the mesh. HasChanged and UpdateRequired mark the map for its next refresh.
 */
using UnityEngine;

public class HeatMapColours : DisplayComplexData
{
    public HeatMapLayer[] Points;
    public float Ambient;

    public bool FixedRange = false;
    public bool AverageAmbient = false;
    Mesh Msh;
    /// <summary>
    /// Per-vertex weights, with one slot for each entry of Points in the same order, plus a last
    /// slot for the ambient value.
    /// </summary>
    class UVSet
    {
        public int Vertex;
        public float[] Layers;

        /// <summary>
        /// Scales the weights to sum to 1; for example 0.8 and 0.6 (total 1.4) become about 0.571
        /// and 0.429. All-zero weights become pure ambient, with 1 in the last slot.
        /// </summary>
        public void Normalise()
        {
            float Total = 0;
            for (int I = 0; I < Layers.Length; I++)
                Total += Layers[I];
            if (Total == 0)
            {
                Layers[Layers.Length - 1] = 1.0f - Total;
                Total = 1.0f;
            }
            if (Total != 0)
            {
                float Mul = 1.0f / Total;
                for (int I = 0; I < Layers.Length; I++)
                    Layers[I] *= Mul;
            }
        }
    };

    public bool OnlyUpdateWhenRequired = false;
    /// <summary>
    /// Starts true so the first Update runs even when OnlyUpdateWhenRequired is set.
    /// </summary>
    bool Changed = true;

    public void HasChanged()
    {
        Changed = true;
    }

    DisplayModeBase DM;

    /// <summary>
    /// Colours the mesh had before Start, written back by OnDisable; the entries stay at their
    /// defaults when the mesh had no colours.
    /// </summary>
    Color[] BackupValues;

    void OnEnable()
    {
    }
    void OnDisable()
    {
        Msh.colors = BackupValues;
    }

    HeatMapColours.UVSet[] Vertexes;

    void Start()
    {
        // Colours come from the core's DisplayModeBase, which must be present before the first
        // Update.
        DM = DataCore.GetCore().GetComponent<DisplayModeBase>();

        MeshFilter MF = GetComponent<MeshFilter>();
        Msh = MF.mesh;
        Vertexes = new UVSet[Msh.vertexCount];
        BackupValues = new Color[Msh.vertexCount];

        for (int I = 0; I < Msh.vertexCount; I++)
        {
            HeatMapColours.UVSet U = new HeatMapColours.UVSet();
            U.Layers = new float[Points.Length + 1];
            U.Vertex = I;
            Vertexes[I] = U;

            //Backup
            if (Msh.colors != null && Msh.colors.Length > 0)
                BackupValues[I] = Msh.colors[I];
        }

        int J = -1;
        foreach (HeatMapLayer L in Points)
        {
            J++;
            float W = L.Tex.width;
            float H = L.Tex.height;
            for (int I = 0; I < Msh.vertexCount; I++)
            {
                // UVs are scaled to whole pixel coordinates, so UV 0.5 on a 256-pixel-wide texture
                // reads column 128; only the red channel is kept as the weight.
                Color C = L.Tex.GetPixel((int)(W * Msh.uv[I].x), (int)(H * Msh.uv[I].y));
                Vertexes[I].Layers[J] = C.r;
            }
        }

        for (int I = 0; I < Msh.vertexCount; I++)
        {
            //Remainder For Ambient, Normalise To Ensure That Total=1.0
            float Act = 0;
            for (int N = 0; N < Points.Length; N++)
            {
                Act += Vertexes[I].Layers[N];
            }
            // Ambient takes the shortfall, so layer weights 0.3 and 0.2 leave 0.5 for ambient. If
            // the layers already reach 1 or more, ambient stays 0 and Normalise scales them down.
            if (Act < 1.0f)
            {
                Vertexes[I].Layers[Points.Length] = 1.0f - Act;
            }

            Vertexes[I].Normalise();
        }
    }

    // Update is called once per frame
    void Update()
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
        // Starting values that the first layer value or Ambient replaces.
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
        // Ambient joins the range after any averaging, so Minimum and Maximum cover both the layer
        // values and the ambient value.
        if (Ambient < Minimum)
            Minimum = Ambient;
        if (Ambient > Maximum)
            Maximum = Ambient;

        Color[] Vs = new Color[Vertexes.Length];
        int I = -1;
        
        int Mx = 0;
        int Mn = 0;
        foreach (HeatMapColours.UVSet V in Vertexes)
        {
            I++;

            All = 0;
            // Weighted sum of the layer values plus ambient; weights 0.25 and 0.25 on values 20
            // and 30, with ambient weight 0.5 at 10, give 5 + 7.5 + 5 = 17.5.
            for (int N = 0; N < Points.Length + 1; N++)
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

            //Colour Now, Using The Display Mode System.

            Vector3 VDisplay = (Vector3)DM.CalcValue(All);

            // Only x and y of the display-mode result are kept, in the red and green channels;
            // blue and alpha are 0.
            Vs[I] = new Color(VDisplay.x, VDisplay.y, 0, 0);
            if (Vs[I].r > Vs[Mx].r)
                Mx = I;
            if (Vs[I].r < Vs[Mn].r)
                Mn = I;
        }

        //Store
        Msh.colors = Vs;
    }

    /// <summary>
    /// Has the same effect as HasChanged and forces a refresh on the next Update.
    /// </summary>
    public override void UpdateRequired()
    {
        Changed = true;
    }

}
