// Stand-in for the Kactus application server, which can't be had here: a plain WCF service behind
// IKNmLannonorWCF over net.tcp with a session, keeping its data in an SQLite database in memory.
using KactusDiscovery;
using KNmLannonorBD.ServiceReference;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace KNmLannonorServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmLannonorWCF : IKNmLannonorWCF
    {
        private string usuario;

        public static void Main(string[] args)
        {
            ServiceHost host = Start(args.Length > 0 ? int.Parse(args[0]) : 8523);
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address + "; Enter para terminar");
            Console.ReadLine();
            host.Close();
        }

        public static ServiceHost Start(int port)
        {
            Host host = new Host();
            host.Db.Open();
            new SqliteCommand("create table llamadas(usuario, operacion, datos)", host.Db).ExecuteNonQuery();
            host.AddServiceEndpoint(typeof(IKNmLannonorWCF), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + port + "/KNmLannonorWCF");
            KnownTypesBehavior.Apply(host.Description.Endpoints[0].Contract);
            host.Open();
            return host;
        }

        private class Host : ServiceHost
        {
            public readonly SqliteConnection Db = new SqliteConnection("Data Source=:memory:");
            public Host() : base(typeof(KNmLannonorWCF)) { }
        }

        private void Sesion()
        {
            if (usuario == null) throw new FaultException("Sesión no iniciada");
        }

        private static SqliteCommand Comando(string sql, IEnumerable<object> parametros)
        {
            SqliteCommand cmd = new SqliteCommand(sql, ((Host)OperationContext.Current.Host).Db);
            int i = 1;
            foreach (object p in parametros ?? new object[0]) cmd.Parameters.AddWithValue("@p" + i++, p);
            return cmd;
        }

        private static object[] Filas(SqliteCommand cmd, int count)
        {
            List<object> filas = new List<object>();
            using (SqliteDataReader reader = cmd.ExecuteReader())
                while ((count < 0 || filas.Count < count) && reader.Read())
                    filas.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray());
            return filas.ToArray();
        }

        private long Registrar(string operacion, string datos)
        {
            Sesion();
            return (long)Comando("insert into llamadas values (@p1, @p2, @p3); select last_insert_rowid()", new object[] { usuario, operacion, datos }).ExecuteScalar();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (user == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario requerido";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user, DateTime.Now };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pDataOUT = new object[0];
            pStError = "";
            try
            {
                pDataOUT = Filas(Comando((string)pDataIN[0], pDataIN.Skip(1)), -1);
                return 0;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return 1;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", string.Join(",", pDataIN));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return (int)Registrar("GenerarRMT", string.Join(",", pDataIN));
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            string parametros = string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams;
            pDataOUT = pArrPrograma.Select(codigo => (object)("programs/" + codigo + ".exe" + parametros)).ToArray();
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(",", Filas(Comando("select name from sqlite_master where type = 'table' order by name", null), -1).Select(f => ((object[])f)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return Filas(Comando("pragma table_info(" + ProviderName + ")", null), -1).Select(f => ((object[])f)[1]).ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            string sql = CommandText == "" ? "select * from " + ProviderName : CommandText;
            object[] filas = Filas(Comando(sql, Params), Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                string valores = string.Join(", ", Enumerable.Range(1, fila.Length).Select(i => "@p" + i));
                try { Comando("insert into " + ProviderName + " values (" + valores + ")", fila).ExecuteNonQuery(); }
                catch (SqliteException e) { errores.Add(e.Message); }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Comando(CommandText, (object[])Params).ExecuteNonQuery();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Data;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Row;
        }
    }
}
