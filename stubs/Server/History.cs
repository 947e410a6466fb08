// Replacement asset server: bulk history (gethistorybulk, tdle and tdl formats) computed from the same live rules.
using System;
using System.Globalization;
using System.Text;

namespace Server
{
    public static class History
    {
        /// <summary>
        /// One "time,index,value" line per sample; index is the position in "points" (codes joined by '_').
        /// A negative grain splits the span into that many parts, a positive one is seconds per part. interp and
        /// continue sample each part's start and the end; avg, min and max aggregate each part.
        /// </summary>
        public static string Bulk(Data D, Request R, bool Utc, bool EpochOut)
        {
            string[] Codes = R.Get("points").Split('_');
            double T0 = Time(R.Get("start"), Utc), T1 = Time(R.Get("end"), Utc);
            if (T1 < T0) { double X = T0; T0 = T1; T1 = X; }
            string Fn = R.Get("function", "raw");
            double Grain, Span = T1 - T0;
            double.TryParse(R.Get("grain"), NumberStyles.Float, CultureInfo.InvariantCulture, out Grain);
            int N = Grain < 0 ? (int)-Grain : Grain > 0 ? (int)Math.Ceiling(Span / Grain) : (int)Math.Min(200, Span);
            N = Math.Max(1, Math.Min(5000, N));
            double Step = Span / N;
            bool Agg = Fn == "avg" || Fn == "min" || Fn == "max";
            StringBuilder B = new StringBuilder();
            lock (D)
            {
                for (int i = 0; i < Codes.Length; i++)
                {
                    Point P = D.FindPoint(Codes[i]);
                    if (P == null) continue;
                    long Last = long.MinValue;
                    int Rows = Span <= 0 ? 1 : Agg ? N : N + 1;
                    for (int k = 0; k < Rows; k++)
                    {
                        double T = T0 + k * Step;
                        long S = (long)Math.Floor(T);
                        if (S == Last) continue;
                        Last = S;
                        string V = Agg && Span > 0 ? Aggregate(P, T, Step, Fn) : P.Value(S);
                        string Stamp = EpochOut ? S.ToString() : DateTimeOffset.FromUnixTimeSeconds(S).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                        B.Append(Stamp + "," + i + "," + V + "\n");
                    }
                }
            }
            return B.ToString();
        }

        static string Aggregate(Point P, double From, double Width, string Fn)
        {
            double Sum = 0, Min = double.MaxValue, Max = double.MinValue;
            int Count = 0;
            for (int j = 0; j < 20; j++)
            {
                double V = P.Number(Math.Floor(From + Width * j / 20));
                if (double.IsNaN(V)) continue;
                Sum += V; Count++;
                Min = Math.Min(Min, V); Max = Math.Max(Max, V);
            }
            if (Count == 0) return P.Value(Math.Floor(From));
            return Data.F(Math.Round(Fn == "min" ? Min : Fn == "max" ? Max : Sum / Count, P.Rule.Places + 1));
        }

        /// <summary>"yyyy-MM-dd HH:mm:ss" in UTC or local time, as Unix seconds.</summary>
        static double Time(string S, bool Utc)
        {
            DateTimeStyles St = Utc ? DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal : DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal;
            DateTime T = DateTime.Parse(S, CultureInfo.InvariantCulture, St);
            return (T - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}
