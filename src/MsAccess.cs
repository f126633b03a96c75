using System;
using System.Data;
using System.Data.Odbc;

///<summary>
///Description:MsAccess, the Microsoft Access databases (.mdb, .lan) through ODBC.
///Its messages do not go through Language, which loads its texts through this class.
///</summary>
public class MsAccess
{
    ///<summary>
    ///Description:Connect the Access database file.
    ///Input Parameters
    ///sPath     string  the database file.
    ///sPassword string  the database password.
    ///Return Values:
    ///an open connection; MyException when it can not connect.
    ///</summary>
    public static OdbcConnection ConnectDatabase(string sPath, string sPassword)
    {
        OdbcConnection Cn = new OdbcConnection();
        try
        {
            Cn.ConnectionString = "Driver={Microsoft Access Driver (*.mdb)};Dbq=" + sPath + ";Uid=Admin;Pwd=" + sPassword + ";";
            Cn.Open();
            return Cn;
        }
        catch (Exception ex)
        {
            Debug.Errdeal(ex, "[Can not connect to the access database " + sPath + ".]");
            throw new MyException("Can not connect to the access database.", ex);
        }
    }

    ///<summary>
    ///Description:execute a query sql and return a dataview, then close the connection.
    ///Return Values:
    ///a dataview, null when the connection is not open; MyException when the query fails.
    ///</summary>
    public static DataView ExecuteQueryForDataView(OdbcConnection Cn, string sql)
    {
        if (Cn != null && Cn.State != ConnectionState.Closed)
        {
            try
            {
                OdbcDataAdapter ad = new OdbcDataAdapter(sql, Cn);
                DataSet ds = new DataSet();
                ad.Fill(ds, "tbl");
                return new DataView(ds.Tables["tbl"]);
            }
            catch (Exception ex)
            {
                Debug.Errdeal(ex, "[" + sql + "]");
                throw new MyException("Can not execute the query.", ex);
            }
            finally
            {
                Cn.Close();
            }
        }
        else
        {
            return null;
        }
    }

    ///<summary>
    ///Description:execute an update sql, then close the connection.
    ///Return Values:
    ///0: success
    ///-1: the connection is not open; MyException when the update fails.
    ///</summary>
    public static int ExecuteUpdate(OdbcConnection Cn, string sql)
    {
        if (Cn != null && Cn.State != ConnectionState.Closed)
        {
            try
            {
                OdbcCommand cmd = new OdbcCommand(sql, Cn);
                cmd.ExecuteNonQuery();
                return 0;
            }
            catch (Exception ex)
            {
                Debug.Errdeal(ex, "[" + sql + "]");
                throw new MyException("Can not execute the update.", ex);
            }
            finally
            {
                Cn.Close();
            }
        }
        else
        {
            return -1;
        }
    }
}
