// Stand-in for the application server: each call of IAppServiceWcf computes its answer from its
// input and one in-memory SQLite database, seeded from seed.sql, that lives as long as the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using AppServerBridge.ServiceReference;
using Mono.Data.Sqlite;

namespace AppService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServiceWcf : IAppServiceWcf
    {
        private static readonly SqliteConnection db = OpenDatabase();
        private string user;
        private object company;

        private static SqliteConnection OpenDatabase()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            using (SqliteCommand command = new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.sql")), connection))
                command.ExecuteNonQuery();
            return connection;
        }

        /// <summary>Runs sql with values bound to its ? marks in order; each row is an object[].</summary>
        private static List<object> Query(string sql, params object[] values)
        {
            List<object> rows = new List<object>();
            lock (db)
            {
                using (SqliteCommand command = new SqliteCommand(sql, db))
                {
                    foreach (object value in values)
                        command.Parameters.Add(new SqliteParameter { Value = value });
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(Array.ConvertAll(row, v => v is DBNull ? null : v));
                        }
                    }
                }
            }
            return rows;
        }

        private static object Scalar(string sql, params object[] values)
        {
            List<object> rows = Query(sql, values);
            return rows.Count == 0 ? null : ((object[])rows[0])[0];
        }

        /// <summary>A provider is a table of the database; its name is checked before it goes into SQL.</summary>
        private static string Table(string provider)
        {
            if (Scalar("SELECT name FROM sqlite_master WHERE type = 'table' AND name = ?", provider) == null)
                throw new FaultException("Unknown provider: " + provider);
            return provider;
        }

        private static object[] Columns(string table)
        {
            return Query("PRAGMA table_info(" + table + ")").Select(r => ((object[])r)[1]).ToArray();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            List<object> rows = Query("SELECT code, name FROM users WHERE code = ? AND password = ?", pDataIN[0], pDataIN[1]);
            if (rows.Count == 0)
            {
                pDataOUT = new object[0];
                pStError = "Invalid user or password";
                return 1;
            }
            pDataOUT = (object[])rows[0];
            user = (string)pDataOUT[0];
            pStError = "";
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1).ToArray()).ToArray();
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Query("INSERT INTO program_exits (program, user_code, exited_at) VALUES (?, ?, ?)", pStCodProg, user, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Array.ConvertAll(pArrPrograma, program => Scalar("SELECT path FROM programs WHERE code = ?", program));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = pDataIN[0];
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Query("INSERT INTO rmt_requests (company, user_code, data) VALUES (?, ?, ?)", company, user, string.Join(",", pDataIN));
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM rmt_requests WHERE company = ?", company));
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(r => ((object[])r)[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string table = Table(ProviderName);
            List<object> rows = CommandText == "" ? Query("SELECT * FROM " + table) : Query(CommandText, Params);
            if (Count != -1 && rows.Count > Count)
                rows = rows.GetRange(0, Count);
            RecsOut = rows.Count;
            return rows.ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string table = Table(ProviderName);
            List<object> rows = Query("SELECT * FROM " + table + " WHERE " + Columns(table)[0] + " = ?", Row);
            return rows.Count == 0 ? null : rows[0];
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columns(Table(ProviderName));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string table = Table(ProviderName);
            List<object> errors = new List<object>();
            ErrorCount = 0;
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Query("INSERT INTO " + table + " VALUES (" + string.Join(", ", row.Select(v => "?")) + ")", row);
                }
                catch (SqliteException ex)
                {
                    errors.Add(ex.Message);
                    ErrorCount++;
                    if (MaxErrors >= 0 && ErrorCount > MaxErrors)
                        break;
                }
            }
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Table(ProviderName);
            return Data;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Table(ProviderName);
            Query(CommandText, Params as object[] ?? new[] { Params });
        }
    }
}
