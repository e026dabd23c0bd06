/*
 * Checks how the agent answers calls made by a browser page of the ERP. Enviar sends each request
 * with an Origin header, adding Access-Control-Request-Method when a preflight is wanted.
 * Cabecalho reads the response headers back. One test also points the agent at a second ERP
 * through iniciar_conexaoPOST, then restores the usual address so other tests in the collection
 * are unaffected.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// O agente como a página do ERP o chama: iniciar_conexao e CORS (preflight e chamada de outra origem)
    /// </summary>
    [Collection("Agente")]
    public class AgenteCorsTestes
    {
        private const string Origem = "http://erp.localhost";
        private readonly Ambiente _ambiente;
        /// <summary>
        /// A separate client from the one in Ambiente, so Origin and preflight headers can be set
        /// on each request.
        /// </summary>
        private readonly HttpClient _cliente = new HttpClient { Timeout = TimeSpan.FromMinutes(3) };

        public AgenteCorsTestes(Ambiente ambiente)
        {
            _ambiente = ambiente;
        }

        private HttpResponseMessage Enviar(HttpMethod metodo, string caminho, string metodoPedido = null)
        {
            var pedido = new HttpRequestMessage(metodo, Ambiente.Endereco + caminho);
            pedido.Headers.Add("Origin", Origem);
            if (metodoPedido != null)
                pedido.Headers.Add("Access-Control-Request-Method", metodoPedido);
            return _cliente.SendAsync(pedido).Result;
        }

        private static string Cabecalho(HttpResponseMessage resposta, string nome)
        {
            // Joins a multi-valued header with commas and returns null when the header is absent,
            // which the CorsEnabled test asserts.
            return resposta.Headers.TryGetValues(nome, out var valores) ? string.Join(",", valores) : null;
        }

        [Fact]
        public void IniciarConexao_ChamadasSeguintesVaoAoNovoEnderecoDoERP()
        {
            // Um segundo ERP em outra porta, que só anota o caminho pedido
            var ouvinte = new HttpListener();
            ouvinte.Prefixes.Add("http://localhost:8093/");
            ouvinte.Start();
            try
            {
                // Runs in the background because GetContext blocks until the agent calls. It
                // answers 404 and returns the path the agent requested.
                var caminho = Task.Run(() =>
                {
                    var contexto = ouvinte.GetContext();
                    contexto.Response.StatusCode = 404;
                    contexto.Response.Close();
                    return contexto.Request.Url.AbsolutePath;
                });
                var resposta = _ambiente.Post("iniciar_conexaoPOST", "{\"urlApp\":\"http://localhost:8093/\",\"nomeApp\":\"ERP\",\"iconeApp\":\"icone.png\"}");
                Assert.Equal("true", resposta.Content.ReadAsStringAsync().Result);

                // The new ERP answers 404, so Processar ends with 999. The recorded path still
                // proves the agent asked the new address for the XML.
                Assert.Contains("\"cStat\":\"999\"", _ambiente.Get("Processar/99"));
                // A bounded wait, so a request that never arrives fails the test instead of
                // hanging it.
                Assert.True(caminho.Wait(TimeSpan.FromSeconds(30)));
                Assert.Equal("/api/Agente/GeraXmlEnviar", caminho.Result);
            }
            finally
            {
                // Restores the address the other tests rely on, even when an assertion above
                // failed.
                _ambiente.Post("iniciar_conexaoPOST", "{\"urlApp\":\"http://localhost:8091/\",\"nomeApp\":\"\",\"iconeApp\":\"\"}");
                ouvinte.Close();
            }
        }

        [Fact]
        public void Preflight_OPTIONS_RespondeComOsCabecalhosCORS()
        {
            var resposta = Enviar(HttpMethod.Options, "Correcao", "POST");
            Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
            Assert.Equal("*", Cabecalho(resposta, "Access-Control-Allow-Origin"));
            Assert.Contains("POST", Cabecalho(resposta, "Access-Control-Allow-Methods"));
            Assert.Contains("Content-Type", Cabecalho(resposta, "Access-Control-Allow-Headers"));
        }

        [Fact]
        public void CorsEnabled_SoAsOperacoesMarcadasLevamAllowOrigin()
        {
            var marcada = Enviar(HttpMethod.Get, "Processar/99");
            Assert.Equal(HttpStatusCode.OK, marcada.StatusCode);
            Assert.Equal("*", Cabecalho(marcada, "Access-Control-Allow-Origin"));

            // An operation without the CORS mark still answers 200 but must carry no Allow-Origin
            // header.
            var semMarca = Enviar(HttpMethod.Get, "EchoWithGet?s=oi");
            Assert.Equal(HttpStatusCode.OK, semMarca.StatusCode);
            Assert.Null(Cabecalho(semMarca, "Access-Control-Allow-Origin"));
        }
    }
}
