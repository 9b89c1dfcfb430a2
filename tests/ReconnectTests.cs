using System.Runtime.InteropServices;
using System.Threading;
using AppServerBridge;
using Xunit;
using static Tests.StandIn;

namespace Tests
{
	/// <summary>
	/// Against the stand-in with a short idle time: after the wait the server has dropped the session.
	/// </summary>
	public class ReconnectTests
	{
		static void WaitPastIdle()
		{
			// Three seconds is longer than IdlePort's two-second idle time.
			Thread.Sleep(3000);
		}

		[Fact]
		public void ARetryingCallAnswersThroughANewSessionLoggedInWithTheReplayedInput()
		{
			using (KNmMrvac client = Login(IdlePort))
			{
				WaitPastIdle();
				Assert.Equal(new object[] { new object[] { 5L } }, Sql(client, "SELECT ?", 5));
			}
		}

		[Fact]
		public void ARefusedReLoginEndsTheRetryingCallWithTheServersText()
		{
			using (KNmMrvac admin = Login(IdlePort))
			{
				Sql(admin, "INSERT INTO USUARIOS VALUES (?, ?)", "luis", "uno");
			}
			using (KNmMrvac client = Login(IdlePort, "luis", "uno"))
			{
				// The password changes inside the session, so the replayed login is refused after
				// the wait.
				Sql(client, "UPDATE USUARIOS SET CLAVE = ? WHERE USUARIO = ?", "dos", "luis");
				WaitPastIdle();
				object dataOut;
				string error;
				COMException e = Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
				Assert.Contains("Usuario o clave no válidos", e.Message);
			}
		}

		[Fact]
		public void ADroppedSessionFailsLoginWithAnErrorTextAndOtherCallsWithTheInactivityText()
		{
			using (KNmMrvac client = Login(IdlePort))
			{
				WaitPastIdle();
				Assert.Contains("inactividad", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
			}
			using (KNmMrvac client = Login(IdlePort))
			{
				WaitPastIdle();
				object dataOut;
				string error;
				Assert.Equal(0, client.ProgramLogin(new object[] { User, Password }, out dataOut, out error));
				Assert.NotEmpty(error);
			}
		}
	}
}
