/*
 * Bindable grid row that implements INotifyPropertyChanged, but only Locked and Hierarquia raise
 * change events; changes to any other property raise none. Computed getters turn stored state into
 * display values: a lock icon from Locked, a status icon from StatusRegistro, fallback colours,
 * and one search string built from five description fields. New rows start locked.
 */
using CalleRo.Domain.Enums;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace CalleRo.Domain.Entidades
{
    public class LinhaGrid : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Locked; it is set through the property so that listeners are notified.
        /// </summary>
        bool _locked;
        public bool Locked
        {
            get
            {
                return this._locked;
            }
            set
            {
                this._locked = value;
                // Also notifies LockUnlockImage, because that getter depends on Locked and would
                // otherwise look unchanged to bound views.
                this.RaisePropertyChanged("Locked");
                this.RaisePropertyChanged("LockUnlockImage");
            }
        }

        public string LockUnlockImage
        {
            get
            {
                if (this.Locked)
                    return "locked.png";
                else
                {
                    return "unlocked.png";
                }
            }
        }


        #region[Códigos Dados Online]

        public string MobileUnidade { get; set; }

        public string MobileMapeamento { get; set; }

        public string MobileAvaliacao { get; set; }

        #endregion

        #region [Códigos Dados Off-Line]

       public int MapeamentoId { get; set; }

        #endregion

        public bool Status { get; set; }

        public int OIDMapeamento { get; set; }

        public string DescricaoUnidade { get; set; }

        public string DescricaoAmbiente { get; set; }

        public string DescricaoEnergia { get; set; }

        public string DescricaoCondicaoPerigosa { get; set; }

        public string CircunstanciasCondicaoPerigosa { get; set; }
        
        public string DescricaoOrigemCondicaoPerigosa { get; set; }

        public IncidenciaEnum Incidencia { get; set; }

        public string DescricaoCondicaoOperacao { get; set; }

        public TemporalidadeEnum Temporalidade { get; set; }

        public TipoExposicao TipoExposicao { get; set; }

        public string DescricaoEventoIndesejado { get; set; }

        public string DescricaoLesoesDano { get; set; }

        public string DescricaoConscienciasPerigo { get; set; }

        public string DescricaoPessoasExposta { get; set; }

        public string Consequencia { get; set; }

        public string Abrangencia { get; set; }

        public string DescricaoEficaciasControle { get; set; }

        public string Probabilidade { get; set; }

        public string DescricaoSeveridade { get; set; }

        public string DescricaoClassesRisco { get; set; }

        public int OIDAvaliacao { get; set; }

        public string OIDUnidade { get; set; }

        /// <summary>
        /// Stored as an int and compared against StatusRegistro enum values in IconeStatus.
        /// </summary>
        public int StatusRegistro { get; set; }

        public string IconeStatus
        {
            get 
            {
                string retorno = "";

                // Each known status maps to an image file name; any other value, such as a number
                // outside the enum, returns an empty string.
                switch(this.StatusRegistro)
                {
                    case (int) CalleRo.Domain.Enums.StatusRegistro.NovoOuAtualizado:
                        retorno = "novoregistro.png";
                        break;
                    case (int) CalleRo.Domain.Enums.StatusRegistro.Enviado:
                        retorno = "send.png";
                        break;
                    case (int) CalleRo.Domain.Enums.StatusRegistro.Processado:
                        retorno = "processed.png";
                        break;
                    default:
                        return "";
                }
                return retorno;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime SYNC_DATE_Mapeamento { get; set; }

        public DateTime SYNC_DATE_Avaliacao { get; set; }

        public string TermosPesquisaveis
        {
            get
            {
                // Joins five trimmed fields with single spaces. Null or empty ones become "" but
                // keep their separators, so when only DescricaoAmbiente is set, to " Sala ", the
                // result is "Sala" followed by four spaces.
                return string.Format("{0} {1} {2} {3} {4}", 
                    string.IsNullOrEmpty(this.DescricaoAmbiente) ? "" : this.DescricaoAmbiente.Trim(),
                    string.IsNullOrEmpty(this.DescricaoCondicaoPerigosa) ? "" : this.DescricaoCondicaoPerigosa.Trim(),
                    string.IsNullOrEmpty(this.DescricaoEventoIndesejado) ? "" : this.DescricaoEventoIndesejado.Trim(),
                    string.IsNullOrEmpty(this.DescricaoLesoesDano) ? "" : this.DescricaoLesoesDano.Trim(),
                    string.IsNullOrEmpty(this.CircunstanciasCondicaoPerigosa) ? "" : this.CircunstanciasCondicaoPerigosa.Trim());
            }
        }

        /// <summary>
        /// Backing field; the getter substitutes a default, so reading never returns null or empty.
        /// </summary>
        private string _CorFundoClasseRisco;
        public string CorFundoClasseRisco
        {
            get 
            {
                // Null and empty both fall back to white.
                if (String.IsNullOrEmpty(this._CorFundoClasseRisco))
                {
                    return "#FFFFFF";
                }
                else
                    return this._CorFundoClasseRisco;
            }
            set
            {
                this._CorFundoClasseRisco = value;
            }
        }
        private string _CorTextoClasseRisco;
        public string CorTextoClasseRisco
        {
            get 
            {
                // Uses the same white fallback as the background colour when unset.
                if (String.IsNullOrEmpty(this._CorTextoClasseRisco))
                {
                    return "#FFFFFF";
                }
                return  this._CorTextoClasseRisco; 
            }

            set { this._CorTextoClasseRisco = value; }
        }
		#region [Construtor]
		public LinhaGrid()
		{
			// Runs through the setter, but no handler can be attached yet, so the events it raises
			// reach no one.
			this.Locked = true;
		}
        #endregion

        private string _hierarquia;
        public string Hierarquia
        {
            get
            {
                return this._hierarquia;
            }

            set
            {
                this._hierarquia = value;
                // Notifies listeners so that bound views refresh the hierarchy text.
                this.RaisePropertyChanged("Hierarquia");
            }
        }

        #region [Métodos]

        protected void RaisePropertyChanged(string propertyName)
        {
            // Skips the call when no handler is subscribed, so the null delegate is never invoked.
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Takes a lambda such as () =&gt; Hierarquia and raises the event with that property's
        /// name, so the name comes from the expression rather than a string literal.
        /// </summary>
        protected void RaisedPropertyChanged<TT>(Expression<Func<TT>> expression)
        {
            // A body that is not a member access throws InvalidCastException here; a field access
            // makes the as-cast yield null.
            PropertyInfo property = (((MemberExpression)((LambdaExpression)expression).Body)).Member as PropertyInfo;

            // A null property (field access) or no subscribers means nothing is raised.
            if (property != null && this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property.Name));
            }
        } 
        #endregion
    }
}
