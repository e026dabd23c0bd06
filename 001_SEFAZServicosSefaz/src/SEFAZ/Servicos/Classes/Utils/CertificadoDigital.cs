/*
 * Loads the X.509 certificate used for signing, either from a PFX file opened with its password
 * and marked exportable, or from the current user's personal store by serial number. The store is
 * opened read-only and is closed even when the search throws.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace SEFAZ.Servicos.Classes.Utils
{
    /// <summary>
    /// Obtém o certificado digital da empresa, de um arquivo PFX ou do repositório do usuário.
    /// </summary>
    public static class CertificadoDigital
    {
        public static X509Certificate2 ObterDeArquivo(string arquivo, string senha)
        {
            return new X509Certificate2(arquivo, senha, X509KeyStorageFlags.Exportable);
        }

        public static X509Certificate2 ObterDoRepositorio(string serial, string senha)
        {
            var repositorio = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            repositorio.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
            try
            {
                // The final false lets the search also match certificates that are not currently
                // valid, and when several match, the first one is returned.
                var encontrados = repositorio.Certificates.Find(X509FindType.FindBySerialNumber, serial, false);
                if (encontrados.Count == 0)
                    throw new Exception("Certificado digital de série " + serial + " não encontrado no repositório.");
                return encontrados[0];
            }
            finally
            {
                repositorio.Close();
            }
        }
    }
}
