using System.IO;
using Xunit;

// Os Enderecador* guardam os endereços em propriedades estáticas: os testes rodam um de cada vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Caminhos usados pelos testes: o certificado de teste de stubs/ é copiado para a pasta dos binários
    /// </summary>
    public static class Configuracao
    {
        public static string PastaBinarios => Path.GetDirectoryName(typeof(Configuracao).Assembly.Location);
        public static string ArquivoCertificado => Path.Combine(PastaBinarios, "certificado.pfx");
        public const string SenhaCertificado = "1234";

        /// <summary>
        /// Os Enderecador* leem BaseDirectory + nome do arquivo; o xunit.console cria o AppDomain dos testes com
        /// BaseDirectory sem a barra final, então os arquivos são postos também onde essa concatenação aponta.
        /// </summary>
        public static string ArquivoLido(string nome) => System.AppDomain.CurrentDomain.BaseDirectory + nome;

        private static readonly System.Lazy<bool> _sefaz = new System.Lazy<bool>(() =>
        {
            Preparar();
            var dados = Path.Combine(Path.GetTempPath(), "sefaz-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dados);
            Stubs.SefazStub.Iniciar("http://localhost:8090/", dados);
            return true;
        });

        /// <summary>
        /// O substituto da SEFAZ, uma vez por execução dos testes (o estado dele vale para todos)
        /// </summary>
        public static void IniciarSefaz() => _ = _sefaz.Value;

        public static void Preparar()
        {
            foreach (var arquivo in Directory.GetFiles(PastaBinarios, "webservice*.xml"))
                if (ArquivoLido(Path.GetFileName(arquivo)) != arquivo)
                    File.Copy(arquivo, ArquivoLido(Path.GetFileName(arquivo)), true);
        }
    }
}
