// Stand-in for the SEFAZ (tax authority) web services: authorization of NF-e, CT-e and MDF-e
// (lots, receipts, synchronous sending), situation queries, voiding of number ranges and events.
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Stubs
{
    public static partial class SefazStub
    {
        /// <summary>
        /// Um documento autorizado, com o protocolo e os eventos registrados (procEvento...).
        /// </summary>
        private class Documento
        {
            public Familia F;
            public string Chave, NProt, DigVal, DhRecbto, Prot, Dest;
            public XmlElement Inf;
            public bool Cancelado, Encerrado;
            public List<string> Eventos = new List<string>();
        }

        private static readonly Dictionary<string, Documento> _autorizados = new Dictionary<string, Documento>();
        private static readonly Dictionary<string, (string CUF, string Prots)> _lotes = new Dictionary<string, (string, string)>();
        private static readonly List<(string Cnpj, int Mod, int Serie, long Ini, long Fim)> _inutilizadas = new List<(string, int, int, long, long)>();
        private static readonly HashSet<string> _eventos = new HashSet<string>();

        /// <summary>
        /// enviNFe, enviCTe e enviMDFe: recibo (103) e protocolos guardados para consReci; com
        /// indSinc 1 (NF-e) e no CTeOS o protocolo vem na própria resposta.
        /// </summary>
        private static string Lote(Pedido p)
        {
            var os = p.Dados.LocalName == "CTeOS";
            var documentos = os ? new List<XmlElement> { p.Dados } : Filhos(p.Dados, p.F.Sufixo);
            var nfe = p.F == NFe;
            string cStat;

            if (os || V(p.Dados, "indSinc") == "1")
            {
                var protocolo = Autorizar(p, documentos[0], out cStat);
                if (os)
                    return Ret(p, p.Op.Ret, E("tpAmb", p.TpAmb) + E("cUF", p.CUF) + E("verAplic", VerAplic) + E("cStat", cStat) + E("xMotivo", Motivo(p.F, cStat)) + protocolo);
                return Ret(p, p.Op.Ret, E("tpAmb", p.TpAmb) + E("verAplic", VerAplic) + E("cStat", "104") + E("xMotivo", Motivo(p.F, "104"))
                    + E("cUF", p.CUF) + E("dhRecbto", Agora()) + protocolo);
            }

            var nRec = Numero(p.CUF);
            _lotes[nRec] = (p.CUF, string.Concat(documentos.Select(d => Autorizar(p, d, out cStat))));
            var dhRecbto = Agora();
            return Ret(p, p.Op.Ret, E("tpAmb", p.TpAmb) + (nfe ? "" : E("cUF", p.CUF)) + E("verAplic", VerAplic) + E("cStat", "103") + E("xMotivo", Motivo(p.F, "103"))
                + (nfe ? E("cUF", p.CUF) + E("dhRecbto", dhRecbto) : "")
                + "<infRec>" + E("nRec", nRec) + (nfe ? "" : E("dhRecbto", dhRecbto)) + E("tMed", "1") + "</infRec>");
        }

        /// <summary>
        /// Confere e autoriza um documento (NFe, CTe, CTeOS, MDFe); devolve o protNFe/protCTe/protMDFe.
        /// </summary>
        private static string Autorizar(Pedido p, XmlElement original, out string cStat)
        {
            var documento = Isolar(original);
            var inf = documento.ChildNodes.OfType<XmlElement>().First(e => e.LocalName.StartsWith("inf"));
            var id = inf.GetAttribute("Id");
            var chave = id.Substring(System.Math.Max(0, id.Length - 44));
            var digVal = V(Filho(documento, "Signature"), "DigestValue");
            var dhRecbto = Agora();

            cStat = Assinatura(documento)
                ?? (_autorizados.ContainsKey(chave) ? "204" : null)
                ?? (Inutilizada(chave) ? "206" : null)
                ?? "100";
            var nProt = cStat == "100" ? Numero(Uf(chave)) : null;

            var protocolo = "<prot" + p.F.Sufixo + " versao=\"" + p.Versao + "\" xmlns=\"" + p.F.Ns + "\"><infProt>" + E("tpAmb", V(inf, "tpAmb")) + E("verAplic", VerAplic)
                + E(p.F.Chave, chave) + E("dhRecbto", dhRecbto) + E("nProt", nProt) + E("digVal", digVal) + E("cStat", cStat) + E("xMotivo", Motivo(p.F, cStat))
                + "</infProt></prot" + p.F.Sufixo + ">";

            if (nProt != null)
            {
                var dest = Filho(inf, "dest");
                var autorizado = new Documento
                {
                    F = p.F, Chave = chave, NProt = nProt, DigVal = digVal, DhRecbto = dhRecbto, Prot = protocolo, Inf = inf,
                    Dest = p.F == NFe ? V(dest, "CNPJ") ?? V(dest, "CPF") : null
                };
                _autorizados[chave] = autorizado;
                // The recipient gets the summary (resNFe) through distribution; the whole NF-e after its manifestation.
                if (autorizado.Dest != null)
                    Indexar(autorizado.Dest, "resNFe_v1.01.xsd", Resumo(autorizado), chave);
            }
            return protocolo;
        }

        /// <summary>
        /// Se o número da chave (CNPJ, modelo, série, número) está numa faixa inutilizada.
        /// </summary>
        private static bool Inutilizada(string chave)
        {
            if (chave.Length != 44)
                return false;
            var numero = long.Parse(chave.Substring(25, 9));
            return _inutilizadas.Any(i => i.Cnpj == chave.Substring(6, 14) && i.Mod == int.Parse(chave.Substring(20, 2))
                && i.Serie == int.Parse(chave.Substring(22, 3)) && i.Ini <= numero && numero <= i.Fim);
        }

        /// <summary>
        /// consReciNFe, consReciCTe, consReciMDFe: os protocolos do lote, de uma vez (104).
        /// </summary>
        private static string Recibo(Pedido p)
        {
            var nRec = V(p.Dados, "nRec");
            (string CUF, string Prots) lote;
            var achou = _lotes.TryGetValue(nRec ?? "", out lote);
            var cStat = achou ? "104" : "106";
            return Ret(p, p.Op.Ret, E("tpAmb", p.TpAmb) + E("verAplic", VerAplic) + E("nRec", nRec) + E("cStat", cStat) + E("xMotivo", Motivo(p.F, cStat))
                + E("cUF", achou ? lote.CUF : p.CUF) + (p.F == NFe ? E("dhRecbto", Agora()) : "") + (achou ? lote.Prots : ""));
        }

        /// <summary>
        /// consSitNFe, consSitCTe, consSitMDFe: 100, 101 cancelado, 132 encerrado (MDF-e) ou 217,
        /// com o protocolo e os eventos.
        /// </summary>
        private static string Situacao(Pedido p)
        {
            var chave = V(p.Dados, p.F.Chave);
            Documento doc;
            _autorizados.TryGetValue(chave ?? "", out doc);
            var cStat = doc == null ? "217" : doc.Cancelado ? "101" : doc.Encerrado ? "132" : "100";
            return Ret(p, p.Op.Ret, E("tpAmb", p.TpAmb) + E("verAplic", VerAplic) + E("cStat", cStat) + E("xMotivo", Motivo(p.F, cStat)) + E("cUF", p.CUF)
                + (p.F == NFe ? E("dhRecbto", Agora()) + E("chNFe", chave) : "")
                + (doc == null ? "" : doc.Prot + string.Concat(doc.Eventos)));
        }

        /// <summary>
        /// inutNFe, inutCTe: 102 e a faixa guardada, ou 256 quando cruza uma faixa já inutilizada.
        /// </summary>
        private static string Inutilizacao(Pedido p)
        {
            var documento = Isolar(p.Dados);
            var inf = Filho(documento, "infInut");
            var n = p.F == NFe ? "nNF" : "nCT";
            string cnpj = V(inf, "CNPJ"), mod = V(inf, "mod"), serie = V(inf, "serie"), inicio = V(inf, n + "Ini"), fim = V(inf, n + "Fin");
            var faixa = (Cnpj: cnpj, Mod: int.Parse(mod), Serie: int.Parse(serie), Ini: long.Parse(inicio), Fim: long.Parse(fim));

            var cStat = Assinatura(documento)
                ?? (_inutilizadas.Any(i => i.Cnpj == faixa.Cnpj && i.Mod == faixa.Mod && i.Serie == faixa.Serie && i.Ini <= faixa.Fim && faixa.Ini <= i.Fim) ? "256" : null)
                ?? "102";
            string nProt = null;
            if (cStat == "102")
            {
                nProt = Numero(p.CUF);
                _inutilizadas.Add(faixa);
            }
            return Ret(p, p.Op.Ret, "<infInut>" + E("tpAmb", p.TpAmb) + E("verAplic", VerAplic) + E("cStat", cStat) + E("xMotivo", Motivo(p.F, cStat)) + E("cUF", p.CUF)
                + E("ano", V(inf, "ano")) + E("CNPJ", cnpj) + E("mod", mod) + E("serie", serie) + E(n + "Ini", inicio) + E(n + "Fin", fim)
                + E("dhRecbto", Agora()) + E("nProt", nProt) + "</infInut>");
        }

        /// <summary>
        /// envEvento (NF-e): o lote (128) com um retEvento por evento.
        /// </summary>
        private static string LoteEventos(Pedido p)
        {
            var retornos = string.Concat(Filhos(p.Dados, "evento").Select(e => Evento(p, e)));
            return Ret(p, p.Op.Ret, E("idLote", V(p.Dados, "idLote")) + E("tpAmb", p.TpAmb) + E("verAplic", VerAplic) + E("cOrgao", V(p.Dados, "cOrgao"))
                + E("cStat", "128") + E("xMotivo", Motivo(p.F, "128")) + retornos);
        }

        /// <summary>
        /// eventoCTe, eventoMDFe: o próprio conteúdo é o evento.
        /// </summary>
        private static string Evento(Pedido p)
        {
            return Evento(p, p.Dados);
        }

        /// <summary>
        /// Registra um evento: 135 (110111 cancela, 110112 encerra o MDF-e), 136 para manifestação
        /// do destinatário e EPEC (110140) sobre NF-e ainda desconhecida, ou a rejeição.
        /// </summary>
        private static string Evento(Pedido p, XmlElement original)
        {
            var evento = Isolar(original);
            var inf = Filho(evento, "infEvento");
            var f = p.F;
            string chave = V(inf, f.Chave), tpEvento = V(inf, "tpEvento"), nSeqEvento = V(inf, "nSeqEvento"), autor = V(inf, "CNPJ") ?? V(inf, "CPF");
            Documento doc;
            _autorizados.TryGetValue(chave ?? "", out doc);
            // 2xxxxx: manifestação do destinatário (ciência, confirmação, desconhecimento, não realizada).
            var manifestacao = f == NFe && tpEvento.StartsWith("2");
            var versao = evento.GetAttribute("versao");

            var cStat = Assinatura(evento)
                ?? (f == NFe && versao != "1.00" ? "215" : null)
                ?? (_eventos.Contains(chave + tpEvento + nSeqEvento) ? f.DupEvento : null)
                ?? (doc == null ? (manifestacao || tpEvento == "110140" ? "136" : "217") : null)
                ?? (manifestacao && doc.Dest != autor ? "575" : null)
                ?? (doc.Cancelado && !manifestacao ? "218" : null)
                ?? "135";
            string nProt = null;
            if (cStat == "135" || cStat == "136")
            {
                nProt = Numero(Uf(chave));
                _eventos.Add(chave + tpEvento + nSeqEvento);
            }

            var retorno = "<" + f.RetEvento + " versao=\"" + versao + "\" xmlns=\"" + f.Ns + "\"><infEvento>" + E("tpAmb", V(inf, "tpAmb")) + E("verAplic", VerAplic)
                + E("cOrgao", V(inf, "cOrgao")) + E("cStat", cStat) + E("xMotivo", Motivo(f, cStat)) + E(f.Chave, chave) + E("tpEvento", tpEvento)
                + E("xEvento", V(inf, "descEvento")) + E("nSeqEvento", nSeqEvento) + E("dhRegEvento", Agora()) + E("nProt", nProt)
                + "</infEvento></" + f.RetEvento + ">";

            if (cStat == "135")
            {
                doc.Cancelado |= tpEvento == "110111";
                doc.Encerrado |= tpEvento == "110112";
                var procEvento = "<procEvento" + f.Sufixo + " versao=\"" + versao + "\" xmlns=\"" + f.Ns + "\">" + evento.OuterXml + retorno + "</procEvento" + f.Sufixo + ">";
                doc.Eventos.Add(procEvento);
                // After the recipient's ciência or confirmação, distribution also brings it the whole NF-e.
                if ((tpEvento == "210210" || tpEvento == "210200") && !Distribuidos(autor).Any(d => d.Chave == chave && d.Schema.StartsWith("procNFe")))
                    Indexar(autor, "procNFe_v" + doc.Inf.GetAttribute("versao") + ".xsd", "<nfeProc versao=\"" + doc.Inf.GetAttribute("versao") + "\" xmlns=\"" + f.Ns + "\">" + doc.Inf.ParentNode.OuterXml + doc.Prot + "</nfeProc>", chave);
                // The recipient also gets, through distribution, the events others registered on its NF-e.
                if (doc.Dest != null && doc.Dest != autor)
                    Indexar(doc.Dest, "procEventoNFe_v" + versao + ".xsd", procEvento, chave);
            }
            return retorno;
        }
    }
}
