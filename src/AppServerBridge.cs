/*
 * Bridges a COM client to a remote application server over a session-based WCF contract: the class
 * is COM-visible, implements both its own interface and Midas.IAppServer, and forwards every
 * member to the channel that Set_Appserver builds through KactusDiscovery.ServiceWrapper. The
 * expected call order is Set_Appserver, then ProgramLogin, then any other member. Set_Appserver
 * keeps the host and port values and ProgramLogin keeps its input, so InicializaServer can rebuild
 * the channel and log in again after a connection or timeout failure. Some members then retry the
 * call once. Every other failure is handed back to the COM caller as a COMException.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using Midas;
namespace AppServerBridge
{
	// Public Interface for the class to be made COM visible.
	[ComVisible(true)]
	[Guid("FA449990-AEC1-4163-9446-E764E4492C88")]
	public interface IAppServerClient
	{
		void Set_Appserver(string valueA, string valueB);
		/// <summary>
		/// Array arguments cross COM typed as object, and the implementation casts them to
		/// object[]; passing anything other than an array where one is expected ends in a
		/// COMException carrying the cast error.
		/// </summary>
		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
		int Generic(object pDataIN, out object pDataOUT);
		DateTime BuscarFechaServidor();
		void ActualizarSalidas(string pStCodProg);
		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
		int GenerarRMT(object pDataIN);
		void AsignaEmpresa(object pDataIN);
		int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
	}

	//The ProgId is used to instantiate the class through COM
	[ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true), Guid("6C3866FE-EF26-401A-B4B1-D66D840C4FD1"), ProgId("KNmMrvacBD.KNmMrvac")]
	public class KNmMrvac : IAppServerClient, Midas.IAppServer, System.IDisposable
	{

		//Global Variables
		ServiceReference.IAppServerContract channel;
		/// <summary>
		/// Holds the most recent ProgramLogin input unchanged, so InicializaServer can replay the
		/// same login on a rebuilt channel.
		/// </summary>
		object g_data_in;
		object g_data_out;
		string g_Txterror;
		/// <summary>
		/// Host and port as last given to Set_Appserver; InicializaServer reuses them, so they must
		/// be set before any reconnect can work.
		/// </summary>
		string g_host;
		string g_port;
		/// <summary>
		/// Appended after the exception type name when a call times out, or loses its connection in
		/// members that do not reconnect, so the user sees a prompt to sign in again.
		/// </summary>
		private string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


		#region IAppServer Members
		/// <summary>
		/// Forwards the update delta and retries once after a connection or timeout failure,
		/// rebuilding the channel and repeating the login first.
		/// </summary>
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			object rtn;

			try
			{
				rtn = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				// A null result is swapped for DBNull.Value, so the COM caller receives a DBNull
				// variant rather than a null reference.
				if (rtn == null)
				{
					return System.DBNull.Value;
				}
				else
				{
					return rtn;
				}
			}
			catch (System.ServiceModel.FaultException e)
			{
				// FaultException derives from CommunicationException, so this clause must stay
				// ahead of the reconnect clause; a fault raised by the server is reported and
				// never retried.
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				// The retry runs outside any try block, so a second failure, or a refused login
				// thrown by InicializaServer, reaches the caller without this method's own
				// wrapping.
				InicializaServer();
				rtn = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (rtn == null)
				{
					return System.DBNull.Value;
				}
				else
				{
					return rtn;
				}
			}
			catch (System.TimeoutException)
			{
				InicializaServer();
				rtn = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (rtn == null)
				{
					return System.DBNull.Value;
				}
				else
				{
					return rtn;
				}
			}
			catch (System.Exception e)
			{
				// The message is the exception's full type name joined directly to its text, with
				// no separator between them.
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
			}
		}

		/// <summary>
		/// Normalizes the COM arguments into the shape the contract needs, then follows the same
		/// single-retry pattern as AS_ApplyUpdates.
		/// </summary>
		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
			if (CommandText == null)
			{
				CommandText = "";
			}
			// DBNull is first replaced by an empty string, so it ends up wrapped below as a
			// one-element array holding "".
			if (Params is System.DBNull)
			{
				Params = "";
			}
			object[] parms;
			// An array passes through as is; any scalar is wrapped. For example, Params = 5
			// becomes {5}, and Params = DBNull becomes {""}.
			if (Params is object[] && !(Params is System.DBNull))
			{
				parms = (object[])Params;
			}
			else
			{
				parms = new object[1];
				parms[0] = Params;
			}
			object rtn;
			try
			{
				rtn = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parms, ref OwnerData);
				// The caller's ref Params is always reset to "" after a call; anything the server
				// writes back into parms is not returned to COM.
				Params = "";
				return rtn;
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				rtn = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parms, ref OwnerData);
				Params = "";
				return rtn;
			}
			catch (System.TimeoutException)
			{
				InicializaServer();
				rtn = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parms, ref OwnerData);
				Params = "";
				return rtn;
			}
			catch (System.Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
			}
		}

		/// <summary>
		/// Only connection failures are retried here; a timeout is reported as the inactivity
		/// message instead.
		/// </summary>
		public object AS_DataRequest(string ProviderName, object Data)
		{
			object[] parms;

			// Any value other than DBNull must already be an object[]; DBNull becomes a
			// one-element array holding "".
			if (!(Data is System.DBNull))
			{
				parms = (object[])Data;
			}
			else
			{
				parms = new object[1];
				parms[0] = "";
			}

			try
			{
				return channel.AS_DataRequest(ProviderName, parms);
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				return channel.AS_DataRequest(ProviderName, parms);
			}
			catch (System.TimeoutException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + InactivityMessage);
			}
			catch (System.Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
			}
		}

		public object AS_GetProviderNames()
		{
			try
			{
				return channel.AS_GetProviderNames();
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				// Reconnects and logs in again, then repeats the call once; AS_GetParams and
				// AS_RowRequest below use the same pattern.
				InicializaServer();
				return channel.AS_GetProviderNames();
			}
			catch (System.TimeoutException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + InactivityMessage);
			}
			catch (System.Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
			}
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			try
			{
				return channel.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				return channel.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (System.TimeoutException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + InactivityMessage);
			}
			catch (System.Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
			}
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			try
			{
				return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (System.TimeoutException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + InactivityMessage);
			}
			catch (System.Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
			}
		}

		/// <summary>
		/// Unlike the other IAppServer members, this one never reconnects; a connection failure is
		/// reported with its own message.
		/// </summary>
		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			try
			{
				channel.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch (System.TimeoutException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + InactivityMessage);
			}
			catch (System.Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
			}
		}

		#endregion

		/// <summary>
		/// Logs in on the current channel and returns the server's result code. A result of 0 is
		/// what InicializaServer treats as a refused login.
		/// </summary>
		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{
				// The input is stored before the cast and the call, so a later reconnect replays
				// exactly what COM passed, even if this call failed.
				g_data_in = p_data_in;
				object[] inicio = (object[])p_data_in;
				object[] obj;
				int result = channel.ProgramLogin(inicio, out obj, out p_txtError);
				p_data_out = obj;
				return result;
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				// A connection failure or timeout is returned as result 0 with the exception text
				// in p_txtError, and not thrown. This lets InicializaServer turn it into a
				// COMException with that text.
				p_data_out = 0;
				p_txtError = e.Message;
				return 0;
			}
			catch (System.TimeoutException e)
			{
				p_data_out = 0;
				p_txtError = e.Message;
				return 0;
			}
			catch (System.Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
		}

		/// <summary>
		/// DBNull input is sent as {""}; any other input must be an object[]. A lost connection is
		/// never retried here.
		/// </summary>
		public int Generic(object pDataIN, out object pDataOUT)
		{
			object[] parms;

			if (pDataIN is System.DBNull)
			{
				parms = new object[1];
				parms[0] = "";
			}
			else
			{
				parms = (object[])pDataIN;
			}

			try
			{
				object[] obj;
				int result = channel.Generic(parms, out obj);
				pDataOUT = obj;
				return result;
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				// Connection failures and timeouts both yield the type name plus the inactivity
				// message, prompting the user to sign in again.
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + InactivityMessage);
			}
			catch (System.TimeoutException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + InactivityMessage);
			}
			catch (System.Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
			}
		}

		public DateTime BuscarFechaServidor()
		{
			try
			{
				return channel.BuscarFechaServidor();
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				// In this group of members, the type name and the message text are separated by
				// two spaces, unlike the IAppServer members above.
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + InactivityMessage);
			}
			catch (System.TimeoutException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + InactivityMessage);
			}
			catch (System.Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			try
			{
				channel.ActualizarSalidas(pStCodProg);
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + InactivityMessage);
			}
			catch (System.TimeoutException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + InactivityMessage);
			}
			catch (System.Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		/// <summary>
		/// Sends the program array together with the three string parameters and hands back the
		/// server's output array through pDataOUT.
		/// </summary>
		public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
		{
			try
			{
				object[] arrPrg = (object[])pArrPrograma;
				object[] obj;
				channel.BuscarPathProgramaArreglo(arrPrg, pStParams, pStTipUsua, pStCodUsua, out obj);
				pDataOUT = obj;
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + InactivityMessage);
			}
			catch (System.TimeoutException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + InactivityMessage);
			}
			catch (System.Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		/// <summary>
		/// GenerarRMT and AsignaEmpresa below follow the same shape: cast the input to object[],
		/// forward it, and map failures to COMException without retrying.
		/// </summary>
		public int GenerarRMT(object pDataIN)
		{
			try
			{
				object[] parm = (object[])pDataIN;
				return channel.GenerarRMT(parm);
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + InactivityMessage);
			}
			catch (System.TimeoutException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + InactivityMessage);
			}
			catch (System.Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		public void AsignaEmpresa(object pDataIN)
		{
			try
			{
				object[] parm = (object[])pDataIN;
				channel.AsignaEmpresa(parm);
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + InactivityMessage);
			}
			catch (System.TimeoutException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + InactivityMessage);
			}
			catch (System.Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		/// <summary>
		/// Retries once after a connection failure or timeout, as AS_ApplyUpdates does, returning
		/// the server's code, its output array and its error text.
		/// </summary>
		public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
		{
			try
			{
				object[] parm = (object[])pDataIN;
				object[] obj;
				int result = channel.EjecutarSQL(parm, out obj, out pStError);
				pDataOUT = obj;
				return result;
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				// The retry repeats the cast because the locals from the try block are out of
				// scope in the catch block.
				object[] parm = (object[])pDataIN;
				object[] obj;
				int result = channel.EjecutarSQL(parm, out obj, out pStError);
				pDataOUT = obj;
				return result;
			}
			catch (System.TimeoutException)
			{
				InicializaServer();
				object[] parm = (object[])pDataIN;
				object[] obj;
				int result = channel.EjecutarSQL(parm, out obj, out pStError);
				pDataOUT = obj;
				return result;
			}
			catch (System.Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		private void InicializaServer()
		{
			Set_Appserver(g_host, g_port);
			// InicializaServer rebuilds the channel from the last Set_Appserver arguments and
			// replays the last ProgramLogin input, because the contract requires a session and a
			// new channel starts with none. A refused login (result 0) is turned into a COMException
			// carrying the server's error text, so a retry in a caller never runs against an
			// unauthenticated session.
			if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 0)
			{
				throw new System.Runtime.InteropServices.COMException(g_Txterror);
			}
		}

		/// <summary>
		/// The endpoint values are kept so InicializaServer can rebuild an identical channel later;
		/// a previous channel is aborted first. This must be called before any other member, since
		/// channel is null until then.
		/// </summary>
		public void Set_Appserver(string valueA, string valueB)
		{
			g_host = valueA;
			g_port = valueB;
			if (channel != null)
			{
				(channel as System.ServiceModel.IClientChannel).Abort();
			}
			channel = new KactusDiscovery.ServiceWrapper<ServiceReference.IAppServerContract>(valueA,valueB).Channel;

		}

		private void OnChannelFaulted(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Releases the channel if one was ever built; before Set_Appserver, there is nothing to
		/// release.
		/// </summary>
		public void Dispose()
		{
			if (channel != null)
			{
				// A faulted WCF channel cannot be closed gracefully, because Close would throw, so
				// it is aborted; a channel in any other state is closed normally.
				if ((channel as System.ServiceModel.IClientChannel).State == System.ServiceModel.CommunicationState.Faulted)
				{
					(channel as System.ServiceModel.IClientChannel).Abort();
				}
				else
				{
					(channel as System.ServiceModel.IClientChannel).Close();
				}
			}
		}

	}
}
