/*
 * Natural-order string comparer. It removes spaces, splits each string into alternating text and
 * digit runs, and compares run by run: numerically for digit runs, and with an ordinal comparison
 * for text, ignoring case unless told otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class OrdinalStringComparer : IComparer<string>
{
    public OrdinalStringComparer()
        : this(true)
    {
    }

    private bool _ignoreCase = true;

    public OrdinalStringComparer(bool ignoreCase)
    {
        _ignoreCase = ignoreCase;
    }

    public int Compare(string x, string y)
    {
        return Compare(x, y, _ignoreCase);
    }

    public static int Compare(string x, string y, bool ignoreCase)
    {
        // Null sorts before any string.
        if (x == null && y == null)
        {
            return 0;
        }
        else if (x == null)
        {
            return -1;
        }
        else if (y == null)
        {
            return 1;
        }
        else
        {
            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            // The capturing group keeps the digit runs in the result. For example, "Level 10"
            // becomes ["Level", "10", ""] and "Level9" becomes ["Level", "9", ""], and 10 - 9 = 1
            // puts "Level 10" after "Level9".
            string[] split_x = Regex.Split(x.Replace(" ", ""), "([0-9]+)");
            string[] split_y = Regex.Split(y.Replace(" ", ""), "([0-9]+)");
            int result = 0;

            for (int i = 0; result == 0 && i < split_x.Length; ++i)
            {
                // Every earlier piece matched and x has pieces left, so x sorts after y.
                if (split_y.Length <= i)
                {
                    result = 1;
                    break;
                }

                int integer_x = -1;
                int integer_y = -1;
                if (int.TryParse(split_x[i], out integer_x))
                {
                    if (int.TryParse(split_y[i], out integer_y))
                    {
                        // Only the sign is meaningful to callers.
                        result = integer_x - integer_y;
                    }
                    else
                    {
                        // A number in x against text in y sorts x after y.
                        result = 1;
                    }
                }
                else
                {
                    result = String.Compare(split_x[i], split_y[i], comparison);
                }
            }

            if (result == 0 && split_x.Length < split_y.Length)
            {
                // y has more pieces than x, so x sorts before it.
                result = -1;
            }

            return result;
        }
    }
}
