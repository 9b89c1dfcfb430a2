using System.Net;
using System.Net.Sockets;
using System.Threading;
using AppServer;
using AppServerBridge;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// The stand-in server, started once in-process and left running, and one with a short idle time.
	/// </summary>
	public static class StandIn
	{
		public const string User = "ana";
		public const string Password = "secreto";
		public static readonly string Port = Start(600);
		public static readonly string IdlePort = Start(2);

		static string Start(int idleSeconds)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			new StandInServer(port, User, Password, idleSeconds);
			return port.ToString();
		}

		/// <summary>
		/// A client set up for the stand-in at port. Mono's net.tcp listener drops a connection that
		/// comes while it closes a session the client has just ended (the call then fails with
		/// "Connection reset by peer"), so a session ended just before is given time to close first.
		/// </summary>
		public static KNmMrvac Connect(string port)
		{
			Thread.Sleep(200);
			KNmMrvac client = new KNmMrvac();
			client.Set_Appserver("localhost", port);
			return client;
		}

		public static KNmMrvac Login(string port, string user = User, string password = Password)
		{
			KNmMrvac client = Connect(port);
			object dataOut;
			string error;
			Assert.Equal(1, client.ProgramLogin(new object[] { user, password }, out dataOut, out error));
			return client;
		}

		public static object[] Sql(KNmMrvac client, params object[] sqlAndValues)
		{
			object dataOut;
			string error;
			Assert.Equal(1, client.EjecutarSQL(sqlAndValues, out dataOut, out error));
			return (object[])dataOut;
		}
	}
}
