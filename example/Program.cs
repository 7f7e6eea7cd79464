// Plays the COM client's part: creates KBpMopre and calls it through IKBpMopre and IAppServer.
// Arguments: address (host:port), service path, user, provider.
using System;
using System.Runtime.InteropServices;
using KBpMopreBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // One object serves both interfaces: IKBpMopre for its own calls and IAppServer for
            // the AS_ provider calls.
            KBpMopre kbpmopre = new KBpMopre();
            IKBpMopre cliente = kbpmopre;
            Midas.IAppServer appServer = kbpmopre;
            try
            {
                // Set_Appserver has to come first, because calls without a channel fail with
                // COMException.
                cliente.Set_Appserver(args[0], args[1]);

                object dataOut;
                string txtError;
                int login = cliente.ProgramLogin(new object[] { args[2] }, out dataOut, out txtError);
                // dataOut is cast to an array only when the result is 0. Otherwise txtError holds
                // the reason.
                Console.WriteLine("ProgramLogin: " + login + " " + (login == 0 ? ((object[])dataOut)[0] : txtError));

                Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());

                int recsOut;
                // DBNull.Value as Params is passed on to the server as an empty array.
                object parametros = DBNull.Value, ownerData = "";
                object registros = appServer.AS_GetRecords(args[3], -1, out recsOut, 0, null, ref parametros, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + registros);
            }
            catch (COMException exc)
            {
                Console.WriteLine("COMException: " + exc.Message);
            }
            finally
            {
                // Dispose runs in finally, so the client is released even after a COMException.
                kbpmopre.Dispose();
            }
        }
    }
}
