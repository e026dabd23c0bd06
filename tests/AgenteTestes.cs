/*
 * Checks that the agent started by the shared Ambiente fixture answers its echo endpoint, both by
 * GET with a query string and by POST with a JSON string body.
 */
using System.Net;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in this collection share one Ambiente, so the agent process starts once.
    /// </summary>
    [Collection("Agente")]
    public class AgenteTestes
    {
        private readonly Ambiente _ambiente;

        public AgenteTestes(Ambiente ambiente)
        {
            _ambiente = ambiente;
        }

        [Fact]
        public void Echo_Responde_GET_E_POST()
        {
            Assert.Contains("\"nomeApp\":\"You said oi\"", _ambiente.Get("EchoWithGet?s=oi"));

            var resposta = _ambiente.Post("EchoWithPost", "\"oi\"");
            Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
            Assert.Contains("You said oi", resposta.Content.ReadAsStringAsync().Result);
        }
    }
}
