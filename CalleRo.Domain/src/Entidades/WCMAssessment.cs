/*
 * Records one assessment as integer ProbabilidadeAntes/Depois, SeveridadeAntes/Depois and
 * RiscoAntes/Depois values, each paired with an in-memory MatrizRisco, plus Tarefa, Perigo and
 * unit links. The unidade and EventoIndesejado accessors create empty objects on demand. The
 * Aplicavel getter clears all scores whenever the flag is false.
 */
using System;
using SQLite.Net.Attributes;
using Newtonsoft.Json;
using CalleRo.Domain.Enums;

namespace CalleRo.Domain.Entidades
{
    public class WCMAssessment
    {
        public WCMAssessment()
        {}

        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int OIDWCMAssessment { get; set; }
        public int OID { get; set; }
        /// <summary>
        /// Each int here is the persisted value. The underscored MatrizRisco beside it is excluded
        /// from the table, so it is null after loading until assigned.
        /// </summary>
        public int ProbabilidadeAntes { get; set; }
        [Ignore]
        public MatrizRisco _ProbabilidadeAntes { get; set; }
        public int ProbabilidadeDepois { get; set; }
        [Ignore]
        public MatrizRisco _ProbabilidadeDepois { get; set; }
        public int SeveridadeAntes { get; set; }
        [Ignore]
        public MatrizRisco _SeveridadeAntes { get; set; }
        public int SeveridadeDepois { get; set; }
        [Ignore]
        public MatrizRisco _SeveridadeDepois { get; set; }
        public int RiscoAntes { get; set; }
        [Ignore]
        public MatrizRisco _RiscoAntes { get; set; }        
        public int RiscoDepois { get; set; }
        [Ignore]
        public MatrizRisco _RiscoDepois { get; set; }
        public String Tarefa { get; set; }

        private Unidade _Unidade;
        [Ignore]
        public Unidade unidade
        {
            // Creates an empty Unidade on first read, so this never returns null. Assigning null
            // only makes the next read create a fresh one.
            get
            {
                if (_Unidade == null)
                    _Unidade = new Unidade();
                return _Unidade;
            }
            set { _Unidade = value; }
        }
        
        public int Perigo { get; set; }
        private Perigo _EventoIndesejado { get; set; }
        [Ignore]
        public Perigo EventoIndesejado
        {
            // Same lazy creation as unidade, giving a new empty Perigo whose DiretorioImagem reads
            // "perigo.png".
            get
            {
                if (_EventoIndesejado == null)
                    _EventoIndesejado = new Perigo();
                return _EventoIndesejado;
            }
            set { _EventoIndesejado = value; }
        }
        
        public DateTime SYNC_DATE { get; set; }
        public String MobileID { get; set; }
        public String Acao { get; set; }
        private bool Aplicavel_;
        public bool Aplicavel 
        { 
            // Reading Aplicavel while it is false resets all six score numbers to 0, swaps in
            // fresh MatrizRisco objects that report the fallback colors, and zeroes both totals.
            // Set Aplicavel to true before filling scores, or any later read, such as by a
            // serializer or a binding, erases them.
            get 
            {
                if (!Aplicavel_)
                {
                    _ProbabilidadeAntes = new MatrizRisco();
                    _ProbabilidadeDepois = new MatrizRisco();
                    ProbabilidadeAntes = 0;
                    ProbabilidadeDepois = 0;

                    _SeveridadeAntes = new MatrizRisco();
                    _SeveridadeDepois = new MatrizRisco();
                    SeveridadeAntes = 0;
                    SeveridadeDepois = 0;

                    _RiscoAntes = new MatrizRisco();
                    _RiscoDepois = new MatrizRisco();
                    RiscoAntes = 0;
                    RiscoDepois = 0;

                    this.TotalAntes = 0;
                    this.TotalDepois = 0;
                }

                return Aplicavel_;                    
            } 
            set
            {
                this.Aplicavel_ = value;
            }
        }
        /// <summary>
        /// Modificado, ImagemSwitch and both totals are in-memory only. Registro, by contrast, is
        /// stored in SQLite but kept out of JSON.
        /// </summary>
        [JsonIgnore, Ignore]
        public TipoModificado Modificado { get; set; }
        [JsonIgnore]
        public StatusRegistro Registro { get; set; }

        [JsonIgnore, Ignore]
        public string ImagemSwitch { get; set; }
        [JsonIgnore, Ignore]
        public double TotalAntes { get; set; }
        [JsonIgnore, Ignore]
        public double TotalDepois { get; set; }
    }
}
