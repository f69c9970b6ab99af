using Microsoft.Web.WebView2.Core;
using System;
using System.Windows.Forms;

namespace ObemDesktop
{
    internal sealed class NativeBridge : IDisposable
    {
        private readonly CoreWebView2 core;

        public NativeBridge(CoreWebView2 core)
        {
            this.core = core;
        }

        public void Attach()
        {
            // Calling Attach twice subscribes Answer twice, so each request would get two answers.
            core.WebMessageReceived += Answer;
        }

        private void Answer(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // The page asks with the string "version"; other messages are dropped.
            if (e.TryGetWebMessageAsString() == "version") core.PostWebMessageAsString(Application.ProductVersion);
        }

        public void Dispose()
        {
            // Afterwards requests from the page go unanswered.
            core.WebMessageReceived -= Answer;
        }
    }
}
