/*
 * External user-service database kinds; undefined is the zero default.
 */
namespace CommonUtilities.Configuration
{
    public enum UserServiceExternalSqlType
    {
        undefined, mysql, sqlserver
    }
}
