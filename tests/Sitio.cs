using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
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

        public Sitio()
        {
            client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
            { BaseAddress = new System.Uri("http://127.0.0.1:8080") };
        }

        public static Sitio Como(string usuario)
        {
            var sitio = new Sitio();
            sitio.Login(usuario, Passwords[usuario]);
            return sitio;
        }

        public HttpResponseMessage Login(string usuario, string password) =>
            Send(HttpMethod.Post, "/Account/Login", new() { ["usuario"] = usuario, ["password"] = password });

        public HttpResponseMessage Send(HttpMethod method, string path, Dictionary<string, string> form = null, string json = null) =>
            client.Send(new HttpRequestMessage(method, path)
            {
                Content = json != null ? new StringContent(json, System.Text.Encoding.UTF8, "application/json") : form == null ? null : new FormUrlEncodedContent(form)
            });

        public string PostJson(string path, object datos) =>
            Send(HttpMethod.Post, path, null, System.Text.Json.JsonSerializer.Serialize(datos)).Content.ReadAsStringAsync().Result;

        /// <summary>Where a GET of path redirects to, without the query string; null when it doesn't.</summary>
        public string Redireccion(string path) => Send(HttpMethod.Get, path).Headers.Location?.OriginalString.Split('?')[0];

        public string Get(string path) => Send(HttpMethod.Get, path).Content.ReadAsStringAsync().Result;

        public string Post(string path, Dictionary<string, string> form = null) => Send(HttpMethod.Post, path, form ?? new()).Content.ReadAsStringAsync().Result;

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
