/*
 * Login view model that, on construction, reads a saved user as JSON from native storage and
 * restores the session when password, server URL and user name are all set. Restoring copies the
 * user into App's static state and sets the language. An expirable user whose login has expired is
 * logged out instead, and the Variaveis and ConfiguracaoControle tables are wiped. The main page
 * is pushed only when the stored "Login" value is false. The class also builds a Usuario from a
 * login DTO and reads the GPS position, showing alerts on failure.
 */
using System;
using System.Threading.Tasks;
using CalleRo.Domain;
using CalleRo.Domain.Entidades;
using CalleRo.PCL;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Dependency;
using CalleRo.PCL.Exceptions;
using CalleRo.PCL.Langs;
using CalleRo.PCL.ViewModel;
using CalleRo.PCL.ViewModels;
using Xamarin.Forms;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Newtonsoft.Json;

namespace CalleRo.PCL.ViewModel
{
    public class LoginViewModel : ViewModelBase<Usuario>
    {
        /// <summary>
        /// retorna a instancia do objeto Disco  -- nativo 
        /// </summary>
        private IDisco preferenceManager;
        public Position posicaoGPS;

        public LoginViewModel(IMessage messageService)
        {
            // Message must be set before VerificaSeEstaLogado runs, since its catch block shows
            // alerts through it.
            Message = messageService;
            preferenceManager = DependencyService.Get<IDisco>();
            var UsuarioLogado = preferenceManager.RetornaDisco("usuarioLogado");

            // The stored value comes back as an object, so it is turned into a string before JSON
            // parsing; nothing saved yields null, which counts as not logged in.
            var Dado = UsuarioLogado != null ? JsonConvert.DeserializeObject<Usuario>(UsuarioLogado.ToString()) : null;                       
            VerificaSeEstaLogado(Dado);            
        }

        public void VerificaSeEstaLogado(Usuario usuarioLogado)
        {
            try
            {
                // If any of the three fields is empty, nothing happens and the login page stays.
                if (usuarioLogado != null && !string.IsNullOrEmpty(usuarioLogado.Password) && !string.IsNullOrEmpty(usuarioLogado.UrlServidor) && !string.IsNullOrEmpty(usuarioLogado.UserName))
                {
                    // Session values are published to App before the expiry check runs.
                    App.UsuarioLogado = usuarioLogado;
                    App.URLServidor = usuarioLogado.UrlServidor;
                    App.TokenAutenticacao = usuarioLogado.TokenAutenticacao;
                    LanguageHelper.SetLanguage(usuarioLogado.Idioma);

                    var LogarAutomaticamente = DependencyService.Get<IDisco>().RetornaDisco("Login");

                    // The expiry check applies only to users flagged as expirable; others go
                    // straight to the auto-navigation check.
                    if (UsuarioAuxiliar.CheckarUsuarioExpiravel(usuarioLogado))
                    {
                        if (UsuarioAuxiliar.CheckarUsuarioExpirado(usuarioLogado))
                        {
                            App.LoginExpirado = true; //retornar pra pagina de login
                            var ISalvaUsuario = DependencyService.Get<ISalvaUsuario>();
                            // The hierarchy is cleared and logout runs before the local tables are
                            // deleted; the return skips navigation, so the login page remains.
                            Unidade.Hierarquia = null;
                            ISalvaUsuario.Logout();
                            
                            //limpando base de forma definitiva por causa do logout
                            VariaveisRepository.DeleteAll();
                            ConfiguracaoControleRepository.DeleteAll();
                            return;
                        }
                    }
                    
                    // A missing value (null) or true keeps the user here; a stored non-bool value
                    // fails the cast and falls into the catch below.
                    if (LogarAutomaticamente != null && !(bool)LogarAutomaticamente)
                    {
                        // Queued on the main thread and not awaited, so this method returns before
                        // navigation completes.
                        Device.BeginInvokeOnMainThread(() =>    
                                                        {                                          
                                                            Navigation.PushModalAsync(new NavigationMasterDetail.MainPage());       
                                                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Resets the busy and lock flags, then shows the exception text after a fixed
                // Portuguese prefix.
                Device.BeginInvokeOnMainThread(() =>
                {
                     {
                        isBusy = false;
                        LockControls = true;
                     }

                 Message.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + ex.Message,LangHelperPCL.GetText("BotaoAlerta"));
                });
            }
        }

        //metodo pra retornar me um usuario a partir do dto
        public Usuario GetUsuarioByLogin(Login login,string token, string urlLogin)
        {
            // DateTime.Parse throws FormatException for an unparseable Expiracao; Latitude and
            // Longitude are fixed strings, not taken from the DTO.
            return new Usuario
            {
                Expiracao = DateTime.Parse(login.Expiracao),
                Idioma = login.Idioma,
                Password = login.Password,
                UrlServidor = login.UrlServidor,
                UserName = login.UserName,
                TokenQRCode = token,
                UrlLogin = urlLogin,
                Latitude = "-23",
                Longitude = "-47"
            };
        }
        #region Métodos Privados

        /// <summary>
        /// Builds a Cancelar button; its click resets busy state and pops the current modal page on
        /// the UI thread, swallowing any exception from the pop.
        /// </summary>
        private Button getCancelButton()
        {
            Button cancel = new Button
            {
                Text = "Cancelar"
            };

            cancel.Clicked += (sender, e) =>
            {           
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        isBusy = false;
                        LockControls = true;

                        await Navigation.PopModalAsync();
                    }
                    catch (Exception) {
                    }
                });
            };
            return cancel;
        }

        #endregion
        

        //metodo pra pegar a posição atual
        public async Task<Position> GetCurrentLocation()
        {
            // Stays null unless GetPositionAsync returns a position, so every failure path ends in
            // a null result.
            Position position = null;
            try
            {
                // Only this unavailable case and the catch show an alert; the later enabled check
                // returns null silently.
                if (!IsLocationAvailable())
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Message.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Não conseguimos obter sua localização. Verifique seu GPS e tente novamente.", LangHelperPCL.GetText("BotaoAlerta"));
                    });
                    return null;
                }
                var locator = CrossGeolocator.Current;
                // Accuracy is in metres for the Geolocator plugin.
                locator.DesiredAccuracy = 100;

                if (!locator.IsGeolocationAvailable || !locator.IsGeolocationEnabled)
                {
                    //Not available or enabled
                    return null;
                }

                // Waits up to 20 seconds with no cancellation token; true asks for heading. A
                // timeout throws into the catch below.
                position = await locator.GetPositionAsync(TimeSpan.FromSeconds(20), null, true);

                if (position != null)
                {
                    //return data to caller
                    return position;
                }
            }
            catch (Exception e)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Message.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro : " + e.Message, "Tentar novamente");
                });
            }

            // Reached with null after an exception or when the plugin returned no position.
            return position;
        }
        public bool IsLocationAvailable()
        {
            // Reports whether geolocation is supported, not whether the user has switched it on.
            return CrossGeolocator.Current.IsGeolocationAvailable;
        }

    }
}
