using System;
using System.Runtime.InteropServices;
using AppServerBridge;
using Xunit;
using static Tests.StandIn;

namespace Tests
{
	public class JobTests
	{
		[Fact]
		public void LoginAcceptsTheUserAndRefusesAWrongPasswordWithTheServersText()
		{
			using (KNmMrvac client = Connect(Port))
			{
				object dataOut;
				string error;
				// A wrong password gives 0 and the server's text in error, with no exception, and
				// the same client can still log in afterwards.
				Assert.Equal(0, client.ProgramLogin(new object[] { User, "mala" }, out dataOut, out error));
				Assert.Equal("Usuario o clave no válidos", error);
				Assert.Equal(1, client.ProgramLogin(new object[] { User, Password }, out dataOut, out error));
				Assert.Equal(new object[] { User }, dataOut);
			}
		}

		[Fact]
		public void ServerDateIsTheServersClock()
		{
			using (KNmMrvac client = Login(Port))
			{
				// Only a two-minute window is checked, because the server runs in this process on
				// the same clock.
				Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
			}
		}

		[Fact]
		public void EjecutarSQLBindsValuesAndReportsDatabaseErrors()
		{
			using (KNmMrvac client = Login(Port))
			{
				Sql(client, "CREATE TABLE SQLTEST(A, B)");
				// Values after the SQL text are bound in order to its ? placeholders, here 1 and
				// "uno".
				Sql(client, "INSERT INTO SQLTEST VALUES (?, ?)", 1, "uno");
				// The result is an array of rows, and each row is an object[] of the selected
				// columns.
				Assert.Equal(new object[] { new object[] { "uno" } }, Sql(client, "SELECT B FROM SQLTEST WHERE A = ?", 1));
				object dataOut;
				string error;
				// A SQLite error comes back as 0, with the database message in error, and that
				// message names the missing table.
				Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT * FROM NOEXISTE" }, out dataOut, out error));
				Assert.Contains("NOEXISTE", error);
			}
		}

		[Fact]
		public void ProviderNamesAreTheServersTables()
		{
			using (KNmMrvac client = Login(Port))
			{
				object[] names = (object[])client.AS_GetProviderNames();
				Assert.Contains("USUARIOS", names);
				Assert.Contains("RMT", names);
			}
		}

		[Fact]
		public void GetRecordsReadsTheProvidersTableOrTheCommandWithAScalarParam()
		{
			using (KNmMrvac client = Login(Port))
			{
				Sql(client, "CREATE TABLE REC(A, B)");
				Sql(client, "INSERT INTO REC VALUES (1, 'uno'), (2, 'dos'), (3, 'tres')");
				int recsOut;
				// With DBNull as Params and null as CommandText, the test expects the whole REC
				// table and Params back as an empty string.
				object parms = DBNull.Value;
				object owner = "propio";
				object rows = client.AS_GetRecords("REC", -1, out recsOut, 0, null, ref parms, ref owner);
				Assert.Equal(3, recsOut);
				// SQLite returns integers as Int64, hence 2L, and index 1 is the second inserted
				// row.
				Assert.Equal(new object[] { 2L, "dos" }, ((object[])rows)[1]);
				Assert.Equal("", parms);
				parms = 2;
				// Count 1 caps the result: A >= 2 matches two rows, but only "dos" comes back,
				// RecsOut is 1 and OwnerData is unchanged.
				rows = client.AS_GetRecords("REC", 1, out recsOut, 0, "SELECT B FROM REC WHERE A >= ?", ref parms, ref owner);
				Assert.Equal(new object[] { new object[] { "dos" } }, rows);
				Assert.Equal(1, recsOut);
				Assert.Equal("propio", owner);
			}
		}

		[Fact]
		public void ApplyUpdatesAnswersDBNullWhenAllRowsGoInElseTheirErrors()
		{
			using (KNmMrvac client = Login(Port))
			{
				Sql(client, "CREATE TABLE UPD(A UNIQUE)");
				int errorCount;
				object owner = null;
				Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("UPD", new object[] { new object[] { 1 }, new object[] { 2 } }, -1, out errorCount, ref owner));
				Assert.Equal(0, errorCount);
				// The duplicate 1 breaks UNIQUE while 3 still goes in, because rows are applied
				// one at a time and each error is collected.
				object errors = client.AS_ApplyUpdates("UPD", new object[] { new object[] { 1 }, new object[] { 3 } }, -1, out errorCount, ref owner);
				Assert.Equal(1, errorCount);
				Assert.Contains("UNIQUE", (string)((object[])errors)[0]);
				// Three rows: 1 and 2 from the first call and 3 from the second.
				Assert.Equal(3, Sql(client, "SELECT * FROM UPD").Length);
			}
		}

		[Fact]
		public void ExecuteRunsTheCommandWithArrayOrScalarParams()
		{
			using (KNmMrvac client = Login(Port))
			{
				Sql(client, "CREATE TABLE EXE(A, B)");
				object parms = new object[] { 1, "x" };
				object owner = null;
				// An object[] Params binds its items in order.
				client.AS_Execute("EXE", "INSERT INTO EXE VALUES (?, ?)", ref parms, ref owner);
				// A single non-array value is bound as the only parameter.
				parms = "y";
				client.AS_Execute("EXE", "INSERT INTO EXE VALUES (2, ?)", ref parms, ref owner);
				Assert.Equal(new object[] { new object[] { 1L, "x" }, new object[] { 2L, "y" } }, Sql(client, "SELECT * FROM EXE"));
			}
		}

		[Fact]
		public void GetParamsAndRowRequestDescribeAndReadTheProvider()
		{
			using (KNmMrvac client = Login(Port))
			{
				Sql(client, "CREATE TABLE FIL(CODIGO, NOMBRE)");
				Sql(client, "INSERT INTO FIL VALUES ('a', 'uno'), ('b', 'dos')");
				object owner = null;
				Assert.Equal(new object[] { "CODIGO", "NOMBRE" }, client.AS_GetParams("FIL", ref owner));
				// Row is a SQLite rowid: 2 is the second inserted row, and 9 matches nothing,
				// which gives null.
				Assert.Equal(new object[] { "b", "dos" }, client.AS_RowRequest("FIL", 2, 0, ref owner));
				Assert.Null(client.AS_RowRequest("FIL", 9, 0, ref owner));
			}
		}

		[Fact]
		public void DataRequestAndGenericSendDBNullAsOneEmptyString()
		{
			using (KNmMrvac client = Login(Port))
			{
				// DBNull is expected to reach the server as a one-element array holding an empty
				// string, which the server echoes back.
				Assert.Equal(new object[] { "" }, client.AS_DataRequest("X", DBNull.Value));
				Assert.Equal(new object[] { 1, "x" }, client.AS_DataRequest("X", new object[] { 1, "x" }));
				object dataOut;
				// Generic also echoes its input and returns its length, so DBNull counts as one
				// element.
				Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
				Assert.Equal(new object[] { "" }, dataOut);
				Assert.Equal(2, client.Generic(new object[] { "a", 7 }, out dataOut));
				Assert.Equal(new object[] { "a", 7 }, dataOut);
			}
		}

		[Fact]
		public void ProgramExitsAndPathsAreRecordedAndLookedUp()
		{
			using (KNmMrvac client = Login(Port))
			{
				client.ActualizarSalidas("NOM01");
				Assert.Equal(new object[] { new object[] { User } }, Sql(client, "SELECT USUARIO FROM SALIDAS WHERE PROGRAMA = ?", "NOM01"));
				Sql(client, "INSERT INTO PROGRAMAS VALUES (?, ?)", "NOM02", "/programas/nom02");
				object paths;
				// Paths come back in the order of the codes, and an unknown code gives null.
				client.BuscarPathProgramaArreglo(new object[] { "NOM02", "NOM99" }, "", "A", User, out paths);
				Assert.Equal(new object[] { "/programas/nom02", null }, paths);
			}
		}

		[Fact]
		public void GenerarRMTCountsTheRowsOfTheAssignedCompany()
		{
			using (KNmMrvac client = Login(Port))
			{
				client.AsignaEmpresa(new object[] { "E1" });
				// Each call adds a row for the last assigned company and returns that company's
				// count: E1 goes to 1 then 2, and E2 starts again at 1.
				Assert.Equal(1, client.GenerarRMT(new object[] { "d1" }));
				Assert.Equal(2, client.GenerarRMT(new object[] { "d2" }));
				client.AsignaEmpresa(new object[] { "E2" });
				Assert.Equal(1, client.GenerarRMT(new object[] { "d3" }));
			}
		}

		[Fact]
		public void ACallAfterDisposeFails()
		{
			KNmMrvac client = Login(Port);
			client.Dispose();
			Assert.Throws<COMException>(() => client.BuscarFechaServidor());
		}

		[Fact]
		public void ACallBeforeLoginReachesTheCallerAsCOMExceptionWithTheServersFault()
		{
			using (KNmMrvac client = Connect(Port))
			{
				// The server's fault text is expected unchanged as the COMException message.
				Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => client.AS_GetProviderNames()).Message);
			}
		}
	}
}
