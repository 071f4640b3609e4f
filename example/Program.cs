// Does the COM client's part: creates KNmCaccf, connects, logs in and calls each member once.
// Usage: dotnet run --project example -- HOST PORT USER PASSWORD
using System;
using System.Runtime.InteropServices;

using KNmCaccfBD;

namespace Example
{
    class Program
    {
        /// <summary>
        /// Formats nested object arrays recursively, so { "a", { 1 } } prints as { a, { 1 } }, and
        /// null prints as null.
        /// </summary>
        static string Show(object value)
        {
            if (value is object[] array)
            {
                return "{ " + string.Join(", ", Array.ConvertAll(array, Show)) + " }";
            }
            return value == null ? "null" : value.ToString();
        }

        /// <summary>
        /// Only COMException is caught and printed, so one failing member does not stop the rest;
        /// any other exception ends the program.
        /// </summary>
        static void Call(string name, Func<object> call)
        {
            try
            {
                Console.WriteLine(name + ": " + Show(call()));
            }
            catch (COMException e)
            {
                Console.WriteLine(name + " COMException: " + e.Message);
            }
        }

        static void Main(string[] args)
        {
            // args[0] is the host, args[1] the port, args[2] the user and args[3] the password.
            KNmCaccf server = new KNmCaccf();
            server.Set_Appserver(args[0], args[1]);
            // The login's result code, data and error text are printed before anything else is
            // tried.
            int login = server.ProgramLogin(new object[] { args[2], args[3] }, out object loginData, out string loginError);
            Console.WriteLine("ProgramLogin: " + login + " " + Show(loginData) + " " + loginError);
            // The remaining members are called only when the login answers 0.
            if (login == 0)
            {
                // owner and parameters pass by ref through every call, so each call sees what the
                // previous one left in them.
                object owner = null;
                object parameters = new object[] { args[2] };
                // The out variable recsOut is read only after the call has filled it, since the
                // operands are evaluated left to right.
                Call("AS_GetRecords", () => Show(server.AS_GetRecords("dspProgramas", 2, out int recsOut, 0, "select", ref parameters, ref owner)) + " RecsOut " + recsOut + " OwnerData " + Show(owner));
                // The null second row makes a delta with one row that can be rejected.
                Call("AS_ApplyUpdates", () => Show(server.AS_ApplyUpdates("dspProgramas", new object[] { args[2], null }, -1, out int errors, ref owner)) + " ErrorCount " + errors + " OwnerData " + Show(owner));
                Call("AS_DataRequest", () => server.AS_DataRequest("dspProgramas", new object[] { args[3] }));
                Call("AS_GetProviderNames", () => server.AS_GetProviderNames());
                Call("AS_GetParams", () => server.AS_GetParams("dspProgramas", ref owner));
                Call("AS_RowRequest", () => server.AS_RowRequest("dspProgramas", args[2], 1, ref owner));
                // AS_Execute returns nothing, so the OwnerData it fills is shown instead.
                Call("AS_Execute", () => { server.AS_Execute("dspProgramas", "update", ref parameters, ref owner); return owner; });
                Call("Generic", () => server.Generic(new object[] { args[2], args[1] }, out object output) + " " + Show(output));
                Call("BuscarFechaServidor", () => server.BuscarFechaServidor());
                // Void members return ok, so Call has something to print.
                Call("ActualizarSalidas", () => { server.ActualizarSalidas(args[2]); return "ok"; });
                Call("BuscarPathProgramaArreglo", () => { server.BuscarPathProgramaArreglo(new object[] { "nomina", "kactus" }, "-p", "A", args[2], out object output); return output; });
                Call("GenerarRMT", () => server.GenerarRMT(new object[] { args[2], args[3] }));
                Call("AsignaEmpresa", () => { server.AsignaEmpresa(new object[] { args[0] }); return "ok"; });
                Call("EjecutarSQL", () => server.EjecutarSQL(new object[] { "select * from empleados where codigo = ?", args[2] }, out object output, out string error) + " " + Show(output) + " " + error);
            }
            // Releases the channel; later calls on this object throw.
            server.Dispose();
        }
    }
}
