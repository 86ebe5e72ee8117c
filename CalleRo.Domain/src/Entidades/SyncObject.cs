/*
 * Groups many lists of reference entities, plus a single Variaveis object, into one container. The
 * whole set can then be passed or serialized as a unit. The constructor creates an empty list for
 * most members, so readers can iterate those without null checks. MedidasControle, Incidencias,
 * Temporalidades and TiposExposicao are not created there and stay null until assigned. The file
 * also defines Incidencia, Temporalidade and TiposExposicao, three entities that follow the same
 * pattern as the others: seven description columns and a computed Descricao chosen from
 * LanguageHelper.Lang.
 */
using System;
using System.Collections.Generic;
using SQLite.Net.Attributes;
using Newtonsoft.Json;
using CalleRo.Domain.Entidades;

namespace CalleRo.Domain.Entidades
{
	public class SyncObject
	{
	    /// <summary>
	    /// Pre-creates the collections so a fresh SyncObject has empty lists instead of nulls.
	    /// Setters can still replace any of them with null, so consumers receiving an instance from
	    /// elsewhere may need their own checks.
	    /// </summary>
	    public SyncObject()
	    {
	        OrigensPerigo = new List<OrigensPerigo>();
	        Energias = new List<Energia>();
	        CondicoesPerigosas = new List<CondicoesPerigosa>();
            CondicoesOperacao = new List<CondicoesOperacao>();
	        Ambientes = new List<Ambiente>();
	        Agentes = new List<Agente>();
	        EventosIndesejados = new List<EventosIndesejado>();
	        LesoesDanos = new List<LesoesDano>();
            CategoriasControle = new List<CategoriasControle>();
            Dominios = new List<Dominio>();
            EficaciasControle = new List<EficaciasControle>();
            Controles = new List<Controle>();
            QualidadesControle = new List<QualidadesControle>();
            ConscienciasPerigo = new List<ConscienciasPerigo>();
            Abrangencias = new List<Abrangencia>();
            TemposExposicao = new List<TemposExposicao>();
            Consequencias = new List<Consequencia>();
            PessoasExpostas = new List<PessoasExposta>();
            Probabilidades = new List<Probabilidade>();
            Severidades = new List<Severidade>();
            ClassesRisco = new List<ClassesRisco>();
            Mapeamentos = new List<Mapeamento>();
	        // Variaveis is a single object rather than a list, created here so its members can be
	        // reached without a null check on a new instance.
	        Variaveis = new Variaveis();
	        ControlesConfiguracao = new List<ControleConfiguracao>();
	        IntensidadesExposicao = new List<IntensidadesExposicao>();
	        TarefaCaracterizacao = new List<TarefaCaracterizacao>();
	        Unidades = new List<Unidade>();
	    }

        public List<Unidade> Unidades { get; set; }

        public List<Mapeamento> Mapeamentos { get; set; }

        public List<OrigensPerigo> OrigensPerigo { get; set; }

        public List<Energia> Energias { get; set; }

        public List<CondicoesPerigosa> CondicoesPerigosas { get; set; }

        public List<CondicoesOperacao> CondicoesOperacao { get; set; }

        public List<Ambiente> Ambientes { get; set; }

        public List<Agente> Agentes { get; set; }

        public List<EventosIndesejado> EventosIndesejados { get; set; }

        public List<LesoesDano> LesoesDanos { get; set; }

        public List<CategoriasControle> CategoriasControle { get; set; }

        public List<Dominio> Dominios { get; set; }

        public List<EficaciasControle> EficaciasControle { get; set; }

        public List<Controle> Controles { get; set; }

        public List<QualidadesControle> QualidadesControle { get; set; }

        public List<ConscienciasPerigo> ConscienciasPerigo { get; set; }

        public List<Abrangencia> Abrangencias { get; set; }

        public List<TemposExposicao> TemposExposicao { get; set; }

        public List<Consequencia> Consequencias { get; set; }

        public List<PessoasExposta> PessoasExpostas { get; set; }

        public List<Probabilidade> Probabilidades { get; set; }

        public List<Severidade> Severidades { get; set; }

        public List<ClassesRisco> ClassesRisco { get; set; }

        /// <summary>
        /// MedidasControle gets no initial value in the constructor, so it is null on a new
        /// SyncObject until something assigns it.
        /// </summary>
        public List<MedidaControle> MedidasControle { get; set; }

        public Variaveis Variaveis { get; set; }

        public List<ControleConfiguracao> ControlesConfiguracao { get; set; }

        public List<IntensidadesExposicao> IntensidadesExposicao { get; set; }

        /// <summary>
        /// Incidencias, Temporalidades and TiposExposicao are also left out of the constructor and
        /// start as null, unlike the lists above.
        /// </summary>
        public List<Incidencia> Incidencias { get; set; }
        public List<Temporalidade> Temporalidades { get; set; }
        public List<TiposExposicao> TiposExposicao { get; set; }

        public List<TarefaCaracterizacao> TarefaCaracterizacao { get; set; }
    }



    /// <summary>
    /// Entity with seven translated descriptions, an action string, a text sync date and a GCRecord
    /// value, stored under a generated SQLite key that JSON omits. Its unmapped Descricao resolves
    /// the current language on each read.
    /// </summary>
    public class Incidencia
    {
        public Incidencia()
        {
        }

        /// <summary>
        /// Auto-incremented local key. [JsonIgnore] means serialized copies carry only OID as
        /// identity.
        /// </summary>
        [PrimaryKey,AutoIncrement]
        [JsonIgnore]
        public int ID { get; set; }
        public string Acao { get; set; }
        public int OID { get; set; }
        public string Descricao_enUS { get; set; }
        public string Descricao_ptBR { get; set; }
        public string Descricao_esES { get; set; }
        public string Descricao_itIT { get; set; }
        public string Descricao_skSK { get; set; }
        public string Descricao_ruRU { get; set; }
        public string Descricao_zhHans { get; set; }
        public String SYNC_DATE { get; set; }
        public int GCRecord { get; set; }

        [Ignore]
        public string Descricao
        {
            get
            {
                // Upper-cased match over seven codes. "itIT" returns Descricao_itIT, and any
                // unmatched code returns the English column.
                switch (LanguageHelper.Lang.ToUpper())
                {
                    case "PTBR":
                        return Descricao_ptBR;
                    case "ENUS":
                        return Descricao_enUS;
                    case "ESES":
                        return Descricao_esES;
                    case "ITIT":
                        return Descricao_itIT;
                    case "SKSK":
                        return Descricao_skSK;
                    case "RURU":
                        return Descricao_ruRU;
                    case "ZHHANS":
                        return Descricao_zhHans;
                    default:
                        return Descricao_enUS;
                }
            }
        }
    }




    /// <summary>
    /// Same shape as Incidencia: seven description columns, a generated key hidden from JSON, and a
    /// computed Descricao that is not stored.
    /// </summary>
    public class Temporalidade
    {
        public Temporalidade()
        {
        }

        [PrimaryKey,AutoIncrement]
        [JsonIgnore]
        public int ID { get; set; }
        public string Acao { get; set; }
        public int OID { get; set; }
        public string Descricao_enUS { get; set; }
        public string Descricao_ptBR { get; set; }
        public string Descricao_esES { get; set; }
        public string Descricao_itIT { get; set; }
        public string Descricao_skSK { get; set; }
        public string Descricao_ruRU { get; set; }
        public string Descricao_zhHans { get; set; }
        public String SYNC_DATE { get; set; }
        public int GCRecord { get; set; }

        [Ignore]
        public string Descricao
        {
            get
            {
                // Lang = "esES" gives "ESES" and Descricao_esES. An unrecognized code falls to
                // Descricao_enUS, and null columns pass through unchanged.
                switch (LanguageHelper.Lang.ToUpper())
                {
                    case "PTBR":
                        return Descricao_ptBR;
                    case "ENUS":
                        return Descricao_enUS;
                    case "ESES":
                        return Descricao_esES;
                    case "ITIT":
                        return Descricao_itIT;
                    case "SKSK":
                        return Descricao_skSK;
                    case "RURU":
                        return Descricao_ruRU;
                    case "ZHHANS":
                        return Descricao_zhHans;
                    default:
                        return Descricao_enUS;
                }
            }
        }
    }


    /// <summary>
    /// Same structure again: translated descriptions, action, text sync date, GCRecord and a
    /// generated key, with Descricao chosen at read time.
    /// </summary>
    public class TiposExposicao
    {
        public TiposExposicao()
        {
        }

        [PrimaryKey,AutoIncrement]
        [JsonIgnore]
        public int ID { get; set; }
        public string Acao { get; set; }
        public int OID { get; set; }
        public string Descricao_enUS { get; set; }
        public string Descricao_ptBR { get; set; }
        public string Descricao_esES { get; set; }
        public string Descricao_itIT { get; set; }
        public string Descricao_skSK { get; set; }
        public string Descricao_ruRU { get; set; }
        public string Descricao_zhHans { get; set; }
        public String SYNC_DATE { get; set; }
        public int GCRecord { get; set; }


        [Ignore]
        public string Descricao
        {
            get
            {
                // Chooses the column for the upper-cased LanguageHelper.Lang, defaulting to
                // English for codes outside the seven listed.
                switch (LanguageHelper.Lang.ToUpper())
                {
                    case "PTBR":
                        return Descricao_ptBR;
                    case "ENUS":
                        return Descricao_enUS;
                    case "ESES":
                        return Descricao_esES;
                    case "ITIT":
                        return Descricao_itIT;
                    case "SKSK":
                        return Descricao_skSK;
                    case "RURU":
                        return Descricao_ruRU;
                    case "ZHHANS":
                        return Descricao_zhHans;
                    default:
                        return Descricao_enUS;
                }
            }
        }
    }

}
