using System;
using System.Data;
using System.Data.SqlClient;

///<summary>
///Description:SQL
///CreatedDate:2007/8/9
///</summary>
public class MSSQLServer
{
    ///<summary>
    ///Description:Create a database connect string.
    ///Input Parameters
    ///sServer string data sever
    ///sDatabase string database which you want to connect 
    ///sUsername string 
    ///sPassword string
    ///Return Values:
    ///return the connect string.
    ///</summary>
    public static string GetSQLServerConnectionString(string sServer, string sDatabase, string sUsername, string sPassword)
    {
        // Trim is called on all four arguments, so none of them may be null.
        string sServr = sServer.Trim();
        string sDb = sDatabase.Trim();
        string sUser = sUsername.Trim();
        string sPass = sPassword.Trim();
        string sReturn = "";
        // Whitespace-only values count as empty. The password may be empty, but server, database
        // and user may not.
        if (sServr == "" || sDb == "" || sUser == "")
        {
            sReturn = "";
        }
        else
        {
            // For example, "srv", "db", "sa", "pw" gives "Data Source=srv;Initial Catalog=db;User
            // ID=sa;Password=pw;User Instance=False;". Values are inserted as they are.
            sReturn = "Data Source=" + sServr + ";Initial Catalog=" + sDb + ";User ID=" + sUser + ";Password=" + sPass + ";User Instance=False;";
        }
        return sReturn;
    }

    ///<summary>
    ///Description:Connect the sql server database defined by the given settings
    ///Input Parameters
    ///sServer, sDatabase, sUsername, sPassword string:  settings of the database which you want to connect.
    ///Return Values:
    ///return a type of sqlconnection,return null if the settings are incomplete.
    ///</summary>
    public static SqlConnection ConnectDatabase(string sServer, string sDatabase, string sUsername, string sPassword)
    {
        string sConn = GetSQLServerConnectionString(sServer, sDatabase, sUsername, sPassword);
        // An empty string means the settings are incomplete, so the caller gets null instead of an
        // exception.
        if (sConn != "")
        {
            SqlConnection Cn = new SqlConnection();
            try
            {
                Cn.ConnectionString = sConn;
                Cn.Open();
                // The connection is returned open. The caller owns it and should close it with
                // CloseConnection.
                return Cn;
            }
            catch (Exception ex)
            {
                Debug.Errdeal(ex, "[Can not connect to the sqlserver.]");
                // The original error is kept as the inner exception behind a localized message.
                throw new MyException(Language.SetStringLanguage("Err_ConnectDatabase"), ex);
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Description:>>param: Cn is the connect of sql server database.
    ///         make sure that it is not null by checker it before use this function.
    /// Input Parameters
    /// Cn     a type of SqlConnection you have connected .
    /// </summary>
    /// <returns>
    /// 0---success;
    /// -1---failure;
    /// </returns>
    public static int CloseConnection(SqlConnection Cn)
    {
        if (Cn != null)
        {
            // A null or already closed connection counts as success, so closing twice returns 0.
            if (IsConnect(Cn))
            {
                try
                {
                    Cn.Close();
                    Cn = null;
                    return 0;
                }
                catch (Exception ex)
                {
                    Debug.Errdeal(ex);
                    return -1;
                }
            }
            else
            {
                return 0;
            }
        }
        else//connect is null indicate that is has been closed
        {
            return 0;
        }
    }

    public static bool IsConnect(SqlConnection Cn)
    {
        if (Cn != null)
        {
            // Connecting, Broken and every other state except Closed count as connected.
            if (Cn.State != ConnectionState.Closed)// when it is not closed, we think the sqlConnection has connected
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    ///<summary>
    ///Description:execute an query sql and return a dataset.
    /// Input Parameters
    /// Cn  a type of sqlconection 
    /// sql query string
    /// Return Values:   interact like data table inside
    /// a type of dataset,the row count be sed will be like  ds.Table.Rows.Count.
    ///</summary>
    public static DataSet ExecuteQueryForDataSet(SqlConnection Cn, string sql)
    {

        if (Cn != null)
        {
            if (IsConnect(Cn))
            {
                try
                {
                    SqlDataAdapter ad = new SqlDataAdapter(sql, Cn);
                    DataSet ds = new DataSet();
                    // Rows land in the table named "tbl", so callers read ds.Tables["tbl"].
                    ad.Fill(ds, "tbl");
                    return ds;
                }
                catch (Exception ex)
                {
                    Debug.Errdeal(ex, "[" + sql + "]");
                    throw new MyException(Language.SetStringLanguage("Err_ExeQuery"), ex);
                }
                finally
                {
                    // The connection is closed on success and on failure alike. Every query method
                    // uses up the connection it is given, so reconnect before the next call.
                    CloseConnection(Cn);
                }
            }
            else
            {
                // A null or closed connection returns null. It does not throw.
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    ///<summary>
    ///Description:
    ///execute an query sql and return a dataview .
    /// Input Parameters
    /// Cn a type of sqlconection
    /// sql query string
    /// Return Values: 
    /// A type of dataview,the row count be used like dv.Count.
    ///</summary>
    public static DataView ExecuteQueryForDataView(SqlConnection Cn, string sql)
    {
        if (Cn != null)
        {
            if (IsConnect(Cn))
            {
                try
                {
                    SqlDataAdapter ad = new SqlDataAdapter(sql, Cn);
                    DataSet ds = new DataSet();
                    ad.Fill(ds, "tbl");
                    // The view stays readable after the connection closes because the rows are
                    // already in the DataTable.
                    DataView dv = new DataView(ds.Tables["tbl"]);
                    return dv;
                }
                catch (Exception ex)
                {
                    Debug.Errdeal(ex, "[" + sql + "]");
                    throw new MyException(Language.SetStringLanguage("Err_ExeQuery"), ex);
                }
                finally
                {
                    CloseConnection(Cn);
                }
            }
            else
            {
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    ///<summary>
    ///Description:execute a update sql .
    /// Input Parameters
    /// Cn a type of sqlconection
    /// sql update sql string
    /// Return Values: 
    /// 0: success
    /// -1 : failed
    ///</summary>
    public static int ExecuteUpdate(SqlConnection Cn, string sql)
    {

        if (Cn != null)
        {
            if (IsConnect(Cn))
            {
                try
                {
                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = Cn;
                    cmd.CommandText = sql;
                    // The affected row count is discarded. A result of 0 only means that no
                    // exception occurred.
                    cmd.ExecuteNonQuery();
                    return 0;
                }
                catch (Exception ex)
                {
                    Debug.Errdeal(ex, "[" + sql + "]");
                    throw new MyException(Language.SetStringLanguage("Err_ExeQuery"), ex);
                }
                finally
                {
                    CloseConnection(Cn);
                }
            }
            else
            {
                // -1 comes only from a null or closed connection. SQL errors throw instead.
                return -1;
            }
        }
        else
        {
            return -1;
        }
    }

    ///<summary>
    ///Description:openning sqlserver
    ///return 0 : success
    ///return -2: incomplete settings
    ///return -1: failure
    ///</summary>
    public static int TestSQLServer(string sServer, string sDatabase, string sUsername, string sPassword)
    {
        try
        {
            SqlConnection Cn = MSSQLServer.ConnectDatabase(sServer, sDatabase, sUsername, sPassword);
            // Null means incomplete settings (-2). A failed connect throws and ends up as -1.
            int iRtn = Cn != null ? 0 : -2;
            CloseConnection(Cn);
            return iRtn;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return -1;
        }
    }
}
