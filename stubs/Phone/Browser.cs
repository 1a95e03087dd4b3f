// Stands in for the phone's web browser: it opens a page (an http(s) VIEW intent, or MSAL's sign-in page
// through the ICustomWebUi below), shows its text, its form's inputs and buttons as a screen, and sends the form
// when a button is tapped. A redirect to the address the sign-in asked for (the app's msal... scheme) goes back
// to the app, as the browser hands a custom-scheme redirect to the app that owns it; back cancels it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;

[assembly: Xamarin.Forms.Dependency(typeof(TorreVia.Phone.BrowserWebUi))]

namespace TorreVia.Phone
{
    /// <summary>MSAL's web UI on this phone: the sign-in page opens in the phone's browser.</summary>
    public class BrowserWebUi : ICustomWebUi
    {
        public Task<Uri> AcquireAuthorizationCodeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken)
        {
            var done = new TaskCompletionSource<Uri>(TaskCreationOptions.RunContinuationsAsynchronously);
            cancellationToken.Register(() => done.TrySetCanceled());
            var browser = new Browser(authorizationUri, redirectUri, done);
            PhoneOs.OpenFront(browser);
            return done.Task;
        }
    }

    sealed class Browser
    {
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = true });
        readonly Uri redirect;
        readonly TaskCompletionSource<Uri> done;
        readonly object gate = new object();
        public Uri Address { get; private set; }
        public string Title { get; private set; } = "";
        public string Error { get; private set; }
        public List<string> Texts { get; } = new List<string>();
        public List<Field> Inputs { get; } = new List<Field>();
        public List<Field> Buttons { get; } = new List<Field>();
        string method = "get", action = "";

        public sealed class Field { public string Name, Label, Value, Type; }

        public Browser(Uri address, Uri redirect, TaskCompletionSource<Uri> done)
        {
            this.redirect = redirect;
            this.done = done;
            Task.Run(() => Load(HttpMethod.Get, address, null));
        }

        /// <summary>Back: the user leaves the page; a sign-in waiting on it is cancelled.</summary>
        public void Cancel() => done?.TrySetException(new MsalClientException(MsalError.AuthenticationCanceledError, "The user closed the browser."));

        public string Type(string name, string text)
        {
            lock (gate)
            {
                var input = Inputs.FirstOrDefault(i => i.Type != "hidden" && string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
                if (input == null) return $"(no field '{name}' on the page)";
                input.Value = text;
                return null;
            }
        }

        public string Tap(string name)
        {
            Field button;
            lock (gate) button = Buttons.FirstOrDefault(b => string.Equals(b.Label, name, StringComparison.OrdinalIgnoreCase) || string.Equals(Key(b), name, StringComparison.OrdinalIgnoreCase));
            if (button == null) return $"(nothing called '{name}' on the page)";
            // Every named input on the page is sent, whatever form it sits in, while a browser
            // sends only the controls of the tapped button's own form.
            var values = Inputs.Where(i => i.Name != null).Select(i => (i.Name, i.Value ?? "")).ToList();
            if (!string.IsNullOrEmpty(button.Name)) values.Add((button.Name, button.Value ?? ""));
            var query = string.Join("&", values.Select(v => Uri.EscapeDataString(v.Item1) + "=" + Uri.EscapeDataString(v.Item2)));
            var target = new Uri(Address, action == "" ? Address.AbsolutePath : action);
            if (method == "post") Load(HttpMethod.Post, target, new StringContent(query, Encoding.UTF8, "application/x-www-form-urlencoded"));
            else Load(HttpMethod.Get, new UriBuilder(target) { Query = query }.Uri, null);
            return null;
        }

        public string Key(Field button) => "button" + (Buttons.IndexOf(button) + 1);

        void Load(HttpMethod verb, Uri address, HttpContent body)
        {
            try
            {
                // Up to ten hops are followed, and every 3xx with a Location becomes a GET with no
                // body, even 307 and 308, where a browser keeps the method and body.
                for (int hops = 0; hops < 10; hops++)
                {
                    if (redirect != null && address.ToString().StartsWith(redirect.ToString(), StringComparison.OrdinalIgnoreCase) || address.Scheme != "http" && address.Scheme != "https")
                    {
                        // A redirect the browser cannot show goes to the app that owns its scheme: the app comes back.
                        PhoneOs.CloseFront(() => done?.TrySetResult(address));
                        return;
                    }
                    using var response = http.Send(new HttpRequestMessage(verb, address) { Content = body });
                    if ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400 && response.Headers.Location != null)
                    {
                        address = new Uri(address, response.Headers.Location);
                        verb = HttpMethod.Get;
                        body = null;
                        continue;
                    }
                    Show(address, response.StatusCode, response.Content.ReadAsStringAsync().Result);
                    return;
                }
            }
            catch (Exception ex)
            {
                lock (gate) { Address = address; Error = ex.GetBaseException().Message; }
            }
        }

        /// <summary>
        /// Only double-quoted attribute values are read: a single-quoted or unquoted value, which
        /// HTML allows, gives null here.
        /// </summary>
        static string Attr(string tag, string name) =>
            Regex.Match(tag, "\\b" + name + "\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase) is { Success: true } m ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;

        static string Plain(string html) => WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", " ")).Trim();

        void Show(Uri address, HttpStatusCode status, string html)
        {
            lock (gate)
            {
                Address = address;
                Error = status == HttpStatusCode.OK ? null : $"{(int)status} {status}";
                Title = Plain(Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value);
                Texts.Clear(); Inputs.Clear(); Buttons.Clear();
                // Method and action come only from the first form tag on the page, so a button in
                // a later form still sends to the first form's target, unlike a browser.
                var form = Regex.Match(html, "<form\\b[^>]*>", RegexOptions.IgnoreCase).Value;
                method = (Attr(form, "method") ?? "get").ToLowerInvariant();
                action = Attr(form, "action") ?? "";
                // Script blocks are removed and never run, unlike in a browser, so a page that
                // builds or submits its form from script shows nothing of it here.
                var body = Regex.Replace(html, "<(head|script|style)\\b.*?</\\1>|<!.*?>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                string label = null;
                Field button = null;
                foreach (Match m in Regex.Matches(body, "<[^>]*>|[^<]+"))
                {
                    var token = m.Value;
                    if (!token.StartsWith("<"))
                    {
                        var text = WebUtility.HtmlDecode(token).Trim();
                        if (text.Length == 0) continue;
                        if (button != null) button.Label += text;
                        else if (label != null) label += text;
                        else Texts.Add(text);
                        continue;
                    }
                    bool close = token.StartsWith("</");
                    switch (Regex.Match(token, "^</?\\s*(\\w+)").Groups[1].Value.ToLowerInvariant())
                    {
                        case "label": label = close ? null : ""; break;
                        case "button" when !close: button = new Field { Name = Attr(token, "name"), Value = Attr(token, "value"), Label = "" }; break;
                        case "button": if (button != null) Buttons.Add(button); button = null; break;
                        case "input":
                            var type = (Attr(token, "type") ?? "text").ToLowerInvariant();
                            if (type == "submit") Buttons.Add(new Field { Name = Attr(token, "name"), Value = Attr(token, "value"), Label = Attr(token, "value") ?? "Submit" });
                            else Inputs.Add(new Field { Name = Attr(token, "name"), Value = Attr(token, "value") ?? "", Type = type, Label = label?.Trim() ?? "" });
                            label = null;
                            break;
                    }
                }
            }
        }

        public IEnumerable<string> Lines()
        {
            lock (gate)
            {
                var lines = new List<string> { $"== browser: {Title}", $"   {Address?.GetLeftPart(UriPartial.Path)}" };
                if (Address == null) return new[] { "== browser (loading)" };
                if (Error != null) lines.Add("   (error: " + Error + ")");
                lines.AddRange(Texts.Select(t => "   text " + t));
                lines.AddRange(Inputs.Where(i => i.Type != "hidden").Select(i => $"   {i.Name,-14} entry \"{i.Value}\" ({i.Label})"));
                lines.AddRange(Buttons.Select(b => $"   {Key(b),-14} button [{b.Label}]"));
                return lines;
            }
        }
    }
}
