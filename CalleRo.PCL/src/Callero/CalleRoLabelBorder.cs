/*
 * A Label subclass that stores a bindable corner radius, background color and Tag, plus plain
 * state properties. Setting LabelVariavelWcm to true can shrink the font on Android.
 */
using CalleRo.Domain.Enums;
using CalleRo.PCL;
using Xamarin.Forms;

namespace CalleRo
{
    public class CalleRoLabelBorder : Label
    {
        /// <summary>
        /// Backing field for LabelVariavelWcm, which needs one because its setter also adjusts the
        /// font.
        /// </summary>
        private bool LabelVariavelWcm_;

        // CORNER RADIUS
        public static readonly BindableProperty CurvedCornerRadiusProperty = BindableProperty.Create(
            propertyName: "CurvedCornerRadius",
            returnType: typeof(double),
            declaringType: typeof(CalleRoLabelBorder),
            defaultValue: 12.0);

        /// <summary>
        /// Defaults to 12.0 when never set. This class only stores the value and never draws with
        /// it.
        /// </summary>
        public double CurvedCornerRadius
        {
            get { return (double)GetValue(CurvedCornerRadiusProperty); }
            set { SetValue(CurvedCornerRadiusProperty, value); }
        }

        // BACKGROUD
        public static readonly BindableProperty CurvedBackgroundColorProperty = BindableProperty.Create(
            propertyName: "CurvedBackgroundColor",
            returnType: typeof(Color),
            declaringType: typeof(CalleRoLabelBorder),
            defaultValue: Color.Default);

        public Color CurvedBackgroundColor
        {
            get { return (Color)GetValue(CurvedBackgroundColorProperty); }
            set { SetValue(CurvedBackgroundColorProperty, value); }
        }

        // TAG
        public static readonly BindableProperty TagProperty = BindableProperty.Create(nameof(Tag), typeof(object), typeof(object));

        public object Tag
        {
            get { return (object)GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        public new bool Avaliado { get; set; }
        public TipoControleAntesDepois Tipo { get; set; }
        public TipoModificado TipoModificado { get; set; }

        public bool LabelVariavelWcm
        {
            get { return LabelVariavelWcm_; }
            // FontSize becomes 11 only when the value is true, the platform is Android and the
            // logged-in user has AssessmentWCMOpcoes set. App.UsuarioLogado is read only after the
            // first two checks pass. Setting false later does not restore the earlier size.
            set
            {
                LabelVariavelWcm_ = value;
                if (value && Device.RuntimePlatform == Device.Android && App.UsuarioLogado.AssessmentWCMOpcoes)
                {
                    this.FontSize = 11;
                }
            }
        }

        public Unidade EstuturaEmpresa { get; set; }
    }
}
