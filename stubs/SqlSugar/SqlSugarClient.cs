// Stand-in for the SqlSugar ORM (not served by the registry): the client, its settings and code-first table creation over Microsoft.Data.Sqlite.
using Microsoft.Data.Sqlite;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SqlSugar
{
    public enum DbType
    {
        Sqlite
    }

    public enum InitKeyType
    {
        Attribute
    }

    /// <summary>
    /// 连接设置
    /// </summary>
    public class ConnectionConfig
    {
        /// <summary>
        /// Only ConnectionString is read in this stub. DbType, InitKeyType and
        /// IsAutoCloseConnection are kept but unused, and each operation opens and closes its own
        /// SQLite connection. SqlSugar, by contrast, picks its database provider by DbType and
        /// keeps the connection open when IsAutoCloseConnection is false.
        /// </summary>
        public DbType DbType { get; set; }

        public InitKeyType InitKeyType { get; set; }

        public bool IsAutoCloseConnection { get; set; }

        public string ConnectionString { get; set; }
    }

    /// <summary>
    /// SQL 参数（日志用）
    /// </summary>
    public class SugarParameter
    {
        public SugarParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; }

        public object Value { get; }
    }

    /// <summary>
    /// 执行前的日志回调
    /// </summary>
    public class AopProvider
    {
        public Action<string, SugarParameter[]> OnLogExecuting { get; set; }
    }

    public interface ISqlSugarClient : IDisposable
    {
        void Close();
    }

    /// <summary>
    /// 数据库客户端：每次操作新开连接并在事务中执行，同一数据库的操作依次进行，可被多线程共用
    /// </summary>
    public class SqlSugarClient : ISqlSugarClient
    {
        private static readonly ConcurrentDictionary<string, object> Locks = new ConcurrentDictionary<string, object>();
        private readonly object _lock;

        public SqlSugarClient(ConnectionConfig config)
        {
            CurrentConnectionConfig = config;
            _lock = Locks.GetOrAdd(config.ConnectionString, _ => new object());
            DbMaintenance = new DbMaintenanceProvider(this);
            CodeFirst = new CodeFirstProvider(this);
        }

        public ConnectionConfig CurrentConnectionConfig { get; }

        public AopProvider Aop { get; } = new AopProvider();

        public DbMaintenanceProvider DbMaintenance { get; }

        public CodeFirstProvider CodeFirst { get; }

        /// <summary>
        /// 连接按操作打开并关闭，无需再关
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// Dispose is empty here too, whereas SqlSugar's Dispose closes and releases its
        /// connection.
        /// </summary>
        public void Dispose()
        {
        }

        internal TResult Run<TResult>(Func<SqliteConnection, TResult> work)
        {
            lock (_lock)
            {
                using (var connection = new SqliteConnection(CurrentConnectionConfig.ConnectionString))
                {
                    connection.Open();
                    using (var transaction = connection.BeginTransaction())
                    {
                        var result = work(connection);
                        transaction.Commit();
                        return result;
                    }
                }
            }
        }

        internal SqliteCommand Command(SqliteConnection connection, string sql, params object[] values)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, EntityInfo.ToDb(values[i]));
            }

            Aop.OnLogExecuting?.Invoke(sql, command.Parameters.Cast<SqliteParameter>().Select(p => new SugarParameter(p.ParameterName, p.Value)).ToArray());
            return command;
        }

        internal int Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using (var command = Command(connection, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        internal List<object> Query(SqliteConnection connection, Type type, string where = "", params object[] values)
        {
            var info = EntityInfo.Get(type);
            var rows = new List<object>();
            using (var command = Command(connection, $"SELECT * FROM \"{info.Table}\"{where}", values))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = Activator.CreateInstance(type);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (info.Columns.TryGetValue(reader.GetName(i), out var property))
                        {
                            property.SetValue(row, EntityInfo.FromDb(reader.GetValue(i), property.PropertyType));
                        }
                    }

                    rows.Add(row);
                }
            }

            return rows;
        }

        internal object FindById(SqliteConnection connection, Type type, object id) => Query(connection, type, EntityInfo.Get(type).KeyWhere, id).FirstOrDefault();

        /// <summary>
        /// 插入一行；Guid 主键为空时生成新值并写回实体
        /// </summary>
        internal int Insert(SqliteConnection connection, object row)
        {
            var info = EntityInfo.Get(row.GetType());
            if (info.HasKey && info.Key.GetValue(row) is Guid id && id == Guid.Empty)
            {
                info.Key.SetValue(row, Guid.NewGuid());
            }

            var columns = info.Columns.Values.ToList();
            var sql = $"INSERT INTO \"{info.Table}\" ({string.Join(", ", columns.Select(c => $"\"{c.Name}\""))}) VALUES ({string.Join(", ", columns.Select((c, i) => "@p" + i))})";
            return Execute(connection, sql, columns.Select(c => c.GetValue(row)).ToArray());
        }

        /// <summary>
        /// 按主键更新全部列，或只更新给出的列
        /// </summary>
        internal int Update(SqliteConnection connection, object row, IEnumerable<PropertyInfo> only = null)
        {
            var info = EntityInfo.Get(row.GetType());
            var columns = (only ?? info.Columns.Values).Where(c => c != info.Key).ToList();
            var sql = $"UPDATE \"{info.Table}\" SET {string.Join(", ", columns.Select((c, i) => $"\"{c.Name}\" = @p{i + 1}"))}{info.KeyWhere}";
            return Execute(connection, sql, columns.Select(c => c.GetValue(row)).Prepend(info.Key.GetValue(row)).ToArray());
        }

        internal int DeleteById(SqliteConnection connection, Type type, object id) => Execute(connection, $"DELETE FROM \"{EntityInfo.Get(type).Table}\"{EntityInfo.Get(type).KeyWhere}", id);

        /// <summary>
        /// 按 [Navigate] 为各行填充导航属性：一对多为子表列表，一对一为对方一行（无则 null）
        /// </summary>
        internal void Include(SqliteConnection connection, Type type, IEnumerable rows, PropertyInfo navigation)
        {
            var navigate = navigation.GetCustomAttribute<Navigate>() ?? throw new InvalidOperationException($"{navigation.Name} has no [Navigate]");
            // Every NavigateType other than OneToMany is filled as a single row in this stub,
            // while SqlSugar fills a ManyToMany navigation as a list through a mapping table.
            var many = navigate.NavigateType == NavigateType.OneToMany;
            var otherType = many ? navigation.PropertyType.GetGenericArguments()[0] : navigation.PropertyType;
            var info = EntityInfo.Get(type);
            var otherInfo = EntityInfo.Get(otherType);
            var thisKey = many ? info.Key : info.Columns[navigate.Name];
            var otherKey = many ? otherInfo.Columns[navigate.Name] : navigate.Name2 == null ? otherInfo.Key : otherInfo.Columns[navigate.Name2];
            var others = Query(connection, otherType).Where(o => otherKey.GetValue(o) != null).ToLookup(o => otherKey.GetValue(o));
            foreach (var row in rows)
            {
                var value = thisKey.GetValue(row);
                var matches = value == null ? Enumerable.Empty<object>() : others[value];
                if (many)
                {
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(otherType));
                    foreach (var match in matches)
                    {
                        list.Add(match);
                    }

                    navigation.SetValue(row, list);
                }
                else
                {
                    navigation.SetValue(row, matches.FirstOrDefault());
                }
            }
        }
    }

    /// <summary>
    /// 数据库维护
    /// </summary>
    public class DbMaintenanceProvider
    {
        private readonly SqlSugarClient _client;

        internal DbMaintenanceProvider(SqlSugarClient client)
        {
            _client = client;
        }

        /// <summary>
        /// 创建数据库文件（及其目录）
        /// </summary>
        public bool CreateDatabase()
        {
            var path = new SqliteConnectionStringBuilder(_client.CurrentConnectionConfig.ConnectionString).DataSource;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            return _client.Run(c => true);
        }
    }

    /// <summary>
    /// 由实体类建表
    /// </summary>
    public class CodeFirstProvider
    {
        private readonly SqlSugarClient _client;

        internal CodeFirstProvider(SqlSugarClient client)
        {
            _client = client;
        }

        /// <summary>
        /// 先备份再建表；此处与 InitTables 相同
        /// </summary>
        public CodeFirstProvider BackupTable() => this;

        /// <summary>
        /// 每个实体建一张表；表已存在时补上新增的列
        /// </summary>
        public void InitTables(params Type[] entityTypes)
        {
            _client.Run(connection =>
            {
                foreach (var type in entityTypes)
                {
                    var info = EntityInfo.Get(type);
                    var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    using (var command = _client.Command(connection, $"PRAGMA table_info(\"{info.Table}\")"))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            existing.Add(reader.GetString(1));
                        }
                    }

                    var columns = info.Columns.Values.Select(c => $"\"{c.Name}\" {EntityInfo.SqlType(c.PropertyType)}{(info.HasKey && c == info.Key ? " PRIMARY KEY" : "")}");
                    if (existing.Count == 0)
                    {
                        _client.Execute(connection, $"CREATE TABLE \"{info.Table}\" ({string.Join(", ", columns)})");
                    }

                    foreach (var column in info.Columns.Values.Where(c => existing.Count > 0 && !existing.Contains(c.Name)))
                    {
                        _client.Execute(connection, $"ALTER TABLE \"{info.Table}\" ADD COLUMN \"{column.Name}\" {EntityInfo.SqlType(column.PropertyType)}");
                    }
                }

                return true;
            });
        }
    }
}
