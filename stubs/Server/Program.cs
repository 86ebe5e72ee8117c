// Stand-in for the app's backend web API: serves, on 127.0.0.1, the paths the app's web clients
// call under /SELSAVIO/ws/api/ (and /azure.json and the files it hands out), on data held in memory.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--Seed file] [--Manutencao true]
using System.Net.Http.Headers;
using System.Text;
using CalleRo.Domain.Entidades.Auth;
using CalleRo.Domain.Entidades.BowtieEntidades;
using CalleRo.Domain.Entidades.LOTOS;
using CalleRo.Domain.Entidades.Sincronismo;
using CalleRo.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using CalleRo.Domain.Entidades;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = 512L * 1024 * 1024);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
Banco banco = null;
const string api = "/SELSAVIO/ws/api/";

// The app writes "…/api/" + "/ConsultaSELSAVIO/…": repeated slashes are read as one.
app.Use((ctx, next) =>
{
    if (ctx.Request.Path.Value?.Contains("//") == true)
        ctx.Request.Path = new PathString(Regex.Replace(ctx.Request.Path.Value, "/{2,}", "/"));
    return next();
});
app.UseRouting();

async Task<T> Ler<T>(HttpRequest r)
{
    using var leitor = new StreamReader(r.Body, Encoding.UTF8);
    return JsonConvert.DeserializeObject<T>(await leitor.ReadToEndAsync(), Banco.Json);
}

IResult Json(object o) => Results.Text(JsonConvert.SerializeObject(o, Banco.Json), "application/json", Encoding.UTF8);

AuthenticationHeaderValue Cabecalho(HttpRequest r) =>
    AuthenticationHeaderValue.TryParse(r.Headers.Authorization.ToString(), out var h) ? h : null;

UsuarioServidor UsuarioApp(HttpRequest r)
{
    var h = Cabecalho(r);
    return h != null && h.Scheme.Equals("APP", StringComparison.OrdinalIgnoreCase) ? banco.Autenticar(h.Parameter) : null;
}

string UsuarioBowtie(HttpRequest r)
{
    var h = Cabecalho(r);
    return h != null && h.Scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase) ? banco.UsuarioBowtie(h.Parameter) : null;
}

// A call of the app with the APP token: 401 without a valid one, else the body read as T and handled under the data lock.
Delegate ComToken<T>(Func<UsuarioServidor, T, object> tratar) => async Task<IResult> (HttpRequest r) =>
{
    var u = UsuarioApp(r);
    if (u == null) return Results.Unauthorized();
    T corpo;
    try { corpo = await Ler<T>(r); }
    catch (JsonException) { return Results.BadRequest(); }
    lock (banco.Trava) return Json(tratar(u, corpo));
};

app.MapPost(api + "Login", async Task<IResult> (HttpRequest r) =>
{
    var h = Cabecalho(r);
    string credenciais = null;
    if (h != null && h.Scheme.Equals("Basic", StringComparison.OrdinalIgnoreCase))
        try { credenciais = Encoding.UTF8.GetString(Convert.FromBase64String(h.Parameter ?? "")); } catch (FormatException) { }
    var corpo = await Ler<JObject>(r) ?? new JObject();
    lock (banco.Trava)
        return Json(banco.Login(credenciais, (string)corpo["Latitude"], (string)corpo["Longitude"]));
});

app.MapPost(api + "Login/Azure", async Task<IResult> (HttpRequest r) =>
{
    var p = await Ler<LoginAzureParameter>(r);
    lock (banco.Trava) return Json(banco.LoginAzure(p));
});

IResult ClientesAzure() { lock (banco.Trava) return Json(banco.S.Azure); }
app.MapGet("/azure.json", ClientesAzure);
app.MapGet(api, ClientesAzure);

app.MapPost(api + "Mobile/Sincronizar", ComToken<SyncUpload>((u, p) => banco.SincronizarTudo(u, p ?? new SyncUpload())));
app.MapPost(api + "AvaliacaoRisco/Sincronizar", ComToken<SyncAvaliacaoRisco>((u, p) => banco.SincronizarAvaliacao(u, p ?? new SyncAvaliacaoRisco())));
app.MapPost(api + "Tarefa/Sincronizar", ComToken<SELSAVIOTarefa>((u, p) => banco.SincronizarTarefa(u, p ?? new SELSAVIOTarefa())));
app.MapPost(api + "LOTO/SincronizarMapa", ComToken<MapaLOTO>((u, p) => banco.SincronizarMapa(u, p ?? new MapaLOTO())));
app.MapPost(api + "Unidade/Sequenciar", ComToken<List<UnidadeSequencia>>((u, p) => banco.Sequenciar(p)));
app.MapPost(api + "Bug", ComToken<JObject>((u, p) => banco.RegistrarChamado((string)p?["Username"] ?? u.UserName, (string)p?["Texto"])));

app.MapGet(api + "ConsultaSELSAVIO/EvolucaoRisco/{unidade:int}/{ano:int}/{anos:int}", IResult (HttpRequest r, int unidade, int ano, int anos) =>
{
    if (UsuarioApp(r) == null) return Results.Unauthorized();
    lock (banco.Trava) return Json(banco.EvolucaoRisco(unidade, ano, anos));
});

app.MapPost(api + "Bowtie/Login", async Task<IResult> (HttpRequest r) =>
{
    var p = await Ler<JObject>(r) ?? new JObject();
    lock (banco.Trava) return Json(banco.LoginBowtie((string)p["username"], (string)p["password"]));
});
app.MapPost(api + "Bowtie/Tarefas", async Task<IResult> (HttpRequest r) =>
{
    var u = UsuarioBowtie(r);
    if (u == null) return Results.Unauthorized();
    var filtro = await Ler<BowtieGet>(r);
    if (filtro == null) return Results.BadRequest();
    lock (banco.Trava) return Json(banco.ChecksBowtie(u, filtro));
});
app.MapGet(api + "Bowtie/Tarefas/Responsaveis", IResult (HttpRequest r) =>
{
    if (UsuarioBowtie(r) == null) return Results.Unauthorized();
    lock (banco.Trava) return Json(banco.ResponsaveisBowtie());
});
app.MapGet(api + "Bowtie/Tarefas/{id:int}", IResult (HttpRequest r, int id) =>
{
    var u = UsuarioBowtie(r);
    if (u == null) return Results.Unauthorized();
    lock (banco.Trava) return banco.CheckBowtie(u, id) is Bowtie b ? Json(b) : Results.NotFound();
});
app.MapPost(api + "Bowtie/Tarefas/Avaliar", async Task<IResult> (HttpRequest r) =>
{
    var u = UsuarioBowtie(r);
    if (u == null) return Results.Unauthorized();
    var p = await Ler<BowtiePost>(r);
    if (p == null) return Results.BadRequest();
    lock (banco.Trava) return banco.AvaliarBowtie(u, p) is Bowtie b ? Json(b) : Results.NotFound();
});

app.MapGet("/files/{nome}", IResult (string nome) =>
{
    lock (banco.Trava)
        return banco.Arquivos.TryGetValue(nome, out var dados)
            ? Results.File(dados, nome.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "image/jpeg")
            : Results.NotFound();
});

app.Start();
// The addresses are read after the start, so "--urls http://127.0.0.1:0" gets its real port.
var endereco = app.Urls.First();
var semente = builder.Configuration["Seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
var carregado = Banco.Carregar(semente, endereco);
carregado.Manutencao = string.Equals(builder.Configuration["Manutencao"], "true", StringComparison.OrdinalIgnoreCase);
carregado.MensagemManutencao = builder.Configuration["MensagemManutencao"] ?? "Servidor em manutenção. Tente novamente mais tarde.";
banco = carregado;
Console.WriteLine($"CalleRo server stand-in ready on {endereco}{api}");
app.WaitForShutdown();
