// Stand-in for the SEFAZ (tax authority) web services: service status, taxpayer registry, the
// recipient's NF-e queries (consNFeDest, distribution by NSU and by key) and the MDF-e not closed.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Stubs
{
    public static partial class SefazStub
    {
        // Documentos numerados por NSU para cada CNPJ/CPF destinatário (NSU = posição + 1).
        private static readonly Dictionary<string, List<(string Schema, string Xml, string Chave)>> _distribuicao =
            new Dictionary<string, List<(string, string, string)>>();

        private static void Indexar(string cnpj, string schema, string xml, string chave)
        {
            if (!_distribuicao.ContainsKey(cnpj))
                _distribuicao[cnpj] = new List<(string, string, string)>();
            _distribuicao[cnpj].Add((schema, xml, chave));
        }

        private static List<(string Schema, string Xml, string Chave)> Distribuidos(string cnpj)
        {
            List<(string Schema, string Xml, string Chave)> lista;
            return _distribuicao.TryGetValue(cnpj ?? "", out lista) ? lista : new List<(string, string, string)>();
        }

        private static string Nsu(long nsu)
        {
            return nsu.ToString("D15");
        }

        /// <summary>
        /// consStatServ, consStatServCte, consStatServMDFe: 107.
        /// </summary>
        private static string Status(Pedido p)
        {
            // The status here is always 107 with tMed 1, whatever the time or load, while the real
            // SEFAZ status services can also answer that the service is stopped (108, 109).
            return Ret(p, p.Op.Ret, E("tpAmb", p.TpAmb) + E("verAplic", VerAplic) + E("cStat", "107") + E("xMotivo", Motivo(p.F, "107"))
                + E("cUF", p.CUF) + E("dhRecbto", Agora()) + E("tMed", "1"));
        }

        /// <summary>
        /// ConsCad: os emitentes dos documentos autorizados são os contribuintes conhecidos (111),
        /// os demais não estão cadastrados (259).
        /// </summary>
        private static string Cadastro(Pedido p)
        {
            string uf = V(p.Dados, "UF"), cnpj = V(p.Dados, "CNPJ"), ie = V(p.Dados, "IE"), cpf = V(p.Dados, "CPF");
            var emitentes = _autorizados.Values.Select(d => Filho(d.Inf, "emit"))
                .Where(e => (cnpj != null && V(e, "CNPJ") == cnpj) || (ie != null && V(e, "IE") == ie) || (cpf != null && V(e, "CPF") == cpf))
                .GroupBy(e => V(e, "CNPJ") + V(e, "CPF") + "/" + V(e, "IE")).Select(g => g.First()).ToList();
            var cStat = emitentes.Count == 0 ? "259" : emitentes.Count == 1 ? "111" : "112";
            var xMotivo = cStat == "259" ? Motivo(p.F, cStat) : cStat == "111" ? "Consulta cadastro com uma ocorrência" : "Consulta cadastro com mais de uma ocorrência";
            var cadastros = string.Concat(emitentes.Select(e => "<infCad>" + E("IE", V(e, "IE")) + E("CNPJ", V(e, "CNPJ")) + E("CPF", V(e, "CPF"))
                + E("UF", V(e, "UF") ?? uf) + E("cSit", "1") + E("indCredNFe", "1") + E("indCredCTe", "1") + E("xNome", V(e, "xNome")) + "</infCad>"));
            return Ret(p, p.Op.Ret, "<infCons>" + E("verAplic", VerAplic) + E("cStat", cStat) + E("xMotivo", xMotivo) + E("UF", uf)
                + E("IE", ie) + E("CNPJ", cnpj) + E("CPF", cpf) + E("dhCons", Agora()) + E("cUF", p.CUF) + cadastros + "</infCons>");
        }

        /// <summary>
        /// distDFeInt: distNSU (até 50 documentos depois de ultNSU), consNSU (um NSU) ou consChNFe
        /// (a NF-e da chave), em docZip = base64(gzip(xml)); 138 achou, 137 nada.
        /// </summary>
        private static string Distribuicao(Pedido p)
        {
            var lista = Distribuidos(V(p.Dados, "CNPJ") ?? V(p.Dados, "CPF"));
            string chave = V(p.Dados, "chNFe"), nsu = V(p.Dados, "NSU"), ultNSU = V(p.Dados, "ultNSU");
            var achados = Enumerable.Range(1, lista.Count).Where(i =>
                chave != null ? lista[i - 1].Chave == chave && lista[i - 1].Schema.StartsWith("procNFe")
                : nsu != null ? i == long.Parse(nsu)
                : i > long.Parse(ultNSU ?? "0")).Take(50).ToList();
            var cStat = achados.Count > 0 ? "138" : "137";
            var ultimo = ultNSU != null && achados.Count > 0 ? achados.Last() : lista.Count;
            var documentos = string.Concat(achados.Select(i => "<docZip NSU=\"" + Nsu(i) + "\" schema=\"" + lista[i - 1].Schema + "\">" + Zip(lista[i - 1].Xml) + "</docZip>"));
            return Ret(p, p.Op.Ret, E("tpAmb", p.TpAmb) + E("verAplic", VerAplic) + E("cStat", cStat) + E("xMotivo", Motivo(p.F, cStat)) + E("dhResp", Agora())
                + E("ultNSU", Nsu(ultimo)) + E("maxNSU", Nsu(lista.Count)) + (achados.Count > 0 ? "<loteDistDFeInt>" + documentos + "</loteDistDFeInt>" : ""));
        }

        /// <summary>
        /// Resumo da NF-e (resNFe 1.01) que o destinatário recebe na distribuição.
        /// </summary>
        private static string Resumo(Documento d)
        {
            var emit = Filho(d.Inf, "emit");
            return "<resNFe versao=\"1.01\" xmlns=\"" + NFe.Ns + "\">" + E("chNFe", d.Chave) + E("CNPJ", V(emit, "CNPJ")) + E("CPF", V(emit, "CPF")) + E("xNome", V(emit, "xNome"))
                + E("IE", V(emit, "IE")) + E("dhEmi", V(d.Inf, "dhEmi")) + E("tpNF", V(d.Inf, "tpNF")) + E("vNF", V(d.Inf, "vNF")) + E("digVal", d.DigVal)
                + E("dhRecbto", d.DhRecbto) + E("nProt", d.NProt) + E("cSitNFe", "1") + "</resNFe>";
        }

        private static string Zip(string xml)
        {
            using (var saida = new MemoryStream())
            {
                using (var gzip = new GZipStream(saida, CompressionMode.Compress))
                {
                    var bytes = Encoding.UTF8.GetBytes(xml);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(saida.ToArray());
            }
        }

        /// <summary>
        /// consNFeDest: resumo (resNFe) das NF-e autorizadas para o CNPJ depois de ultNSU, até 50.
        /// </summary>
        private static string NFeDestinadas(Pedido p)
        {
            var lista = Distribuidos(V(p.Dados, "CNPJ"));
            var ultNSU = long.Parse(V(p.Dados, "ultNSU") ?? "0");
            var novos = Enumerable.Range(1, lista.Count).Where(i => i > ultNSU && lista[i - 1].Schema.StartsWith("resNFe")).ToList();
            var achados = novos.Take(50).ToList();
            var resumos = string.Concat(achados.Select(i =>
            {
                var d = _autorizados[lista[i - 1].Chave];
                var emit = Filho(d.Inf, "emit");
                // cSitConf is always 0 here, even after the recipient's ciência or confirmação has
                // been registered, while the real consNFeDest reports the recipient's
                // manifestation in that field.
                return "<ret><resNFe NSU=\"" + Nsu(i) + "\">" + E("chNFe", d.Chave) + E("CNPJ", V(emit, "CNPJ")) + E("CPF", V(emit, "CPF")) + E("xNome", V(emit, "xNome"))
                    + E("IE", V(emit, "IE")) + E("dEmi", (V(d.Inf, "dhEmi") ?? V(d.Inf, "dEmi")).Substring(0, 10)) + E("tpNF", V(d.Inf, "tpNF")) + E("vNF", V(d.Inf, "vNF"))
                    + E("digVal", d.DigVal) + E("dhRecbto", d.DhRecbto) + E("cSitNFe", d.Cancelado ? "3" : "1") + E("cSitConf", "0") + "</resNFe></ret>";
            }));
            var cStat = achados.Count > 0 ? "138" : "137";
            var xMotivo = achados.Count > 0 ? "Documento localizado para o destinatário" : "Nenhum documento localizado para o destinatário";
            return Ret(p, p.Op.Ret, E("tpAmb", p.TpAmb) + E("verAplic", VerAplic) + E("cStat", cStat) + E("xMotivo", xMotivo) + E("dhResp", Agora())
                + E("indCont", novos.Count > achados.Count ? "1" : "0") + E("ultNSU", Nsu(achados.Count > 0 ? achados.Last() : lista.Count)) + resumos);
        }

        /// <summary>
        /// consMDFeNaoEnc: os MDF-e autorizados do CNPJ que não foram encerrados nem cancelados.
        /// </summary>
        private static string NaoEncerrados(Pedido p)
        {
            var emitente = V(p.Dados, "CNPJ") ?? V(p.Dados, "CPF");
            var abertos = _autorizados.Values.Where(d => d.F == MDFe && !d.Cancelado && !d.Encerrado
                && (V(Filho(d.Inf, "emit"), "CNPJ") ?? V(Filho(d.Inf, "emit"), "CPF")) == emitente).ToList();
            var cStat = abertos.Count > 0 ? "111" : "112";
            var xMotivo = abertos.Count > 0 ? "Consulta não encerrados localizou MDF-e" : "Consulta não encerrados não localizou MDF-e";
            return Ret(p, p.Op.Ret, E("tpAmb", p.TpAmb) + E("verAplic", VerAplic) + E("cStat", cStat) + E("xMotivo", xMotivo) + E("cUF", p.CUF)
                + string.Concat(abertos.Select(d => "<infMDFe>" + E("chMDFe", d.Chave) + E("nProt", d.NProt) + "</infMDFe>")));
        }
    }
}
