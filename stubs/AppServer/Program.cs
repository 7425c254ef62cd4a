// Stand-in for the WCF application server that AppServerClient calls: another program that can't
// be had here. It hosts IAppServerContract over net.tcp under Mono, one service instance per
// session, and answers each operation from what it is sent.
// Run: mono stubs/AppServer/bin/Debug/net48/AppServer.exe PORT
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using AppServerBridge.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServer : IAppServerContract
    {
        private string usuario;
        private readonly List<string> proveedores = new List<string>();

        private void Sesion()
        {
            if (usuario == null) throw new FaultException("No login in this session");
        }

        private void Sesion(string proveedor)
        {
            Sesion();
            if (!proveedores.Contains(proveedor)) proveedores.Add(proveedor);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Login refused: user and password are required";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion(ProviderName);
            ErrorCount = 0;
            OwnerData = Delta;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion(ProviderName);
            RecsOut = Params.Length;
            OwnerData = CommandText;
            return Params;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(",", proveedores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion(ProviderName);
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion(ProviderName);
            OwnerData = RequestType;
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion(ProviderName);
            Params = CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Console.WriteLine("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[] { pStParams, pStTipUsua, pStCodUsua }.Concat(pArrPrograma).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            Console.WriteLine("AsignaEmpresa " + string.Join(",", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }

    // Mono ignores [ServiceKnownType] on operations, so object[] is made known to each serializer here.
    public class ConArreglos : DataContractSerializerOperationBehavior
    {
        public ConArreglos(OperationDescription operacion) : base(operacion) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    // Mono sends neither a FaultException's own text nor a RelatesTo header with the fault, so the
    // client would wait for its reply until it times out. This builds that fault itself.
    public class Faltas : IServiceBehavior, IErrorHandler
    {
        public void AddBindingParameters(ServiceDescription servicio, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parametros) { }

        public void Validate(ServiceDescription servicio, ServiceHostBase host) { }

        public void ApplyDispatchBehavior(ServiceDescription servicio, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers) dispatcher.ErrorHandlers.Add(this);
        }

        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var direccion = new Uri("net.tcp://localhost:" + args[0] + "/AppServer");
            var host = new ServiceHost(typeof(AppServer), direccion);
            var endpoint = host.AddServiceEndpoint(typeof(IAppServerContract), new NetTcpBinding(SecurityMode.None), "");
            foreach (var operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new ConArreglos(operacion));
            }
            host.Description.Behaviors.Add(new Faltas());
            host.Open();
            Console.WriteLine("AppServer listening on " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
