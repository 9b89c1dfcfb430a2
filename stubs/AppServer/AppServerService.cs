// Stand-in for the application server behind IKNmMrvacWCF: one instance per session, answering
// each call from the shared SQLite database of its StandInServer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using AppServerBridge.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
	// Mono sends a FaultException's own text to the client only with exception details on.
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class AppServerService : IAppServerContract
	{
		readonly StandInServer server = (StandInServer)OperationContext.Current.Host;
		DateTime lastCall = DateTime.Now;
		string user;
		object company;

		/// <summary>
		/// Runs sql with the values bound to its ? placeholders and returns at most count rows
		/// (all when count is -1), each an object[] of column values with NULL as null.
		/// </summary>
		public static object[] Rows(SqliteConnection db, int count, string sql, params object[] values)
		{
			lock (db)
			{
				using (SqliteCommand command = new SqliteCommand(sql, db))
				{
					foreach (object value in values)
					{
						command.Parameters.Add(new SqliteParameter { Value = value });
					}
					List<object> rows = new List<object>();
					using (SqliteDataReader reader = command.ExecuteReader())
					{
						while (rows.Count != count && reader.Read())
						{
							object[] row = new object[reader.FieldCount];
							reader.GetValues(row);
							rows.Add(Array.ConvertAll(row, value => value is DBNull ? null : value));
						}
					}
					return rows.ToArray();
				}
			}
		}

		object[] Rows(string sql, params object[] values)
		{
			return Rows(server.Db, -1, sql, values);
		}

		static string Quote(string name)
		{
			return "\"" + name.Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// A call that comes more than the idle time after the previous one finds the session
		/// dropped, as the real server drops idle sessions: its channel is aborted, nothing answers.
		/// </summary>
		void Begin(bool needsLogin = true)
		{
			bool idle = DateTime.Now - lastCall > server.Idle;
			lastCall = DateTime.Now;
			if (idle)
			{
				OperationContext.Current.Channel.Abort();
				throw new CommunicationException("Sesión caducada");
			}
			if (needsLogin && user == null)
			{
				throw new FaultException("Sesión no iniciada");
			}
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Begin(false);
			pDataOUT = new object[0];
			pStError = "";
			if (Rows("SELECT USUARIO FROM USUARIOS WHERE USUARIO = ? AND CLAVE = ?", pDataIN[0], pDataIN[1]).Length == 0)
			{
				pStError = "Usuario o clave no válidos";
				return 0;
			}
			user = (string)pDataIN[0];
			pDataOUT = new object[] { user };
			return 1;
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Begin();
			pStError = "";
			try
			{
				pDataOUT = Rows((string)pDataIN[0], pDataIN.Skip(1).ToArray());
				return 1;
			}
			catch (SqliteException e)
			{
				pDataOUT = new object[0];
				pStError = e.Message;
				return 0;
			}
		}

		public DateTime BuscarFechaServidor()
		{
			Begin();
			return DateTime.Now;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			Begin();
			Rows("INSERT INTO SALIDAS VALUES (?, ?, ?)", pStCodProg, user, DateTime.Now);
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			Begin();
			company = pDataIN[0];
		}

		public int GenerarRMT(object[] pDataIN)
		{
			Begin();
			Rows("INSERT INTO RMT VALUES (?, ?)", company, pDataIN[0]);
			return Convert.ToInt32(((object[])Rows("SELECT COUNT(*) FROM RMT WHERE EMPRESA = ?", company)[0])[0]);
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			Begin();
			pDataOUT = Array.ConvertAll(pArrPrograma, code => Rows("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", code).Select(row => ((object[])row)[0]).FirstOrDefault());
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			Begin();
			pDataOUT = pDataIN;
			return pDataIN.Length;
		}

		public object AS_GetProviderNames()
		{
			Begin();
			return Array.ConvertAll(Rows("SELECT name FROM sqlite_master WHERE type = 'table'"), row => ((object[])row)[0]);
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			Begin();
			object[] rows = Rows(server.Db, Count, CommandText == "" ? "SELECT * FROM " + Quote(ProviderName) : CommandText, Params);
			RecsOut = rows.Length;
			return rows;
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			Begin();
			List<object> errors = new List<object>();
			foreach (object[] row in (object[])Delta)
			{
				try
				{
					Rows("INSERT INTO " + Quote(ProviderName) + " VALUES (" + string.Join(", ", row.Select(value => "?")) + ")", row);
				}
				catch (SqliteException e)
				{
					errors.Add(e.Message);
				}
			}
			ErrorCount = errors.Count;
			return errors.Count == 0 ? null : errors.ToArray();
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			Begin();
			Rows(CommandText, Params as object[] ?? new[] { Params });
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			Begin();
			return Array.ConvertAll(Rows("PRAGMA table_info(" + Quote(ProviderName) + ")"), row => ((object[])row)[1]);
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			Begin();
			return Rows("SELECT * FROM " + Quote(ProviderName) + " WHERE rowid = ?", Row).FirstOrDefault();
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			Begin();
			return Data;
		}
	}
}
