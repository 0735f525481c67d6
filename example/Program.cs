// Does the desktop client's part: creates KNmAccat as COM would, logs in and makes each call.
// Usage: dotnet run --project example -- <host> <port> <user> <password>
using System;
using KNmAccatBD;

// Exactly four arguments are required. Any other count prints the usage and exits with code 2,
// which keeps it apart from the login failure code 1.
if (args.Length != 4)
{
    Console.Error.WriteLine("Uso: <host> <puerto> <usuario> <clave>");
    return 2;
}

// Texto prints nested object arrays recursively inside braces, so an array holding 1 and "Ana"
// prints as {1, Ana}. Any other value goes through Convert.ToString.
string Texto(object valor) => valor is object[] arreglo ? "{" + string.Join(", ", Array.ConvertAll(arreglo, Texto)) + "}" : Convert.ToString(valor);

KNmAccat servidor = new KNmAccat();
// Set_Appserver has to come before any other call. The test LlamadaAntesDeSetAppserver expects a
// COMException when a call is made without it.
servidor.Set_Appserver(args[0], args[1]);
// owner starts as null and is passed by ref to each AS_ call that takes it, so whatever one call
// leaves in it goes into the next.
object salida, owner = null;
string error;
// ProgramLogin returns 1 on failure and puts the reason in error. The program stops there with
// exit code 1, because the calls that follow need a logged-in session.
if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error) == 1)
{
    Console.WriteLine("ProgramLogin: " + error);
    return 1;
}
Console.WriteLine("ProgramLogin: " + Texto(salida));

Console.WriteLine("Generic: " + servidor.Generic(new object[] { "NM", 2024 }, out salida) + " " + Texto(salida));
Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
servidor.ActualizarSalidas("KNMACCAT");
Console.WriteLine("ActualizarSalidas: enviado");
servidor.BuscarPathProgramaArreglo(new object[] { "KNmNomin", "KNmLiqui" }, "/empresa=1", "A", "ADMIN", out salida);
Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(salida));
Console.WriteLine("GenerarRMT: " + servidor.GenerarRMT(new object[] { "2024", "12" }));
servidor.AsignaEmpresa(new object[] { 1, "Empresa uno" });
Console.WriteLine("AsignaEmpresa: enviado");
Console.WriteLine("EjecutarSQL: " + servidor.EjecutarSQL(new object[] { "SELECT 1", 1 }, out salida, out error) + " " + Texto(salida));

int errores, registros;
object filas = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
// parametros starts as DBNull.Value. According to the tests, a null variant passed this way comes
// back from AS_GetRecords as an empty string.
object parametros = DBNull.Value;
Console.WriteLine("AS_ApplyUpdates: " + Texto(servidor.AS_ApplyUpdates("Empleados", filas, 0, out errores, ref owner)) + " errores " + errores);
Console.WriteLine("AS_GetRecords: " + Texto(servidor.AS_GetRecords("Empleados", -1, out registros, 0, "", ref parametros, ref owner)) + " registros " + registros);
Console.WriteLine("AS_GetProviderNames: " + Texto(servidor.AS_GetProviderNames()));
Console.WriteLine("AS_RowRequest: " + Texto(servidor.AS_RowRequest("Empleados", 1, 0, ref owner)));
Console.WriteLine("AS_GetParams: " + Texto(servidor.AS_GetParams("Empleados", ref owner)));
Console.WriteLine("AS_DataRequest: " + Texto(servidor.AS_DataRequest("Empleados", new object[] { "dato" })));
// parametros is passed by ref again, so it gets the name and value pair for the DELETE's :id
// placeholder before AS_Execute is called.
parametros = new object[] { "id", 2 };
servidor.AS_Execute("Empleados", "DELETE FROM Empleados WHERE id = :id", ref parametros, ref owner);
Console.WriteLine("AS_Execute: enviado");
// Dispose ends the session. The test Dispose_CierraLaSesion expects any later call on this object
// to throw COMException.
servidor.Dispose();
return 0;
