using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
	/// <summary>
	/// Opens a session channel of T to the application server at net.tcp://{host}:{port}/KNmMrvacWCF.
	/// </summary>
	public class ServiceWrapper<T>
	{
		public T Channel { get; private set; }

		public ServiceWrapper(string host, string port)
		{
			ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + host + ":" + port + "/KNmMrvacWCF");
			ObjectArrayKnownType.Apply(factory.Endpoint.Contract);
			Channel = factory.CreateChannel();
		}
	}

	/// <summary>
	/// Serializer behaviour that knows object[] in every operation, on the client and on the server.
	/// </summary>
	public class ObjectArrayKnownType : DataContractSerializerOperationBehavior
	{
		public ObjectArrayKnownType(OperationDescription operation) : base(operation) { }

		public static void Apply(ContractDescription contract)
		{
			foreach (OperationDescription operation in contract.Operations)
			{
				operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
				operation.Behaviors.Add(new ObjectArrayKnownType(operation));
			}
		}

		public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
		{
			// Mono's WCF adds [ServiceKnownType] only on the async path, so sync operations get it here.
			List<Type> types = new List<Type>(knownTypes);
			types.Add(typeof(object[]));
			return base.CreateSerializer(type, name, ns, types);
		}
	}
}
