using System;

///<summary>
///Description:MyDateTime, date functions.
///</summary>
public class MyDateTime
{
    ///<summary>
    ///Description:Get the DateTime of a date text (check it with MyString.IsDateTime first).
    ///</summary>
    public static DateTime Parse(string sDate)
    {
        return DateTime.Parse(sDate.Trim());
    }
}
