using System;
using SEFAZ.Servicos.Classes.Utils;
using System.Xml;

namespace BLL.SEFAZ.MDFe
{
    public class GeraProcMDFe_v3_00
    {
        /// <summary>
        /// Joins the signed manifest with its authorization protocol into one processed document.
        /// </summary>
        private static string GeraAqurivoProcMDFe_v3_00(string assinado, string versao, string protocolo, string protMDFeXml)
        {
            ProcMDFe_v3_00.mdfeProc procMDFe = new ProcMDFe_v3_00.mdfeProc();
            procMDFe.versao = versao;

            ProcMDFe_v3_00.TProtMDFe tProtMDFe = new ProcMDFe_v3_00.TProtMDFe();
            tProtMDFe = FuncoesXml.XmlToObjeto<ProcMDFe_v3_00.TProtMDFe>(protMDFeXml);
            // The protocol Id is always rebuilt as "ID" followed by the protocol number, replacing
            // any Id in protMDFeXml.
            tProtMDFe.infProt.Id = "ID" + protocolo;

            string nfeXml = FuncoesXml.ObjetoToXML(tProtMDFe);

            //Corrigir o nome do filho de protMDFe na string xml
            nfeXml = nfeXml.Replace("TProtMDFe", "protMDFe");

            //Criar uma instancia para permitir que o objeto seja serializado, depois sera alterado no xmlDoc
            procMDFe.MDFe = new ProcMDFe_v3_00.TMDFe();
            // Empty placeholders only give the serializer child elements; their content is
            // discarded at line 88.
            procMDFe.protMDFe = new ProcMDFe_v3_00.TProtMDFe();

            //Adicionar o conteudo do nó filho de procMDFe
            string procMDFeString = FuncoesXml.ObjetoToXMLMDFe(procMDFe);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(procMDFeString);
            // Both placeholders are replaced by the signed text and the renamed protocol, in that
            // order.
            xmlDoc.LastChild.InnerXml = assinado + nfeXml;
            // Only a bare "<MDFe>" tag gets the namespace; a tag that already has attributes is
            // left unchanged.
            return xmlDoc.OuterXml.Replace("<MDFe>", "<MDFe xmlns=\"http://www.portalfiscal.inf.br/mdfe\">");
        }

        public static string GeraArquivoProcMDFe(string xml, string versao, string protocolo, string protMdfe)
        {
            string xmlAssinado;

            xmlAssinado = GeraAqurivoProcMDFe_v3_00(xml, versao, protocolo, protMdfe);

            return xmlAssinado;
        }
    }
}
