// Stand-in for the Kactus application server's service: one instance a connection (a WCF session).
// Every answer is computed from the call's input or from what earlier calls stored; the providers' rows
// and parameters live in memory, shared by all connections.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using KNmCnObrBD.ServiceReference;

namespace KactusServer
{
    public class ServicioKactus : IKNmCnObrWCF
    {
        private static readonly ConcurrentDictionary<string, object> filas = new ConcurrentDictionary<string, object>();
        private static readonly ConcurrentDictionary<string, object> parametros = new ConcurrentDictionary<string, object>();
        private bool logueado;
        private object empresa;

        private void Validar()
        {
            if (!logueado)
            {
                throw new FaultException("Sesion no iniciada: ingrese con ProgramLogin");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[] { pDataIN[0] };
            pStError = "";
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Usuario no indicado";
                return 1;
            }
            logueado = true;
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Validar();
            filas[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Validar();
            if (!filas.TryGetValue(ProviderName, out object guardado))
            {
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            }
            var registros = guardado as object[] ?? new[] { guardado };
            RecsOut = registros.Length;
            OwnerData = Params;
            return registros;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Validar();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Validar();
            return string.Join(",", filas.Keys.OrderBy(k => k));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Validar();
            return parametros.TryGetValue(ProviderName, out object valores) ? valores : null;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Validar();
            OwnerData = RequestType;
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Validar();
            parametros[ProviderName] = Params;
            OwnerData = CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Validar();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Validar();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Validar();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Validar();
            empresa = pDataIN[0];
        }

        // Devuelve la empresa asignada y la sentencia recibida.
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Validar();
            pDataOUT = new[] { empresa }.Concat(pDataIN).ToArray();
            pStError = "";
            return 0;
        }
    }
}
