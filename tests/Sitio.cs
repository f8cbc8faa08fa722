using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalculadoraTallas.Tests
{
    /// <summary>
    /// A browser session against the site started by run.sh, and reads of its database.
    /// </summary>
    public class Sitio
    {
        public const string Admin = "A000001", Consulta = "B000002";
        private static readonly Dictionary<string, string> Passwords = new() { [Admin] = "admin123", [Consulta] = "consulta123", ["C000003"] = "nogrupo123" };
        private readonly HttpClient client;
        private string token;

        public Sitio()
        {
            client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
            { BaseAddress = new System.Uri("http://127.0.0.1:8080") };
        }

        public static Sitio Como(string usuario)
        {
            var sitio = new Sitio();
            sitio.Login(usuario, Passwords[usuario]);
            sitio.token = Regex.Match(sitio.Get("/Home/Index"), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
            return sitio;
        }

        public HttpResponseMessage Login(string usuario, string password) =>
            Send(HttpMethod.Post, "/Account/Login", new() { ["usuario"] = usuario, ["password"] = password });

        public HttpResponseMessage Send(HttpMethod method, string path, Dictionary<string, string> form = null) =>
            client.Send(new HttpRequestMessage(method, path) { Content = form == null ? null : new FormUrlEncodedContent(form) });

        /// <summary>Posts datos as the layout's post() does: a form with lists as name[i].field, and the page's token.</summary>
        public string PostDatos(string path, object datos)
        {
            var form = new Dictionary<string, string>();
            void Agregar(string nombre, JsonElement valor)
            {
                if (valor.ValueKind == JsonValueKind.Object)
                    foreach (var campo in valor.EnumerateObject()) Agregar(nombre == "" ? campo.Name : nombre + "." + campo.Name, campo.Value);
                else if (valor.ValueKind == JsonValueKind.Array)
                {
                    int i = 0;
                    foreach (var elemento in valor.EnumerateArray()) Agregar($"{nombre}[{i++}]", elemento);
                }
                else form[nombre] = valor.ToString();
            }
            Agregar("", JsonSerializer.SerializeToElement(datos));
            return Post(path, form);
        }

        /// <summary>Where a GET of path redirects to, without the query string; null when it doesn't.</summary>
        public string Redireccion(string path) => Send(HttpMethod.Get, path).Headers.Location?.OriginalString.Split('?')[0];

        public string Get(string path) => Send(HttpMethod.Get, path).Content.ReadAsStringAsync().Result;

        /// <summary>Posts form with the anti-forgery token of the signed-in session.</summary>
        public string Post(string path, Dictionary<string, string> form = null) =>
            Send(HttpMethod.Post, path, new(form ?? new()) { ["__RequestVerificationToken"] = token ?? "" }).Content.ReadAsStringAsync().Result;

        /// <summary>Runs SQL in the program's database and answers the first column of the rows, one a line.</summary>
        public static string Sql(string sql)
        {
            var psi = new ProcessStartInfo("psql", new[] { "-h", "127.0.0.1", "-U", "calculadora", "-d", "calculadora", "-tAq", "-c", "SET search_path = dbo; " + sql })
            { RedirectStandardOutput = true };
            psi.Environment["PGPASSWORD"] = "calculadora";
            using var p = Process.Start(psi);
            string output = p.StandardOutput.ReadToEnd().Trim();
            p.WaitForExit();
            return output;
        }
    }
}
