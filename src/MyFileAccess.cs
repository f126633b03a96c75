using System;
using System.IO;
using System.Diagnostics;

///<summary>
///Description:FileAccess, includes file and directory's string function.
///CreatedDate:2007/8/9
///</summary>
public class MyFileAccess
{
    ///<summary>
    ///Description:Append a string line to the text file.
    ///Input Parameters
    ///sTextFilePath   string     text file path that you want to wirte.
    ///sContent        string     the string that you want to write to the file as one line.   
    ///Return Values: 
    ///0 success
    ///-1 failed
    ///</summary>
    public static int AppendLine(string sTextFilePath, string sContent)
    {
        string FilePath = sTextFilePath.Trim();
        try
        {
            using (StreamWriter w = File.AppendText(FilePath))
            {
                w.WriteLine(sContent);
                w.Flush();
                w.Close();
                return 0;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("!AppendLine " + ex.Message);
            return -1;
        }
    }
    public static int WriteFile(string sTextFilePath, string sContent)
    {
        string FilePath = sTextFilePath.Trim();
        try
        {
            using (StreamWriter w = new StreamWriter(FilePath))
            {
                w.Write(sContent);
                w.Flush();
                w.Close();
            }
            return 0;
        }
        catch (Exception ex)
        {
            Console.WriteLine("!AppendLine " + ex.Message);
            return -1;
        }
    }

    ///<summary>
    ///Description:Create the Directory if it doesn't exists
    ///Input Parameters
    ///sDirectory  string     directory path that you want to create.
    ///Return Values:
    ///Directory path: create directory success, return the directory path
    ///"": create directory failed, return empty string ( if create under network should give username and password)
    ///</summary>
    public static string MakeDir(string sDirectory)
    {
        string sDir = sDirectory.Trim();
        if (sDir != "")
        {
            if (sDir.Length > 1 && (sDir.Substring(sDir.Length - 1) == @"\" || sDir.Substring(sDir.Length - 1) == "/"))
            {
                sDir = sDir.Substring(0, sDir.Length - 1);
            }
            if (Directory.Exists(sDir))
            {
                return sDir;
            }
            string sCheck = "";
            int iStart = 0;
            bool bFind = false;
            if (sDir.Substring(sDir.Length - 1) != @"\")
            {
                sDir = sDir + @"\";
            }
            if (sDir.Substring(0, 2) == @"\\")
            {
                for (int i = 2; i < sDir.Length; i++)
                {
                    if (sDir.Substring(i, 1) == @"\")
                    {
                        iStart = i + 1;
                        bFind = true;
                        break;
                    }
                }
                if (bFind == false)
                {
                    return "";
                }
            }
            else
            {
                iStart = 3;
            }

            for (int i = iStart; i < sDir.Length; i++)
            {
                if (sDir.Substring(i, 1) == @"\")
                {
                    sCheck = sDir.Substring(0, i + 1);// if end with '\', indicate it's a directory
                    if (!Directory.Exists(sCheck))
                    {
                        try
                        {
                            Directory.CreateDirectory(sCheck);
                        }
                        catch (Exception ex)
                        {
                            Debug.Errdeal(ex, sDirectory);
                            return "";
                        }
                    }
                }
            }
            if (Directory.Exists(sDir))
            {
                return sDir;
            }
            else
            {
                return "";
            }
        }
        else
        {
            return "";
        }
    }

    ///<summary>
    ///Description:Delete the specified file.
    ///Input Parameters
    ///sFilePath   string     delete file path.
    ///Return Values:
    ///0 : delete success
    ///-1: failed
    ///</summary>
    public static int MyDeleteFile(string filepath)
    {
        if (filepath != "")
        {
            if (File.Exists(filepath))
            {
                try
                {
                    File.Delete(filepath);
                    return 0;
                }
                catch (Exception ex)
                {
                    Debug.Errdeal(ex, "[" + filepath + "]");
                    return -1;
                }
            }
            else
            {
                return 0;
            }
        }
        else
        {
            return 0;
        }
    }

    ///<summary>
    ///Description:Delete the specified directory and all the text in that directory.
    ///Input Parameters
    ///sFilePath   string     delete directory path .
    ///Return Values:
    ///0 : delete success
    ///-1: failed
    ///</summary>
    public static int MyDeleteDirectory(string path)
    {
        if (path != "")
        {
            if (Directory.Exists(path))
            {
                try
                {
                    Directory.Delete(path, true);
                    return 0;
                }
                catch (Exception ex)
                {
                    Debug.Errdeal(ex, "[" + path + "]");
                    return -1;
                }
            }
            else
            {
                return 0;
            }
        }
        else
        {
            return 0;
        }
    }

    ///<summary>
    ///Description:Delete all the files in the specified directory.
    ///Input Parameters
    ///path   string     delete directory path .
    ///Return Values:
    ///0 : delete success
    ///-1: failed
    ///</summary>
    public static int MyDeleteDirectoryFiles(string path)
    {
        if (path != "")
        {
            if (Directory.Exists(path))
            {
                try
                {
                    DirectoryInfo dinfo = new DirectoryInfo(path);
                    foreach (FileInfo f in dinfo.GetFiles())
                    {
                        try
                        {
                            f.Delete();
                        }
                        catch (Exception ex)
                        {
                            Debug.Errdeal(ex, "[" + f.FullName + "]");
                        }
                    }
                    return 0;
                }
                catch (Exception ex)
                {
                    Debug.Errdeal(ex, "[" + path + "]");
                    return -1;
                }
            }
            else
            {
                return 0;
            }
        }
        else
        {
            return 0;
        }
    }

    ///<summary>
    ///Description:Read text file content from file path.
    ///Input Parameters
    ///sTextFilePath string  text file that you want to read
    ///Return Values:
    ///String: the textfile content, return "" if error.
    ///</summary>
    public static string ReadTextFileContent(string sTextFilePath)
    {
        string FilePath = sTextFilePath.Trim();
        try
        {
            if (File.Exists(FilePath))
            {
                string s = null;
                using (StreamReader sr = new StreamReader(FilePath))
                {
                    string Str;
                    while ((Str = sr.ReadLine()) != null)
                    {
                        if (s != null)
                        {
                            s = s + "\r\n" + Str;
                        }
                        else
                        {
                            s = Str;
                        }
                    }
                    return s == null ? "" : s;
                }
            }
            else
            {
                return "";
            }
        }
        catch (Exception ex)
        {
            Debug.Errdeal(ex, "[" + sTextFilePath + "]");
            return "";
        }
    }

    ///<summary>
    ///Description:Open the specified directory (if is file, then open the directory that the file is )with Explorer.
    ///Input Parameters
    ///sDirectoryPath  string  directory path that you want to open.
    ///Return Values:
    ///0 : open directory success
    ///-1: failed
    ///</summary>
    public static int OpenDirectoryWithExplorer(string sSomePath)
    {
        string path = sSomePath.Trim();
        if (path != "")
        {
            try
            {
                if (Directory.Exists(path)) //check if the path is a directory path
                {
                    //get a instance of a process
                    Process myProcess = new Process();
                    //set the app which will be open,here is Explorer
                    myProcess.StartInfo.FileName = "explorer.exe";
                    //set the params which come with the app,here is the directory path you want to open
                    myProcess.StartInfo.Arguments = path;
                    //open the app you set 
                    myProcess.Start();
                    return 0;
                }
                else if (File.Exists(path)) //check if the path is a file path
                {
                    FileInfo fileInfo = new FileInfo(path);
                    //get a instance of a process
                    Process myProcess = new Process();
                    //set the app which will be open,here is Explorer
                    myProcess.StartInfo.FileName = "explorer.exe";
                    //set the params which come with the app,here is the directory path you want to open
                    myProcess.StartInfo.Arguments = fileInfo.DirectoryName;
                    //open the app you set 
                    myProcess.Start();
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception ex)
            {
                Debug.Errdeal(ex);
                return -1;
            }
        }
        else
        {
            return -1;
        }
    }

    ///<summary>
    ///Description:Open the specified file.
    ///Input Parameters
    ///path  string  file path that you want to play.
    ///Return Values:
    ///0 : open file success
    ///-1: failed
    ///</summary>
    public static int MyShell(String path)
    {
        if (File.Exists(path))
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(path);
            Process p = new Process();
            p.StartInfo = startInfo;
            //open the app you set 
            p.Start();
            return 0;
        }
        else
        {
            return -1;
        }
    }

    ///<summary>
    ///Description:Get file type.
    ///Input Parameters
    ///path  string  a file path.
    ///Return Values:
    ///   return file type
    ///</summary>
    public static string GetFileType(String path)
    {
        if (File.Exists(path))
        {
            FileInfo fi = new FileInfo(path);
            string name = fi.Name;
            if (name.IndexOf(".") > 0)
            {
                return name.Substring(name.LastIndexOf(".") + 1);
            }
            else
            {
                return "";
            }
        }
        else
        {
            return "";
        }
    }
}
