using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace LantaRex.Tests
{
    /// <summary>
    /// Fetches pages and posts their form back as a browser does: the form's fields with their
    /// current values, changed by the test.
    /// </summary>
    public class Browser
    {
        public static readonly Uri Site = new Uri(Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080/");

        public readonly CookieContainer Cookies = new CookieContainer();
        private readonly HttpClient mClient;
        public Uri Url { get; private set; }
        public string Html { get; private set; }
        public HttpStatusCode Status { get; private set; }

        public Browser()
        {
            mClient = new HttpClient(new HttpClientHandler { CookieContainer = Cookies }) { Timeout = TimeSpan.FromSeconds(120) };
        }

        public Browser Get(string aPath)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, new Uri(Url ?? Site, aPath)));
        }

        /// <summary>
        /// Posts the form with the fields whose names end with the given keys set to the given values;
        /// a value of null leaves that field out, and a list's option may be given by its text.
        /// </summary>
        public Browser Post(params (string Name, string Value)[] aChanges)
        {
            List<KeyValuePair<string, string>> fields = Fields();
            foreach ((string name, string value) in aChanges)
            {
                string full = Names().FirstOrDefault(n => n.EndsWith("$" + name) || n == name) ?? name;
                fields.RemoveAll(f => f.Key == full);
                int option = Array.IndexOf(Options(name), value);
                if (value != null) fields.Add(new KeyValuePair<string, string>(full, option < 0 ? value : OptionValues(name)[option]));
            }
            string action = WebUtility.HtmlDecode(Regex.Match(Html, "<form[^>]* action=\"([^\"]*)\"").Groups[1].Value);
            return Send(new HttpRequestMessage(HttpMethod.Post, new Uri(Url, action)) { Content = new FormUrlEncodedContent(fields) });
        }

        /// <summary>
        /// Clicks the button whose id ends with aButton.
        /// </summary>
        public Browser Click(string aButton, params (string Name, string Value)[] aChanges)
        {
            return Post(aChanges.Append((aButton, "x")).ToArray());
        }

        /// <summary>
        /// The text of the options of the select whose name ends with aName.
        /// </summary>
        public string[] Options(string aName)
        {
            return OptionMatches(aName).Select(m => WebUtility.HtmlDecode(m.Groups[2].Value)).ToArray();
        }

        /// <summary>
        /// The values of those options, which a post sends in place of their text.
        /// </summary>
        public string[] OptionValues(string aName)
        {
            return OptionMatches(aName).Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
        }

        private IEnumerable<Match> OptionMatches(string aName)
        {
            Match select = Regex.Match(Html, "<select name=\"[^\"]*\\$" + aName + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
            return Regex.Matches(select.Groups[1].Value, "<option[^>]* value=\"([^\"]*)\"[^>]*>([^<]*)</option>");
        }

        public string Value(string aId)
        {
            Match input = Regex.Match(Html, "<input[^>]* id=\"[^\"]*_" + aId + "\"[^>]*>");
            return WebUtility.HtmlDecode(Regex.Match(input.Value, " value=\"([^\"]*)\"").Groups[1].Value);
        }

        private IEnumerable<string> Names()
        {
            return Regex.Matches(Html, " name=\"([^\"]*)\"").Select(m => WebUtility.HtmlDecode(m.Groups[1].Value));
        }

        private List<KeyValuePair<string, string>> Fields()
        {
            List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
            foreach (Match input in Regex.Matches(Html, "<input[^>]*>"))
            {
                string type = Attr(input.Value, "type");
                if (type == "submit" || ((type == "radio" || type == "checkbox") && !input.Value.Contains("checked=\"checked\""))) continue;
                fields.Add(new KeyValuePair<string, string>(Attr(input.Value, "name"), Attr(input.Value, "value")));
            }
            foreach (Match select in Regex.Matches(Html, "<select name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
                foreach (Match option in Regex.Matches(select.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\""))
                    fields.Add(new KeyValuePair<string, string>(WebUtility.HtmlDecode(select.Groups[1].Value), WebUtility.HtmlDecode(option.Groups[1].Value)));
            return fields;
        }

        private static string Attr(string aTag, string aName)
        {
            return WebUtility.HtmlDecode(Regex.Match(aTag, " " + aName + "=\"([^\"]*)\"").Groups[1].Value);
        }

        private Browser Send(HttpRequestMessage aRequest)
        {
            HttpResponseMessage response = mClient.SendAsync(aRequest).GetAwaiter().GetResult();
            Url = response.RequestMessage.RequestUri;
            Status = response.StatusCode;
            Html = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            return this;
        }
    }
}
