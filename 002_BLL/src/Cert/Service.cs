/*
 * Serves SEFAZ document operations as a single-instance WCF service: it receives a document id,
 * fetches the matching XML or manifest record from a remote HTTP API, and hands it to the CTe,
 * MDFe or NFe routines. Most public operations follow one path: a private helper posts the
 * configured email and senha plus the call arguments as JSON to URI plus an action name,
 * deserializes the reply as an array, and returns its first element or the whole list. The public
 * method then branches on the record and reports a missing reply as a Retorno with cStat "999".
 * URI is shared state that a constructor, configuration loading or iniciar_conexao can set, and
 * every later helper call uses its current value.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Formatting;

using SEFAZ.Servicos.Classes.Utils;
using BLL.SEFAZ.CTe;
using BLL.SEFAZ.NFe;
using BLL.SEFAZ.MDFe;
using System.ServiceModel;
using Ralmevan.Model;

namespace Cert
{
    /// <summary>
    /// Single instance mode means one Service object handles every call, so URI, _configuracoes and
    /// _notifyIcon are shared across requests.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class Service : IService
    {
        #region Propriedades e Metodos Internos
        /// <summary>
        /// Tray icon used for balloon messages; only the NotifyIcon constructor assigns it.
        /// </summary>
        private NotifyIcon _notifyIcon;

        /// <summary>
        /// Appended directly to the assembly directory, which has no trailing separator, so the
        /// value starts with a backslash, as in "C:\App" + "\configuracao.xml".
        /// </summary>
        private const string ArquivoConfiguracao = @"\configuracao.xml";
        /// <summary>
        /// Loaded settings; every API helper reads email and senha from here, so it has to be
        /// loaded before any operation is called.
        /// </summary>
        private ConfiguracaoApp _configuracoes;

        /// <summary>
        /// Base endpoint; each helper appends "/" and an action name, such as "/GeraXmlEnviar".
        /// </summary>
        private string URI = "http://servidor.example/api/Agente";
        /// <summary>
        /// Stored from the connection request in iniciar_conexao.
        /// </summary>
        private string nomApp = "";
        private string iconeApp = "";

        /// <summary>
        /// Directory of the running assembly, read by the parameterless constructor to choose the
        /// endpoint.
        /// </summary>
        private readonly string _path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Switches URI to a local endpoint when the assembly path contains "Trunk" or "Branches";
        /// it loads no configuration and assigns no tray icon.
        /// </summary>
        public Service()
        {
            if (_path.Contains("Trunk") || _path.Contains("Branches"))
                URI = "http://localhost:15422/api/Agente";
        }

        /// <summary>
        /// Stores the icon before loading configuration, because a load failure is reported through
        /// a balloon on that icon.
        /// </summary>
        public Service(NotifyIcon notifyIcon)
        {
            _notifyIcon = notifyIcon;

            // May overwrite URI with the configured value.
            CarregarConfiguracao();
        }

        /// <summary>
        /// Shows a one-second "RETORNO" balloon and echoes the input in nomeApp, so "abc" returns
        /// "You said abc"; it needs the tray icon to be set.
        /// </summary>
        public Conexao EchoWithGet(string s)
        {

            _notifyIcon.BalloonTipText = "RETORNO";
            _notifyIcon.ShowBalloonTip(1000);
            _notifyIcon.Visible = true;
            return new Conexao() { nomeApp = "You said " + s };
        }

        public string EchoWithPost(string s)
        {
            return "You said " + s;
        }

        /// <summary>
        /// Sets title and text, shows the balloon for tempo milliseconds and makes the icon
        /// visible.
        /// </summary>
        private void NotificacaoWindows(string title, string msg, int tempo)
        {
            _notifyIcon.BalloonTipTitle = title;
            _notifyIcon.BalloonTipText = msg;
            _notifyIcon.ShowBalloonTip(tempo);
            _notifyIcon.Visible = true;
        }

        /// <summary>
        /// Uses default settings when the file is absent and otherwise deserializes the XML; any
        /// exception becomes a five-second balloon, and URI keeps its earlier value if the failure
        /// comes before it is assigned.
        /// </summary>
        private void CarregarConfiguracao()
        {
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            try
            {
                _configuracoes = !File.Exists(path + ArquivoConfiguracao)
                            ? new ConfiguracaoApp()
                            : FuncoesXml.ArquivoXmlParaClasse<ConfiguracaoApp>(path + ArquivoConfiguracao);

                // A zero timeout is treated as unset and becomes 3000.
                if (_configuracoes.CfgServico.TimeOut == 0)
                    _configuracoes.CfgServico.TimeOut = 3000;

                // The configured endpoint replaces the field default or the local one.
                URI = _configuracoes.URI;
            }
            catch (Exception ex)
            {
                NotificacaoWindows("Agente", "Falha ao carregar a configuração: " + ex.Message, 5000);
            }
        }

        /// <summary>
        /// Posts email, senha and id to "/GeraXmlEnviar" and blocks on .Result until the reply
        /// arrives; a success status yields the first XML of the returned array, while an empty
        /// array or a failure status yields null. Processar and Consultar both rely on it.
        /// </summary>
        private XML GeraXMLEnvio(int id)
        {
            using (var httpClient = new HttpClient())
            {
                // Anonymous type property names become the JSON keys: email, senha and id.
                var param = new { this._configuracoes.email, this._configuracoes.senha, id };

                using (var response = httpClient.PostAsJsonAsync(this.URI + "/GeraXmlEnviar", param).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var Json = response.Content.ReadAsStringAsync().Result;
                        var xml = JsonConvert.DeserializeObject<XML[]>(Json);
                        // An empty JSON array gives null here, which callers treat the same as a
                        // failed request.
                        return xml.FirstOrDefault();
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Same request pattern against "/GeraXmlCancelar", also sending the justification and
        /// date.
        /// </summary>
        private XML GeraXMLCancelar(int id, string xJust, string data)
        {
            using (var httpClient = new HttpClient())
            {
                var param = new { this._configuracoes.email, this._configuracoes.senha, id, xJust, data };

                using (var response = httpClient.PostAsJsonAsync(this.URI + "/GeraXmlCancelar", param).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var Json = response.Content.ReadAsStringAsync().Result;
                        var xml = JsonConvert.DeserializeObject<XML[]>(Json);
                        return xml.FirstOrDefault();
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Same request pattern against "/GeraXmlInutilizar", sending id, justification and date.
        /// </summary>
        private XML GeraXMLInutilizar(int id, string xJust, string data)
        {
            using (var httpClient = new HttpClient())
            {
                var param = new { this._configuracoes.email, this._configuracoes.senha, id, xJust, data };

                using (var response = httpClient.PostAsJsonAsync(this.URI + "/GeraXmlInutilizar", param).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var Json = response.Content.ReadAsStringAsync().Result;
                        var xml = JsonConvert.DeserializeObject<XML[]>(Json);
                        return xml.FirstOrDefault();
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Same request pattern against "/GeraXmlConsultar"; Consultar uses only its tipo_registro
        /// to choose the branch.
        /// </summary>
        private XML GeraXMLConsultar(int id)
        {
            using (var httpClient = new HttpClient())
            {
                var param = new { this._configuracoes.email, this._configuracoes.senha, id };

                using (var response = httpClient.PostAsJsonAsync(this.URI + "/GeraXmlConsultar", param).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var Json = response.Content.ReadAsStringAsync().Result;
                        var xml = JsonConvert.DeserializeObject<XML[]>(Json);
                        return xml.FirstOrDefault();
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Same request pattern against "/GeraXmlEncerrarMDFe", sending id, justification and date.
        /// </summary>
        private XML GeraXMLEncerrar(int id, string xJust, string data)
        {
            using (var httpClient = new HttpClient())
            {
                var param = new { this._configuracoes.email, this._configuracoes.senha, id, xJust, data };
                using (var response = httpClient.PostAsJsonAsync(this.URI + "/GeraXmlEncerrarMDFe", param).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var Json = response.Content.ReadAsStringAsync().Result;
                        var xml = JsonConvert.DeserializeObject<XML[]>(Json);
                        return xml.FirstOrDefault();
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Same request pattern against "/GeraXmlIncluirCondutor", also sending the driver's cpf
        /// and name.
        /// </summary>
        private XML GeraXmlIncluirCondutor(int id, string cpf, string condutor, string data)
        {
            using (var httpClient = new HttpClient())
            {
                var param = new { this._configuracoes.email, this._configuracoes.senha, id, cpf, condutor, data };

                using (var response = httpClient.PostAsJsonAsync(this.URI + "/GeraXmlIncluirCondutor", param).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var Json = response.Content.ReadAsStringAsync().Result;
                        var xml = JsonConvert.DeserializeObject<XML[]>(Json);
                        return xml.FirstOrDefault();
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Same request pattern against "/GeraXmlCartaCorrecaoNFe", sending id, correction text and
        /// date.
        /// </summary>
        private XML GeraXmlCartaCorrecaoNFe(int id, string xJust, string data)
        {
            using (var httpClient = new HttpClient())
            {

                var param = new { this._configuracoes.email, this._configuracoes.senha, id, xJust, data };
                using (var response = httpClient.PostAsJsonAsync(this.URI + "/GeraXmlCartaCorrecaoNFe", param).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var Json = response.Content.ReadAsStringAsync().Result;
                        var xml = JsonConvert.DeserializeObject<XML[]>(Json);
                        return xml.FirstOrDefault();
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Returns the record whose id, cnpj and ultNSU feed the distribution request in
        /// DistribuciaoDFe.
        /// </summary>
        private XML GetDadosDFe(int id)
        {
            using (var httpClient = new HttpClient())
            {
                var param = new { this._configuracoes.email, this._configuracoes.senha, id };

                using (var response = httpClient.PostAsJsonAsync(this.URI + "/GetDadosDFe", param).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var Json = response.Content.ReadAsStringAsync().Result;
                        var xml = JsonConvert.DeserializeObject<XML[]>(Json);
                        return xml.FirstOrDefault();
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Same request pattern, but the reply is deserialized as MDe records for the event and
        /// download operations.
        /// </summary>
        private MDe GetDadosModelDFe(int id)
        {
            using (var httpClient = new HttpClient())
            {
                var param = new { this._configuracoes.email, this._configuracoes.senha, id };

                using (var response = httpClient.PostAsJsonAsync(this.URI + "/GetDadosModelDFe", param).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var Json = response.Content.ReadAsStringAsync().Result;
                        var xml = JsonConvert.DeserializeObject<MDe[]>(Json);
                        return xml.FirstOrDefault();
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Returns every record for the period rather than the first; an empty JSON array gives an
        /// empty list, not null, so the period loops then run zero times.
        /// </summary>
        private IEnumerable<MDe> GetDadosDFePeriodo(int id, string ini, string fim, string filtro_situacao)
        {
            using (var httpClient = new HttpClient())
            {
                var param = new { this._configuracoes.email, this._configuracoes.senha, id, ini, fim, filtro_situacao };
                using (var response = httpClient.PostAsJsonAsync(this.URI + "/GetDadosDFePeriodo", param).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var Json = response.Content.ReadAsStringAsync().Result;
                        var xml = JsonConvert.DeserializeObject<MDe[]>(Json);
                        return xml.ToList();
                    }
                    else
                        return null;
                }
            }
        }
        #endregion

        #region KeepAlive
        /// <summary>
        /// Builds URI by plain concatenation, so urlApp must end with a slash: ".../app/" becomes
        /// ".../app/api/Agente". It also stores the name and icon and always returns true.
        /// </summary>
        public bool iniciar_conexao(Conexao newConexao)
        {
            this.URI = newConexao.urlApp;
            this.nomApp = newConexao.nomeApp;
            this.iconeApp = newConexao.iconeApp;
            this.URI = this.URI + "api/Agente";
            return true;
        }
        #endregion

        #region Métodos de Chamada SEFAZ

        /// <summary>
        /// The id text is parsed with Int32.Parse, so non-numeric input throws FormatException.
        /// tipo_registro 1 goes to CTe, 2 to MDFe and 3 to NFe; any other value returns an empty
        /// Retorno.
        /// </summary>
        public Retorno Processar(string id)
        {
            Retorno ret = new Retorno();

            var dados = GeraXMLEnvio(Int32.Parse(id));
            if (dados != null)
            {
                if (dados.tipo_registro == 1)
                {
                    ret = BLL.SEFAZ.CTe.SefazCTe_v3_00.Processar(dados);
                }
                else if (dados.tipo_registro == 2)
                {
                    ret = BLL.SEFAZ.MDFe.SefazMDFe_v3_00.Processar(dados);
                }
                else if (dados.tipo_registro == 3)
                {
                    ret = BLL.SEFAZ.NFe.SefazNFe_v4_00.Processar(dados);
                }
            }
            else
            {
                // "999" marks that the API returned no document, as opposed to a status coming
                // from a SEFAZ call.
                ret.cStat = "999";
                ret.xMotivo = "FALHA AO TENTAR GERAR XML DO DOCUMENTO";
            }

            return ret;
        }

        /// <summary>
        /// Same dispatch as Processar, passing the justification and date to each routine.
        /// </summary>
        public Retorno Cancelar(string id, string xJust, string data)
        {
            Retorno ret = new Retorno();

            var dados = GeraXMLCancelar(Int32.Parse(id), xJust, data);
            if (dados != null)
            {
                if (dados.tipo_registro == 1)
                {
                    ret = BLL.SEFAZ.CTe.SefazCTe_v3_00.Cancelar(dados, xJust, data);
                }
                else if (dados.tipo_registro == 2)
                {
                    ret = BLL.SEFAZ.MDFe.SefazMDFe_v3_00.Cancelar(dados, xJust, data);
                }
                else if (dados.tipo_registro == 3)
                {
                    ret = BLL.SEFAZ.NFe.SefazNFe_v4_00.Cancelar(dados, xJust, data);
                }
            }
            else
            {
                ret.cStat = "999";
                ret.xMotivo = "FALHA AO TENTAR GERAR XML DO DOCUMENTO";
            }

            return ret;
        }

        /// <summary>
        /// Only CTe (1) and NFe (3) are handled; for other types an empty Retorno is returned. The
        /// parsed id is passed to the SEFAZ routine as well.
        /// </summary>
        public Retorno Inutilizar(string id, string xJust, string data)
        {
            Retorno ret = new Retorno();

            var dados = GeraXMLInutilizar(Int32.Parse(id), xJust, data);
            if (dados != null)
            {
                if (dados.tipo_registro == 1)
                {
                    ret = BLL.SEFAZ.CTe.SefazCTe_v3_00.Inutilizar(dados, xJust, data, Int32.Parse(id));
                }
                else if (dados.tipo_registro == 3)
                {
                    ret = BLL.SEFAZ.NFe.SefazNFe_v4_00.Inutilizar(dados, xJust, data, Int32.Parse(id));
                }
            }
            else
            {
                ret.cStat = "999";
                ret.xMotivo = "FALHA AO TENTAR GERAR XML DO DOCUMENTO";
            }

            return ret;
        }

        /// <summary>
        /// Makes two API calls for the same id: GeraXMLConsultar chooses the branch through
        /// tipo_registro, while the XML text sent along with chave comes from GeraXMLEnvio. Both
        /// must succeed to reach a SEFAZ query.
        /// </summary>
        public Retorno Consultar(string id, string chave)
        {
            Retorno ret = new Retorno();
            var dados = GeraXMLConsultar(Int32.Parse(id));
            if (dados != null)
            {
                var xml = GeraXMLEnvio(Int32.Parse(id));
                if (xml == null)
                {
                    ret.cStat = "999";
                    ret.xMotivo = "FALHA AO TENTAR GERAR XML DO DOCUMENTO";
                }
                else if (dados.tipo_registro == 1) {
                    ret = BLL.SEFAZ.CTe.SefazCTe_v3_00.Consultar(chave, xml.xml);
                }
                else if (dados.tipo_registro == 2) {
                    ret = BLL.SEFAZ.MDFe.SefazMDFe_v3_00.Consultar(chave, xml.xml);
                }
                else if (dados.tipo_registro == 3) {
                    ret = BLL.SEFAZ.NFe.SefazNFe_v4_00.Consultar(chave, xml.xml);
                }
            }
            else
            {
                ret.cStat = "999";
                ret.xMotivo = "FALHA AO TENTAR GERAR XML DO DOCUMENTO";
            }
            return ret;
        }

        /// <summary>
        /// Makes no API call; the caller's XML and correction text go directly to the CTe routine,
        /// and any exception becomes a "999" Retorno carrying its message.
        /// </summary>
        public Retorno Correcao(Correcao Correcao)
        {
            try
            {
                return BLL.SEFAZ.CTe.SefazCTe_v3_00.Correcao(Correcao.xml, Correcao.CCE);
            }
            catch (Exception ex)
            {
                return new Retorno() { cStat = "999", xMotivo = ex.Message };
            }
        }

        /// <summary>
        /// Acts only on MDFe (tipo_registro 2), passing the XML text itself; other types return an
        /// empty Retorno.
        /// </summary>
        public Retorno Encerrar(string id, string xJust, string data)
        {
            Retorno ret = new Retorno();
            var dados = GeraXMLEncerrar(Int32.Parse(id), xJust, data);
            if (dados != null)
            {
                if (dados.tipo_registro == 2)
                {
                    ret = BLL.SEFAZ.MDFe.SefazMDFe_v3_00.Encerrar(dados.xml, xJust, data);
                }
            }
            else
            {
                ret.cStat = "999";
                ret.xMotivo = "FALHA AO TENTAR GERAR XML DO DOCUMENTO";
            }
            return ret;
        }

        /// <summary>
        /// Acts only on MDFe records; the driver data and the parsed id go to the SEFAZ routine,
        /// and other types return an empty Retorno.
        /// </summary>
        public Retorno IncerirCondutor(string id, string cpf, string condutor, string data)
        {
            Retorno ret = new Retorno();
            var dados = GeraXmlIncluirCondutor(Int32.Parse(id), cpf, condutor, data);
            if (dados != null)
            {
                if (dados.tipo_registro == 2)
                {
                    ret = BLL.SEFAZ.MDFe.SefazMDFe_v3_00.IncluirCondutor(dados, cpf, condutor, Int32.Parse(id));
                }
            }
            else
            {
                ret.cStat = "999";
                ret.xMotivo = "FALHA AO TENTAR GERAR XML DO DOCUMENTO";
            }
            return ret;
        }

        /// <summary>
        /// Closes an MDFe from caller-supplied XML and date with an empty justification; exceptions
        /// become a "999" Retorno.
        /// </summary>
        public Retorno EncerrarExterno(Encerrar Encerrar)
        {
            try
            {
                return BLL.SEFAZ.MDFe.SefazMDFe_v3_00.Encerrar(Encerrar.xml, "", Encerrar.data);
            }
            catch (Exception ex)
            {
                return new Retorno() { cStat = "999", xMotivo = ex.Message };
            }
        }

        /// <summary>
        /// Queries closing status from caller-supplied XML and date; exceptions become a "999"
        /// Retorno.
        /// </summary>
        public Retorno ConsultEncMDFeA3(Encerrar Encerrar)
        {
            try
            {
                return BLL.SEFAZ.MDFe.SefazMDFe_v3_00.ConsultEncMDFe(Encerrar.xml, Encerrar.data);
            }
            catch (Exception ex)
            {
                return new Retorno() { cStat = "999", xMotivo = ex.Message };
            }
        }

        /// <summary>
        /// Acts only on NFe records (tipo_registro 3), passing the parsed id, correction text and
        /// date.
        /// </summary>
        public Retorno CorrecaoNFe(string id, string xJust, string data)
        { 
            Retorno ret = new Retorno();
            var dados = GeraXmlCartaCorrecaoNFe(Int32.Parse(id), xJust, data);
            if (dados != null)
            {
                if (dados.tipo_registro == 3)
                {
                    ret = BLL.SEFAZ.NFe.SefazNFe_v4_00.Correcao(dados, Int32.Parse(id), xJust, data);
                }
            }
            else
            {
                ret.cStat = "999";
                ret.xMotivo = "FALHA AO TENTAR GERAR XML DO DOCUMENTO";
            }
            return ret;
        }

        /// <summary>
        /// Checks no document type; dados.id.Value throws InvalidOperationException when the API
        /// returns a record without an id. ult90dias is passed through unchanged.
        /// </summary>
        public Retorno DistribuciaoDFe(string id, bool ult90dias)
        {
            Retorno ret = new Retorno();
            var dados = GetDadosDFe(Int32.Parse(id));
            if (dados != null)
            {
                ret = BLL.SEFAZ.NFe.SefazNFe_v4_00.DFe(dados, dados.id.Value, dados.cnpj, dados.ultNSU, ult90dias);
            }
            else
            {
                ret.cStat = "999";
                ret.xMotivo = "FALHA AO TENTAR GERAR DADOS DFE";
            }
            return ret;
        }

        /// <summary>
        /// The evento text picks the event code passed to the NFe routine; an unmatched value
        /// returns an empty Retorno. data is parsed with Convert.ToDateTime, which uses the current
        /// culture and throws on unparsable text.
        /// </summary>
        public Retorno DFeEvento(string id, string evento, string xJust, string data)
        {
            Retorno ret = new Retorno();
            var dados = GetDadosModelDFe(Int32.Parse(id));
            if (dados != null)
            {
                if(evento == "CIENCIA")
                    ret = BLL.SEFAZ.NFe.SefazNFe_v4_00.DFeEvento(dados, "210210", Convert.ToDateTime(data), xJust);
                else if (evento == "CONFIRMACAO")
                    ret = BLL.SEFAZ.NFe.SefazNFe_v4_00.DFeEvento(dados, "210200", Convert.ToDateTime(data), xJust);
                else if (evento == "DESCONHECIMENTO")
                    ret = BLL.SEFAZ.NFe.SefazNFe_v4_00.DFeEvento(dados, "210220", Convert.ToDateTime(data), xJust);
                else if (evento == "OPERACAO_NAO_REALIZADA")
                    ret = BLL.SEFAZ.NFe.SefazNFe_v4_00.DFeEvento(dados, "210240", Convert.ToDateTime(data), xJust);

            }
            else
            {
                ret.cStat = "999";
                ret.xMotivo = "FALHA AO TENTAR GERAR DADOS DFE";
            }
            return ret;
        }

        /// <summary>
        /// Sends the requested manifest event for each record in the period whose
        /// situacao_manifesto differs from operacao, and skips records already in that situation.
        /// With three records where the second fails and the third succeeds, the second's Retorno
        /// is returned. An empty period returns a new Retorno with Sucess set to true.
        /// </summary>
        public Retorno DFeEventoPeriodo(FiltroMDe FiltroMDe)
        {
            Retorno ret = new Retorno();

            var todos = GetDadosDFePeriodo(FiltroMDe.id, FiltroMDe.inicio, FiltroMDe.fim, FiltroMDe.filtro_situacao);
            if (todos != null)
            {
                Retorno falha = null;
                foreach (var dados in todos)
                {
                    // operacao is compared as an int with the enum value and also cast to
                    // SituacaoManifestacao to pick the event code.
                    if ((int)dados.situacao_manifesto != FiltroMDe.operacao)
                    {
                        // Batch events use the current time and an empty justification.
                        ret = BLL.SEFAZ.NFe.SefazNFe_v4_00.DFeEvento(dados, dados.GetTpEvento((SituacaoManifestacao)FiltroMDe.operacao), DateTime.Now, "");
                        if (!ret.Sucess) falha = ret;
                    }
                }
                // A document that failed is reported instead of the last result.
                if (falha != null) ret = falha; else ret.Sucess = true;
            }
            else
            {
                // The helper returns null only on a non-success status, so this branch means the
                // period request itself failed.
                ret.cStat = "999";
                ret.xMotivo = "FALHA AO TENTAR GERAR DADOS DFE";
                ret.Sucess = false;
            }
            return ret;
        }

        public Retorno DFeDownloadNF(string id)
        {
            Retorno ret = new Retorno();
            var dados = GetDadosModelDFe(Int32.Parse(id));
            if (dados != null)
            {
                ret = BLL.SEFAZ.NFe.SefazNFe_v4_00.DFeDownloadNF(dados);
            }
            else
            {
                ret.cStat = "999";
                ret.xMotivo = "FALHA AO TENTAR GERAR DADOS DFE";
            }
            return ret;
        }

        /// <summary>
        /// Downloads every record in the period, without the situation filter used for events; any
        /// cStat other than "138" counts as a failure, and the last such result is returned.
        /// </summary>
        public Retorno DFeDownloadNFPeriodo(FiltroMDe FiltroMDe)
        {
            Retorno ret = new Retorno();
            var todos = GetDadosDFePeriodo(FiltroMDe.id, FiltroMDe.inicio, FiltroMDe.fim, FiltroMDe.filtro_situacao);
            if (todos != null)
            {
                Retorno falha = null;
                foreach (var dados in todos)
                {
                    ret = BLL.SEFAZ.NFe.SefazNFe_v4_00.DFeDownloadNF(dados);
                    // Only the most recent failure is kept, so earlier failed downloads are not
                    // reported.
                    if (ret.cStat != "138") falha = ret;
                }
                // A download that failed is reported instead of the last result.
                if (falha != null) ret = falha; else ret.Sucess = true;
            }
            else
            {
                // Reached only when the period request returned a non-success status.
                ret.cStat = "999";
                ret.xMotivo = "FALHA AO TENTAR GERAR DADOS DFE";
                ret.Sucess = false;
            }
            return ret;
        }
        #endregion
    }
}
