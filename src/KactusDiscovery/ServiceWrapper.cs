using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the channel to the application server: valueA is its host and valueB its port, and
    /// the service listens at net.tcp://{valueA}:{valueB}/{name of the contract}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
            TiposConocidos.Aplicar(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Mono's WCF ignores [ServiceKnownType] on synchronous operations: its formatter never hands
    /// the operation's known types to the serializer, so an object[] inside an object parameter or
    /// result fails on the side that writes it. This behaviour adds them; the client and the
    /// server put it on each operation of their endpoint. The known types of the whole contract
    /// are handed to every operation, since AS_GetProviderNames, which carries the provider names
    /// as an object[], has no [ServiceKnownType] of its own.
    /// </summary>
    public class TiposConocidos : DataContractSerializerOperationBehavior
    {
        private readonly List<Type> tipos;

        public TiposConocidos(OperationDescription operacion, List<Type> tipos) : base(operacion)
        {
            this.tipos = tipos;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Union(tipos).ToList());
        }

        public static void Aplicar(ServiceEndpoint endpoint)
        {
            List<Type> tipos = endpoint.Contract.Operations.SelectMany(o => o.KnownTypes).Distinct().ToList();
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new TiposConocidos(operacion, tipos));
            }
        }
    }
}
