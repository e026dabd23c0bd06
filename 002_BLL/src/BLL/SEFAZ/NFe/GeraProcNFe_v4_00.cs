/*
 * Assembles the final nfeProc document by wrapping the signed NFe XML and the authorization
 * protocol under one root, whose version is taken from the caller.
 */
using SEFAZ.Servicos.Classes.Utils;
using System;
using System.Xml;

namespace BLL.SEFAZ.NFe
{
    public class GeraProcNFe_v4_00
    {
        /// <summary>
        /// Gerar o arquivo final da NFe 4.0, contendo xml do envio e o protocolo de autorizacao
        /// </summary>
        public static string GeraAqurivoProcNFe(string assinado, string versao, string protocolo, string protNfe)
        {
            ProcNFe_v4_00.TNfeProc nfeProc = new ProcNFe_v4_00.TNfeProc();
            nfeProc.versao = versao;

            ProcNFe_v4_00.TProtNFe p = FuncoesXml.XmlToObjeto<ProcNFe_v4_00.TProtNFe>(protNfe);
            p.infProt.Id = "ID" + protocolo;
            String prot = FuncoesXml.ObjetoToXML(p);
            // The text replace turns every TProtNFe occurrence, start and end tags alike, into
            // protNFe.
            prot = prot.Replace("TProtNFe", "protNFe");

            nfeProc.NFe = new ProcNFe_v4_00.TNFe();
            nfeProc.protNFe = new ProcNFe_v4_00.TProtNFe();

            String xml = FuncoesXml.ObjetoToXML(nfeProc);

            var doc = new XmlDocument();
            doc.LoadXml(xml);
            // The empty NFe and protNFe placeholders are replaced wholesale by the signed note
            // followed by the protocol.
            doc.LastChild.InnerXml = assinado + prot;
          
            return doc.OuterXml.Replace("<NFe>", "<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
        }

    }
}
