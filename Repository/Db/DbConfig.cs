/*
 * Builds the SqlSugar settings for a SQLite database: keys come from entity attributes, and the
 * connection closes after each operation.
 */
using SqlSugar;

namespace Db
{
    /// <summary>
    /// 本地 SQLite 数据库的连接设置
    /// </summary>
    public static class DbConfig
    {
        public static ConnectionConfig Create(string connectionString)
        {
            return new ConnectionConfig
            {
                DbType = DbType.Sqlite,
                InitKeyType = InitKeyType.Attribute,
                IsAutoCloseConnection = true,
                ConnectionString = connectionString
            };
        }
    }
}
