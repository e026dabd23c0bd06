/*
 * Runs NF-e jobs and recipient manifestation against the running agent, then checks what the ERP
 * stored. NFe clones documentos/1.xml into a new number, key, issue day, recipient and total, and
 * Autorizada processes the copy. Tests then call Cancelar, Inutilizar, Consultar, CorrecaoNFe, the
 * distribution route and the DFe event and download routes. They read either the updates sent to
 * the ERP or the ERP's own mde.json and empresas.json. Manifestation tests run DistribuciaoDFe or
 * NovoRegistro first, so mde.json holds a record for the key; the DFe routes take that record's
 * id.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Os trabalhos da NF-e (tipo_registro 3) e da manifestação do destinatário pelo agente em execução. Cada teste
    /// grava as suas NF-e (número próprio, logo chave própria) na pasta de documentos do ERP, como um usuário faria.
    /// </summary>
    [Collection("Agente")]
    public class AgenteNFeTestes
    {
        private const string Empresa = "44555666000199";
        /// <summary>
        /// Query tail shared by the event routes; each route puts its own xJust in front of it.
        /// </summary>
        private const string Data = "&data=2026-12-11T10:00:00";
        /// <summary>
        /// Total written into every cloned NF-e; the distribution tests expect it back as
        /// vl_total_nfe.
        /// </summary>
        private const string ValorNF = "250.75";
        private readonly Ambiente _ambiente;

        public AgenteNFeTestes(Ambiente ambiente)
        {
            _ambiente = ambiente;
        }

        /// <summary>
        /// Chave da NF-e número n do emitente de documentos/1.xml (dezembro de 2026, série 1, dígito verificador módulo 11)
        /// </summary>
        private static string Chave(int n)
        {
            // A fixed 25-character prefix, the number as nine digits and nine fixed characters
            // make 43 digits, and ComDigito appends the 44th. For n = 14 the middle part is
            // 000000014.
            return Documentos.ComDigito("3526121122233300018155001" + n.ToString("D9") + "112345678");
        }

        /// <summary>
        /// Grava documentos/n.xml: o lote de documentos/1.xml como NF-e número n, emitida no dia dado para o destinatário dado
        /// </summary>
        private string NFe(int n, int dia = 10, string dest = Empresa)
        {
            var chave = Chave(n);
            // Chave(1) must be the key inside 1.xml and its cDV must read 8, otherwise the old key
            // or digit stays in place. Replacing Empresa swaps every occurrence of that CNPJ, not
            // only the recipient.
            var xml = File.ReadAllText(Path.Combine(_ambiente.PastaErp, "documentos", "1.xml"))
                .Replace(Chave(1), chave).Replace("<nNF>1</nNF>", "<nNF>" + n + "</nNF>").Replace("<cDV>8</cDV>", "<cDV>" + chave.Last() + "</cDV>")
                .Replace("2026-12-10T", "2026-12-" + dia + "T").Replace(Empresa, dest).Replace("<vNF>100.00</vNF>", "<vNF>" + ValorNF + "</vNF>");
            File.WriteAllText(Path.Combine(_ambiente.PastaErp, "documentos", n + ".xml"), xml);
            return chave;
        }

        private string Autorizada(int n, int dia = 10, string dest = Empresa)
        {
            var chave = NFe(n, dia, dest);
            // Fails the test unless the agent authorizes the NF-e with 100.
            Assert.Contains("\"cStat\":\"100\"", _ambiente.Get("Processar/" + n));
            return chave;
        }

        private JObject[] Atualizacoes(string operacao, string texto) => _ambiente.Atualizacoes(operacao, texto);

        private JToken Arquivo(string nome) => JToken.Parse(File.ReadAllText(Path.Combine(_ambiente.PastaErp, nome)));

        /// <summary>
        /// Single fails while the key has no record, so callers run DistribuciaoDFe or NovoRegistro
        /// first.
        /// </summary>
        private JObject Registro(string chave) => Arquivo("mde.json").Cast<JObject>().Single(m => (string)m["chave_acesso"] == chave);

        /// <summary>
        /// Um registro de MDe que o ERP tem sem tê-lo recebido da distribuição (chave digitada)
        /// </summary>
        private int NovoRegistro(string chave)
        {
            var arquivo = Path.Combine(_ambiente.PastaErp, "mde.json");
            // Starts from an empty list when the ERP has no mde.json yet.
            var registros = File.Exists(arquivo) ? JArray.Parse(File.ReadAllText(arquivo)) : new JArray();
            // The next id is one above the highest, or 1 for an empty list; ids 1 and 3, for
            // example, give 4.
            var id = registros.Select(m => (int)m["id"]).DefaultIfEmpty(0).Max() + 1;
            // cnpj_dest is always Empresa, whoever the NF-e names as recipient.
            // DFeEvento_NaoDestinatario575_ChaveDesconhecida136 builds its non-recipient case on
            // this.
            registros.Add(new JObject { ["id"] = id, ["chave_acesso"] = chave, ["cnpj_dest"] = Empresa, ["sis_empresa_id"] = 1, ["dt_emissao"] = "2026-11-01T12:00:00" });
            File.WriteAllText(arquivo, registros.ToString());
            return id;
        }

        private string Periodo(string operacao, int dia, int situacao)
        {
            // Start and end are the same day, so the period covers only NF-e issued on that day.
            // The situacao argument is sent as operacao.
            var filtro = "{\"id\":1,\"inicio\":\"2026-12-" + dia + "\",\"fim\":\"2026-12-" + dia + "\",\"filtro_situacao\":\"TODOS\",\"operacao\":" + situacao + "}";
            return _ambiente.Post(operacao, filtro).Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// O XML é bem formado, a raiz está no namespace da NF-e e cada assinatura confere com o certificado que traz
        /// </summary>
        private static void Assinado(JToken xml, string raiz)
        {
            var documento = Ambiente.Assinado((string)xml);
            Assert.Equal(raiz, documento.LocalName);
            Assert.Equal("http://www.portalfiscal.inf.br/nfe", documento.NamespaceURI);
        }

        [Fact]
        public void Processar_NFe_AutorizaEInformaOERP()
        {
            Assert.Contains("\"cStat\":\"100\"", _ambiente.Get("Processar/1"));
            // Keeps only updates whose chave field equals the key, and takes the first of them.
            var documento = Atualizacoes("AtualizaDadosSEFAZProcessar", Chave(1)).First(d => (string)d["chave"] == Chave(1));
            Assert.Equal(2, (int)documento["cd_situacao"]);
            Assert.Contains("<cStat>100</cStat>", (string)documento["xml"]);
            Assinado(documento["xml"], "nfeProc");
        }

        [Fact]
        public void Processar_E_Consultar_FalhaAoGravarNoERPChegaAoChamador()
        {
            var chave = NFe(25);
            var protocolos = Path.Combine(_ambiente.PastaErp, "protocolos.json");
            // Saves any existing protocol file so the finally block can put it back.
            var copia = File.Exists(protocolos) ? File.ReadAllText(protocolos) : null;
            // File.Delete does nothing when the file is absent, so the directory below can always
            // take its path.
            File.Delete(protocolos);
            // Uma pasta no lugar do arquivo: o ERP não consegue gravar o protocolo e responde com erro.
            Directory.CreateDirectory(protocolos);
            try
            {
                // Both routes must pass the ERP's failure text back to the caller instead of
                // reporting success.
                Assert.Contains("Falha na Atualiza", _ambiente.Get("Processar/25"));
                Assert.Contains("Falha na Atualiza", _ambiente.Get("Consultar?id=25&chave=" + chave));
            }
            finally
            {
                // Restored in finally so later tests find the protocol file again.
                Directory.Delete(protocolos);
                if (copia != null)
                    File.WriteAllText(protocolos, copia);
            }
        }

        [Fact]
        public void Processar_NumeroInutilizado_LoteRejeitadoViraSituacao5()
        {
            var chave = NFe(13);
            // Inutilizing number 13 first makes the later Processar of the same number fail as a
            // lot with 104.
            Assert.Contains("\"cStat\":\"102\"", _ambiente.Get("Inutilizar?id=13&xJust=Inutilizacao%20por%20quebra%20de%20sequencia" + Data));
            Assert.Contains("\"cStat\":\"104\"", _ambiente.Get("Processar/13"));
            Assert.Equal(5, (int)Atualizacoes("AtualizaSituacaoDocumento", chave).Single()["cd_situacao"]);
            // Processing data is never sent; the only update is situation 5.
            Assert.Empty(Atualizacoes("AtualizaDadosSEFAZProcessar", chave));
        }

        [Fact]
        public void Cancelar_ConsultaRegistraOCancelamentoNoERP()
        {
            var chave = Autorizada(14);
            Assert.Contains("\"cStat\":\"101\"", _ambiente.Get("Cancelar?id=14&xJust=Cancelamento%20por%20erro%20de%20digitacao" + Data));
            var documento = Atualizacoes("AtualizaDadosSEFAZCancelar", chave).Single();
            Assert.Equal(3, (int)documento["cd_situacao"]);
            Assert.Contains("<tpEvento>110111</tpEvento>", (string)documento["xml"]);
            Assinado(documento["xml"], "procEventoNFe");
        }

        [Fact]
        public void Inutilizar_FaixaHomologadaEProcInutNoERP()
        {
            NFe(12);
            Assert.Contains("\"cStat\":\"102\"", _ambiente.Get("Inutilizar?id=12&xJust=Inutilizacao%20por%20quebra%20de%20sequencia" + Data));
            // The inutilized range has no key, so the update is found by its initial number.
            var documento = Atualizacoes("AtualizaDadosSEFAZInutilizar", "<nNFIni>12</nNFIni>").Single();
            Assert.Equal(4, (int)documento["cd_situacao"]);
            Assert.Contains("<cStat>102</cStat>", (string)documento["xml"]);
            Assinado(documento["xml"], "procInutNFe");
        }

        [Fact]
        public void Consultar_AutorizadaRefazONfeProc_ChaveDesconhecidaDevolveOCodigo()
        {
            var chave = Autorizada(15);
            Assert.Contains("\"cStat\":\"100\"", _ambiente.Get("Consultar?id=15&chave=" + chave));
            var documentos = Atualizacoes("AtualizaDadosSEFAZProcessar", chave);
            Assert.Equal(2, documentos.Length);
            Assert.Equal((string)documentos[0]["protocolo"], (string)documentos[1]["protocolo"]);
            Assinado(documentos[1]["xml"], "nfeProc");

            // Number 98 is never written or processed, so its key is unknown and the query answers
            // 217.
            Assert.Contains("\"cStat\":\"217\"", _ambiente.Get("Consultar?id=15&chave=" + Chave(98)));
        }

        [Fact]
        public void CorrecaoNFe_CartaRegistradaChegaAoERP()
        {
            var chave = Autorizada(16);
            Assert.Contains("\"cStat\":\"135\"", _ambiente.Get("CorrecaoNFe?id=16&xJust=Corrige%20o%20endereco%20do%20destinatario" + Data));
            var cce = Atualizacoes("AtualizaDadosSEFAZCartaCorrecao", chave).Single();
            Assert.Equal("Corrige o endereco do destinatario", (string)cce["x_correcao"]);
            Assert.Contains("<tpEvento>110110</tpEvento>", (string)cce["xml"]);
            Assinado(cce["xml"], "procEventoNFe");
        }

        [Fact]
        public void DistribuciaoDFe_ResumoNFeCompletaECancelamentoPreenchemORegistro()
        {
            var chave = Autorizada(17);
            // With ult90dias=true the first distribution yields only a summary: no xml_nfe,
            // situation 2, and the total from ValorNF.
            Assert.Contains("\"cStat\":\"138\"", _ambiente.Get("DistribuciaoDFe?id=1&ult90dias=true"));
            var resumo = Atualizacoes("AtualizaDadosSEFAZDFe", chave).Single();
            Assert.Equal(Empresa, (string)resumo["cnpj_dest"]);
            Assert.Equal(2, (int)resumo["situacao_nfe"]);
            Assert.Null((string)resumo["xml_nfe"]);
            Assert.Equal(250.75m, (decimal)resumo["vl_total_nfe"]);

            // The ciência comes first, then the cancel. The second distribution must fill in the
            // complete XML and mark the NF-e as cancelled.
            Assert.Contains("\"cStat\":\"135\"", _ambiente.Get("DFeEvento?id=" + Registro(chave)["id"] + "&evento=CIENCIA&xJust=" + Data));
            Assert.Contains("\"cStat\":\"101\"", _ambiente.Get("Cancelar?id=17&xJust=Cancelamento%20por%20erro%20de%20digitacao" + Data));
            Assert.Contains("\"cStat\":\"138\"", _ambiente.Get("DistribuciaoDFe?id=1&ult90dias=false"));
            var registro = Registro(chave);
            Assinado(registro["xml_nfe"], "nfeProc");
            Assert.Equal(3, (int)registro["situacao_nfe"]);
            Assert.Equal(250.75m, (decimal)registro["vl_total_nfe"]);
            // 1 is the value left by the CIENCIA event, as in the index mapping of
            // DFeEvento_AsQuatroManifestacoesChegamAoERP.
            Assert.Equal(1, (int)registro["situacao_manifesto"]);
            // The record's NSU must equal the last NSU stored for the first company.
            Assert.Equal((string)registro["ultimo_nsu"], (string)Arquivo("empresas.json")[0]["ultNSU"]);
        }

        [Fact]
        public void DFeEvento_AsQuatroManifestacoesChegamAoERP()
        {
            var chave = Autorizada(18);
            _ambiente.Get("DistribuciaoDFe?id=1&ult90dias=false");
            var id = Registro(chave)["id"];
            // campos and eventos are paired by index. The event at index i must leave
            // situacao_manifesto at i + 1; DESCONHECIMENTO at index 2, for example, gives 3.
            var campos = new[] { "xml_ciencia", "xml_confirmacao", "xml_desconhecimento", "xml_op_nao_realizada" };
            var eventos = new[] { "CIENCIA", "CONFIRMACAO", "DESCONHECIMENTO", "OPERACAO_NAO_REALIZADA" };
            for (int i = 0; i < eventos.Length; i++)
            {
                Assert.Contains("\"cStat\":\"135\"", _ambiente.Get("DFeEvento?id=" + id + "&evento=" + eventos[i] + "&xJust=Mercadoria%20devolvida" + Data));
                // Last picks the update from this iteration, since updates from earlier events for
                // the key stay in the list.
                var registro = Atualizacoes("AtualizaDadosSEFAZDFeEvento", chave).Last();
                Assert.Equal(i + 1, (int)registro["situacao_manifesto"]);
                Assinado(registro[campos[i]], "procEventoNFe");
            }
            // Only the operação não realizada XML is checked for the xJust text.
            Assert.Contains("<xJust>Mercadoria devolvida</xJust>", (string)Registro(chave)["xml_op_nao_realizada"]);
        }

        [Fact]
        public void DFeEvento_NaoDestinatario575_ChaveDesconhecida136()
        {
            // The NF-e is issued to another recipient while NovoRegistro files it under Empresa.
            // The event is therefore answered with 575 and the record marked 6.
            var chave = Autorizada(19, dest: "99888777000166");
            Assert.Contains("\"cStat\":\"575\"", _ambiente.Get("DFeEvento?id=" + NovoRegistro(chave) + "&evento=CIENCIA&xJust=" + Data));
            Assert.Equal(6, (int)Atualizacoes("AtualizaDadosSEFAZDFeEvento", chave).Single()["situacao_manifesto"]);

            // Number 97 is never authorized, so the event is answered with 136. A signed ciência
            // XML still reaches the ERP.
            Assert.Contains("\"cStat\":\"136\"", _ambiente.Get("DFeEvento?id=" + NovoRegistro(Chave(97)) + "&evento=CIENCIA&xJust=" + Data));
            Assinado(Atualizacoes("AtualizaDadosSEFAZDFeEvento", Chave(97)).Single()["xml_ciencia"], "procEventoNFe");
        }

        [Fact]
        public void DFeEventoPeriodo_SoOsRegistrosForaDoEstadoPedido()
        {
            // Both NF-e are issued on the same day so a one-day period covers them; only the first
            // gets a manual ciência.
            string manifestada = Autorizada(20, 20), pendente = Autorizada(21, 20);
            _ambiente.Get("DistribuciaoDFe?id=1&ult90dias=false");
            Assert.Contains("\"cStat\":\"135\"", _ambiente.Get("DFeEvento?id=" + Registro(manifestada)["id"] + "&evento=CIENCIA&xJust=" + Data));

            // A period ciência (operação 1) must leave the record already manifested untouched and
            // manifest only the pending one.
            Assert.Contains("\"cStat\":\"135\"", Periodo("DFeEventoPeriodo", 20, 1));
            Assert.Single(Atualizacoes("AtualizaDadosSEFAZDFeEvento", manifestada));
            var registro = Atualizacoes("AtualizaDadosSEFAZDFeEvento", pendente).Single();
            Assert.Equal(1, (int)registro["situacao_manifesto"]);
            Assinado(registro["xml_ciencia"], "procEventoNFe");
        }

        [Fact]
        public void DFeDownloadNF_DepoisDaCienciaTrazANFeCompleta()
        {
            var chave = Autorizada(22);
            _ambiente.Get("DistribuciaoDFe?id=1&ult90dias=false");
            var id = Registro(chave)["id"];
            // Before any ciência the download is refused with 137. Afterwards it answers 138, with
            // is_download set and the full nfeProc.
            Assert.Contains("\"cStat\":\"137\"", _ambiente.Get("DFeDownloadNF?id=" + id));
            Assert.Contains("\"cStat\":\"135\"", _ambiente.Get("DFeEvento?id=" + id + "&evento=CIENCIA&xJust=" + Data));

            Assert.Contains("\"cStat\":\"138\"", _ambiente.Get("DFeDownloadNF?id=" + id));
            var registro = Atualizacoes("AtualizaDadosSEFAZDFeEvento", chave).Last();
            Assert.True((bool)registro["is_download"]);
            Assinado(registro["xml_nfe"], "nfeProc");
        }

        [Fact]
        public void DFeDownloadNFPeriodo_BaixaCadaRegistroDoPeriodo()
        {
            // Both NF-e are issued on the period's day. The period ciência runs before the
            // download, which is sent with operação 0.
            var chaves = new[] { Autorizada(23, 24), Autorizada(24, 24) };
            _ambiente.Get("DistribuciaoDFe?id=1&ult90dias=false");
            Periodo("DFeEventoPeriodo", 24, 1);

            Assert.Contains("\"cStat\":\"138\"", Periodo("DFeDownloadNFPeriodo", 24, 0));
            foreach (var chave in chaves)
            {
                var registro = Atualizacoes("AtualizaDadosSEFAZDFeEvento", chave).Last();
                Assert.True((bool)registro["is_download"]);
                Assinado(registro["xml_nfe"], "nfeProc");
            }
        }
    }
}
