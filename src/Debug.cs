using System;

///<summary>
///Description:Debug, error handling.
///</summary>
public class Debug
{
    ///<summary>
    ///Description:Write an error to the log.
    ///</summary>
    public static void Errdeal(Exception ex)
    {
        Debug.Errdeal(ex, "");
    }

    ///<summary>
    ///Description:Write an error and an extra text to the log.
    ///</summary>
    public static void Errdeal(Exception ex, string sExtra)
    {
        Log.SaveLog("Error: " + ex.ToString() + " " + sExtra);
    }
}
