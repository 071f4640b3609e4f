// Stand-in for the app server behind IKNmCaccfWCF, a host program that can't be had here. It is a
// plain WCF host, run by Mono, that answers each call from the call's own arguments and the
// session's user, so that the code of KNmCaccfBD can run. No database, no files, no settings.
// Start: mono stubs/AppServer/bin/Debug/net48/AppServer.exe PORT; it runs until stdin closes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

using KNmCaccfBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KNmCaccfWCF : IKNmCaccfWCF
    {
        private string usuario;
        private object empresa;
        private Dictionary<string, object> parametros = new Dictionary<string, object>();

        private string Usuario()
        {
            if (usuario == null)
            {
                throw new FaultException("La sesión no ha hecho ProgramLogin");
            }
            return usuario;
        }

        private static string Requerido(string valor, string nombre)
        {
            if (string.IsNullOrEmpty(valor))
            {
                throw new FaultException("Falta " + nombre);
            }
            return valor;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN[0] as string;
            string password = pDataIN[1] as string;
            pDataOUT = null;
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
            {
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Usuario();
            Requerido(ProviderName, "el nombre del proveedor");
            // A row with nothing in it is rejected; the answer lists the rejected rows' positions.
            object[] filas = Delta as object[] ?? new object[] { Delta };
            object[] rechazadas = Enumerable.Range(0, filas.Length).Where(i => filas[i] == null).Cast<object>().ToArray();
            ErrorCount = rechazadas.Length;
            OwnerData = filas.Length - ErrorCount;
            return ErrorCount == 0 ? null : rechazadas;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Usuario();
            Requerido(ProviderName, "el nombre del proveedor");
            parametros[ProviderName] = Params;
            OwnerData = Params;
            RecsOut = Count;
            return Enumerable.Range(1, Count).Select(i => (object)(ProviderName + ":" + CommandText + ":" + i)).ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Usuario();
            return new object[] { Requerido(ProviderName, "el nombre del proveedor"), Data };
        }

        public object AS_GetProviderNames()
        {
            Usuario();
            return string.Join(",", parametros.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Usuario();
            object lret;
            parametros.TryGetValue(Requerido(ProviderName, "el nombre del proveedor"), out lret);
            return lret;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Usuario();
            return new object[] { Requerido(ProviderName, "el nombre del proveedor"), Row, RequestType };
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            string user = Usuario();
            parametros[Requerido(ProviderName, "el nombre del proveedor")] = Params;
            OwnerData = user + ": " + Requerido(CommandText, "el texto del comando");
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Usuario();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Usuario();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Usuario();
            Requerido(pStCodProg, "el código del programa");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Usuario();
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Usuario();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Usuario();
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Usuario();
            Requerido(pDataIN[0] as string, "el texto SQL");
            pDataOUT = new object[] { empresa }.Concat(pDataIN).ToArray();
            pStError = "";
            return 0;
        }
    }

    /// <summary>
    /// Mono ignores ServiceKnownType on synchronous operations, so every serializer is given
    /// object[] as a known type here.
    /// </summary>
    class ConObjectArray : DataContractSerializerOperationBehavior
    {
        public ConObjectArray(OperationDescription operation) : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    /// <summary>
    /// Mono writes fault replies without RelatesTo, so the client never matches them. Each fault
    /// is built here from the exception's message, relating to the request's MessageId, with an
    /// explicit fault code: Mono can't write the empty one of FaultException(string).
    /// </summary>
    class ManejadorFallas : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(FaultCode.CreateSenderFaultCode("Error", "http://kactus"), error.Message), "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        public void Validate(ServiceDescription description, ServiceHostBase host)
        {
        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            ServiceHost host = new ServiceHost(typeof(KNmCaccfWCF));
            string address = "net.tcp://localhost:" + args[0] + "/IKNmCaccfWCF";
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmCaccfWCF), new NetTcpBinding(SecurityMode.None), address);
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ConObjectArray(operation));
            }
            host.Description.Behaviors.Add(new ManejadorFallas());
            host.Open();
            Console.WriteLine("Escuchando en " + address);
            Console.In.ReadToEnd();
            host.Close();
        }
    }
}
