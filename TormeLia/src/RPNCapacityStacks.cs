/*
 * Provides two list-backed stacks, one of strings and one of doubles, on a shared base that holds
 * capacity and iterator and declares reverse, sort, clear and count. The top is the end of the
 * list and index 0 the oldest entry. Push trims from the bottom once a positive capacity is
 * exceeded. Reads from an empty stack or past the end return a default ("" or 0) instead of
 * throwing, and set grows the list with that default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TormeLia
{
    public abstract class InternalStack
    {
        public int iterator;
        /// <summary>
        /// Zero or negative means unbounded; it is checked only inside push, and each push removes
        /// at most one entry, so lowering it shrinks a full stack by one per push.
        /// </summary>
        public int capacity;

        public abstract void reverse();

        public abstract void sortasc();
        public abstract void sortdesc();

        public abstract void clear();
        public abstract int count();
    }

    class StringStack : InternalStack
    {
        private List<string> values = new List<string>();

        public void push(string val)
        {
            values.Add(val);
            // With capacity 3, pushing a, b, c, d leaves b, c, d: the oldest entry is dropped,
            // never the new one.
            if (capacity > 0 && values.Count > capacity)
            {
                values.RemoveAt(0);
            }
        }

        public string pop()
        {
            if (values.Count > 0)
            {
                var val = values[values.Count - 1];
                values.RemoveAt(values.Count - 1);
                return val;
            }
            // An empty pop returns "", which can't be told apart from a pushed empty string.
            return "";
        }
        
        public string peek()
        {
            if (values.Count > 0)
            {
                return values[values.Count - 1];
            }
            return "";
        }

        /// <summary>
        /// Index counts from the bottom (oldest) entry; an index at or past the count returns "".
        /// </summary>
        public string get(int index)
        {
            if (index < values.Count)
            {
                return values[index];
            }
            else
            {
                return "";
            }
        }

        public void set(int index, string val)
        {
            // Pads with empty strings up to index, so set(4, x) on two entries first fills indices
            // 2 and 3 with ""; capacity is not applied here.
            while (index >= values.Count)
            {
                values.Add("");
            }
            values[index] = val;
        }

        public string sum()
        {
            string sum = "";

            foreach (var v in values)
            {
                // Concatenates from bottom to top, so a, b, c gives abc.
                sum += v;
            }
            return sum;
        }

        public string toCsv(string sep)
        {
            string csv = "";
            foreach (var v in values)
            {
                csv += v + sep;
            }
            if (csv.Length > 0 && sep.Length > 0)
            {
                // A separator follows every value and the trailing one is cut: a, b with ","
                // builds "a,b," and returns "a,b"; with an empty separator nothing is cut.
                csv = csv.Substring(0, csv.Length - sep.Length);
            }
            return csv;
        }

        public string avg()
        {
            // Always returns an empty string whatever the contents.
            return "";
        }

        public int findValue(string val)
        {
            for (int i = 0; i < values.Count; i++)
            {
                // This is a substring match: the first entry containing val wins, so searching b
                // in ab, b returns 0, and an empty val matches index 0 of any non-empty stack.
                if (values[i].Contains(val))
                {
                    return i;
                }
            }
            return -1;
        }

        public override void clear()
        {
            values.Clear();
        }

        public override int count()
        {
            return values.Count();
        }

        public override void reverse()
        {
            // List<T>.Reverse works in place, so the former bottom entry becomes the top.
            values.Reverse();
        }

        public override void sortasc()
        {
            // string.CompareTo uses the current culture's ordering, so the result can vary with
            // the machine's culture settings.
            values.Sort((a, b) => a.CompareTo(b));
        }

        public override void sortdesc()
        {
            values.Sort((a, b) => b.CompareTo(a));
        }
    }


    class NumericalStack : InternalStack
    {
        private List<double> values = new List<double>();

        public void push(double val)
        {
            values.Add(val);
            if (capacity > 0 && values.Count > capacity)
            {
                values.RemoveAt(0);
            }
        }

        public double pop()
        {
            if (values.Count > 0)
            {
                var val = values[values.Count - 1];
                values.RemoveAt(values.Count - 1);
                return val;
            }
            // An empty pop returns 0, which can't be told apart from a pushed zero.
            return 0;
        }

        public double peek()
        {
            if (values.Count > 0)
            {
                return values[values.Count - 1];
            }
            return 0;
        }

        public double get(int index)
        {
            if (index < values.Count)
            {
                return values[index];
            }
            else
            {
                return 0;
            }
        }

        public void set(int index, double val)
        {
            while (index >= values.Count)
            {
                // Pads with zeros up to index; as in the string stack, capacity is not applied
                // here.
                values.Add(0);
            }
            values[index] = val;
        }

        public double sum()
        {
            double sum = 0;

            foreach (var v in values)
            {
                sum += v;
            }
            return sum;
        }

        public string toCsv(string sep)
        {
            string csv = "";
            foreach (var v in values)
            {
                // Invariant culture keeps '.' as the decimal mark, so 1.5 and 2 with ";" give
                // 1.5;2 on any machine.
                csv += v.ToString(System.Globalization.CultureInfo.InvariantCulture) + sep;
            }
            if (csv.Length > 0 && sep.Length > 0)
            {
                csv = csv.Substring(0, csv.Length - sep.Length);
            }
            return csv;
        }

        public double avg()
        {
            double sum = this.sum();
            // Divides only when non-empty, so an empty stack averages to 0 rather than NaN; 2, 4,
            // 9 gives 15 / 3 = 5.
            if (values.Count > 0)
            {
                sum = sum / values.Count;
            }
            return sum;
        }

        public int findValue(double val)
        {
            for (int i = 0; i < values.Count; i++)
            {
                // Exact double equality: a computed 0.1 + 0.2 won't match 0.3, and NaN never
                // matches.
                if (values[i] == val)
                {
                    return i;
                }
            }
            return -1;
        }

        public override void clear()
        {
            values.Clear();
        }

        public override int count()
        {
            return values.Count();
        }

        public override void reverse()
        {
            values.Reverse();
        }

        public override void sortasc()
        {
            // double.CompareTo places NaN before every other value.
            values.Sort((a, b) => a.CompareTo(b));
        }

        public override void sortdesc()
        {
            values.Sort((a, b) => b.CompareTo(a));
        }
    }
}
