// Stand-in for HALCON's HTuple (HALCON is not served by any registry here): a small working
// replacement holding numbers or text, with only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public class HTuple
    {
        internal readonly List<object> Values = new List<object>();

        public HTuple(params object[] values)
        {
            Values.AddRange(values);
        }

        public int Length
        {
            get { return Values.Count; }
        }

        public double D
        {
            get { return Convert.ToDouble(Values[0]); }
        }

        public int I
        {
            get { return Convert.ToInt32(Values[0]); }
        }

        /// <summary>
        /// Adds the values of the given tuple to this one, in place.
        /// </summary>
        public void Append(HTuple tuple)
        {
            Values.AddRange(tuple.Values);
        }

        public HTuple TupleConcat(HTuple tuple)
        {
            HTuple result = new HTuple(Values.ToArray());
            result.Append(tuple);
            return result;
        }

        public static implicit operator HTuple(int value)
        {
            return new HTuple(value);
        }

        public static implicit operator HTuple(double value)
        {
            return new HTuple(value);
        }

        public static implicit operator HTuple(string value)
        {
            return new HTuple(value);
        }

        public static HTuple operator +(HTuple a, HTuple b)
        {
            return Combine(a, b, (x, y) => x + y);
        }

        public static HTuple operator -(HTuple a, HTuple b)
        {
            return Combine(a, b, (x, y) => x - y);
        }

        public static bool operator >(HTuple a, HTuple b)
        {
            return a.D > b.D;
        }

        public static bool operator <(HTuple a, HTuple b)
        {
            return a.D < b.D;
        }

        /// <summary>
        /// Element by element; a tuple of one value is paired with every value of the other.
        /// </summary>
        private static HTuple Combine(HTuple a, HTuple b, Func<double, double, double> operation)
        {
            int length = Math.Max(a.Length, b.Length);
            return new HTuple(Enumerable.Range(0, length).Select(i => (object)operation(
                Convert.ToDouble(a.Values[a.Length == 1 ? 0 : i]),
                Convert.ToDouble(b.Values[b.Length == 1 ? 0 : i]))).ToArray());
        }
    }
}
