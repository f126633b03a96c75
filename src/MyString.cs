using System;
using System.Collections;

///<summary>
///Description:MyString, string functions.
///</summary>
public class MyString
{
    ///<summary>
    ///Description:Split a number condition such as "1,3,5-8".
    ///Return Values:
    ///the numbers of the list, a range "a-b" taken whole; items that are no number are left out.
    ///</summary>
    public static ArrayList SplitNumberCondition(string sCondition)
    {
        ArrayList al = new ArrayList();
        foreach (string sItem in MyString.SplitStringCondition(sCondition))
        {
            string[] sRange = sItem.Split(new char[] { '-' });
            if (sRange.Length == 1 && MyString.IsInteger(sRange[0]))
            {
                al.Add(int.Parse(sRange[0]));
            }
            else if (sRange.Length == 2 && MyString.IsInteger(sRange[0].Trim()) && MyString.IsInteger(sRange[1].Trim()))
            {
                int iFrom = int.Parse(sRange[0].Trim());
                int iTo = int.Parse(sRange[1].Trim());
                for (int i = Math.Min(iFrom, iTo); i <= Math.Max(iFrom, iTo); i++)
                {
                    al.Add(i);
                }
            }
        }
        return al;
    }

    ///<summary>
    ///Description:Split a string condition such as "a,b,c".
    ///Return Values:
    ///the trimmed, non-empty items.
    ///</summary>
    public static ArrayList SplitStringCondition(string sCondition)
    {
        ArrayList al = new ArrayList();
        foreach (string sItem in sCondition.Split(new char[] { ',' }))
        {
            if (sItem.Trim() != "")
            {
                al.Add(sItem.Trim());
            }
        }
        return al;
    }

    ///<summary>
    ///Description:Split a date condition such as "date1,date2".
    ///Return Values:
    ///the valid dates of the list (none, one or two).
    ///</summary>
    public static ArrayList SplitDateCondition(string sCondition)
    {
        ArrayList al = new ArrayList();
        foreach (string sItem in MyString.SplitStringCondition(sCondition))
        {
            if (MyString.IsDateTime(sItem))
            {
                al.Add(sItem);
            }
        }
        return al;
    }

    ///<summary>
    ///Description:Fill a string to a length.
    ///Input Parameters
    ///sText       string  the text.
    ///iDirection  int     -1 fills on the left, 1 on the right.
    ///iLength     int     the length to reach.
    ///sFill       string  the fill character.
    ///Return Values:
    ///the filled text ("1" to "01" with -1, 2, "0").
    ///</summary>
    public static string FillString(string sText, int iDirection, int iLength, string sFill)
    {
        if (iDirection == -1)
        {
            return sText.PadLeft(iLength, sFill[0]);
        }
        else
        {
            return sText.PadRight(iLength, sFill[0]);
        }
    }

    ///<summary>
    ///Description:Get the first iLength characters of a string.
    ///</summary>
    public static string Left(string sText, int iLength)
    {
        return sText.Substring(0, Math.Min(iLength, sText.Length));
    }

    public static bool IsDateTime(string sText)
    {
        DateTime d;
        return DateTime.TryParse(sText.Trim(), out d);
    }

    public static bool IsInteger(string sText)
    {
        int i;
        return int.TryParse(sText, out i);
    }
}
