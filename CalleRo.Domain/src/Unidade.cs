/*
 * Record stored in SQLite and exchanged as JSON, with several members kept in memory only by
 * Ignore or JsonIgnore. The constructor creates both result lists, so they start empty rather than
 * null.
 */
using Newtonsoft.Json;
using CalleRo.Domain.Entidades;
using SQLite.Net.Attributes;
using System;
using System.Collections.Generic;

public class Unidade
{
    #region [ Propriedades ]

    /// <summary>
    /// Local key generated by SQLite; JsonIgnore keeps it out of JSON.
    /// </summary>
    [PrimaryKey, AutoIncrement, JsonIgnore]
    public int UnidadeId { get; set; }

    public int Nivel { get; set; }

    public int OID { get; set; }

    public int Tipo { get; set; }

    public string Descricao { get; set; }

    public int Superior { get; set; }

    public string SYNC_DATE { get; set; }

    private TarefaWCM _TarefaWCM; 

    /// <summary>
    /// Ignore keeps the referenced object out of the table, but it is still serialized to JSON.
    /// </summary>
    [Ignore]
    public TarefaWCM TarefaWCM
    {
        get
        {
            return _TarefaWCM;
        }

        set
        {
            _TarefaWCM = value;
        }
    }

    /// <summary>
    /// Static, so one value is shared by every Unidade instance; it is separate from the instance
    /// property _Hierarquia.
    /// </summary>
    [JsonIgnore]
    public static string Hierarquia { get; set; }

    public string HierarquiaEstrutura { get; set; }

    [JsonIgnore]
    [Ignore]
    public string TextoNavegacao
    {
        // Appends a separator: Descricao "Linha 1" yields "Linha 1 > ", and a null Descricao
        // yields " > ".
        get { return this.Descricao + " > "; }
    }

    public double ValorInicialProgresso
    {
        // Each read builds a new Random and returns a fresh integer from 0 to 99, so consecutive
        // reads can differ.
        get { return new Random().Next(0, 100); }
    }

    public String Ambientes { get; set; }
    public String MobileID { get; set; }

	public string Caracterizacao { get; set; }
	public int NumeroPessoas { get; set; }
	public string UsuarioCadastro { get; set; }
    public string Acao { get; set; }

    public double FatorRiscoPresente { get; set; }

    [JsonIgnore]
    public bool NovoRegistro { get; set; }

    [JsonIgnore]
    [Ignore]
    public string _Hierarquia { get; set; }

    [Ignore]
    public List<ResultadoAssessmentUnidade> ResultadoAssessmentUnidade { get; set; }

    [Ignore]
    public List<ResultadoMapeamentoUnidade> ResultadoMapeamentoUnidade { get; set; }

    [JsonIgnore]
    public int ContagemFilhosMaquina { get; set; }

    /// <summary>
    /// Prefers OID when it is non-zero: OID 42 gives "42", while OID 0 returns MobileID, which may
    /// be null.
    /// </summary>
    public string Auxiliar_Mobile_ID
    {
        get
        {
            if (this.OID != 0)
            {
                return OID.ToString();
            }
            else
                return this.MobileID;
        }
    }
	public int SequenciaExibicao { get; set; }

	#endregion

    #region [ Construtor ]

    public Unidade()
    {
        this.ResultadoAssessmentUnidade = new List<ResultadoAssessmentUnidade>();
        this.ResultadoMapeamentoUnidade = new List<ResultadoMapeamentoUnidade>();
    }

    #endregion
}
