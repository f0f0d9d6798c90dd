// Stand-in for the HTML engine behind WinForms' WebBrowser (Internet Explorer on Windows). Mono's WebBrowser has no
// engine here (no libgluezilla: its NullBrowser neither loads pages nor shows them); with MONO_BROWSER_ENGINE=webkit
// Mono loads the engine class Mono.WebKit.WebBrowser from the assembly "mono-webkit", which is this one. It loads the
// page a Navigate asks for over HTTP (an error page's body too) and shows its text in the WebBrowser control, one
// line per block (p, br, div, h1-h6, li, tr). It has no DOM: WebBrowser.Document and DocumentText stay empty.
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser, INavigation
    {
        private Control control;
        private TextBox page;

        public bool Load(IntPtr handle, int width, int height)
        {
            control = Control.FromHandle(handle);
            return control != null;
        }

        public void Go(string url)
        {
            if (url == "about:blank") { Show(""); return; }
            // Loaded on a thread of its own and shown on the control's thread: a WebClient's completed event would go
            // to whatever synchronization context the caller's thread last had.
            new System.Threading.Thread(() =>
            {
                string html;
                try
                {
                    using (var client = new WebClient()) html = client.DownloadString(url);
                }
                catch (WebException we) when (we.Response != null)
                {
                    using (var reader = new System.IO.StreamReader(we.Response.GetResponseStream())) html = reader.ReadToEnd();
                }
                catch (System.Exception e)
                {
                    html = "The page " + url + " could not be loaded: " + e.Message;
                }
                control.BeginInvoke((Action)(() => Show(html)));
            }) { IsBackground = true }.Start();
        }

        /// <summary>The page's text in the control: tags dropped, a new line for each block, entities decoded.</summary>
        private void Show(string html)
        {
            if (page == null)
            {
                page = new TextBox { Multiline = true, ReadOnly = true, BorderStyle = BorderStyle.None, Dock = DockStyle.Fill,
                    BackColor = System.Drawing.Color.White, ScrollBars = ScrollBars.Vertical, Name = "page" };
                control.Controls.Add(page);
            }
            string text = Regex.Replace(html, @"<(head|script|style)\b.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<(br|/?p|/?div|/?h[1-6]|/?li|/?tr|/?table)\b[^>]*>", "\n", RegexOptions.IgnoreCase).Replace("</td>", " ");
            text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(text, "<[^>]*>", ""), @"[ \t\r]+", " "));
            page.Text = string.Join(Environment.NewLine, text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
        }

        public void Go(string url, LoadFlags flags) => Go(url);
        public INavigation Navigation => this;
        public bool Initialized => control != null;
        public IDocument Document => null;
        public IWindow Window => null;
        public bool Offline { get; set; }
        public void Shutdown() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }
        public void Render(byte[] data) => throw new NotSupportedException();
        public void Render(string html) => throw new NotSupportedException();
        public void Render(string html, string uri, string contentType) => throw new NotSupportedException();
        public void ExecuteScript(string script) => throw new NotSupportedException();
        public bool CanGoBack => false;
        public bool CanGoForward => false;
        public bool Back() => false;
        public bool Forward() => false;
        public void Home() { }
        public void Reload() { }
        public void Reload(ReloadOption option) { }
        public void Stop() { }
        public void Go(int index) { }
        public void Go(int index, bool relative) { }
        public int HistoryCount => 0;

        public event NodeEventHandler KeyDown, KeyPress, KeyUp, MouseClick, MouseDoubleClick, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseUp;
        public event EventHandler Focus;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event AlertEventHandler Alert;
        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event ProgressChangedEventHandler ProgressChanged;
        public event LoadFinishedEventHandler LoadFinished;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
        public event NavigationRequestedEventHandler NavigationRequested;
    }
}
