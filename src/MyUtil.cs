using System;

///<summary>
///Description:MyUtil, conversions of values.
///</summary>
public class MyUtil
{
    ///<summary>
    ///Description:Get the text of a value.
    ///Return Values:
    ///"" for null and DBNull, else the value's text.
    ///</summary>
    public static string NoNullString(object o)
    {
        if (o == null || o is DBNull)
        {
            return "";
        }
        else
        {
            return o.ToString();
        }
    }

    ///<summary>
    ///Description:Parse a text to an integer.
    ///Return Values:
    ///the number, 0 when it is none.
    ///</summary>
    public static int ParseToInteger(string s)
    {
        int i;
        if (int.TryParse(s, out i))
        {
            return i;
        }
        else
        {
            return 0;
        }
    }
}
