using System.Xml;

namespace BLL.SEFAZ.CTe
{
    public class GeraProcCTe_v3_00
    {
        private const string NamespaceCTe = "http://www.portalfiscal.inf.br/cte";

        /// <summary>
        /// Junta o CT-e assinado (o CTe do lote, ou o próprio CTeOS) e o protCTe no cteProc
        /// (cteOSProc para o CT-e OS).
        /// </summary>
        public static string GeraArquivoProcCTe(string xmlAssinado, string versao, string protCTe)
        {
            var xml = new XmlDocument() { PreserveWhitespace = true };
            xml.LoadXml(xmlAssinado);
            XmlNode cte = xml.DocumentElement.LocalName == "CTeOS" ? xml.DocumentElement : xml.GetElementsByTagName("CTe")[0];

            return GeraArquivoProc(cte.LocalName == "CTeOS" ? "cteOSProc" : "cteProc", versao, cte.OuterXml + protCTe);
        }

        /// <summary>
        /// Monta um documento processado (cteProc, procEventoCTe, procInutCTe) com o conteúdo dado,
        /// mantendo o texto assinado como veio.
        /// </summary>
        public static string GeraArquivoProc(string raiz, string versao, string conteudo)
        {
            var proc = new XmlDocument() { PreserveWhitespace = true };
            proc.LoadXml("<" + raiz + " versao=\"" + versao + "\" xmlns=\"" + NamespaceCTe + "\"/>");
            proc.DocumentElement.InnerXml = conteudo;
            return proc.OuterXml;
        }
    }
}
