// Stand-in for the phone's web view behind a Xamarin.Forms WebView: fetches pages over HTTP with the
// device's cookie jar, follows redirects, shows the page's text and links, keeps a history, and at a
// redirect to a non-http scheme sets the WebView's Source to it, as a phone's web view does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace DeviceStandIn
{
    public class WebBrowser
    {
        static readonly ConditionalWeakTable<WebView, WebBrowser> _browsers = new ConditionalWeakTable<WebView, WebBrowser>();

        /// <summary>
        /// The device's cookie jar, shared by every web view.
        /// </summary>
        public static CookieContainer Cookies { get; set; } = new CookieContainer();

        readonly WebView _webView;
        readonly List<string> _history = new List<string>();
        int _index = -1;
        string _text = "";
        List<(string Text, string Url)> _links = new List<(string, string)>();

        WebBrowser(WebView webView)
        {
            _webView = webView;
            var controller = (IWebViewController)webView;
            webView.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName)
                {
                    Open(Url);
                }
            };
            controller.GoBackRequested += (sender, e) => Go(-1);
            controller.GoForwardRequested += (sender, e) => Go(1);
            Open(Url);
        }

        public static WebBrowser For(WebView webView) => _browsers.GetValue(webView, view => new WebBrowser(view));

        string Url => (_webView.Source as UrlWebViewSource)?.Url;

        void Open(string url)
        {
            if (url == null || !url.StartsWith("http"))
            {
                return;
            }

            // Opening the page already shown reloads it.
            if (_index < 0 || _history[_index] != url)
            {
                _history.RemoveRange(_index + 1, _history.Count - _index - 1);
                _history.Add(url);
                _index = _history.Count - 1;
            }
            Load(url);
        }

        void Go(int step)
        {
            _index += step;
            Load(_history[_index]);
        }

        async void Load(string url)
        {
            var controller = (IWebViewController)_webView;
            controller.CanGoBack = _index > 0;
            controller.CanGoForward = _index < _history.Count - 1;
            _text = "(loading " + url + ")";
            _links.Clear();
            try
            {
                using (var client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false }))
                {
                    var response = await client.GetAsync(url);
                    while ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400 && response.Headers.Location != null)
                    {
                        var location = response.Headers.Location.IsAbsoluteUri
                            ? response.Headers.Location
                            : new Uri(new Uri(url), response.Headers.Location);
                        if (!location.Scheme.StartsWith("http"))
                        {
                            _text = "";
                            _webView.Source = location.OriginalString;
                            return;
                        }
                        url = location.AbsoluteUri;
                        _history[_index] = url;
                        response = await client.GetAsync(url);
                    }

                    Show(url, await response.Content.ReadAsStringAsync());
                }
            }
            catch (HttpRequestException exception)
            {
                _text = "This page can't be reached: " + exception.Message;
            }
        }

        void Show(string url, string html)
        {
            _links = Regex.Matches(html, "<a\\s[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase)
                .Cast<Match>()
                .Select(m => (Strip(m.Groups[2].Value), new Uri(new Uri(url), WebUtility.HtmlDecode(m.Groups[1].Value)).AbsoluteUri))
                .ToList();
            var body = Regex.Replace(html, "<(script|style|head)[^>]*>.*?</\\1>|<a\\s.*?</a>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            _text = Strip(body);
        }

        static string Strip(string html)
        {
            var text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "\n"));
            return string.Join("\n", text.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0));
        }

        public void Render(StringBuilder text, string pad, Func<string, Action, Action<string>, string> control)
        {
            foreach (var line in _text.Split('\n').Where(line => line.Length > 0))
            {
                text.AppendLine(pad + line);
            }
            foreach (var link in _links)
            {
                var url = link.Url;
                text.AppendLine(pad + control("link: " + link.Text, () => Open(url), null));
            }
        }
    }
}
