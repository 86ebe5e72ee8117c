/*
 * Holds one hazard mapping record and its risk assessment in a single SQLite row. The lookup
 * objects, the action string and the control-measure list are marked Ignore, so they are not
 * stored in that table. The lock flag raises change notifications for itself and for the image
 * name derived from it. Validar rejects a record whose unit is the text "0", and AvaliaCaocomecou
 * reports whether any assessment field has been filled.
 */
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace CalleRo.Domain.Entidades
{
    public class Mapeamento : INotifyPropertyChanged
    {
        public Mapeamento()
        {
            // Controles starts as an empty list so callers can add measures without a null check,
            // but the list is never written with this row.
            Controles = new List<MedidaControle>();
        }
        /// <summary>
        /// SQLite assigns this local key on insert. OID is a separate indexed text column.
        /// </summary>
        [SQLite.Net.Attributes.PrimaryKey, SQLite.Net.Attributes.AutoIncrement]
        public int MapeamentoId { get; set; }
        [SQLite.Net.Attributes.Indexed]
        public String OID { get; set; }
        public String MobileID_Mapeamento { get; set; }
        public int OIDMapeamento { get; set; }
        public String Unidade { get; set; }
        /// <summary>
        /// Because this property is ignored by SQLite, it stays null after a load unless something
        /// else assigns it. Only the Unidade text beside it is stored.
        /// </summary>
        [SQLite.Net.Attributes.Ignore]
        public Unidade _Unidade { get; set; }
        public int Ambiente { get; set; }
        public int Energia { get; set; }
        public int CondicaoPerigosa { get; set; }
        [SQLite.Net.Attributes.Ignore]
        public CondicoesPerigosa _CondicaoPerigosa { get; set; }
        public String Circunstancias { get; set; }
        public int OrigemPerigo { get; set; }
        public int Incidencia { get; set; }
        public int CondicoesOperacao { get; set; }
        public int Temporalidade { get; set; }
        public int TipoExposicao { get; set; }
        public String Evidencia1 { get; set; }
        public String Evidencia2 { get; set; }
        public String Evidencia3 { get; set; }
        public DateTime SYNC_DATE_Mapeamento { get; set; }
        public int OIDAvaliacao { get; set; }
        public int EventoIndesejado { get; set; }
        [SQLite.Net.Attributes.Ignore]
        public EventosIndesejado _EventoIndesejado { get; set; }
        public int IntensidadeExposicao { get; set; }
        public int LesaoDano { get; set; }
        public int TempoExposicao { get; set; }
        public int ConscienciaPerigo { get; set; }
        public int PessoaExposta { get; set; }
        public int EficaciaControle { get; set; }
        public int Consequencia { get; set; }
        public int Abrangencia { get; set; }
        /// <summary>
        /// Like the other underscore-prefixed objects, this one is not persisted. Only the int
        /// column with the plain name is stored and compared in AvaliaCaocomecou.
        /// </summary>
        [SQLite.Net.Attributes.Ignore]
        public Probabilidade _Probabilidade { get; set; }
        public int Probabilidade { get; set; }
        [SQLite.Net.Attributes.Ignore]
        public Severidade _Severidade { get; set; }
        public int Severidade { get; set; }
        [SQLite.Net.Attributes.Ignore]
        public ClassesRisco _ClasseRisco { get; set; }
        public int ClasseRisco { get; set; }
        public int TipoAvaliacao { get; set; }
        public String UsuarioAlteracao_Mapeamento { get; set; }
        public String UsuarioAlteracao_Avaliacao { get; set; }
        public int? MobileID_JustificativaAvaliacao { get; set; }
        public int? MobileID_JustificativaMapeamento { get; set; }
        public DateTime SYNC_DATE_Avaliacao { get; set; }
        public String GCRecord_Mapeamento { get; set; }
        public String GCRecord_Avaliacao { get; set; }
        public String MobileID_Avaliacao { get; set; }
        public StatusRegistro StatusRegistro { get; set; }

        [SQLite.Net.Attributes.Ignore]
        public String Acao { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        bool _locked;
        /// <summary>
        /// Locked has no Ignore attribute, so SQLite stores it as a column. The private backing
        /// field is not mapped.
        /// </summary>
        public bool Locked
        {
            get
            {
                return _locked;
            }
            set
            {
                _locked = value;
                // Both notifications are needed because LockUnlockImage has no setter and changes
                // only through Locked. They are raised even when the value is unchanged.
                RaisePropertyChanged("Locked");
                RaisePropertyChanged("LockUnlockImage");
            }
        }
        [SQLite.Net.Attributes.Ignore]
        public List<MedidaControle> Controles { get; set; }
        public string LockUnlockImage
        {
            get
            {
                return Locked ? "locked.png" : "unlocked.png";
            }
        }
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void RaisePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Takes a lambda such as () =&gt; Locked and raises the event with the property's name. If
        /// the member is a field rather than a property, propInfo is null and nothing is raised.
        /// </summary>
        protected void RaisedPropertyChanged<TT>(Expression<Func<TT>> expression)
        {
            var memberEx = expression.Body as MemberExpression;
            var propInfo = memberEx.Member as PropertyInfo;

            if (propInfo != null && PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propInfo.Name));
            }

        }

        public void Validar()
        {
            // Only the exact text "0" fails. A null unit passes this check.
            if (Unidade == "0")
            {
                throw new Exception("Erro ao carregar unidade");
            }
        }

        /// <summary>
        /// Returns true as soon as any of the twelve assessment fields is nonzero. For example, a
        /// record with only Severidade = 3 gives true, and an all-zero record gives false. Mapping
        /// fields such as Ambiente are not checked.
        /// </summary>
        public bool AvaliaCaocomecou()
        {
            return this.EventoIndesejado != 0 || this.IntensidadeExposicao != 0 || this.LesaoDano != 0 ||
                   this.TempoExposicao != 0 || this.ConscienciaPerigo != 0 || this.PessoaExposta != 0 ||
                   this.EficaciaControle != 0 || this.Consequencia != 0 || this.Abrangencia != 0 ||
                   this.Probabilidade != 0 || this.Severidade != 0 || this.ClasseRisco != 0;
        }
    }
}
