using System;
using System.Security.Cryptography;
using SEFAZ.Servicos.Classes;
using SEFAZ.Servicos.Classes.Enumerador;

namespace SEFAZ.Servicos.Classes.Utils
{
    /// <summary>
    /// Contem as funcões complementares do aplicativo
    /// </summary>
    public static class Auxiliar
    {
        /// <summary>
        /// Converte a versao do servico para string, porque nao pode ter ponto na definição do enumerado
        /// </summary>
        /// <param name="servicoNFe"></param>
        /// <param name="versaoServico"></param>
        /// <returns></returns>
        public static string VersaoServicoParaString(ServicoNFe servicoNFe, VersaoServico? versaoServico)
        {
            // A null version matches no case and falls through to the empty string. Only ve100,
            // ve101, ve200, ve310 and ve400 have a text here.
            switch (versaoServico)
            {
                case VersaoServico.ve100:
                    return "1.00";
                case VersaoServico.ve101:
                    return "1.01";
                case VersaoServico.ve200:
                    // The same ve200 value becomes 2.01 for protocol queries only. Every other
                    // NF-e service gets 2.00.
                    if (servicoNFe == ServicoNFe.NfeConsultaProtocolo)
                        return "2.01";
                    return "2.00";
                case VersaoServico.ve310:
                    return "3.10";
                case VersaoServico.ve400:
                    return "4.00";
            }

            return "";
        }

        /// <summary>
        /// Converte a versao do servico para string, porque nao pode ter ponto na definição do enumerado
        /// </summary>
        /// <param name="servicCTe"></param>
        /// <param name="versaoServico"></param>
        /// <returns></returns>
        public static string VersaoServicoParaString(ServicoCTe servicCTe, VersaoServico? versaoServico)
        {
            // The CT-e set has ve300 but neither ve101 nor ve400. Any other value, or null, yields
            // the empty string.
            switch (versaoServico)
            {
                case VersaoServico.ve100:
                    return "1.00";
                case VersaoServico.ve200:
                    return "2.00";
                case VersaoServico.ve300:
                    return "3.00";
                case VersaoServico.ve310:
                    return "3.10";
            }

            return "";
        }

        /// <summary>
        /// Método para converter a versão do serviço para string
        /// </summary>
        /// <param name="servicCTe"></param>
        /// <param name="versaoServico"></param>
        /// <returns></returns>
        public static string VersaoServicoParaString(ServicoMDFe servicCTe, VersaoServico? versaoServico)
        {
            // This uses the same mapping as the CT-e overload. The first parameter only selects
            // the overload and is never read.
            switch (versaoServico)
            {
                case VersaoServico.ve100:
                    return "1.00";
                case VersaoServico.ve200:
                    return "2.00";
                case VersaoServico.ve300:
                    return "3.00";
                case VersaoServico.ve310:
                    return "3.10";
            }

            return "";
        }

        /// <summary>
        /// Transforma o enumerado de tipo de ambiente para string
        /// </summary>
        /// <param name="tpAmb"></param>
        /// <returns></returns>
        public static string TpAmbParaString(TipoAmbiente? tpAmb)
        {
            // Null or any other value yields the empty string.
            switch (tpAmb)
            {
                case TipoAmbiente.taProducao:
                    return "Produção";
                case TipoAmbiente.taHomologacao:
                    return "Homologação";
            }

            return "";
        }

        /// <summary>
        /// Converte o enumerado de versão do serviço para string
        /// </summary>
        /// <param name="versao"></param>
        /// <returns></returns>
        public static string VersaoServicoParaString(VersaoServico versao)
        {
            // Unlike the overloads above, an unmapped value here returns null instead of the empty
            // string, so callers have to check for null.
            switch (versao)
            {
                case VersaoServico.ve100:
                    return "1.00";
                case VersaoServico.ve200:
                    return "2.00";
                case VersaoServico.ve310:
                    return "3.10";
            }

            return null;
        }

        /// <summary>
        /// Converte o enumerado apropriado para string
        /// </summary>
        /// <param name="tipoEmissao"></param>
        /// <returns></returns>
        public static string TipoEmissaoParaString(TipoEmissao tipoEmissao)
        {
            // Enum.GetName returns null for a value with no named member, such as an integer cast
            // to the enum, so that case yields the empty string.
            string desc = Enum.GetName(typeof(TipoEmissao), tipoEmissao);
            if (desc == null) return "";
            // This drops the first two characters of the member name. A name of exactly two
            // characters gives the empty string, and a shorter one makes Substring throw.
            return desc.Substring(2);
        }

        /// <summary>
        /// Converte o tipo de regime tributário para string descritiva
        /// </summary>
        /// <param name="crt"></param>
        /// <returns></returns>
        public static string CrtParaString(CRT crt)
        {
            // Any value outside these three members throws instead of returning a default text.
            switch (crt)
            {
                case CRT.SimplesNacional:
                    return "Simples Nacional";
                case CRT.SimplesNacionalExcessoSublimite:
                    return "Simples Nacional - subimite excedido";
                case CRT.RegimeNormal:
                    return "Normal";
                default:
                    throw new ArgumentOutOfRangeException("crt");
            }
        }

        /// <summary>
        /// Converte o modelo do documento para string
        /// </summary>
        /// <param name="modelo"></param>
        /// <returns></returns>
        public static string ModeloDocumentoParaString(ModeloDocumento modelo)
        {
            // Every other model returns null.
            switch (modelo)
            {
                case ModeloDocumento.NFe:
                    return "NF-e";
                case ModeloDocumento.NFCe:
                    return "NFC-e";
            }

            return null;
        }
    }
}
