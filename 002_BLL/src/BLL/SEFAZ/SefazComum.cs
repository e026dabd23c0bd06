using SEFAZ.Servicos.Classes.Utils;
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Xml;
using Cert;
using Cert.Model;
using Newtonsoft.Json;

namespace BLL.SEFAZ
{
    /// <summary>
    /// What the CT-e and MDF-e flows share: the configuration, the reports to the ERP's API and the
    /// recording of an authorization or a cancellation found in the authority's reply.
    /// </summary>
    internal static class SefazComum
    {
        private const string ArquivoConfiguracao = @"\configuracao.xml";

        internal static ConfiguracaoApp Configuracoes { get; private set; }

        private static string URI = "http://servidor.example/api/Agente";

        private static void CarregarConfiguracao()
        {
            var caminho = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // As in the NF-e class: without a file an empty configuration is used, and the file's
            // address replaces the built-in one for every later report.
            Configuracoes = !File.Exists(caminho + ArquivoConfiguracao)
                ? new ConfiguracaoApp()
                : FuncoesXml.ArquivoXmlParaClasse<ConfiguracaoApp>(caminho + ArquivoConfiguracao);
            URI = Configuracoes.URI;
        }

        /// <summary>
        /// The configuration is read again on every public call; every failure comes back as
        /// cStat 999 with the exception text.
        /// </summary>
        internal static Retorno Executar(Func<Retorno> servico)
        {
            try
            {
                CarregarConfiguracao();
                return servico();
            }
            catch (Exception ex)
            {
                return new Retorno() { cStat = "999", xMotivo = ex.Message, Sucess = false };
            }
        }

        /// <summary>
        /// Posts one report to the ERP's API and returns the boolean in the reply; a non-success
        /// HTTP status is read as false.
        /// </summary>
        private static bool EnviaERP(string metodo, object dados)
        {
            using (HttpClient client = new HttpClient())
            {
                using (HttpResponseMessage response = client.PostAsJsonAsync(string.Concat(URI, metodo), dados).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<bool>(response.Content.ReadAsStringAsync().Result);
                    }
                    return false;
                }
            }
        }
        internal static bool AtualizaDadosSEFAZProcessar(Documento documento)
        {
            return EnviaERP("/AtualizaDadosSEFAZProcessar", new { email = Configuracoes.email, senha = Configuracoes.senha, documento = documento });
        }
        internal static bool AtualizaDadosSEFAZCancelar(Documento documento)
        {
            return EnviaERP("/AtualizaDadosSEFAZCancelar", new { email = Configuracoes.email, senha = Configuracoes.senha, documento = documento });
        }
        internal static bool AtualizaDadosSEFAZInutilizar(Documento documento)
        {
            return EnviaERP("/AtualizaDadosSEFAZInutilizar", new { email = Configuracoes.email, senha = Configuracoes.senha, documento = documento });
        }
        internal static bool AtualizaDadosSEFAZCartaCorrecao(CartaCorrecao cce)
        {
            return EnviaERP("/AtualizaDadosSEFAZCartaCorrecao", new { email = Configuracoes.email, senha = Configuracoes.senha, cce = JsonConvert.SerializeObject(cce) });
        }
        internal static bool AtualizaSituacaoDocumento(Documento documento)
        {
            return EnviaERP("/AtualizaSituacaoDocumento", new { email = Configuracoes.email, senha = Configuracoes.senha, documento = documento });
        }

        /// <summary>
        /// Text of the first element with the given name under the node, or null.
        /// </summary>
        internal static string Campo(XmlElement no, string nome)
        {
            var lista = no.GetElementsByTagName(nome);
            return lista.Count > 0 ? lista[0].InnerText : null;
        }

        /// <summary>
        /// 100 sends the authorized document (built by geraProc) to the ERP with situation code 2, as
        /// the NF-e flows do; any other status marks the document as rejected (5). The protocol's
        /// status comes back. tagChave is the protocol's key element (chCTe, chMDFe).
        /// </summary>
        internal static Retorno RegistraProtocolo(XmlElement protocolo, string tagChave, string recibo, Func<string> geraProc)
        {
            var retorno = new Retorno() { cStat = Campo(protocolo, "cStat"), xMotivo = Campo(protocolo, "xMotivo") };
            if (retorno.cStat != "100")
            {
                AtualizaSituacaoDocumento(new Documento()
                {
                    cd_situacao = 5,
                    chave = Campo(protocolo, tagChave)
                });
                return retorno;
            }

            var documento = new Documento();
            documento.tp_amb = Campo(protocolo, "tpAmb");
            documento.dig_val = Convert.FromBase64String(Campo(protocolo, "digVal") ?? "");
            documento.c_stat = retorno.cStat;
            documento.x_motivo = retorno.xMotivo;
            documento.versao = protocolo.GetAttribute("versao");
            documento.numero_recibo = recibo;
            documento.dh_recbto = Campo(protocolo, "dhRecbto");
            documento.cd_situacao = 2;
            documento.protocolo = Campo(protocolo, "nProt");
            documento.chave = Campo(protocolo, tagChave);
            documento.xml = geraProc();

            if (!AtualizaDadosSEFAZProcessar(documento))
            {
                retorno.xMotivo = "Falha na Atualização dos dados SEFAZ Documento !";
            }
            return retorno;
        }

        /// <summary>
        /// The last procEvento{modelo} (procEventoCTe, procEventoMDFe) of the reply with the given
        /// event type (and protocol, when one is given), or null.
        /// </summary>
        internal static XmlElement ProcEvento(XmlDocument xml, string modelo, string tpEvento, string nProt)
        {
            XmlElement encontrado = null;
            foreach (XmlElement procEvento in xml.GetElementsByTagName("procEvento" + modelo))
            {
                var retEvento = (XmlElement)procEvento.GetElementsByTagName("retEvento" + modelo)[0];
                if (Campo(procEvento, "tpEvento") == tpEvento && (nProt == null || Campo(retEvento, "nProt") == nProt))
                {
                    encontrado = procEvento;
                }
            }
            return encontrado;
        }

        /// <summary>
        /// Records the last cancellation event (110111) of a 101 reply with situation code 3.
        /// Without a justification or date, as in Consultar, the event's own text and registration
        /// time are used.
        /// </summary>
        internal static void RegistraCancelamento(XmlDocument xml, string modelo, string chave, string xJust, string data)
        {
            var procEvento = ProcEvento(xml, modelo, "110111", null);
            if (procEvento == null)
            {
                return;
            }
            var retEvento = (XmlElement)procEvento.GetElementsByTagName("retEvento" + modelo)[0];
            var documento = new Documento();
            documento.cd_situacao = 3;
            documento.c_stat = Campo(retEvento, "cStat");
            documento.dh_reg_evento = Campo(retEvento, "dhRegEvento");
            documento.protocolo = Campo(retEvento, "nProt");
            documento.chave = chave;
            documento.justificativa_cancelamento = xJust ?? Campo(procEvento, "xJust");
            documento.data_cancelamento = data ?? Convert.ToDateTime(documento.dh_reg_evento).ToString();
            documento.xml = procEvento.OuterXml;
            AtualizaDadosSEFAZCancelar(documento);
        }
    }
}
