using System.Security.Cryptography.X509Certificates;
using SEFAZ.Servicos.Classes.Utils;

namespace DFe.Utils.AssinaturaA3
{
    /// <summary>
    /// Certificado A3 (token): do arquivo quando Arquivo é informado, senão do repositório pelo número de série.
    /// </summary>
    public static class CertificadoDigitalA3
    {
        public static X509Certificate2 ObterCertificado(ConfiguracaoCertificado configuracao)
        {
            return string.IsNullOrEmpty(configuracao.Arquivo)
                ? CertificadoDigital.ObterDoRepositorio(configuracao.Serial, configuracao.Senha)
                : CertificadoDigital.ObterDeArquivo(configuracao.Arquivo, configuracao.Senha);
        }
    }
}
