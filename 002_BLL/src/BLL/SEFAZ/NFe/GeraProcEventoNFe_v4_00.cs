/*
 * Extracts a cancellation's procEventoNFe from a situation-query reply by serializing the reply
 * and scanning its procEventoNFe elements.
 */
using SEFAZ.Servicos.Classes.Utils;
using System.Xml;

namespace BLL.SEFAZ.NFe
{
    public class GeraProcEventoNFe_v4_00
    {
        public static string GeraAqurivoProcEentoNFe(RetConsSitNFe_v4_00.TRetConsSitNFe ret)
        {
            string xml = FuncoesXml.ObjetoToXML(ret);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            XmlNodeList listaProcEvento = doc.GetElementsByTagName("procEventoNFe");

            foreach (XmlNode no in listaProcEvento)
            {
                string xmlProcEvento = no.OuterXml;
                ProcEventoNFe_v1_00.TProcEvento procEvento = FuncoesXml.XmlToObjeto<ProcEventoNFe_v1_00.TProcEvento>(xmlProcEvento);
                // The last event with type 110111 wins; when none matches, the whole serialized
                // reply is returned unchanged.
                if (procEvento.evento.infEvento.tpEvento == "110111")
                {
                    xml = no.OuterXml;
                }
            }

            return xml;
        }
    }
}
