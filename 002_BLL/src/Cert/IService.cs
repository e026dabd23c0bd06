/*
 * Declares a WCF service contract for HTTP clients, binding each operation to a URI template; all
 * except EchoWithPost return JSON. GET operations read arguments from path segments or
 * query-string variables that are matched to parameters by name, so a parameter and its template
 * variable must be renamed together. Templated POST operations deserialize their argument from the
 * request body. Fifteen of the eighteen operations return a Retorno, and all but the two echo
 * operations carry CorsEnabled.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using CorsEnabledService;

namespace Cert
{
    [ServiceContract]
    public interface IService
    {
        /// <summary>
        /// The {s} query variable binds to parameter s, and the result is a Conexao serialized as
        /// JSON rather than a string.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "EchoWithGet?s={s}",
            ResponseFormat = WebMessageFormat.Json)]
        Conexao EchoWithGet(String s);

        /// <summary>
        /// A bare WebInvoke defaults to POST, a URI equal to the operation name and XML formatting,
        /// so this is the one operation without a JSON response.
        /// </summary>
        [OperationContract]
        [WebInvoke]
        String EchoWithPost(String s);

        /// <summary>
        /// The request body is deserialized into newConexao, and the response is a bare JSON
        /// boolean rather than a Retorno.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
           ResponseFormat = WebMessageFormat.Json,
           UriTemplate = "/iniciar_conexaoPOST")]
        [CorsEnabled]
        bool iniciar_conexao( Conexao newConexao);
        
        /// <summary>
        /// Here id is a path segment, as in Processar/42, while every other operation taking id
        /// reads it from the query string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "Processar/{id}")]
        [CorsEnabled]
        Retorno Processar(string id);
       
        /// <summary>
        /// Cancelar, Inutilizar, Encerrar and CorrecaoNFe share this id, xJust and data query
        /// shape; data stays a string, so the contract imposes no date format.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "Cancelar?id={id}&xJust={xJust}&data={data}")]
        [CorsEnabled]
        Retorno Cancelar(string id, string xJust, string data);

        [OperationContract]
        [WebInvoke(Method = "GET",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "Inutilizar?id={id}&xJust={xJust}&data={data}")]
        [CorsEnabled]
        Retorno Inutilizar(string id, string xJust, string data);

        [OperationContract]
        [WebInvoke(Method = "GET",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "Consultar?id={id}&chave={chave}")]
        [CorsEnabled]
        Retorno Consultar(string id, string chave);

        [OperationContract]
        [WebInvoke(Method = "POST",
           ResponseFormat = WebMessageFormat.Json,
           UriTemplate = "/Correcao")]
        [CorsEnabled]
        Retorno Correcao(Correcao Correcao);

        [OperationContract]
        [WebInvoke(Method = "GET",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "Encerrar?id={id}&xJust={xJust}&data={data}")]
        [CorsEnabled]
        Retorno Encerrar(string id, string xJust, string data);

        /// <summary>
        /// The route segment is spelled IncerirCondutor, and clients must send that exact spelling
        /// for it to match.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "IncerirCondutor?id={id}&cpf={cpf}&condutor={condutor}&data={data}")]
        [CorsEnabled]
        Retorno IncerirCondutor(string id, string cpf,string condutor, string data);

        /// <summary>
        /// EncerrarExterno and ConsultEncMDFeA3 both take an Encerrar object from the POST body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "/EncerrarExterno")]
        [CorsEnabled]
        Retorno EncerrarExterno(Encerrar Encerrar);

        [OperationContract]
        [WebInvoke(Method = "POST",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "/ConsultEncMDFeA3")]
        [CorsEnabled]
        Retorno ConsultEncMDFeA3(Encerrar Encerrar);

        [OperationContract]
        [WebInvoke(Method = "GET",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "CorrecaoNFe?id={id}&xJust={xJust}&data={data}")]
        [CorsEnabled]
        Retorno CorrecaoNFe(string id, string xJust, string data);

        /// <summary>
        /// WCF converts the ult90dias query value to bool, so a value it cannot parse fails before
        /// the method is called.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
           ResponseFormat = WebMessageFormat.Json,
           UriTemplate = "DistribuciaoDFe?id={id}&ult90dias={ult90dias}")]
        [CorsEnabled]
        Retorno DistribuciaoDFe(string id, bool ult90dias);

        [OperationContract]
        [WebInvoke(Method = "GET",
          ResponseFormat = WebMessageFormat.Json,
          UriTemplate = "DFeEvento?id={id}&evento={evento}&xJust={xJust}&data={data}")]
        [CorsEnabled]
        Retorno DFeEvento(string id, string evento, string xJust, string data);

        [OperationContract]
        [WebInvoke(Method = "POST",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "/DFeEventoPeriodo")]
        [CorsEnabled]
        Retorno DFeEventoPeriodo(FiltroMDe FiltroMDe);

        [OperationContract]
        [WebInvoke(Method = "GET",
          ResponseFormat = WebMessageFormat.Json,
          UriTemplate = "DFeDownloadNF?id={id}")]
        [CorsEnabled]
        Retorno DFeDownloadNF(string id);

        [OperationContract]
        [WebInvoke(Method = "POST",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "/DFeDownloadNFPeriodo")]
        [CorsEnabled]
        Retorno DFeDownloadNFPeriodo(FiltroMDe FiltroMDe);


    }

   
}
