using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SEFAZ.Servicos.Sefaz
{
    /// <summary>
    /// Classe para requisicoes WEB para os WS da SEFAZ
    /// </summary>
    public class SefazWebRequest
    {
        /// <summary>
        /// Container de cookies 
        /// </summary>
        private CookieContainer cookies = new CookieContainer();
        
        /// <summary>
        /// Monta uma requisicao web para a SEFAZ
        /// </summary>
        /// <param name="wsURL">URL do WebService</param>
        /// <param name="param">Parametros da requisicao</param>
        /// <param name="action">Acao SOAP</param>
        /// <param name="certificado">Certificado ICP-Brasil</param>
        /// <returns>Resposta da requisicao</returns>
        public string RequestWebService(string wsURL, string param, string action, X509Certificate2 certificado)
        {
            // Each call creates a fresh request. Only the cookie container is shared between calls
            // on the same instance, so cookies set by the server carry over to later calls.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(wsURL));
                       
            if (request.Proxy != null)
            {
                // An authenticating proxy receives the credentials of the process identity.
                request.Proxy.Credentials = CredentialCache.DefaultCredentials;
            }

            // ServicePointManager settings are process-wide, so this changes the protocols for
            // every later request in the application. RequestWebService2 overwrites it with TLS
            // 1.1 added.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls12;

            string xmlStringMensagem = param;
            
            UTF8Encoding encoding = new UTF8Encoding();

            // Converte o XML para byte[] usando a codificação UTF8
            Byte[] postBytes = encoding.GetBytes(xmlStringMensagem);

            // Configura a validação do certificado do servidor
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;

            // Configura o HTTP Header
            request.CookieContainer = cookies;
            // Timeout is in milliseconds: 60 * 5 * 1000 = 300000.
            request.Timeout = (60*5 * 1000); //5 minutos
            request.Headers.Add("SOAPAction", action);
            // application/soap+xml is the SOAP 1.2 media type and matches the 2003/05 envelope
            // namespace written by SoapMessage.
            request.ContentType = "application/soap+xml; charset=utf-8;";
            request.Method = "POST";
            // The client certificate is presented in the TLS handshake, so it has to carry its
            // private key.
            request.ClientCertificates.Add(certificado);
            // This is the UTF-8 byte count, not the string length. An accented character such as ç
            // takes two bytes.
            request.ContentLength = postBytes.Length;

            // Grava a mensagem XML no stream de request
            Stream requestStream = request.GetRequestStream();
            requestStream.Write(postBytes, 0, postBytes.Length);
            // The body has to be fully written and the stream closed before GetResponse is called.
            requestStream.Close();

            // Obtém a resposta
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            // Recupera a mensagem de retorno
            StreamReader streamReader = new StreamReader(response.GetResponseStream(), encoding);

            // ReadToEnd runs before the using block disposes the response, which also closes its
            // stream. A non-success HTTP status makes GetResponse throw WebException, so this line
            // is reached only on success.
            using (response) return streamReader.ReadToEnd();
        }

        /// <summary>
        /// Monta uma requisicao web para a SEFAZ
        /// </summary>
        /// <param name="wsURL">URL do WebService</param>
        /// <param name="param">Parametros da requisicao</param>
        /// <param name="action">Acao SOAP</param>
        /// <param name="certificado">Certificado ICP-Brasil</param>
        /// <returns>Resposta da requisicao</returns>
        public string RequestWebService2(string wsURL, string param, string action, X509Certificate2 certificado)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(wsURL));
                       
            if (request.Proxy != null)
            {
                request.Proxy.Credentials = CredentialCache.DefaultCredentials;
            }

            // This is identical to RequestWebService except that TLS 1.1 is also enabled. Because
            // the setting is global, whichever method ran last decides the protocols for all
            // requests.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            string xmlStringMensagem = param;
            
            UTF8Encoding encoding = new UTF8Encoding();

            // Converte o XML para byte[] usando a codificação UTF8
            Byte[] postBytes = encoding.GetBytes(xmlStringMensagem);

            // Configura a validação do certificado do servidor
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;

            // Configura o HTTP Header
            request.CookieContainer = cookies;
            request.Timeout = (60*5 * 1000); //5 minutos
            request.Headers.Add("SOAPAction", action);
            request.ContentType = "application/soap+xml; charset=utf-8;";
            request.Method = "POST";
            request.ClientCertificates.Add(certificado);
            request.ContentLength = postBytes.Length;

            // Grava a mensagem XML no stream de request
            Stream requestStream = request.GetRequestStream();
            requestStream.Write(postBytes, 0, postBytes.Length);
            requestStream.Close();

            // Obtém a resposta
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            // Recupera a mensagem de retorno
            StreamReader streamReader = new StreamReader(response.GetResponseStream(), encoding);

            using (response) return streamReader.ReadToEnd();
        }

        /// <summary>
        /// Callback de validação do certificado do servidor; aceita apenas certificados validados pela plataforma.
        /// </summary>
        public bool AcceptAllCertifications(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // This returns true only when the platform reported no SSL policy error. It is
            // assigned to the global callback, so it governs every HTTPS connection in the
            // process.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
