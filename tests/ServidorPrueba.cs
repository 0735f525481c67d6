namespace KNmAccatBD.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Threading;
    using Xunit;

    /// <summary>
    /// Runs the stand-in application server under mono on a free loopback port and keeps the
    /// lines it prints.
    /// </summary>
    public sealed class ServidorPrueba : IDisposable
    {
        public const string Usuario = "admin";
        public const string Clave = "secreto";
        public readonly string Puerto = PuertoLibre();
        readonly List<string> lineas = new List<string>();
        Process proceso;

        public ServidorPrueba()
        {
            Iniciar();
        }

        public static string PuertoLibre()
        {
            TcpListener oyente = new TcpListener(IPAddress.Loopback, 0);
            oyente.Start();
            int puerto = ((IPEndPoint)oyente.LocalEndpoint).Port;
            oyente.Stop();
            return puerto.ToString();
        }

        void Iniciar()
        {
            // Run from its own folder: mono would take the WCF client's System.ServiceModel.dll
            // beside the tests over its own.
            string servidor = typeof(ServidorPrueba).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(atributo => atributo.Key == "AppServer").Value;
            // Standard input is redirected only to hold it open: the server stops when it closes.
            proceso = new Process { StartInfo = new ProcessStartInfo("mono", servidor + " " + Puerto + " " + Usuario + " " + Clave) { RedirectStandardInput = true, RedirectStandardOutput = true } };
            proceso.OutputDataReceived += (origen, linea) => { lock (lineas) if (linea.Data != null) lineas.Add(linea.Data); };
            proceso.Start();
            proceso.BeginOutputReadLine();
            if (!Recibio(linea => linea.StartsWith("Escuchando"), 30000))
                throw new InvalidOperationException("El servidor de prueba no inició");
        }

        /// <summary>
        /// Kills the server, which drops every session, and starts it again on the same port.
        /// </summary>
        public void Reiniciar()
        {
            Dispose();
            lock (lineas)
                lineas.Clear();
            Iniciar();
        }

        public bool Recibio(Func<string, bool> condicion, int milisegundos = 5000)
        {
            for (Stopwatch reloj = Stopwatch.StartNew(); reloj.ElapsedMilliseconds < milisegundos; Thread.Sleep(20))
                lock (lineas)
                    if (lineas.Exists(linea => condicion(linea)))
                        return true;
            return false;
        }

        public bool Recibio(string linea)
        {
            return Recibio(recibida => recibida == linea);
        }

        public KNmAccat Conectar()
        {
            KNmAccat cliente = new KNmAccat();
            cliente.Set_Appserver("localhost", Puerto);
            object salida;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { Usuario, Clave }, out salida, out error));
            return cliente;
        }

        public void Dispose()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
