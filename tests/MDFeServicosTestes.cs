/*
 * Runs the MDF-e clients for schema versions 1.00 and 3.00 against the substitute SEFAZ, which the
 * constructor starts for every test. Local helpers build the request and event bodies as strings,
 * and the helpers imported from Documentos wrap them. Each version walks the same lifecycle:
 * authorize a lot, read the protocol back, list open MDF-e, add drivers, close the document, and
 * see its status change. A second key is then authorized and cancelled, so cancellation runs on a
 * document with no other events.
 */
using SEFAZ.Servicos.Classes.Utils;
using SEFAZ.Servicos.Sefaz;
using Xunit;
using static Tests.Documentos;

namespace Tests
{
    /// <summary>
    /// MDFeServicos (MDF-e 1.00) e MDFeServicos_v3_00 contra o substituto da SEFAZ.
    /// </summary>
    public class MDFeServicosTestes
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test. The service
        /// fields are initialized before this body runs, but they make no calls until a test does.
        /// </summary>
        public MDFeServicosTestes()
        {
            Configuracao.IniciarSefaz();
        }

        /// <summary>
        /// Every MDF-e service gets the same version, so each client sends and parses one schema
        /// version only.
        /// </summary>
        private static ConfiguracaoServicoMDFe Config(VersaoServico versao)
        {
            return new ConfiguracaoServicoMDFe
            {
                cUF = Estado.SP, tpAmb = TipoAmbiente.taHomologacao,
                Certificado = { Arquivo = Configuracao.ArquivoCertificado, Senha = Configuracao.SenhaCertificado },
                VersaoMDFeStatusServico = versao, VersaoMDFeRecepcao = versao, VersaoMDFeRetRecepcao = versao,
                VersaoMDFeConsultaProtocolo = versao, VersaoMDFeConsultaNaoEncerrados = versao, VersaoRecepcaoEvento = versao
            };
        }

        /// <summary>
        /// Client for the 1.00 schema; its protMDFe result is read through typed infProt fields.
        /// </summary>
        private readonly MDFeServicos _v100 = new MDFeServicos(Config(VersaoServico.Versao100));
        /// <summary>
        /// Client for the 3.00 schema; its protMDFe is read by element name through Texto.
        /// </summary>
        private readonly MDFeServicos_v3_00 _v300 = new MDFeServicos_v3_00(Config(VersaoServico.ve300));

        private static string Consulta(string versao, string chave)
        {
            return Pedido("consSitMDFe", "mdfe", versao, "<xServ>CONSULTAR</xServ><chMDFe>" + chave + "</chMDFe>");
        }

        /// <summary>
        /// The query is by the emitter's CNPJ, so the list may also hold MDF-e authorized by other
        /// tests; assertions only look for the current key.
        /// </summary>
        private static string NaoEncerrados(string versao)
        {
            return Pedido("consMDFeNaoEnc", "mdfe", versao, "<xServ>CONSULTAR NÃO ENCERRADOS</xServ><CNPJ>" + Emitente + "</CNPJ>");
        }

        private static string Condutor(string cpf)
        {
            return "<evIncCondutorMDFe><descEvento>Inclusao Condutor</descEvento><condutor><xNome>Condutor de Teste</xNome><CPF>" + cpf + "</CPF></condutor></evIncCondutorMDFe>";
        }

        /// <summary>
        /// The closing event must carry the authorization protocol number. The date and the state
        /// and municipality codes are fixed values.
        /// </summary>
        private static string Encerramento(string nProt)
        {
            return "<evEncMDFe><descEvento>Encerramento</descEvento><nProt>" + nProt + "</nProt><dtEnc>2018-01-11</dtEnc><cUF>35</cUF><cMun>3550308</cMun></evEncMDFe>";
        }

        private static string Cancelamento(string nProt)
        {
            return "<evCancMDFe><descEvento>Cancelamento</descEvento><nProt>" + nProt + "</nProt><xJust>Viagem nao realizada pelo cliente</xJust></evCancMDFe>";
        }

        /// <summary>
        /// Status 103 means the lot was received. The receipt query must then report 104 for the
        /// processed lot and 100 for this key. The returned nProt feeds the closing and
        /// cancellation events.
        /// </summary>
        private string Autorizado100(string chave)
        {
            var recibo = _v100.MDFeRecepcao(Lote("MDFe", "1.00", chave));
            Assert.Equal("103", recibo.cStat);
            var retorno = _v100.MDFeRetRecepcao(Pedido("consReciMDFe", "mdfe", "1.00", "<nRec>" + recibo.infRec.nRec + "</nRec>"));
            Assert.Equal(new[] { "104", "100", chave }, new[] { retorno.cStat, retorno.protMDFe.infProt.cStat, retorno.protMDFe.infProt.chMDFe });
            return retorno.protMDFe.infProt.nProt;
        }

        /// <summary>
        /// Same flow as Autorizado100, but the v3.00 protocol is read by element name instead of
        /// through typed fields.
        /// </summary>
        private string Autorizado300(string chave)
        {
            var recibo = _v300.MDFeRecepcao(Lote("MDFe", "3.00", chave));
            Assert.Equal("103", recibo.cStat);
            var retorno = _v300.MDFeRetRecepcao(Pedido("consReciMDFe", "mdfe", "3.00", "<nRec>" + recibo.infRec.nRec + "</nRec>"));
            Assert.Equal(new[] { "104", "100", chave }, new[] { retorno.cStat, Texto(retorno.protMDFe, "cStat"), Texto(retorno.protMDFe, "chMDFe") });
            return Texto(retorno.protMDFe, "nProt");
        }

        [Fact]
        public void StatusServico()
        {
            Assert.Equal("107", _v100.MDFeStatusServico(Pedido("consStatServMDFe", "mdfe", "1.00", "<xServ>STATUS</xServ>")).cStat);
            Assert.Equal("107", _v300.MDFeStatusServico(Pedido("consStatServMDFe", "mdfe", "3.00", "<xServ>STATUS</xServ>")).cStat);
        }

        [Fact]
        public void MDFe100_Lote_Consulta_NaoEncerrados_Condutor_Encerramento_Cancelamento()
        {
            // Each test draws a new number, so the model 58 key has not been used by earlier runs
            // against the substitute.
            var chave = Chave("58", Numero());
            var nProt = Autorizado100(chave);
            Assert.Equal(nProt, _v100.MDFeConsultaProtocolo(Consulta("1.00", chave)).protMDFe.infProt.nProt);
            var abertos = _v100.MDFeConsultaNaoEncerrados(NaoEncerrados("1.00"));
            Assert.Equal("111", abertos.cStat);
            Assert.Contains(abertos.infMDFe, m => m.chMDFe == chave && m.nProt == nProt);

            // Both driver inclusions use event type 110114, so the second one needs sequence 2.
            // The first goes through the generic event method and the second through the specific
            // one.
            var evento = _v100.MDFeRecepcaoEvento(Evento("mdfe", "1.00", chave, "110114", 1, Condutor("12345678909")), TipoRecepcaoEvento.Nenhum);
            Assert.Equal("135", evento.infEvento.cStat);
            Assert.NotEmpty(evento.infEvento.nProt);
            Assert.Equal("135", _v100.MDFeRecepcaoEventoIncCondutor(Evento("mdfe", "1.00", chave, "110114", 2, Condutor("98765432100")), TipoRecepcaoEvento.Nenhum).infEvento.cStat);
            // Closing uses type 110112 and the protocol from authorization. After it, the protocol
            // query answers 132 and the key leaves the open list.
            var encerramento = _v100.MDFeRecepcaoEventoEncerramento(Evento("mdfe", "1.00", chave, "110112", 1, Encerramento(nProt)), TipoRecepcaoEvento.Nenhum);
            Assert.Equal("135", encerramento.infEvento.cStat);
            Assert.NotEmpty(encerramento.infEvento.nProt);
            Assert.Equal("132", _v100.MDFeConsultaProtocolo(Consulta("1.00", chave)).cStat);
            // When no MDF-e remains open, infMDFe can be null, so it is replaced with an empty
            // array before DoesNotContain looks through it.
            Assert.DoesNotContain(_v100.MDFeConsultaNaoEncerrados(NaoEncerrados("1.00")).infMDFe ?? new RetConsMDFeNaoEnc_v3_00.TRetConsMDFeNaoEncInfMDFe[0], m => m.chMDFe == chave);

            // A fresh MDF-e is authorized because the first one is already closed.
            chave = Chave("58", Numero());
            nProt = Autorizado100(chave);
            // Cancellation uses type 110111 with the Cancelamento reception kind. The protocol
            // query then answers 101.
            Assert.Equal("135", _v100.MDFeRecepcaoEventoCancelamento(Evento("mdfe", "1.00", chave, "110111", 1, Cancelamento(nProt)), TipoRecepcaoEvento.Cancelamento).infEvento.cStat);
            Assert.Equal("101", _v100.MDFeConsultaProtocolo(Consulta("1.00", chave)).cStat);
        }

        [Fact]
        public void MDFe300_Lote_Consulta_NaoEncerrados_Condutor_Encerramento_Cancelamento()
        {
            var chave = Chave("58", Numero());
            var nProt = Autorizado300(chave);
            var consulta = Consulta("3.00", chave);
            // The v3.00 query takes the request by ref, so the method may replace the string. The
            // request is rebuilt before each later call so every query starts from a clean
            // request.
            Assert.Equal(nProt, Texto(_v300.MDFeConsultaProtocolo(ref consulta).protMDFe, "nProt"));
            var abertos = _v300.MDFeConsultaNaoEncerrados(NaoEncerrados("3.00"));
            Assert.Equal("111", abertos.cStat);
            Assert.Contains(abertos.infMDFe, m => m.chMDFe == chave && m.nProt == nProt);

            var evento = _v300.MDFeRecepcaoEvento(Evento("mdfe", "3.00", chave, "110114", 1, Condutor("12345678909")), TipoRecepcaoEvento.Nenhum);
            Assert.Equal("135", evento.infEvento.cStat);
            Assert.NotEmpty(evento.infEvento.nProt);
            Assert.Equal("135", _v300.MDFeRecepcaoEventoIncCondutor(Evento("mdfe", "3.00", chave, "110114", 2, Condutor("98765432100")), TipoRecepcaoEvento.Nenhum).infEvento.cStat);
            Assert.Equal("135", _v300.MDFeRecepcaoEventoEncerramento(Evento("mdfe", "3.00", chave, "110112", 1, Encerramento(nProt)), TipoRecepcaoEvento.Nenhum).infEvento.cStat);
            consulta = Consulta("3.00", chave);
            Assert.Equal("132", _v300.MDFeConsultaProtocolo(ref consulta).cStat);
            Assert.DoesNotContain(_v300.MDFeConsultaNaoEncerrados(NaoEncerrados("3.00")).infMDFe ?? new RetConsMDFeNaoEnc_v3_00.TRetConsMDFeNaoEncInfMDFe[0], m => m.chMDFe == chave);

            chave = Chave("58", Numero());
            nProt = Autorizado300(chave);
            var cancelamento = _v300.MDFeRecepcaoEventoCancelamento(Evento("mdfe", "3.00", chave, "110111", 1, Cancelamento(nProt)), TipoRecepcaoEvento.Cancelamento);
            Assert.Equal("135", cancelamento.infEvento.cStat);
            consulta = Consulta("3.00", chave);
            Assert.Equal("101", _v300.MDFeConsultaProtocolo(ref consulta).cStat);
        }
    }
}
