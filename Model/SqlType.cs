/*
 * Lists database kinds. Members take implicit values 0 to 5 in declaration order, so reordering
 * them changes stored numbers.
 */
namespace Model
{
    /// <summary>
    /// sqlserver=0;mysql=1;postgreSql=2;oracle=3;SQLite=4;ODBC=5;
    /// </summary>
    public enum SqlType
    {
        SqlServer,
        MySql,
        PostgresQL,
        Oracle,
        SQLite,
        Odbc
    }
}
