/*
 * Maps a sale row of TBL_PDV and provides static lookups that read rows through the GetData
 * extension using a SQL filter string. Because it derives from Repositorio<PDV>, each construction
 * reads the Table attribute to set Tabela. ObterVendaPDV narrows the general lookup to a single
 * sale by key. Financeiro reads the customer, user, printer, fiscal number and date fields here to
 * build its ledger entries.
 */
using lantaFen.Resources.Class.Extensions;
using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Linq;

namespace lantaFen.Resources.Class
{
    /// <summary>
    /// Repositorio reads this Name at construction. ObterTodasVendasPDV repeats the same table name
    /// as a literal, so the two must stay equal.
    /// </summary>
    [Table(Name = "TBL_PDV")]
    public class PDV : Repositorio<PDV>
    {
        
        /// <summary>
        /// Key matched by the filter that ObterVendaPDV builds.
        /// </summary>
        public Int32 CD_PDV { get; set; }
        public Int32 CD_EMPRESA { get; set; }
        public Int32 CD_FILIAL { get; set; }
        /// <summary>
        /// Copied by Financeiro into the ledger entry's CD_ENTIDADE.
        /// </summary>
        public Int32 CD_CLIENTE { get; set; }
        public Int32 CD_FORMA_PAGAMENTO { get; set; }
        public Int32 CD_STATUS { get; set; }
        public Int32 CD_USUARIO { get; set; }
        public Int32 CD_USUARIOAT { get; set; }
        /// <summary>
        /// Financeiro uses this to load the printer, whose accounting account, current account and
        /// history code fill each ledger entry.
        /// </summary>
        public Int32 CD_IMPRESSORA { get; set; }
        /// <summary>
        /// Becomes both the creation date and the update date of the ledger entries.
        /// </summary>
        public DateTime DT_LANCAMENTO { get; set; }
        public DateTime HR_LANCAMENTO { get; set; }
        /// <summary>
        /// Non-nullable, and feeds both the posting date and the accounting date of the ledger
        /// entries.
        /// </summary>
        public DateTime DT_CUPOM_FISCAL { get; set; }
        /// <summary>
        /// Nullable, unlike HR_LANCAMENTO, so code that reads it must handle a missing time.
        /// </summary>
        public DateTime? HR_CUPOM_FISCAL { get; set; }
        /// <summary>
        /// Nullable; once converted to a string for the ledger document number, a missing value
        /// becomes empty text.
        /// </summary>
        public Int32? NR_CUPOM_FISCAL { get; set; }
        public Decimal VL_TOTAL_CUPOM { get; set; }
        public Decimal VL_DESCONTO { get; set; }
        public Decimal VL_TROCO { get; set; }
        public Decimal VL_ISS { get; set; }
        public Decimal VL_BASE_ICMS { get; set; }
        public Decimal VL_ICMS { get; set; }
        public Decimal VL_BASE_ICMS_SUBST { get; set; }
        public Decimal VL_ICMS_SUBST { get; set; }
        public Int32 NR_ITENS { get; set; }
        public Int32 CD_VENDEDOR { get; set; }
        public Int32 CD_TRANSPORTADOR { get; set; }
        public Int32 CD_CARTEIRA { get; set; }
        public Int32? CD_PRE_VENDA { get; set; }
        public String DS_OBS { get; set; }
        public Int32 NR_CAIXA { get; set; }
        public Int32? CD_DAV { get; set; }
        public Int32 NR_CONTADOR_CUPOM_FISCAL { get; set; }
        public Int32? CD_USUARIO_AUTORIZOU_DESCONTO { get; set; }
        public Boolean X_DESCONTO { get; set; }
        public Int32? CD_USUARIO_CANCELOU { get; set; }
        public Int32? CD_CHAVE_MIVORIO_TRIBUTARIO { get; set; }
        /// <summary>
        /// The only Int64 code in the class; every other code is Int32 or Int32?.
        /// </summary>
        public Int64 CD_STATUS_INTEGRACAO_MIVORIO { get; set; }
        public Int32? CD_REDUCAO_Z { get; set; }
        public Int32? CD_DAV_OS { get; set; }
        public Boolean X_ALTEROU_DADO_BANCO { get; set; }
        public String NR_SERIE { get; set; }
        public Decimal VL_ACRESCIMO { get; set; }
        public Boolean X_ACRESCIMO { get; set; }
        public Int32? CD_PDV_STANDALONE { get; set; }
        public String NR_CPFCNPJ { get; set; }
        public Boolean X_GERADO_MULTIPLO { get; set; }
        public String DS_ENTIDADE_PDV { get; set; }
        public Decimal VL_DESCONTO_ITENS { get; set; }
        public Decimal VL_ACRESCIMO_ITENS { get; set; }
        public Int32 NR_SERVICOS { get; set; }
        public Int32 NR_FORMAS_PAGAMENTO { get; set; }
        public Int32? CD_OBRA { get; set; }
        public Int32? CD_ORIGEM_DADOS { get; set; }
        public String NR_SERIE_STANDALONE { get; set; }
        public String DS_ENDERECO_ENTIDADE_PDV { get; set; }
        public Int32? CD_STATUS_PDV_STANDALONE { get; set; }
        public Decimal NR_ALIQUOTA_TRIBUTOS_NF { get; set; }
        public Decimal VL_TRIBUTOS_NF { get; set; }
        public Int32? CD_LANCAMENTO_ORIGEM { get; set; }
        public Int32? NR_TIPO_NFE { get; set; }
        public Int32? CD_FRETE { get; set; }
        public Int32? CD_SERIE_NF { get; set; }
        public Int32? CD_VEICULO { get; set; }
        public Decimal VL_MATERIAIS { get; set; }
        public Decimal VL_SERVICOS { get; set; }
        public Int32? CD_ENTIDADE_COMPRADORA { get; set; }
        public Int32? CD_CONVENIO { get; set; }
        public Int32? NR_NSU { get; set; }
        public DateTime? DT_GERACAO_NSU { get; set; }
        public Int32? CD_STATUS_NFE_RETORNO { get; set; }
        public String DS_STATUS_RETORNO_NFE { get; set; }
        public String DS_DIGEST_VALUE_NFE { get; set; }
        public String NR_COMPOE_CHAVE_NFE { get; set; }
        public String NR_LOTE_NFE { get; set; }
        public String NR_RECIBO_NFE { get; set; }
        public String NR_CHAVE_NFE { get; set; }
        public String NR_PROTOCOLO_NFE { get; set; }
        public Int32? NR_FINALIDADE_NFE { get; set; }
        /// <summary>
        /// Byte array, so it can be null, and any copy of the reference shares the same buffer.
        /// </summary>
        public Byte[] IM_XML { get; set; }
        public DateTime? DT_PROTOCOLO_NFE { get; set; }
        public Int32? NR_AMBIENTE_NFE { get; set; }
        public String DS_VERSAO_NFE { get; set; }
        public Byte[] IM_XML_CANCELAMENTO { get; set; }
        public String DS_MOTIVO_CANCELAMENTO { get; set; }
        public String NR_PROTOCOLO_NFE_CANCELAMENTO { get; set; }
        /// <summary>
        /// Non-nullable DateTime, unlike DT_PROTOCOLO_NFE, so it cannot hold "no date". If it is
        /// never set, it holds DateTime.MinValue.
        /// </summary>
        public DateTime DT_PROTOCOLO_NFE_CANCELAMENTO { get; set; }
        public String DS_VERSAO_NFE_CANCELAMENTO { get; set; }
        public Int32? CD_STATUS_NFE_RETORNO_EVENTO_CANCELAMENTO { get; set; }
        public Int32? CD_ENTIDADE_AUTORIZADA { get; set; }
        /// <summary>
        /// These DS_MD5_ fields are plain strings. Nothing in this class computes or checks them
        /// against the fields they are named after.
        /// </summary>
        public String DS_MD5_CD_DAV { get; set; }
        public String DS_MD5_NR_CUPOM_FISCAL { get; set; }
        public String DS_MD5_NR_CONTADOR_CUPOM_FISCAL { get; set; }
        public String DS_MD5_CD_STATUS { get; set; }
        public String DS_MD5_DS_ENTIDADE_PDV { get; set; }
        public String DS_MD5_NR_SERIE { get; set; }
        public String DS_MD5_NR_CAIXA { get; set; }
        public String DS_MD5_VL_TOTAL_CUPOM_FISCAL { get; set; }
        public String DS_MD5_NR_CPFCNPJ { get; set; }
        public Boolean X_TROCO_TEF { get; set; }
        public String DS_MD5_VL_TROCO { get; set; }
        public Boolean X_INFORMOU_CPFCNPJ_CUPOM { get; set; }
        public Boolean X_CUPOM_CONTINGENCIA { get; set; }
        public Boolean X_IMPRIMIU_CUPOM_CONTINGENCIA { get; set; }
        public Decimal NR_ALIQUOTA_TRIBUTOS_NF_FEDERAL { get; set; }
        public Decimal VL_TRIBUTOS_NF_FEDERAL { get; set; }
        public Decimal NR_ALIQUOTA_TRIBUTOS_NF_ESTADUAL { get; set; }
        public Decimal VL_TRIBUTOS_NF_ESTADUAL { get; set; }
        public Decimal NR_ALIQUOTA_TRIBUTOS_NF_MUNICIPAL { get; set; }
        public Decimal VL_TRIBUTOS_NF_MUNICIPAL { get; set; }
        public Decimal NR_ALIQUOTA_TRIBUTOS_NF_IMPORTADO_FEDERAL { get; set; }
        public Decimal VL_TRIBUTOS_NF_IMPORTADO_FEDERAL { get; set; }
        public Int32? CD_VENDEDOR_INDICADOR { get; set; }
        public String DS_QRCODE_SAT { get; set; }
        public Decimal VL_TOTAL_RET_SAT { get; set; }
        public String DS_CHAVE_CONSULTA_SAT { get; set; }
        public String NR_NSU_NFCE { get; set; }
        public Boolean X_INTEGRADO_STANDALONE { get; set; }

        /// <summary>
        /// Static, so callers need no instance. The filter text goes straight to GetData as the
        /// condition on TBL_PDV; null or empty behaviour is whatever GetData does with it.
        /// </summary>
        public static IEnumerable<PDV> ObterTodasVendasPDV(String filtro)
        {
            return new List<PDV>().GetData("TBL_PDV",filtro);
        }


        public static PDV ObterVendaPDV(Int32 cd_PDV)
        {
            // The filter is built from an Int32, so it is only digits with an optional minus sign,
            // for example "CD_PDV = 42". FirstOrDefault returns null when no row matches.
            return ObterTodasVendasPDV(String.Format("CD_PDV = {0}",cd_PDV)).ToList().FirstOrDefault();
        }
    }
}
