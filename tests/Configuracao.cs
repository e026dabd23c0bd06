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
        public static string PastaBinarios => System.AppDomain.CurrentDomain.BaseDirectory;
        public static string ArquivoCertificado => Path.Combine(PastaBinarios, "certificado.pfx");
        public const string SenhaCertificado = "1234";
    }
}
