// Stand-in for the WebView2 control and its Edge runtime, which exist on Windows only. It runs no
// page: navigation succeeds when the address maps to a file in a mapped folder, and the page's
// side (window.open, chrome.webview.postMessage) is called by hand. Windows builds use the real
// Microsoft.Web.WebView2 package instead.
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.WinForms
{
    public class CoreWebView2CreationProperties
    {
        public string UserDataFolder { get; set; }
    }

    public class WebView2 : Control
    {
        private Uri source;
        private Uri opened;

        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public CoreWebView2 CoreWebView2 { get; private set; }
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        public Task EnsureCoreWebView2Async()
        {
            // CreationProperties is ignored here; the real control creates its user data in
            // CreationProperties.UserDataFolder.
            if (CoreWebView2 == null) CoreWebView2 = new CoreWebView2();
            return Task.FromResult(0);
        }

        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                string folder = null;
                // Before EnsureCoreWebView2Async this stub reports HostNameNotResolved, while the
                // real control starts initialization itself.
                if (CoreWebView2 != null) CoreWebView2.folders.TryGetValue(value.Host, out folder);
                var args = new CoreWebView2NavigationCompletedEventArgs();
                if (folder == null) args.WebErrorStatus = CoreWebView2WebErrorStatus.HostNameNotResolved;
                else if (File.Exists(Path.Combine(folder, Uri.UnescapeDataString(value.AbsolutePath).TrimStart('/')))) args.IsSuccess = true;
                BeginInvoke((Action)delegate
                {
                    opened = args.IsSuccess ? value : null;
                    Invalidate();
                    if (NavigationCompleted != null) NavigationCompleted(this, args);
                });
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (opened != null) e.Graphics.DrawString(opened.AbsoluteUri, Font, Brushes.White, 12, 12);
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2HostResourceAccessKind { Allow }

    public enum CoreWebView2WebErrorStatus { Unknown, HostNameNotResolved }

    public class CoreWebView2Settings
    {
        public bool AreDevToolsEnabled { get; set; }
        public bool AreDefaultContextMenusEnabled { get; set; }
        public bool IsStatusBarEnabled { get; set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        public bool IsSuccess { get; internal set; }
        public CoreWebView2WebErrorStatus WebErrorStatus { get; internal set; }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        public string Uri { get; internal set; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        private readonly string message;

        internal CoreWebView2WebMessageReceivedEventArgs(string message)
        {
            this.message = message;
        }

        public string TryGetWebMessageAsString()
        {
            return message;
        }
    }

    public class CoreWebView2
    {
        internal readonly Dictionary<string, string> folders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// These settings only hold values here; the real control applies them to the page.
        /// </summary>
        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        // The messages that the program has posted to the page, in order.
        public List<string> MessagesToPage { get; } = new List<string>();

        public void SetVirtualHostNameToFolderMapping(string hostName, string folderPath, CoreWebView2HostResourceAccessKind accessKind)
        {
            folders[hostName] = folderPath;
        }

        public void PostWebMessageAsString(string message)
        {
            MessagesToPage.Add(message);
        }

        // What the page's window.open(uri) does.
        public CoreWebView2NewWindowRequestedEventArgs OpenWindow(string uri)
        {
            var args = new CoreWebView2NewWindowRequestedEventArgs { Uri = uri };
            if (NewWindowRequested != null) NewWindowRequested(this, args);
            return args;
        }

        // What the page's chrome.webview.postMessage(text) does.
        public void PostMessageFromPage(string text)
        {
            if (WebMessageReceived != null) WebMessageReceived(this, new CoreWebView2WebMessageReceivedEventArgs(text));
        }
    }
}
