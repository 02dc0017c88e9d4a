// Stand-in for HALCON's HalconDotNet.HTuple (MVTec HALCON is not available here): a tuple of
// long, double and string elements with only the members that the project's code calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    /// <summary>
    /// When the lengths differ and neither is 1, this stub cuts both tuples to the shorter length,
    /// whereas HALCON raises an error for such tuples.
    /// </summary>
    public class HTuple : IDisposable
    {
        internal readonly object[] m_aValues;

        internal HTuple(object[] aValues) { m_aValues = aValues; }
        public HTuple() { m_aValues = new object[0]; }
        public HTuple(int value) : this(new object[] { (long)value }) { }
        public HTuple(long value) : this(new object[] { value }) { }
        public HTuple(double value) : this(new object[] { value }) { }
        public HTuple(float value) : this(new object[] { (double)value }) { }
        public HTuple(string value) : this(new object[] { value }) { }
        public HTuple(int[] values) : this(values.Select(v => (object)(long)v).ToArray()) { }
        public HTuple(long[] values) : this(values.Select(v => (object)v).ToArray()) { }
        public HTuple(double[] values) : this(values.Select(v => (object)v).ToArray()) { }
        public HTuple(HTuple tuple) : this((object[])tuple.m_aValues.Clone()) { }

        public static implicit operator HTuple(int value) { return new HTuple(value); }
        public static implicit operator HTuple(long value) { return new HTuple(value); }
        public static implicit operator HTuple(double value) { return new HTuple(value); }
        public static implicit operator HTuple(float value) { return new HTuple(value); }
        public static implicit operator HTuple(string value) { return new HTuple(value); }
        public static implicit operator HTuple(int[] values) { return new HTuple(values); }
        public static implicit operator HTuple(long[] values) { return new HTuple(values); }
        public static implicit operator HTuple(double[] values) { return new HTuple(values); }
        public static explicit operator int(HTuple t) { return (int)t.L; }
        public static explicit operator long(HTuple t) { return t.L; }
        public static explicit operator double(HTuple t) { return t.D; }

        public int Length { get { return m_aValues.Length; } }
        public long L { get { return ToLong(m_aValues[0]); } }
        public double D { get { return ToDouble(m_aValues[0]); } }
        public long[] LArr { get { return m_aValues.Select(ToLong).ToArray(); } }
        public double[] DArr { get { return m_aValues.Select(ToDouble).ToArray(); } }
        public int[] ToIArr() { return m_aValues.Select(v => (int)ToLong(v)).ToArray(); }
        public HTuple this[long index] { get { return new HTuple(new object[] { m_aValues[index] }); } }
        public void Dispose() { }

        internal static long ToLong(object v) { return v is long l ? l : (long)Convert.ToDouble(v); }
        internal static double ToDouble(object v) { return v is long l ? l : Convert.ToDouble(v); }

        private static HTuple Arith(HTuple a, HTuple b, Func<long, long, long> fLong, Func<double, double, double> fDouble)
        {
            int n = a.Length == 1 ? b.Length : b.Length == 1 ? a.Length : Math.Min(a.Length, b.Length);
            var aRes = new object[n];
            for (int i = 0; i < n; i++)
            {
                object x = a.m_aValues[a.Length == 1 ? 0 : i], y = b.m_aValues[b.Length == 1 ? 0 : i];
                aRes[i] = x is long lx && y is long ly ? fLong(lx, ly) : (object)fDouble(ToDouble(x), ToDouble(y));
            }
            return new HTuple(aRes);
        }

        public static HTuple operator +(HTuple a, HTuple b) { return Arith(a, b, (x, y) => x + y, (x, y) => x + y); }
        public static HTuple operator -(HTuple a, HTuple b) { return Arith(a, b, (x, y) => x - y, (x, y) => x - y); }
        public static HTuple operator *(HTuple a, HTuple b) { return Arith(a, b, (x, y) => x * y, (x, y) => x * y); }
        public static HTuple operator /(HTuple a, HTuple b) { return Arith(a, b, (x, y) => x / y, (x, y) => x / y); }
        public static HTuple operator -(HTuple a) { return Arith(new HTuple(0L), a, (x, y) => x - y, (x, y) => x - y); }
        public static bool operator >(HTuple a, HTuple b) { return Compare(a, b) > 0; }
        public static bool operator <(HTuple a, HTuple b) { return Compare(a, b) < 0; }

        private static int CompareElem(object x, object y)
        {
            if (x is string || y is string)
                return string.CompareOrdinal(x.ToString(), y.ToString());
            return ToDouble(x).CompareTo(ToDouble(y));
        }

        private static int Compare(HTuple a, HTuple b)
        {
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
            {
                int c = CompareElem(a.m_aValues[i], b.m_aValues[i]);
                if (c != 0) return c;
            }
            return a.Length.CompareTo(b.Length);
        }

        private static HTuple Flag(bool b) { return new HTuple(b ? 1L : 0L); }
        private HTuple Elementwise(HTuple t, Func<int, bool> fTest)
        {
            // Only t is broadcast from one element here, and other mismatched lengths are cut to
            // the shorter one, whereas HALCON broadcasts a one-element tuple on either side and
            // raises an error for other mismatches.
            int n = t.Length == 1 ? Length : Math.Min(Length, t.Length);
            return new HTuple(Enumerable.Range(0, n).Select(i => (object)(fTest(CompareElem(m_aValues[i], t.m_aValues[t.Length == 1 ? 0 : i])) ? 1L : 0L)).ToArray());
        }

        public HTuple TupleConcat(params HTuple[] tuples)
        {
            return new HTuple(m_aValues.Concat(tuples.SelectMany(t => t.m_aValues)).ToArray());
        }
        public HTuple TupleLength() { return new HTuple((long)Length); }
        public HTuple TupleSelect(HTuple indices)
        {
            return new HTuple(indices.m_aValues.Select(i => m_aValues[ToLong(i)]).ToArray());
        }
        public HTuple TupleSelectRange(HTuple left, HTuple right)
        {
            long l = left.L, r = right.L;
            // Indices outside the tuple are clipped without notice by Skip and Take here, whereas
            // HALCON's tuple_select_range raises an error for them.
            return new HTuple(m_aValues.Skip((int)l).Take((int)(r - l + 1)).ToArray());
        }
        public HTuple TupleSortIndex()
        {
            return new HTuple(Enumerable.Range(0, Length).OrderBy(i => m_aValues[i], Comparer<object>.Create(CompareElem))
                .Select(i => (object)(long)i).ToArray());
        }
        public HTuple TupleSort() { return TupleSelect(TupleSortIndex()); }
        public HTuple TupleSum()
        {
            return m_aValues.Aggregate(new HTuple(0L), (s, v) => s + new HTuple(new object[] { v }));
        }
        public HTuple TupleAbs() { return new HTuple(m_aValues.Select(v => v is long l ? (object)Math.Abs(l) : Math.Abs(ToDouble(v))).ToArray()); }
        public HTuple TupleRad() { return new HTuple(m_aValues.Select(v => (object)(ToDouble(v) * Math.PI / 180.0)).ToArray()); }
        public HTuple TupleFind(HTuple value)
        {
            // Only the first element of value is looked for here, whereas HALCON's tuple_find
            // takes the whole of value as a sequence and returns the start index of each
            // occurrence.
            var aIdx = Enumerable.Range(0, Length).Where(i => CompareElem(m_aValues[i], value.m_aValues[0]) == 0).Select(i => (long)i).ToArray();
            return aIdx.Length == 0 ? new HTuple(-1L) : new HTuple(aIdx);
        }
        public HTuple TupleEqual(HTuple t) { return Flag(Length == t.Length && Compare(this, t) == 0); }
        public HTuple TupleNotEqual(HTuple t) { return Flag(!(Length == t.Length && Compare(this, t) == 0)); }
        public HTuple TupleGreater(HTuple t) { return Flag(Compare(this, t) > 0); }
        public HTuple TupleLess(HTuple t) { return Flag(Compare(this, t) < 0); }
        public HTuple TupleEqualElem(HTuple t) { return Elementwise(t, c => c == 0); }
        public HTuple TupleGreaterElem(HTuple t) { return Elementwise(t, c => c > 0); }
        public static HTuple TupleGenConst(HTuple length, HTuple value)
        {
            return new HTuple(Enumerable.Repeat(value.m_aValues[0], (int)length.L).ToArray());
        }
    }

    /// <summary>Stand-in for HALCON's HDevDisposeHelper: nothing to release here.</summary>
    public class HDevDisposeHelper : IDisposable
    {
        /// <summary>
        /// Does nothing in this stub, whereas HALCON's HDevDisposeHelper disposes the objects added
        /// to it.
        /// </summary>
        public void Dispose() { }
    }
}
