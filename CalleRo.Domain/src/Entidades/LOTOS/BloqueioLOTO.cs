using System;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace CalleRo.Domain.Entidades.LOTOS
{
    public class BloqueioLOTO
    {
        /// <summary>
        /// Each lock gets a fresh GUID as MobileID, so it has an identity before any OID exists.
        /// Json.NET calls this constructor first and then overwrites MobileID and StatusRegistro
        /// whenever the JSON carries them.
        /// </summary>
        public BloqueioLOTO()
        {
            MobileID = Guid.NewGuid().ToString();
            StatusRegistro = Enums.StatusRegistro.NovoOuAtualizado;
        }
        public int OID { get; set; }
        /// <summary>
        /// The map is referenced twice: LOTO holds its OID and MobileIDLOTO holds its MobileID.
        /// ResultadoMaquinaLOTO treats either one as a present map.
        /// </summary>
        public int LOTO { get; set; }
        public string MobileIDLOTO { get; set; }
        public int Sequencia { get; set; }
        public int Energia { get; set; }
        /// <summary>
        /// Both colours are ignored by JSON in both directions, so their values only ever come from
        /// the device.
        /// </summary>
        [JsonIgnore]
        public string EnergiaCorTexto { get; set; }
        [JsonIgnore]
        public string EnergiaCorFundo { get; set; }
        public string EnergiaDescricao { get; set; }
        public string Identificacao { get; set; }
        public string Locais { get; set; }
        public string Metodos { get; set; }
        public string URLImagem1 { get; set; }
        public string URLImagem2 { get; set; }
        public string GCRecord { get; set; }
        public string MobileID { get; set; }
        public DateTime SYNC_DATE { get; set; }
        public string Acao { get; set; }
        public byte[] UploadImagem1 { get; set; }
        public byte[] UploadImagem2 { get; set; }
        public Enums.StatusRegistro StatusRegistro { get; set; }

        /// <summary>
        /// Objeto utilizado para vincular as opções
        /// do controle de checkbox baseado na classe
        /// LOTOOpcoes (Not Mapped)
        /// </summary>
        /// <value>The consulta locais.</value>
        [Ignore]
        [JsonIgnore]
        public string ConsultaLocais
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(Locais))
                        return null;
                    // "|;|" separates stored entries. For example, "Valve|;|Panel" becomes
                    // "Valve,Panel" with no space. A null or empty Locais gives null, not "".
                    return Locais.Replace("|;|", ",");
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Objeto utilizado para vincular as opções
        /// do controle de checkbox baseado na classe
        /// LOTOOpcoes (Not Mapped)
        /// </summary>
        /// <value>The consulta metodos.</value>
        [Ignore]
        [JsonIgnore]
        public string ConsultaMetodos
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(Metodos))
                        return null;
                    return Metodos.Replace("|;|", ",");
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Utilizado no data bind da ImageView
        /// Prioriza o upload da imagem (byte[]) p/ exibição
        /// </summary>
        /// <value>The img.</value>
        [Ignore]
        [JsonIgnore]
        public object Img1
        {
            get
            {
                // Bytes picked on the device win over the stored URL, so a new image shows before
                // it has a URL. The getter returns either a byte[] or a string, or null when
                // neither is set.
                if (UploadImagem1 != null)
                    return UploadImagem1;
                if (!string.IsNullOrEmpty(URLImagem1))
                    return URLImagem1;
                return null;
            }
        }

        /// <summary>
        /// Utilizado no data bind da ImageView
        /// Prioriza o upload da imagem (byte[]) p/ exibição
        /// </summary>
        /// <value>The img.</value>
        [Ignore]
        [JsonIgnore]
        public object Img2
        {
            get
            {
                // Same order as Img1: bytes first, then URL, then null.
                if (UploadImagem2 != null)
                    return UploadImagem2;
                if (!string.IsNullOrEmpty(URLImagem2))
                    return URLImagem2;
                return null;
            }
        }
    }
}
