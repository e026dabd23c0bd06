using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// O agente como iniciar.sh o inicia: mono no Agente.exe compilado (sob xvfb-run sem tela), numa porta livre
    /// </summary>
    public class AgenteTestes
    {
        static readonly string PastaAgente = Path.GetFullPath(Path.Combine(Configuracao.PastaBinarios, "..", "..", "..", "..", "002_BLL", "bin", "Release", "net48"));

        [Fact]
        public void Echo_Responde_GET_E_POST()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var porta = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var endereco = "http://localhost:" + porta + "/";

            var semTela = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"));
            var inicio = new ProcessStartInfo("setsid", (semTela ? "xvfb-run -a " : "") + "mono Agente.exe " + endereco)
            {
                WorkingDirectory = PastaAgente,
                UseShellExecute = false
            };
            inicio.EnvironmentVariables["MONO_IOMAP"] = "all";
            var agente = Process.Start(inicio);
            try
            {
                using (var cliente = new HttpClient())
                {
                    string eco = null;
                    for (var limite = DateTime.Now.AddSeconds(60); eco == null && DateTime.Now < limite && !agente.HasExited; Thread.Sleep(500))
                    {
                        try { eco = cliente.GetStringAsync(endereco + "EchoWithGet?s=oi").Result; }
                        catch (AggregateException) { }
                    }
                    Assert.NotNull(eco);
                    Assert.Contains("\"nomeApp\":\"You said oi\"", eco);

                    var resposta = cliente.PostAsync(endereco + "EchoWithPost", new StringContent("\"oi\"", Encoding.UTF8, "application/json")).Result;
                    Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
                    Assert.Contains("You said oi", resposta.Content.ReadAsStringAsync().Result);
                }
            }
            finally
            {
                // setsid deu ao agente um grupo de processos próprio: xvfb-run, Xvfb e mono terminam juntos
                Process.Start("kill", "-TERM -- -" + agente.Id).WaitForExit();
                agente.WaitForExit(10000);
            }
        }
    }
}
