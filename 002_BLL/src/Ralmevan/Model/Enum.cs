/*
 * Defines three enumerations with implicit zero-based values; TpOperacao sets ENTRADA to 0
 * explicitly, so SAIDA is 1.
 */
namespace Ralmevan.Model {
    public enum SituacaoDocumento { digitacao, pendente, autorizado, cancelado, inutilizado, rejeitado, encerrado, denegado, complementar };
    public enum TpOperacao { ENTRADA = 0, SAIDA };
    public enum SituacaoManifestacao { NAO_CONFIRMADA, CIENCIA, CONFIRMACAO, DESCONHECIMENTO, OPERACAO_NAO_REALIZADA, TODOS, PARTICIPANTE};
}
