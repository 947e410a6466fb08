// Replacement of the MIConvexHull library: the vertex, face and cell types and a real Delaunay
// triangulation of points that lie in one plane (2-D points, or 3-D points all in one plane).
using System;
using System.Collections.Generic;

namespace MIConvexHull
{
    public interface IVertex
    {
        double[] Position { get; }
    }

    public abstract class ConvexFace<TVertex, TFace> where TVertex : IVertex where TFace : ConvexFace<TVertex, TFace>
    {
        public TVertex[] Vertices { get; set; }
    }

    public abstract class TriangulationCell<TVertex, TCell> : ConvexFace<TVertex, TCell>
        where TVertex : IVertex where TCell : ConvexFace<TVertex, TCell>
    {
    }

    public class TriangulationComputationConfig
    {
    }

    public class DelaunayTriangulation<TVertex, TCell> where TVertex : IVertex where TCell : TriangulationCell<TVertex, TCell>, new()
    {
        public IEnumerable<TCell> Cells { get; private set; }

        /// <summary>
        /// Triangles whose circumcircles hold none of the points (Bowyer-Watson), each cell's three
        /// vertices counter-clockwise: in (x, y) for 2-D points; for 3-D points about the normal of
        /// their plane, turned so that its largest component is positive. Repeated points count
        /// once; points all on one line give no cells.
        /// </summary>
        public static DelaunayTriangulation<TVertex, TCell> Create(IList<TVertex> data, TriangulationComputationConfig config)
        {
            List<TCell> Cells = new List<TCell>();
            double[][] P = data.Count < 3 ? null : Flatten(data);
            if (P != null)
            {
                foreach (int[] T in Triangulate(P))
                    Cells.Add(new TCell { Vertices = new TVertex[] { data[T[0]], data[T[1]], data[T[2]] } });
            }
            return new DelaunayTriangulation<TVertex, TCell> { Cells = Cells };
        }

        // The points as 2-D coordinates in their plane; null when they lie on one line.
        static double[][] Flatten(IList<TVertex> data)
        {
            int D = data[0].Position.Length;
            double[][] P = new double[data.Count][];
            if (D == 2)
            {
                for (int i = 0; i < P.Length; i++)
                    P[i] = new double[] { data[i].Position[0], data[i].Position[1] };
                return P;
            }
            if (D != 3)
                throw new NotSupportedException("Only 2-D points, or 3-D points in one plane, can be triangulated");
            double[] O = data[0].Position, A = O, U, N = { 0, 0, 0 };
            foreach (TVertex V in data)
            {
                if (Dot(Sub(V.Position, O), Sub(V.Position, O)) > Dot(Sub(A, O), Sub(A, O)))
                    A = V.Position;
            }
            U = Sub(A, O);
            double Size = Math.Sqrt(Dot(U, U));
            foreach (TVertex V in data)
            {
                double[] C = Cross(U, Sub(V.Position, O));
                if (Dot(C, C) > Dot(N, N))
                    N = C;
            }
            double NL = Math.Sqrt(Dot(N, N));
            if (Size == 0 || NL <= 1e-9 * Size * Size)
                return null;
            int Big = 0;
            for (int k = 1; k < 3; k++)
            {
                if (Math.Abs(N[k]) > Math.Abs(N[Big]))
                    Big = k;
            }
            for (int k = 0; k < 3; k++)
            {
                N[k] /= (N[Big] < 0 ? -NL : NL);
                U[k] /= Size;
            }
            double[] W = Cross(N, U);
            for (int i = 0; i < P.Length; i++)
            {
                double[] R = Sub(data[i].Position, O);
                if (Math.Abs(Dot(R, N)) > 1e-4 * Size)
                    throw new NotSupportedException("Only 3-D points that lie in one plane can be triangulated");
                P[i] = new double[] { Dot(R, U), Dot(R, W) };
            }
            return P;
        }

        static List<int[]> Triangulate(double[][] Given)
        {
            int N = Given.Length;
            double MinX = double.MaxValue, MinY = double.MaxValue, MaxX = double.MinValue, MaxY = double.MinValue;
            foreach (double[] Q in Given)
            {
                MinX = Math.Min(MinX, Q[0]); MaxX = Math.Max(MaxX, Q[0]);
                MinY = Math.Min(MinY, Q[1]); MaxY = Math.Max(MaxY, Q[1]);
            }
            double Size = Math.Max(MaxX - MinX, MaxY - MinY), CX = (MinX + MaxX) / 2, CY = (MinY + MaxY) / 2, R = Size * 1000;
            // Three far points around all the others start the triangulation; their triangles go at the end.
            double[][] P = new double[N + 3][];
            Array.Copy(Given, P, N);
            P[N] = new double[] { CX - 3 * R, CY - R };
            P[N + 1] = new double[] { CX + 3 * R, CY - R };
            P[N + 2] = new double[] { CX, CY + 3 * R };
            List<int[]> Tris = new List<int[]> { new int[] { N, N + 1, N + 2 } };
            double Same = Size * 1e-9;
            for (int i = 0; i < N; i++)
            {
                bool Repeated = false;
                for (int j = 0; j < i && !Repeated; j++)
                    Repeated = Math.Abs(P[i][0] - P[j][0]) <= Same && Math.Abs(P[i][1] - P[j][1]) <= Same;
                if (Repeated)
                    continue;
                // The triangles whose circumcircle holds the point make a hole; its rim is joined to the point.
                List<int[]> Bad = Tris.FindAll(T => InCircle(P[T[0]], P[T[1]], P[T[2]], P[i]));
                HashSet<long> Edges = new HashSet<long>();
                foreach (int[] T in Bad)
                {
                    for (int e = 0; e < 3; e++)
                        Edges.Add(((long)T[e] << 32) | (uint)T[(e + 1) % 3]);
                }
                Tris.RemoveAll(T => Bad.Contains(T));
                foreach (long E in Edges)
                {
                    int A = (int)(E >> 32), B = (int)(E & 0xFFFFFFFF);
                    if (!Edges.Contains(((long)B << 32) | (uint)A))
                        Tris.Add(new int[] { A, B, i });
                }
            }
            return Tris.FindAll(T => T[0] < N && T[1] < N && T[2] < N && Area2(P[T[0]], P[T[1]], P[T[2]]) > Same * Same);
        }

        static double Area2(double[] A, double[] B, double[] C)
        {
            return (B[0] - A[0]) * (C[1] - A[1]) - (C[0] - A[0]) * (B[1] - A[1]);
        }

        // Whether D lies inside the circumcircle of the counter-clockwise triangle A, B, C.
        static bool InCircle(double[] A, double[] B, double[] C, double[] D)
        {
            double AX = A[0] - D[0], AY = A[1] - D[1], BX = B[0] - D[0], BY = B[1] - D[1], CX = C[0] - D[0], CY = C[1] - D[1];
            return (AX * AX + AY * AY) * (BX * CY - CX * BY) + (BX * BX + BY * BY) * (CX * AY - AX * CY) + (CX * CX + CY * CY) * (AX * BY - BX * AY) > 0;
        }

        static double[] Sub(double[] A, double[] B) { return new double[] { A[0] - B[0], A[1] - B[1], A[2] - B[2] }; }
        static double Dot(double[] A, double[] B) { return A[0] * B[0] + A[1] * B[1] + A[2] * B[2]; }
        static double[] Cross(double[] A, double[] B) { return new double[] { A[1] * B[2] - A[2] * B[1], A[2] * B[0] - A[0] * B[2], A[0] * B[1] - A[1] * B[0] }; }
    }
}
