using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Os substitutos da SEFAZ (8090) e do ERP (8091, dados numa cópia temporária de stubs/dados/erp) no processo
    /// dos testes, e o agente como iniciar.sh o inicia: mono no Agente.exe compilado, sob xvfb-run sem tela
    /// </summary>
    public class Ambiente : IDisposable
    {
        public const string Endereco = "http://localhost:8092/";
        public static readonly string PastaRepositorio = Path.GetFullPath(Path.Combine(Configuracao.PastaBinarios, "..", "..", "..", ".."));
        public readonly string PastaErp;
        private readonly Process _agente;
        private readonly HttpClient _cliente = new HttpClient { Timeout = TimeSpan.FromMinutes(3) };

        public Ambiente()
        {
            Configuracao.IniciarSefaz();
            PastaErp = Path.Combine(Path.GetTempPath(), "erp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(PastaErp, "documentos"));
            foreach (var arquivo in Directory.GetFiles(Path.Combine(PastaRepositorio, "stubs", "dados", "erp"), "*", SearchOption.AllDirectories))
                if (arquivo.EndsWith(".xml") || arquivo.EndsWith("configuracao.json") || arquivo.EndsWith("empresas.json"))
                    File.Copy(arquivo, PastaErp + arquivo.Substring(Path.Combine(PastaRepositorio, "stubs", "dados", "erp").Length));
            Stubs.ErpStub.Iniciar("http://localhost:8091/", PastaErp);

            var semTela = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"));
            var inicio = new ProcessStartInfo("setsid", (semTela ? "xvfb-run -a " : "") + "mono Agente.exe " + Endereco)
            {
                WorkingDirectory = Path.Combine(PastaRepositorio, "002_BLL", "bin", "Release", "net48"),
                UseShellExecute = false
            };
            inicio.EnvironmentVariables["MONO_IOMAP"] = "all";
            _agente = Process.Start(inicio);
            for (var limite = DateTime.Now.AddSeconds(60); DateTime.Now < limite && !_agente.HasExited; Thread.Sleep(500))
            {
                try { _cliente.GetStringAsync(Endereco + "EchoWithGet?s=pronto").Wait(); return; }
                catch (AggregateException) { }
            }
            throw new Exception("O agente não respondeu");
        }

        public string Get(string caminho)
        {
            return _cliente.GetStringAsync(Endereco + caminho).Result;
        }

        public HttpResponseMessage Post(string caminho, string json)
        {
            return _cliente.PostAsync(Endereco + caminho, new StringContent(json, Encoding.UTF8, "application/json")).Result;
        }

        /// <summary>
        /// O que o ERP recebeu: uma linha por atualização (operação e corpo JSON)
        /// </summary>
        public string Log => File.Exists(Path.Combine(PastaErp, "atualizacoes.log")) ? File.ReadAllText(Path.Combine(PastaErp, "atualizacoes.log")) : "";

        /// <summary>
        /// Os documentos (ou a carta de correção) das atualizações com esse nome que o ERP recebeu e que contêm o texto, na ordem
        /// </summary>
        public JObject[] Atualizacoes(string operacao, string texto)
        {
            return Log.Split('\n').Where(l => l.Contains(" " + operacao + " {") && l.Contains(texto))
                .Select(l => JObject.Parse(l.Substring(l.IndexOf('{')))).Select(j => j["documento"] ?? j["cce"])
                .Select(d => d.Type == JTokenType.String ? JObject.Parse((string)d) : (JObject)d).ToArray();
        }

        /// <summary>
        /// O XML é bem formado e cada assinatura nele confere, no lugar, com o certificado que traz; devolve a raiz
        /// </summary>
        public static XmlElement Assinado(string xml)
        {
            var documento = new XmlDocument { PreserveWhitespace = true };
            documento.LoadXml(xml);
            var assinaturas = documento.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).Cast<XmlElement>().ToList();
            Assert.NotEmpty(assinaturas);
            foreach (var elemento in assinaturas)
            {
                var assinatura = new SignedXml(documento);
                assinatura.LoadXml(elemento);
                var certificado = elemento.GetElementsByTagName("X509Certificate", SignedXml.XmlDsigNamespaceUrl)[0].InnerText;
                Assert.True(assinatura.CheckSignature(new X509Certificate2(Convert.FromBase64String(certificado)), true));
            }
            return documento.DocumentElement;
        }

        public void Dispose()
        {
            // setsid deu ao agente um grupo de processos próprio: xvfb-run, Xvfb e mono terminam juntos
            Process.Start("kill", "-TERM -- -" + _agente.Id).WaitForExit();
            _agente.WaitForExit(10000);
            Stubs.ErpStub.Parar();
        }
    }

    [CollectionDefinition("Agente")]
    public class ColecaoAgente : ICollectionFixture<Ambiente>
    {
    }
}
