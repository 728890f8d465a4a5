// Stand-in for the engine's browser and its HTML document technical: each window's page is a Jint JavaScript
// engine into which the Eyes SDK browser extension stand-in (applitools.js) is loaded when the window opens.
namespace Sellevia.Automation.Engines.Technicals
{
    public interface ITechnical
    {
    }
}

namespace Sellevia.Automation.Engines.Technicals.Html
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Jint;

    public interface IHtmlEntryPoint
    {
        void ExecuteJavaScriptInDocument(IHtmlDocumentTechnical document, string script);

        string GetJavaScriptResult(string script);
    }

    public interface IHtmlDocumentTechnical : ITechnical
    {
        bool Busy { get; }

        IHtmlEntryPoint EntryPoint { get; }
    }

    public sealed class BrowserWindow : IHtmlDocumentTechnical, IHtmlEntryPoint
    {
        private static readonly List<BrowserWindow> OpenWindows = new List<BrowserWindow>();

        private static readonly string Extension = new StreamReader(typeof(BrowserWindow).Assembly.GetManifestResourceStream("applitools.js")).ReadToEnd();

        private readonly Engine page = new Engine();

        private BrowserWindow(string caption)
        {
            Caption = caption;
            page.Execute(Extension);
        }

        public string Caption { get; }

        // The page is loaded when the window opens.
        public bool Busy
        {
            get { return false; }
        }

        public IHtmlEntryPoint EntryPoint
        {
            get { return this; }
        }

        public static BrowserWindow Open(string caption)
        {
            var window = new BrowserWindow(caption);
            OpenWindows.Add(window);
            return window;
        }

        public void Close()
        {
            OpenWindows.Remove(this);
        }

        // The open windows whose caption matches, where '*' stands for any text.
        internal static List<BrowserWindow> WithCaption(string caption)
        {
            var pattern = new Regex("^" + Regex.Escape(caption).Replace("\\*", ".*") + "$");
            return OpenWindows.Where(window => pattern.IsMatch(window.Caption)).ToList();
        }

        public void ExecuteJavaScriptInDocument(IHtmlDocumentTechnical document, string script)
        {
            ((BrowserWindow)document).page.Execute(script);
        }

        // Runs the script as a function body and returns its value as text.
        public string GetJavaScriptResult(string script)
        {
            return page.Evaluate("(function () {\n" + script + "\n})()").ToString();
        }
    }
}
