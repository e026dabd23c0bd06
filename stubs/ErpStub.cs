// Substituto da API do ERP (…/api/Agente) que o agente chama: não é o ERP real, que não se tem aqui.
// Documentos a enviar são arquivos da pasta de dados (documentos/<id>.xml, o lote sem assinatura);
// os XML de evento e de inutilização são montados do documento guardado, do protocolo informado e dos
// argumentos da chamada; cada atualização recebida é guardada e escrita em atualizacoes.log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class ErpStub
    {
        private const string XCondUso = "A Carta de Correcao e disciplinada pelo paragrafo 1o-A do art. 7o do Convenio S/N, de 15 de dezembro de 1970 e pode ser utilizada para regularizacao de erro ocorrido na emissao de documento fiscal, desde que o erro nao esteja relacionado com: I - as variaveis que determinam o valor do imposto tais como: base de calculo, aliquota, diferenca de preco, quantidade, valor da operacao ou da prestacao; II - a correcao de dados cadastrais que implique mudanca do remetente ou do destinatario; III - a data de emissao ou de saida.";

        private static HttpListener _ouvinte;
        private static string _pasta;
        private static readonly object _trava = new object();

        public static void Iniciar(string prefixo, string pastaDados)
        {
            _pasta = pastaDados;
            _ouvinte = new HttpListener();
            _ouvinte.Prefixes.Add(prefixo);
            _ouvinte.Start();
            _ouvinte.BeginGetContext(Atender, null);
        }

        public static void Parar()
        {
            _ouvinte?.Close();
        }

        private static void Atender(IAsyncResult resultado)
        {
            HttpListenerContext contexto;
            try
            {
                contexto = _ouvinte.EndGetContext(resultado);
                _ouvinte.BeginGetContext(Atender, null);
            }
            catch (Exception)
            {
                return;
            }
            int status = 200;
            string resposta;
            try
            {
                string corpo = new StreamReader(contexto.Request.InputStream, Encoding.UTF8).ReadToEnd();
                var dados = string.IsNullOrEmpty(corpo) ? new JObject() : JObject.Parse(corpo);
                var config = JObject.Parse(File.ReadAllText(Path.Combine(_pasta, "configuracao.json")));
                string operacao = contexto.Request.Url.Segments.Last();
                if ((string)dados["email"] != (string)config["email"] || (string)dados["senha"] != (string)config["senha"])
                {
                    status = 401;
                    resposta = "\"email ou senha invalidos\"";
                }
                else
                {
                    lock (_trava)
                        resposta = Executar(operacao, dados);
                }
            }
            catch (Exception ex)
            {
                status = ex is FileNotFoundException ? 404 : 500;
                resposta = JsonConvert.SerializeObject(ex.Message);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(resposta);
            contexto.Response.StatusCode = status;
            contexto.Response.ContentType = "application/json; charset=utf-8";
            contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
            contexto.Response.Close();
        }

        private static string Executar(string operacao, JObject dados)
        {
            int id = (int?)dados["id"] ?? 0;
            switch (operacao)
            {
                case "GeraXmlEnviar":
                case "GeraXmlConsultar":
                    return Xml(id, File.ReadAllText(Documento(id)));
                case "GeraXmlCancelar":
                    return Xml(id, Cancelamento(id, (string)dados["xJust"], (string)dados["data"]));
                case "GeraXmlInutilizar":
                    return Xml(id, Inutilizacao(id, (string)dados["xJust"], (string)dados["data"]));
                case "GeraXmlCartaCorrecaoNFe":
                    return Xml(id, CartaCorrecao(id, (string)dados["xJust"], (string)dados["data"]));
                case "GeraXmlEncerrarMDFe":
                    return Xml(id, EventoMDFe(id, "110112", (string)dados["data"], d => "<evEncMDFe><descEvento>Encerramento</descEvento><nProt>" + Protocolo(d) + "</nProt><dtEnc>" + Data((string)dados["data"]).ToString("yyyy-MM-dd") + "</dtEnc><cUF>" + Campo(d, "cUF") + "</cUF><cMun>" + Ultimo(d, "cMunDescarga") + "</cMun></evEncMDFe>"));
                case "GeraXmlIncluirCondutor":
                    return Xml(id, EventoMDFe(id, "110114", (string)dados["data"], d => "<evIncCondutorMDFe><descEvento>Inclusao Condutor</descEvento><condutor><xNome>" + Texto((string)dados["condutor"]) + "</xNome><CPF>" + (string)dados["cpf"] + "</CPF></condutor></evIncCondutorMDFe>"));
                case "GetDadosDFe":
                    var empresa = Lista("empresas.json").First(e => (int)e["id"] == id);
                    return new JArray(new JObject { ["id"] = id, ["cnpj"] = empresa["cnpj"], ["ultNSU"] = empresa["ultNSU"] }).ToString();
                case "GetDadosModelDFe":
                    return new JArray(Lista("mde.json").First(m => (int)m["id"] == id)).ToString();
                case "GetDadosDFePeriodo":
                    return new JArray(Lista("mde.json").Where(m => (int?)m["sis_empresa_id"] == id && NoPeriodo(m, dados))).ToString();
                case "AtualizaUltNSU":
                    var empresas = Lista("empresas.json");
                    empresas.First(e => (int)e["id"] == id)["ultNSU"] = dados["ultNSU"];
                    Gravar("empresas.json", empresas);
                    break;
                case "AtualizaDadosSEFAZDFe":
                case "AtualizaDadosSEFAZDFeEvento":
                    GuardarMDe(JObject.Parse((string)dados["documento"]));
                    break;
                case "AtualizaDadosSEFAZProcessar":
                case "AtualizaDadosSEFAZCancelar":
                case "AtualizaDadosSEFAZInutilizar":
                case "AtualizaSituacaoDocumento":
                case "AtualizaDadosSEFAZCartaCorrecao":
                    var documento = dados["documento"] ?? JObject.Parse((string)dados["cce"]);
                    if (documento["chave"] != null && documento["protocolo"] != null && (int?)documento["cd_situacao"] == 2)
                    {
                        var protocolos = Objeto("protocolos.json");
                        protocolos[(string)documento["chave"]] = documento["protocolo"];
                        Gravar("protocolos.json", protocolos);
                    }
                    break;
                default:
                    throw new FileNotFoundException("Operação desconhecida: " + operacao);
            }
            File.AppendAllText(Path.Combine(_pasta, "atualizacoes.log"), DateTime.Now.ToString("s") + " " + operacao + " " + dados.ToString(Newtonsoft.Json.Formatting.None) + Environment.NewLine);
            return "true";
        }

        private static string Xml(int id, string xml)
        {
            string raiz = Raiz(xml);
            int tipo = raiz.Contains("MDFe") ? 2 : raiz.Contains("CTe") || raiz.Contains("Cte") ? 1 : 3;
            return new JArray(new JObject { ["id"] = id, ["tipo_registro"] = tipo, ["xml"] = xml }).ToString();
        }

        private static string Raiz(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement.LocalName;
        }

        private static string Documento(int id)
        {
            string arquivo = Path.Combine(_pasta, "documentos", id + ".xml");
            if (!File.Exists(arquivo))
                throw new FileNotFoundException("Documento " + id + " não encontrado");
            return arquivo;
        }

        private static XmlDocument Carregar(int id)
        {
            var doc = new XmlDocument();
            doc.Load(Documento(id));
            return doc;
        }

        private static string Campo(XmlDocument doc, string nome)
        {
            return doc.GetElementsByTagName(nome).Cast<XmlNode>().FirstOrDefault()?.InnerText;
        }

        private static string Ultimo(XmlDocument doc, string nome)
        {
            return doc.GetElementsByTagName(nome).Cast<XmlNode>().LastOrDefault()?.InnerText;
        }

        private static string Chave(XmlDocument doc)
        {
            var inf = (XmlElement)doc.SelectSingleNode("//*[local-name()='infNFe' or local-name()='infCte' or local-name()='infMDFe']");
            return new string(inf.GetAttribute("Id").Where(char.IsDigit).ToArray());
        }

        private static string Emitente(XmlDocument doc)
        {
            return doc.SelectSingleNode("//*[local-name()='emit']/*[local-name()='CNPJ']").InnerText;
        }

        private static string Protocolo(XmlDocument doc)
        {
            return (string)Objeto("protocolos.json")[Chave(doc)] ?? "";
        }

        private static DateTime Data(string data)
        {
            return DateTime.TryParse(data, out DateTime valor) ? valor : DateTime.Now;
        }

        private static string DataHora(string data)
        {
            return Data(data).ToString("yyyy-MM-ddTHH:mm:ss") + "-03:00";
        }

        private static string Texto(string valor)
        {
            return System.Security.SecurityElement.Escape(valor ?? "");
        }

        private static int ProximaSequencia(string chave, string tpEvento)
        {
            var sequencias = Objeto("sequencias.json");
            int seq = ((int?)sequencias[tpEvento + chave] ?? 0) + 1;
            sequencias[tpEvento + chave] = seq;
            Gravar("sequencias.json", sequencias);
            return seq;
        }

        private static string InfEvento(XmlDocument doc, string tpEvento, int seq, string data, string chNome)
        {
            string chave = Chave(doc);
            return "<infEvento Id=\"ID" + tpEvento + chave + seq.ToString("00") + "\"><cOrgao>" + Campo(doc, "cUF") + "</cOrgao><tpAmb>" + Campo(doc, "tpAmb") +
                   "</tpAmb><CNPJ>" + Emitente(doc) + "</CNPJ><" + chNome + ">" + chave + "</" + chNome + "><dhEvento>" + DataHora(data) + "</dhEvento><tpEvento>" + tpEvento +
                   "</tpEvento><nSeqEvento>" + seq + "</nSeqEvento>";
        }

        private static string Cancelamento(int id, string xJust, string data)
        {
            var doc = Carregar(id);
            string raiz = doc.DocumentElement.LocalName, nProt = Protocolo(doc);
            if (raiz.Contains("MDFe"))
                return EventoMDFe(id, "110111", data, d => "<evCancMDFe><descEvento>Cancelamento</descEvento><nProt>" + nProt + "</nProt><xJust>" + Texto(xJust) + "</xJust></evCancMDFe>");
            if (raiz.Contains("CTe"))
                return "<eventoCTe xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\"3.00\">" + InfEvento(doc, "110111", 1, data, "chCTe") +
                       "<detEvento versaoEvento=\"3.00\"><evCancCTe><descEvento>Cancelamento</descEvento><nProt>" + nProt + "</nProt><xJust>" + Texto(xJust) +
                       "</xJust></evCancCTe></detEvento></infEvento></eventoCTe>";
            return "<envEvento xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.00\"><idLote>" + id + "</idLote><evento versao=\"1.00\">" + InfEvento(doc, "110111", 1, data, "chNFe") +
                   "<verEvento>1.00</verEvento><detEvento versao=\"1.00\"><descEvento>Cancelamento</descEvento><nProt>" + nProt + "</nProt><xJust>" + Texto(xJust) +
                   "</xJust></detEvento></infEvento></evento></envEvento>";
        }

        private static string CartaCorrecao(int id, string xCorrecao, string data)
        {
            var doc = Carregar(id);
            int seq = ProximaSequencia(Chave(doc), "110110");
            return "<envEvento xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.00\"><idLote>" + id + "</idLote><evento versao=\"1.00\">" + InfEvento(doc, "110110", seq, data, "chNFe") +
                   "<verEvento>1.00</verEvento><detEvento versao=\"1.00\"><descEvento>Carta de Correcao</descEvento><xCorrecao>" + Texto(xCorrecao) + "</xCorrecao><xCondUso>" + XCondUso +
                   "</xCondUso></detEvento></infEvento></evento></envEvento>";
        }

        private static string EventoMDFe(int id, string tpEvento, string data, Func<XmlDocument, string> detalhe)
        {
            var doc = Carregar(id);
            int seq = tpEvento == "110114" ? ProximaSequencia(Chave(doc), tpEvento) : 1;
            return "<eventoMDFe xmlns=\"http://www.portalfiscal.inf.br/mdfe\" versao=\"3.00\">" + InfEvento(doc, tpEvento, seq, data, "chMDFe") +
                   "<detEvento versaoEvento=\"3.00\">" + detalhe(doc) + "</detEvento></infEvento></eventoMDFe>";
        }

        private static string Inutilizacao(int id, string xJust, string data)
        {
            var doc = Carregar(id);
            string cUF = Campo(doc, "cUF"), cnpj = Emitente(doc), mod = Campo(doc, "mod"), serie = Campo(doc, "serie"), ano = Data(data).ToString("yy");
            if (doc.DocumentElement.LocalName.Contains("CTe"))
            {
                string nCT = Campo(doc, "nCT");
                return "<inutCTe xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\"3.00\"><infInut Id=\"ID" + cUF + cnpj + mod + serie.PadLeft(3, '0') + nCT.PadLeft(9, '0') + nCT.PadLeft(9, '0') +
                       "\"><tpAmb>" + Campo(doc, "tpAmb") + "</tpAmb><xServ>INUTILIZAR</xServ><cUF>" + cUF + "</cUF><ano>" + ano + "</ano><CNPJ>" + cnpj + "</CNPJ><mod>" + mod +
                       "</mod><serie>" + serie + "</serie><nCTIni>" + nCT + "</nCTIni><nCTFin>" + nCT + "</nCTFin><xJust>" + Texto(xJust) + "</xJust></infInut></inutCTe>";
            }
            string nNF = Campo(doc, "nNF");
            return "<inutNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><infInut Id=\"ID" + cUF + ano + cnpj + mod + serie.PadLeft(3, '0') + nNF.PadLeft(9, '0') + nNF.PadLeft(9, '0') +
                   "\"><tpAmb>" + Campo(doc, "tpAmb") + "</tpAmb><xServ>INUTILIZAR</xServ><cUF>" + cUF + "</cUF><ano>" + ano + "</ano><CNPJ>" + cnpj + "</CNPJ><mod>" + mod +
                   "</mod><serie>" + serie + "</serie><nNFIni>" + nNF + "</nNFIni><nNFFin>" + nNF + "</nNFFin><xJust>" + Texto(xJust) + "</xJust></infInut></inutNFe>";
        }

        private static bool NoPeriodo(JToken mde, JObject filtro)
        {
            DateTime emissao = (DateTime)mde["dt_emissao"];
            string situacao = (string)filtro["filtro_situacao"];
            return emissao.Date >= Data((string)filtro["ini"]).Date && emissao.Date <= Data((string)filtro["fim"]).Date
                   && (string.IsNullOrEmpty(situacao) || situacao == "5" || situacao == "TODOS" || situacao == (string)mde["situacao_manifesto"]);
        }

        private static void GuardarMDe(JObject mde)
        {
            var registros = Lista("mde.json");
            // IdEntity é outro nome de id: guardado com 0, desfaria o id ao voltar para o agente
            mde.Remove("IdEntity");
            var existente = registros.FirstOrDefault(m => (int)m["id"] == ((int?)mde["id"] ?? 0))
                            ?? registros.FirstOrDefault(m => (string)m["chave_acesso"] == (string)mde["chave_acesso"]);
            if (existente == null)
            {
                mde["id"] = registros.Count == 0 ? 1 : registros.Max(m => (int)m["id"]) + 1;
                registros.Add(mde);
            }
            else
            {
                int idExistente = (int)existente["id"];
                // um resumo (resNFe) ou um evento distribuído não apaga o que já se sabia: valores vazios (null, 0, false, data mínima) não contam
                foreach (var campo in mde.Properties().Where(p => p.Value.Type != JTokenType.Null && !new[] { "0", "0.0", "false", "\"0001-01-01T00:00:00\"" }.Contains(p.Value.ToString(Newtonsoft.Json.Formatting.None))))
                    existente[campo.Name] = campo.Value;
                existente["id"] = idExistente;
            }
            Gravar("mde.json", registros);
        }

        private static JArray Lista(string arquivo)
        {
            string caminho = Path.Combine(_pasta, arquivo);
            return File.Exists(caminho) ? JArray.Parse(File.ReadAllText(caminho)) : new JArray();
        }

        private static JObject Objeto(string arquivo)
        {
            string caminho = Path.Combine(_pasta, arquivo);
            return File.Exists(caminho) ? JObject.Parse(File.ReadAllText(caminho)) : new JObject();
        }

        private static void Gravar(string arquivo, JToken conteudo)
        {
            File.WriteAllText(Path.Combine(_pasta, arquivo), conteudo.ToString());
        }
    }
}
