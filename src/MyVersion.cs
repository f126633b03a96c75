///<summary>
///Description:MyVersion
///CreatedDate:2007/8/9
///</summary>
public class MyVersion
{
    /// <summary>
    /// Being const, this value is copied into referencing assemblies when they are built.
    /// </summary>
    public const string VERSION = "1.00A56";


}
