// Stand-in for the maker's GST/DINS libraries (not served by any registry): only the members
// that LaborService calls, running the stored procedures on MariaDB through MySqlConnector.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using GST.Library;
using MySqlConnector;

namespace GST.Library
{
    /// <summary>
    /// 프로시저 파라미터를 한 문자열로 만든다
    /// </summary>
    public class clsParamBuilder
    {
        public enum BuilderParamType { LessType, MiddleType }

        internal const char FieldSeparator = '\u001F';
        internal const char ParamSeparator = '\u001E';
        internal const int ValueField = 6;

        private readonly List<string[]> _params = new List<string[]>();

        /// <summary>
        /// LessType, MiddleType: both render alike here
        /// </summary>
        public clsParamBuilder(BuilderParamType type)
        {
        }

        public void Add(string name, ParameterDirection direction, int size, byte precision, byte scale, SqlDbType type, object value)
        {
            _params.Add(new[] { name, direction.ToString(), size.ToString(), precision.ToString(), scale.ToString(), type.ToString(),
                Convert.ToString(value, CultureInfo.InvariantCulture) });
        }

        public string Render()
        {
            return Render(_params);
        }

        internal static string Render(IEnumerable<string[]> fields)
        {
            return string.Join(ParamSeparator.ToString(), fields.Select(f => string.Join(FieldSeparator.ToString(), f)));
        }

        internal static string[][] Parse(string rendered)
        {
            return rendered.Split(ParamSeparator).Select(p => p.Split(FieldSeparator)).ToArray();
        }
    }
}

namespace GST.Components
{
    public delegate void SetParametersEventHandler(SqlCommand command, SetParametersEventArgs e);

    public class SetParametersEventArgs : EventArgs
    {
    }

    /// <summary>
    /// 프로시저 실행
    /// </summary>
    public class DatabaseProcess : IDisposable
    {
        private MySqlConnection _connection;

        /// <summary>
        /// 접속 문자열
        /// </summary>
        public string SystemCode { get; set; }

        public event SetParametersEventHandler SetParameters;

        public void ConnectionOpen()
        {
            _connection = new MySqlConnection(SystemCode);
            _connection.Open();
        }

        public void ConnectionClose()
        {
            _connection?.Close();
        }

        public void Dispose()
        {
            _connection?.Dispose();
        }

        /// <summary>
        /// 프로시저의 결과를 DataSet에 채운다
        /// </summary>
        public void SelectData(DataSet ds, string tableName, string procedure, string rendered)
        {
            using (MySqlCommand command = CreateCommand(procedure, clsParamBuilder.Parse(rendered)))
            {
                new MySqlDataAdapter(command).Fill(ds, tableName == "" ? "Table" : tableName);
            }
        }

        /// <summary>
        /// 프로시저를 실행하고 출력 파라미터 값을 rendered에 쓴다 (tableName, message: not used here)
        /// </summary>
        public void SaveDataOut(string procedure, string tableName, string message, ref string rendered)
        {
            string[][] fields = clsParamBuilder.Parse(rendered);
            using (MySqlCommand command = CreateCommand(procedure, fields))
            {
                command.ExecuteNonQuery();
                for (int i = 0; i < fields.Length; i++)
                {
                    if (command.Parameters[i].Direction != ParameterDirection.Input)
                    {
                        fields[i][clsParamBuilder.ValueField] = Convert.ToString(command.Parameters[i].Value, CultureInfo.InvariantCulture);
                    }
                }
            }
            rendered = clsParamBuilder.Render(fields);
        }

        private MySqlCommand CreateCommand(string procedure, string[][] fields)
        {
            SqlCommand sqlCommand = new SqlCommand(procedure) { CommandType = CommandType.StoredProcedure };
            foreach (string[] f in fields)
            {
                SqlDbType type = (SqlDbType)Enum.Parse(typeof(SqlDbType), f[5]);
                string value = f[clsParamBuilder.ValueField];
                SqlParameter p = new SqlParameter(f[0], type, int.Parse(f[2]))
                {
                    Direction = (ParameterDirection)Enum.Parse(typeof(ParameterDirection), f[1]),
                    Precision = byte.Parse(f[3]),
                    Scale = byte.Parse(f[4]),
                    Value = type == SqlDbType.VarBinary ? (object)Convert.FromBase64String(value) : value
                };
                sqlCommand.Parameters.Add(p);
            }
            SetParameters?.Invoke(sqlCommand, new SetParametersEventArgs());

            MySqlCommand command = new MySqlCommand(procedure, _connection) { CommandType = CommandType.StoredProcedure };
            foreach (SqlParameter p in sqlCommand.Parameters)
            {
                command.Parameters.Add(new MySqlParameter(p.ParameterName.Trim().TrimStart('@'), p.Value)
                {
                    Direction = p.Direction,
                    DbType = p.DbType
                });
            }
            return command;
        }
    }
}

namespace DINS.Library
{
    public enum ParameterTypeEnum { DateTime }

    public class dzz_ucc_Parameters
    {
        /// <summary>
        /// index 번째(0부터) 파라미터의 값
        /// </summary>
        public string GetOutParamValue(string rendered, ParameterTypeEnum type, int index)
        {
            string value = clsParamBuilder.Parse(rendered)[index][clsParamBuilder.ValueField];
            return type == ParameterTypeEnum.DateTime
                ? DateTime.Parse(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss") : value;
        }
    }
}
