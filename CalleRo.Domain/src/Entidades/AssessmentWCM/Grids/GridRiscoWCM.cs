/*
 * Holds one hazard row of a WCM risk grid, pairing a hazard with before and after ratings for
 * probability, severity and risk. Each rating keeps an OID, a description, a criterion, a
 * background and a text colour, a weight and a start/end range. Each BindingTexto property
 * chooses, on every read, between a rating's description and its number according to
 * UltilizarVariaveis, so changing that flag changes all of those texts at once. Setting Aplicavel
 * also sets ImagemSwitch, and NomeImagem is derived from URLImagem.
 */
using System.Linq;
using CalleRo.Domain.Enums;

namespace CalleRo.Domain.Entidades.AssessmentWCM.Grids
{
    public class GridRiscoWCM
    {
        #region Variaveis

        /// <summary>
        /// Stays null until DiretorioImagem is assigned; only the getter substitutes a default.
        /// </summary>
        string _DiretorioImagem;
        bool _Aplicavel;

        #endregion

        #region Propriedades

        public string MobileID { get; set; }
        public int OIDWCMAssessment { get; set; }
        public int OIDWCM { get; set; }

        public int OIDPerigo { get; set; }
        public string DescricaoPerigo { get; set; }

        public string URLImagem { get; set; }

        public string DiretorioImagem
        {
            get
            {                
                // Only an empty string falls back to "perigo.png"; a null value, including the
                // unassigned default, is returned as null.
                if (_DiretorioImagem == "")
                    return "perigo.png";
                
                return _DiretorioImagem;
            }
            set { _DiretorioImagem = value; }
        }

        public string NomeImagem
        {
            // Returns the part after the last '/', so "img/perigos/queda.png" gives "queda.png",
            // and a string with no '/' is returned whole; a trailing '/' yields an empty string,
            // and a null URLImagem throws.
            get { return URLImagem.Split('/').Last(); }
        }

        public int ProbabilidadeAntesOID { get; set; }
        public string ProbabilidadeAntesDescricao { get; set; }
        public string ProbabilidadeAntesCriterio { get; set; }
        public string ProbabilidadeAntesCorFundo { get; set; }
        public string ProbabilidadeAntesCorTexto { get; set; }
        public double ProbabilidadeAntesPeso { get; set; }
        public double ProbabilidadeAntesInicio { get; set; }
        public double ProbabilidadeAntesFim { get; set; }

        public string BindingTextoProbabilidadeAntes
        {
            get
            {
                // With UltilizarVariaveis false, the weight is formatted by double.ToString under
                // the current culture, so 2.5 may read "2,5" and 3.0 reads "3".
                if (UltilizarVariaveis)
                    return ProbabilidadeAntesDescricao;
                else
                    return ProbabilidadeAntesPeso.ToString();
            }
        }


        public int ProbabilidadeDepoisOID { get; set; }
        public string ProbabilidadeDepoisDescricao { get; set; }
        public string ProbabilidadeDepoisCriterio { get; set; }
        public string ProbabilidadeDepoisCorFundo { get; set; }
        public string ProbabilidadeDepoisCorTexto { get; set; }
        public double ProbabilidadeDepoisPeso { get; set; }
        public double ProbabilidadeDepoisInicio { get; set; }
        public double ProbabilidadeDepoisFim { get; set; }

        public string BindingTextoProbabilidadeDepois
        {
            get
            {
                if (UltilizarVariaveis)
                    return ProbabilidadeDepoisDescricao;
                else
                    return ProbabilidadeDepoisPeso.ToString();
            }
        }

        public int SeveridadeAntesOID { get; set; }
        public string SeveridadeAntesDescricao { get; set; }
        public string SeveridadeAntesCriterio { get; set; }
        public string SeveridadeAntesCorFundo { get; set; }
        public string SeveridadeAntesCorTexto { get; set; }
        public double SeveridadeAntesPeso { get; set; }
        public double SeveridadeAntesInicio { get; set; }
        public double SeveridadeAntesFim { get; set; }

        public string BindingTextoSeveridadeAntes
        {
            get
            {
                if (UltilizarVariaveis)
                    return SeveridadeAntesDescricao;
                else
                    return SeveridadeAntesPeso.ToString();
            }
        }

        public int SeveridadeDepoisOID { get; set; }
        public string SeveridadeDepoisDescricao { get; set; }
        public string SeveridadeDepoisCriterio { get; set; }
        public string SeveridadeDepoisCorFundo { get; set; }
        public string SeveridadeDepoisCorTexto { get; set; }
        public double SeveridadeDepoisPeso { get; set; }
        public double SeveridadeDepoisInicio { get; set; }
        public double SeveridadeDepoisFim { get; set; }

        public string BindingTextoSeveridadeDepois
        {
            get
            {
                if (UltilizarVariaveis)
                    return SeveridadeDepoisDescricao;
                else
                    return SeveridadeDepoisPeso.ToString();
            }
        }

        public int RiscoDepoisOID { get; set; }
        public string RiscoDepoisDescricao { get; set; }
        public string RiscoDepoisCriterio { get; set; }
        public string RiscoDepoisCorFundo { get; set; }
        public string RiscoDepoisCorTexto { get; set; }
        public double RiscoDepoisPeso { get; set; }
        public double RiscoDepoisInicio { get; set; }
        public double RiscoDepoisFim { get; set; }

        public string BindingTextoRiscoDepois
        {
            get
            {
                // In numeric mode this risk text shows TotalDepois rather than RiscoDepoisPeso.
                if (UltilizarVariaveis)
                    return RiscoDepoisDescricao;
                else
                    return TotalDepois.ToString();
            }
        }

        public int RiscoAntesOID { get; set; }
        public string RiscoAntesDescricao { get; set; }
        public string RiscoAntesCriterio { get; set; }
        public string RiscoAntesCorFundo { get; set; }
        public string RiscoAntesCorTexto { get; set; }
        public double RiscoAntesPeso { get; set; }
        public double RiscoAntesInicio { get; set; }
        public double RiscoAntesFim { get; set; }

        public string BindingTextoRiscoAntes
        {
            get
            {
                // Numeric mode reads TotalAntes, so RiscoAntesPeso is never shown by this text.
                if (UltilizarVariaveis)
                    return RiscoAntesDescricao;
                else
                    return TotalAntes.ToString();
            }
        }

        public string Tarefa { get; set; }
        public bool Aplicavel
        {
            get
            {
                return _Aplicavel;
            }
            set
            {
                _Aplicavel = value;
                // ImagemSwitch stays null until Aplicavel is first assigned; a later direct write
                // to ImagemSwitch is not checked against _Aplicavel, so the two can differ.
                ImagemSwitch = value ? "switchon.png" : "switchoff.png";
            }
        }

        public TipoModificado Modificado { get; set; }
        public StatusRegistro Registro { get; set; }

        public string ImagemSwitch { get; set; }
        /// <summary>
        /// Nothing in this class computes the totals; they have to be set before the risk binding
        /// texts are read, otherwise those texts show "0".
        /// </summary>
        public double TotalAntes { get; set; }
        public double TotalDepois { get; set; }
        /// <summary>
        /// Defaults to false, so every BindingTexto property shows numbers until this is set to
        /// true.
        /// </summary>
        public bool UltilizarVariaveis { get; set; }

        #endregion
    }
}
