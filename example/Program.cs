// The COM client's part: creates KNmMrvac as the COM runtime would and makes the calls a client's data layer makes.
using System;
using System.Linq;
using AppServerBridge;

namespace Example
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			using (KNmMrvac client = new KNmMrvac())
			{
				// Arguments are host, port, user and password, then an optional SQL statement;
				// with fewer than four, indexing args throws IndexOutOfRangeException.
				client.Set_Appserver(args[0], args[1]);
				object dataOut;
				string error;
				// Login returns 1 on success, and any other value is a refusal with the reason in
				// error.
				if (client.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) != 1)
				{
					Console.WriteLine("Login refused: " + error);
					return 1;
				}
				Console.WriteLine("Server date: " + client.BuscarFechaServidor());
				Console.WriteLine("Providers: " + string.Join(", ", (object[])client.AS_GetProviderNames()));
				if (args.Length > 4)
				{
					if (client.EjecutarSQL(new object[] { args[4] }, out dataOut, out error) == 1)
					{
						// On success dataOut holds one object[] per row, and a null column value
						// prints as NULL.
						foreach (object[] row in (object[])dataOut)
						{
							Console.WriteLine(string.Join(" | ", row.Select(value => value ?? "NULL")));
						}
					}
					else
					{
						Console.WriteLine("SQL error: " + error);
					}
				}
			}
			return 0;
		}
	}
}
