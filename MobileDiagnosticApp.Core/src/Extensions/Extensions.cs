namespace MobileDiagnosticApp.Core.Extensions
{
    using System;
    using Xamarin.Forms;

    public static class Extensions
    {
        /// <summary>
        /// slice the array to get the specified subarray starting from startIndex to endIndex
        /// </summary>
        /// <typeparam name="T">type to take a slice which can be any supported type</typeparam>
        /// <param name="source">reference to the array on which slice operation should be done</param>
        /// <param name="start">starting index in array</param>
        /// <param name="end">ending index in array</param>
        /// <returns>sliced subarray</returns>
        public static T[] Slice<T>(this T[] source, int start, int end)
        {
            // calculating the end index incase end index is -ve (last index) 
            if (end < 0)
            {
                end = source.Length + end;
            }
            // In case the end index is greater than source array length default to end of array
            if (end > source.Length)
            {
                end = source.Length;
            }
            // Calculat input array length from end and start index
            int len = end - start;

            // return zero length array incase negative length is
            if (end < start)
            {
                return new T[0];
            }

            // create the subarray
            T[] res = new T[len];

            // take all the elements from start to end index
            for (int i = 0; i < len; i++)
            {
                // take the items from source array
                res[i] = source[i + start];
            }
            // return the sliced array
            return res;
        }

        /// <summary>
        /// Places a view at the given cell and span and adds it to the grid. Positions and spans
        /// are checked before the grid changes.
        /// </summary>
        public static void AddChild(this Grid grid, View view, int row, int column, int rowspan = 1, int columnspan = 1)
        {
            if (row < 0)
            {
                throw new ArgumentOutOfRangeException("row");
            }

            if (column < 0)
            {
                throw new ArgumentOutOfRangeException("column");
            }

            if (rowspan <= 0)
            {
                throw new ArgumentOutOfRangeException("rowspan");
            }

            if (columnspan <= 0)
            {
                throw new ArgumentOutOfRangeException("columnspan");
            }

            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            Grid.SetRow(view, row);
            Grid.SetRowSpan(view, rowspan);
            Grid.SetColumn(view, column);
            Grid.SetColumnSpan(view, columnspan);
            grid.Children.Add(view);
        }

        /// <summary>
        /// Trims the last character.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <returns>A string with the last character removed.</returns>
        public static string TrimLastCharacter(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            return str.Substring(0, str.Length - 1);
        }
    }
}
