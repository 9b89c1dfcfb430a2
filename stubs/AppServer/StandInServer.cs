// Stand-in for the application server behind IKNmMrvacWCF, which can't be had here: it hosts the
// library's contract over net.tcp with one in-memory SQLite database shared by all sessions.
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using AppServerBridge.ServiceReference;
using KactusDiscovery;
using Mono.Data.Sqlite;

namespace AppServer
{
	public class StandInServer : ServiceHost
	{
		public readonly SqliteConnection Db = new SqliteConnection("Data Source=:memory:");
		public readonly TimeSpan Idle;

		public StandInServer(int port, string user, string password, int idleSeconds) : base(typeof(AppServerService))
		{
			Idle = TimeSpan.FromSeconds(idleSeconds);
			Db.Open();
			AppServerService.Rows(Db, -1, "CREATE TABLE USUARIOS(USUARIO, CLAVE); CREATE TABLE PROGRAMAS(CODIGO, RUTA);"
				+ " CREATE TABLE SALIDAS(PROGRAMA, USUARIO, FECHA); CREATE TABLE RMT(EMPRESA, DATO);");
			AppServerService.Rows(Db, -1, "INSERT INTO USUARIOS VALUES (?, ?)", user, password);
			ServiceEndpoint endpoint = AddServiceEndpoint(typeof(IAppServerContract), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KNmMrvacWCF");
			ObjectArrayKnownType.Apply(endpoint.Contract);
			Open();
		}

		public static void Main(string[] args)
		{
			StandInServer server = new StandInServer(int.Parse(args[0]), args[1], args[2], args.Length > 3 ? int.Parse(args[3]) : 600);
			Console.WriteLine("Listening on net.tcp://localhost:" + args[0] + "/KNmMrvacWCF; Enter stops it.");
			// With no console input (started in the background) it runs until it is killed.
			if (Console.ReadLine() == null)
			{
				Thread.Sleep(Timeout.Infinite);
			}
			server.Close();
		}
	}
}
