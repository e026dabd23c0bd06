/*
 * Drives CT-e and MDF-e jobs end to end against the running agent and checks what the ERP
 * received. Each test writes a copy of a sample document, with a number and key taken from the
 * test id. It then calls an agent route such as Processar, Cancelar, Consultar, Encerrar or
 * Correcao, and reads the updates stored for that key through Ambiente.Atualizacoes. Autorizar is
 * the usual first step, so later operations in a test act on a document the agent answered with
 * cStat 100. Signed XML sent to the ERP is parsed through Ambiente.Assinado, and the tests check
 * its root element and protocol.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Os trabalhos do CT-e (tipo_registro 1) e do MDF-e (2) pelo agente em execução. Cada teste grava em
    /// Ambiente.PastaErp/documentos os documentos de que precisa (ids 7xx CT-e, 8xx MDF-e; o número é o id,
    /// então a chave é só dele) e lê o que o ERP recebeu.
    /// </summary>
    [Collection("Agente")]
    public class AgenteCTeMDFeTestes
    {
        /// <summary>
        /// Default emitter. Documento also uses this value to find the emit CNPJ inside the
        /// samples, so the samples must carry it for the CNPJ swap to take effect.
        /// </summary>
        private const string Emitente = "11222333000181";
        /// <summary>
        /// Query-string tail shared by every cancel call.
        /// Consultar_Cancelado_RegistraOCancelamentoDoEvento expects the decoded justification back
        /// from the ERP.
        /// </summary>
        private const string Cancelar = "&xJust=Erro%20na%20emissao%20do%20documento&data=2026-12-13";
        private readonly Ambiente _ambiente;

        public AgenteCTeMDFeTestes(Ambiente ambiente)
        {
            _ambiente = ambiente;
        }

        /// <summary>
        /// Grava o documento de exemplo (2 CT-e, 3 CT-e OS, 4 MDF-e) como documentos/{id}.xml, com número id,
        /// o emitente dado e a chave que eles dão; devolve a chave
        /// </summary>
        private string Documento(int id, int exemplo, string cnpj = Emitente)
        {
            // Samples are read from the repository stubs, and the copy is written to the ERP
            // folder of the running environment.
            var xml = File.ReadAllText(Path.Combine(Ambiente.PastaRepositorio, "stubs", "dados", "erp", "documentos", exemplo + ".xml"));
            // Takes the 44 digits after the alphabetic prefix of the first matching Id attribute.
            // A sample without such an Id gives an empty string, and the Substring calls below
            // then throw.
            var antiga = Regex.Match(xml, "Id=\"[A-Za-z]+(\\d{44})\"").Groups[1].Value;
            // Keeps positions 0–5, 20–24 and 34–42 of the sample key, puts the emitter in 6–19 and
            // the id as nine digits in 25–33. That makes 43 digits before ComDigito appends the
            // check digit. For id 701 the number part is 000000701, so each id gets its own key.
            var chave = Documentos.ComDigito(antiga.Substring(0, 6) + cnpj + antiga.Substring(20, 5) + id.ToString("D9") + antiga.Substring(34, 9));
            // The sample's number element must read exactly 1 for the id to be written into it;
            // ${1} keeps whichever tag, nCT or nMDF, matched.
            xml = Regex.Replace(xml.Replace(antiga, chave).Replace("<emit><CNPJ>" + Emitente, "<emit><CNPJ>" + cnpj), "<(nCT|nMDF)>1<", "<${1}>" + id + "<");
            // cDV has to agree with the last character of the new key, the digit ComDigito
            // computed, so it is rewritten from chave[43].
            File.WriteAllText(Path.Combine(_ambiente.PastaErp, "documentos", id + ".xml"), Regex.Replace(xml, "<cDV>\\d<", "<cDV>" + chave[43] + "<"));
            return chave;
        }

        /// <summary>
        /// Writes and processes the document, failing the test unless the agent answers cStat 100.
        /// Every later step in the calling test relies on this.
        /// </summary>
        private string Autorizar(int id, int exemplo, string cnpj = Emitente)
        {
            var chave = Documento(id, exemplo, cnpj);
            Assert.Contains("\"cStat\":\"100\"", _ambiente.Get("Processar/" + id));
            return chave;
        }

        private string Post(string caminho, JObject corpo)
        {
            // Blocks on the response body without checking the status code, so callers assert on
            // the returned JSON text.
            return _ambiente.Post(caminho, corpo.ToString()).Content.ReadAsStringAsync().Result;
        }

        private JObject[] Atualizacoes(string operacao, string texto) => _ambiente.Atualizacoes(operacao, texto);

        private static XmlElement Assinado(JObject documento) => Ambiente.Assinado((string)documento["xml"]);

        /// <summary>
        /// Um evento do emitente da chave (familia cte ou mdfe), como o ERP o manda, sem assinatura
        /// </summary>
        private static string Evento(string familia, string chave, string tpEvento, string detalhe)
        {
            // Any family other than cte is built as MDF-e, which sets both the root suffix and the
            // name of the key element.
            var sufixo = familia == "cte" ? "CTe" : "MDFe";
            // The CNPJ is read back from positions 6–19 of the key, where Documento placed the
            // emitter. The Id is ID + event type + key + 01, in line with nSeqEvento 1.
            return "<evento" + sufixo + " xmlns=\"http://www.portalfiscal.inf.br/" + familia + "\" versao=\"3.00\"><infEvento Id=\"ID" + tpEvento + chave + "01\"><cOrgao>35</cOrgao><tpAmb>2</tpAmb><CNPJ>"
                + chave.Substring(6, 14) + "</CNPJ><ch" + sufixo + ">" + chave + "</ch" + sufixo + "><dhEvento>2026-12-13T10:00:00-03:00</dhEvento><tpEvento>" + tpEvento
                + "</tpEvento><nSeqEvento>1</nSeqEvento><detEvento versaoEvento=\"3.00\">" + detalhe + "</detEvento></infEvento></evento" + sufixo + ">";
        }

        [Theory]
        [InlineData(701, 2, "cteProc", true)]
        [InlineData(702, 3, "cteOSProc", false)]
        [InlineData(801, 4, "mdfeProc", true)]
        public void Processar_Autorizado_ERPRecebeOProcAssinado(int id, int exemplo, string raiz, bool lote)
        {
            var chave = Autorizar(id, exemplo);
            // Single also proves that processing sent exactly one data update for this key.
            var documento = Atualizacoes("AtualizaDadosSEFAZProcessar", chave).Single();
            Assert.Equal(2, (int)documento["cd_situacao"]);
            // o CT-e OS não vai em lote: o protocolo vem na resposta do CTeOSRecepcao, sem recibo
            Assert.Equal(lote, !string.IsNullOrEmpty((string)documento["numero_recibo"]));
            var proc = Assinado(documento);
            Assert.Equal(raiz, proc.LocalName);
            // The protocol field sent to the ERP must equal the nProt inside the signed proc.
            Assert.Equal((string)documento["protocolo"], proc.GetElementsByTagName("nProt")[0].InnerText);
        }

        [Theory]
        [InlineData(703, 2)]
        [InlineData(802, 4)]
        public void Processar_Rejeitado_ERPRecebeSituacao5(int id, int exemplo)
        {
            var chave = Autorizar(id, exemplo);
            // A second Processar of an id that is already authorized is the rejection under test.
            // The agent answers 204, and the ERP's only situation update for the key is 5.
            Assert.Contains("\"cStat\":\"204\"", _ambiente.Get("Processar/" + id));
            Assert.Equal(5, (int)Atualizacoes("AtualizaSituacaoDocumento", chave).Single()["cd_situacao"]);
        }

        [Theory]
        [InlineData(704, 2, "procEventoCTe")]
        [InlineData(803, 4, "procEventoMDFe")]
        public void Cancelar_EventoRegistrado_ERPRecebeOCancelamento(int id, int exemplo, string raiz)
        {
            var chave = Autorizar(id, exemplo);
            // The agent answers 101 to the caller. The update stored for the ERP then carries
            // situation 3 and c_stat 135.
            Assert.Contains("\"cStat\":\"101\"", _ambiente.Get("Cancelar?id=" + id + Cancelar));
            var documento = Atualizacoes("AtualizaDadosSEFAZCancelar", chave).Single();
            Assert.Equal(3, (int)documento["cd_situacao"]);
            Assert.Equal("135", (string)documento["c_stat"]);
            Assert.Equal(raiz, Assinado(documento).LocalName);
        }

        [Theory]
        [InlineData(705, 2)]
        [InlineData(804, 4)]
        public void Consultar_Autorizado_RefazOProc(int id, int exemplo)
        {
            var chave = Autorizar(id, exemplo);
            Assert.Contains("\"cStat\":\"100\"", _ambiente.Get("Consultar?id=" + id + "&chave=" + chave));
            var documentos = Atualizacoes("AtualizaDadosSEFAZProcessar", chave);
            // One update comes from Autorizar and one from Consultar. Both must carry the same
            // protocol and an identical signed proc.
            Assert.Equal(2, documentos.Length);
            Assert.Equal((string)documentos[0]["protocolo"], (string)documentos[1]["protocolo"]);
            Assert.Equal(Assinado(documentos[0]).OuterXml, Assinado(documentos[1]).OuterXml);
        }

        [Theory]
        [InlineData(706, 2)]
        [InlineData(805, 4)]
        public void Consultar_Cancelado_RegistraOCancelamentoDoEvento(int id, int exemplo)
        {
            var chave = Autorizar(id, exemplo);
            // The cancel result is not asserted here; the test is about Consultar finding the
            // document already cancelled.
            _ambiente.Get("Cancelar?id=" + id + Cancelar);
            Assert.Contains("\"cStat\":\"101\"", _ambiente.Get("Consultar?id=" + id + "&chave=" + chave));
            var documentos = Atualizacoes("AtualizaDadosSEFAZCancelar", chave);
            // The second update, from Consultar, must repeat the cancel protocol and carry the
            // justification sent with the earlier Cancelar.
            Assert.Equal(2, documentos.Length);
            Assert.Equal((string)documentos[0]["protocolo"], (string)documentos[1]["protocolo"]);
            Assert.Equal("Erro na emissao do documento", (string)documentos[1]["justificativa_cancelamento"]);
            // Only checks that the rebuilt event XML parses and passes Assinado.
            Assinado(documentos[1]);
        }

        [Fact]
        public void Inutilizar_CTe_FaixaInutilizada_ERPRecebeProcInutCTe()
        {
            // The document is written but never authorized, since inutilization targets a number
            // that was never used.
            Documento(707, 2);
            Assert.Contains("\"cStat\":\"102\"", _ambiente.Get("Inutilizar?id=707&xJust=Numero%20pulado%20pelo%20sistema&data=2026-12-13"));
            // No key is used for this lookup; the update is found by the id text, with the comma
            // closing the number.
            var documento = Atualizacoes("AtualizaDadosSEFAZInutilizar", "\"id\":707,").Single();
            Assert.Equal(4, (int)documento["cd_situacao"]);
            Assert.Equal("procInutCTe", Assinado(documento).LocalName);
        }

        [Fact]
        public void Correcao_CTe_CartaRegistrada_ERPRecebeProtocoloSequenciaEProcEvento()
        {
            var chave = Autorizar(708, 2);
            var evento = Evento("cte", chave, "110110", "<evCCeCTe><descEvento>Carta de Correcao</descEvento><infCorrecao><grupoAlterado>ide</grupoAlterado>"
                + "<campoAlterado>xMunFim</campoAlterado><valorAlterado>VALINHOS</valorAlterado></infCorrecao><xCondUso>A Carta de Correcao e disciplinada pelo Art. 58-B "
                + "do CONVENIO/SINIEF 06/89</xCondUso></evCCeCTe>");
            // ERP-side description of the change, sent alongside the event and expected back under
            // Campos.
            var campo = new JObject { ["grupo_alterado"] = "ide", ["campo_alterado"] = "xMunFim", ["valor_alterado"] = "VALINHOS" };
            Assert.Contains("\"cStat\":\"135\"", Post("Correcao", new JObject { ["xml"] = evento, ["CCE"] = new JObject { ["x_correcao"] = "xMunFim", ["Campos"] = new JArray(campo) } }));

            var cce = Atualizacoes("AtualizaDadosSEFAZCartaCorrecao", chave).Single();
            // This is the first correction for the key, so the sequence is 1, matching the
            // nSeqEvento built by Evento.
            Assert.Equal("1", (string)cce["num_seq_evento"]);
            Assert.Equal("VALINHOS", (string)cce["Campos"][0]["valor_alterado"]);
            var proc = Assinado(cce);
            Assert.Equal("procEventoCTe", proc.LocalName);
            Assert.Equal((string)cce["protocolo_cce"], proc.GetElementsByTagName("nProt")[0].InnerText);
        }

        [Fact]
        public void Encerrar_MDFe_ERPSabeEncerrado()
        {
            var chave = Autorizar(806, 4);
            // The close is sent with an empty xJust, and the ERP must then receive situation 6 for
            // the key.
            Assert.Contains("\"cStat\":\"135\"", _ambiente.Get("Encerrar?id=806&xJust=&data=2026-12-13"));
            Assert.Equal(6, (int)Atualizacoes("AtualizaSituacaoDocumento", chave).Single()["cd_situacao"]);
        }

        [Fact]
        public void EncerrarExterno_MDFe_EventoDoERP_ERPSabeEncerrado()
        {
            var chave = Autorizar(807, 4);
            // The close event has to quote the authorization protocol, so it is taken from the
            // Processar update.
            var nProt = (string)Atualizacoes("AtualizaDadosSEFAZProcessar", chave).Single()["protocolo"];
            var evento = Evento("mdfe", chave, "110112", "<evEncMDFe><descEvento>Encerramento</descEvento><nProt>" + nProt + "</nProt><dtEnc>2026-12-13</dtEnc><cUF>35</cUF><cMun>3509502</cMun></evEncMDFe>");
            Assert.Contains("\"cStat\":\"135\"", Post("EncerrarExterno", new JObject { ["xml"] = evento, ["data"] = "2026-12-13" }));
            Assert.Equal(6, (int)Atualizacoes("AtualizaSituacaoDocumento", chave).Single()["cd_situacao"]);
        }

        [Fact]
        public void Consultar_MDFeEncerrado_ERPSabeEncerrado()
        {
            var chave = Autorizar(808, 4);
            _ambiente.Get("Encerrar?id=808&xJust=&data=2026-12-13");
            Assert.Contains("\"cStat\":\"132\"", _ambiente.Get("Consultar?id=808&chave=" + chave));
            // Encerrar and the later Consultar each report situation 6, in that order.
            Assert.Equal(new[] { 6, 6 }, Atualizacoes("AtualizaSituacaoDocumento", chave).Select(d => (int)d["cd_situacao"]));
        }

        [Fact]
        public void IncerirCondutor_MDFe_EventoRegistrado()
        {
            Autorizar(809, 4);
            Assert.Contains("\"cStat\":\"135\"", _ambiente.Get("IncerirCondutor?id=809&cpf=98765432100&condutor=JOSE%20DA%20SILVA&data=2026-12-13"));
        }

        [Fact]
        public void ConsultEncMDFeA3_RespondeComOsNaoEncerradosDoEmitente()
        {
            // An emitter that no other MDF-e in this class uses, so the open-documents query sees
            // only MDF-e 810.
            const string cnpj = "99888777000166";
            var consulta = new JObject
            {
                ["xml"] = "<consMDFeNaoEnc xmlns=\"http://www.portalfiscal.inf.br/mdfe\" versao=\"3.00\"><tpAmb>2</tpAmb><xServ>CONSULTAR NÃO ENCERRADOS</xServ><CNPJ>" + cnpj + "</CNPJ></consMDFeNaoEnc>",
                ["data"] = "2026-12-13"
            };
            // Before 810 exists the query answers 112. After 810 is authorized it answers 111, and
            // after the close it answers 112 again.
            Assert.Contains("\"cStat\":\"112\"", Post("ConsultEncMDFeA3", consulta));
            Autorizar(810, 4, cnpj);
            Assert.Contains("\"cStat\":\"111\"", Post("ConsultEncMDFeA3", consulta));
            _ambiente.Get("Encerrar?id=810&xJust=&data=2026-12-13");
            Assert.Contains("\"cStat\":\"112\"", Post("ConsultEncMDFeA3", consulta));
        }
    }
}
