using System;

///<summary>
///Description:MyException, the application's exception with its message and inner exception.
///</summary>
public class MyException : Exception
{
    public MyException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
