// Stand-in for the back-end application server's service: each member answers from what it is
// sent. SQL runs in one in-memory SQLite database, shared by all sessions, with the values it is
// sent bound as @p1, @p2, ... in order. A data packet is the XML text of a DataTable with its schema.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using KSlMetapBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KSlMetapServer
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class KSlMetapService : IKSlMetapWCF
    {
        private static readonly SqliteConnection Db = new SqliteConnection("Data Source=:memory:");

        static KSlMetapService()
        {
            Db.Open();
        }

        private static void Log(string call, params object[] values)
        {
            Console.WriteLine(call + " " + string.Join(" ", values));
        }

        private static T Run<T>(string sql, object[] values, Func<SqliteDataReader, T> read)
        {
            lock (Db)
                using (var command = new SqliteCommand(sql, Db))
                {
                    for (var i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("@p" + (i + 1), values[i]);
                    using (var reader = command.ExecuteReader())
                        return read(reader);
                }
        }

        private static object[] Values(object Params)
        {
            return Params == null ? new object[0] : Params as object[] ?? new[] { Params };
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>At most count rows of the reader, or all of them when count is negative.</summary>
        private static DataTable Table(SqliteDataReader reader, int count)
        {
            var table = new DataTable("Packet");
            for (var i = 0; i < reader.FieldCount; i++)
                table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
            while ((count < 0 || table.Rows.Count < count) && reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                table.Rows.Add(row);
            }
            return table;
        }

        private static string Packet(DataTable table)
        {
            var writer = new StringWriter();
            table.WriteXml(writer, XmlWriteMode.WriteSchema);
            return writer.ToString();
        }

        private static object[] Cells(SqliteDataReader reader)
        {
            var cells = new List<object>();
            while (reader.Read())
                for (var i = 0; i < reader.FieldCount; i++)
                    cells.Add(reader.IsDBNull(i) ? null : reader.GetValue(i));
            return cells.ToArray();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName);
            var table = new DataTable();
            table.ReadXml(new StringReader((string)Delta));
            var columns = table.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName)).ToArray();
            var sql = "INSERT INTO " + Quote(ProviderName) + " (" + string.Join(", ", columns) + ") VALUES (" +
                      string.Join(", ", columns.Select((c, i) => "@p" + (i + 1))) + ")";
            ErrorCount = 0;
            foreach (DataRow row in table.Rows)
            {
                try
                {
                    Run(sql, row.ItemArray, reader => 0);
                }
                catch (SqliteException)
                {
                    ErrorCount++;
                }
            }
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, CommandText);
            var sql = CommandText == "" ? "SELECT * FROM " + Quote(ProviderName) : CommandText;
            var table = Run(sql, Values(Params), reader => Table(reader, Count));
            RecsOut = table.Rows.Count;
            return Packet(table);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName);
            return Data[0];
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            return Packet(Run("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0],
                              reader => Table(reader, -1)));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName);
            return Packet(Run("SELECT * FROM pragma_table_info(@p1)", new object[] { ProviderName },
                              reader => Table(reader, -1)));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText);
            try
            {
                Run(CommandText, Values(Params), reader => 0);
            }
            catch (SqliteException ex)
            {
                throw new FaultException(ex.Message);
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", pDataIN[0]);
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])) || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pDataOUT = new object[0];
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            pDataOUT = new[] { pDataIN[0] };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma);
            pDataOUT = pArrPrograma.Select(code => (object)Path.Combine(AppDomain.CurrentDomain.BaseDirectory, code + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", pDataIN);
            pStError = "";
            try
            {
                pDataOUT = Run((string)pDataIN[0], pDataIN.Skip(1).ToArray(), Cells);
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
