/* Stand-in for the Microsoft Access ODBC driver, which can't be had here: a driver library that hands
   every ODBC call on to Debian's SQLite ODBC driver (it is linked against it), so each Access file is a
   SQLite file here. Its one own function, SQLDriverConnect, turns the Access driver's "Dbq=<file>" into
   the SQLite driver's "Database=<file>". Built by stubs/build.sh, named in its odbcinst.ini. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <string.h>
#include <sql.h>
#include <sqlext.h>

typedef SQLRETURN (*DriverConnectFunction)(SQLHDBC, SQLHWND, SQLCHAR *, SQLSMALLINT, SQLCHAR *,
                                           SQLSMALLINT, SQLSMALLINT *, SQLUSMALLINT);

SQLRETURN SQL_API SQLDriverConnect(SQLHDBC hdbc, SQLHWND hwnd, SQLCHAR *in, SQLSMALLINT inLength,
                                   SQLCHAR *out, SQLSMALLINT outMax, SQLSMALLINT *outLength,
                                   SQLUSMALLINT completion)
{
    char connection[4096];
    void *driver = dlopen(SQLITE_ODBC_DRIVER, RTLD_NOW);
    DriverConnectFunction next = driver ? (DriverConnectFunction)dlsym(driver, "SQLDriverConnect") : NULL;
    size_t length = inLength == SQL_NTS ? strlen((char *)in) : (size_t)inLength;
    char *dbq;
    if (next == NULL || length + 6 > sizeof(connection))
    {
        return SQL_ERROR;
    }
    memcpy(connection, in, length);
    connection[length] = 0;
    dbq = strcasestr(connection, "Dbq=");
    if (dbq != NULL)
    {
        memmove(dbq + 9, dbq + 4, strlen(dbq + 4) + 1);
        memcpy(dbq, "Database=", 9);
    }
    return next(hdbc, hwnd, (SQLCHAR *)connection, SQL_NTS, out, outMax, outLength, completion);
}
