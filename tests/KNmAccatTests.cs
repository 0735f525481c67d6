/*
 * xUnit tests that drive KNmAccat against one server process, which the ServidorPrueba class
 * fixture shares across the whole class. They check the values returned and, through Recibio, the
 * lines the server prints for each call. Most tests get a logged-in client from Conectar. A few
 * build the client by hand to test a failed login, calls before login and calls before
 * Set_Appserver. Server state lasts between tests until Reiniciar restarts the process, so the
 * tests that store rows use provider names of their own.
 */
namespace KNmAccatBD.Tests
{
    using System;
    using System.Runtime.InteropServices;
    using Xunit;

    public class KNmAccatTests : IClassFixture<ServidorPrueba>
    {
        /// <summary>
        /// This is the text a COMException message is expected to end with when a call on a session
        /// dropped by a restart is not repeated.
        /// </summary>
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly ServidorPrueba servidor;

        public KNmAccatTests(ServidorPrueba servidor)
        {
            this.servidor = servidor;
        }

        [Fact]
        public void ProgramLogin_ConectaYRechazaClaveErronea()
        {
            KNmAccat cliente = new KNmAccat();
            cliente.Set_Appserver("localhost", servidor.Puerto);
            object salida;
            string error;
            // A successful login returns 0, and salida is expected to hold only the user name.
            Assert.Equal(0, cliente.ProgramLogin(new object[] { ServidorPrueba.Usuario, ServidorPrueba.Clave }, out salida, out error));
            Assert.Equal(new object[] { ServidorPrueba.Usuario }, salida);

            // The same client logs in again with a wrong password. The result is 1, and the
            // server's reason comes back in error unchanged.
            Assert.Equal(1, cliente.ProgramLogin(new object[] { ServidorPrueba.Usuario, "otra" }, out salida, out error));
            Assert.Equal("Usuario o clave no válidos", error);
        }

        [Fact]
        public void LlamadasDeNegocio_DevuelvenLoQueCalculaElServidor()
        {
            KNmAccat cliente = servidor.Conectar();
            object salida;
            string error;
            // Generic is expected to return the number of input elements, 2 here, and to echo the
            // input array in salida.
            Assert.Equal(2, cliente.Generic(new object[] { "NM", 7 }, out salida));
            Assert.Equal(new object[] { "NM", 7 }, salida);
            // The server and the tests run on the same machine, so the server's date only has to
            // fall within one minute either way of the local clock.
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            cliente.BuscarPathProgramaArreglo(new object[] { "KNmNomin" }, "/e=1", "A", "ADMIN", out salida);
            // Each program name gets ".exe " plus the parameter string, so "KNmNomin" with "/e=1"
            // gives "KNmNomin.exe /e=1".
            Assert.Equal(new object[] { "KNmNomin.exe /e=1" }, salida);
            Assert.Equal(3, cliente.GenerarRMT(new object[] { "2024", "12", "1" }));
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 1" }, salida);
            Assert.Equal("", error);
        }

        [Fact]
        public void ActualizarSalidasYAsignaEmpresa_LleganAlServidor()
        {
            KNmAccat cliente = servidor.Conectar();
            cliente.ActualizarSalidas("KNMSAL");
            cliente.AsignaEmpresa(new object[] { 9, "Empresa nueve" });
            // These two calls return nothing, so delivery is checked in the server's printed
            // lines. Recibio polls for up to five seconds, because the output is read
            // asynchronously.
            Assert.True(servidor.Recibio("ActualizarSalidas(KNMSAL)"));
            Assert.True(servidor.Recibio("AsignaEmpresa(9, Empresa nueve)"));
        }

        [Fact]
        public void Proveedores_FilasAplicadasVuelvenYLasLlamadasLlegan()
        {
            KNmAccat cliente = servidor.Conectar();
            object owner = null;
            object parametros = new object[] { "activo" };
            int errores, registros;
            // Two rows are applied to Cargos. With Count 1, GetRecords below is expected to return
            // only the first row.
            cliente.AS_ApplyUpdates("Cargos", new object[] { new object[] { 1, "Jefe" }, new object[] { 2, "Analista" } }, 0, out errores, ref owner);
            Assert.Equal(0, errores);
            Assert.Equal(new object[] { new object[] { 1, "Jefe" } }, cliente.AS_GetRecords("Cargos", 1, out registros, 0, "", ref parametros, ref owner));
            Assert.Equal(1, registros);
            // parametros went in as a one-element array and is expected back as an empty string.
            Assert.Equal("", parametros);
            // Row is a zero-based index here, so 1 selects the second row, Analista.
            Assert.Equal(new object[] { 2, "Analista" }, cliente.AS_RowRequest("Cargos", 1, 0, ref owner));
            Assert.Contains("Cargos", ((string)cliente.AS_GetProviderNames()).Split(','));

            // AS_GetParams is expected to return the provider's row count, which is 2 after the
            // apply above.
            Assert.Equal(2, cliente.AS_GetParams("Cargos", ref owner));
            Assert.Equal(new object[] { "dato" }, cliente.AS_DataRequest("Cargos", new object[] { "dato" }));
            parametros = new object[] { "id", 2 };
            cliente.AS_Execute("Cargos", "DELETE FROM Cargos WHERE id = :id", ref parametros, ref owner);
            // In the printed line the parameter array appears in braces and the null owner as the
            // word null.
            Assert.True(servidor.Recibio("AS_Execute(Cargos, DELETE FROM Cargos WHERE id = :id, {id, 2}, null)"));
        }

        [Fact]
        public void Dispose_CierraLaSesion()
        {
            KNmAccat cliente = servidor.Conectar();
            cliente.Dispose();
            object salida;
            // Once the client is disposed, any call is expected to throw COMException rather than
            // open a new session.
            Assert.Throws<COMException>(() => cliente.Generic(new object[] { 1 }, out salida));
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMExceptionConSuTexto()
        {
            KNmAccat cliente = new KNmAccat();
            cliente.Set_Appserver("localhost", servidor.Puerto);
            object salida, owner = null;
            string error;
            int errores;
            // A server fault is expected to arrive as a COMException whose Message carries the
            // fault text. The check covers three shapes of call: Generic with its int result,
            // EjecutarSQL with two out values, and a provider call.
            Assert.StartsWith("Sesión no iniciada", Assert.Throws<COMException>(() => cliente.Generic(new object[] { 1 }, out salida)).Message);
            Assert.StartsWith("Sesión no iniciada", Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { 1 }, out salida, out error)).Message);
            Assert.StartsWith("Sesión no iniciada", Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("Cargos", new object[0], 0, out errores, ref owner)).Message);
        }

        [Fact]
        public void ServidorReiniciado_ReconectaYReintentaOAvisaInactividad()
        {
            // All four clients log in before the restart, so each holds a session that the restart
            // drops.
            KNmAccat sql = servidor.Conectar(), registros = servidor.Conectar(), generico = servidor.Conectar(), cambios = servidor.Conectar();
            servidor.Reiniciar();
            object salida, owner = null, parametros = "";
            string error;
            int cantidad, errores;

            // What the server may already have applied is not sent again; the session comes back.
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "UPDATE Cargos" }, out salida, out error)).Message);
            // Only the exception type is checked here. The empty result on the next line shows the
            // row never reached the restarted server.
            Assert.Throws<COMException>(() => cambios.AS_ApplyUpdates("Reenvio", new object[] { new object[] { 1, "Jefe" } }, 0, out errores, ref owner));
            Assert.Equal(new object[0], cambios.AS_GetRecords("Reenvio", -1, out cantidad, 0, "", ref parametros, ref owner));
            // After its failed call, the same client's next call succeeds, so the client is
            // expected to have logged in again by itself.
            Assert.Equal(1, sql.EjecutarSQL(new object[] { "SELECT 2" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 2" }, salida);
            // This client made no call before the restart, and its first read is expected to
            // succeed on a new session.
            Assert.Equal(new object[0], registros.AS_GetRecords("Vacio", -1, out cantidad, 0, "", ref parametros, ref owner));
            // Generic on a dropped session is expected to fail with the inactivity text instead of
            // being retried.
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => generico.Generic(new object[] { 1 }, out salida)).Message);
        }

        [Fact]
        public void ProgramLogin_SinServidorDevuelveUnoYElError()
        {
            KNmAccat cliente = new KNmAccat();
            // PuertoLibre returns a port that was free a moment ago and has nothing listening on
            // it. Login is then expected to return 1 with an error text rather than throw.
            cliente.Set_Appserver("localhost", ServidorPrueba.PuertoLibre());
            object salida;
            string error;
            Assert.Equal(1, cliente.ProgramLogin(new object[] { ServidorPrueba.Usuario, ServidorPrueba.Clave }, out salida, out error));
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void VarianteNula_ViajaComoCadenaVaciaYElNuloVuelveComoDBNull()
        {
            KNmAccat cliente = servidor.Conectar();
            object salida, owner = null, parametros = DBNull.Value;
            int errores, registros;
            // DBNull.Value given as input is expected to reach the server as a one-element array
            // holding an empty string, so the count is 1.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
            Assert.Equal(new object[] { "" }, cliente.AS_DataRequest("Nulos", DBNull.Value));
            cliente.AS_GetRecords("Nulos", -1, out registros, 0, null, ref parametros, ref owner);
            Assert.Equal("", parametros);
            // The null CommandText is expected to print as empty, and the DBNull parameters as the
            // empty array {}.
            Assert.True(servidor.Recibio("AS_GetRecords(Nulos, -1, 0, , {}, null)"));
            // The server sends no result for an apply, and that null is expected to come back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("Nulos", new object[0], 0, out errores, ref owner));
        }

        [Fact]
        public void LlamadaAntesDeSetAppserver_LanzaCOMException()
        {
            object salida;
            // A fresh client that has had no Set_Appserver call is expected to throw COMException
            // on its first call.
            Assert.Throws<COMException>(() => new KNmAccat().Generic(new object[] { 1 }, out salida));
        }
    }
}
