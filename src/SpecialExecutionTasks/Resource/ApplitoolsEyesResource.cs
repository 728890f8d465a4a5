using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;
using Sellevia.Automation.Applitools.UFG;
using Sellevia.Automation.Applitools.UFG.Resource;
using Sellevia.Automation.Creation;
using Sellevia.Automation.Engines;
using Sellevia.Automation.Engines.Technicals.Html;
using Sellevia.Automation.Execution;
using Sellevia.Automation.Engines.SpecialExecutionTasks;
using Sellevia.Automation.Engines.SpecialExecutionTasks.Attributes;


namespace Sellevia.Automation.SpecialExecutionTasks.Resource
{
    public abstract class ApplitoolsEyesConfig
    {
        public virtual string ServerUrl { get; set; }
        public virtual string ApiKey { get; set; }
        public virtual string HostOS { get; set; }
        public virtual string HostApp { get; set; }
        public virtual bool IsEyesOpen { get; set; }
        public virtual string AppName { get; set; }
        public virtual string TestName { get; set; }
        public virtual Size Viewport { get; set; }
        public virtual string BrowsersInfo {  get; set; }
        public virtual string BatchName { get; set; }
        public virtual string BatchId { get; set; }
        public virtual int RetryInterval { get; set; }
        public virtual int RetryMaxAttempts { get; set; }
        public virtual bool EnableLogs { get; set; }
        public virtual string ApplitoolsLogPath { get; set; }
        public virtual string LayoutBreakpoints { get; set; }
        public virtual int Concurrency { get; set; }
        public virtual bool EnableAccessibility { get; set; }
        public virtual string WCAGVersion { get; set; }
        public virtual string WCAGLevel { get; set; }

        public void SetEyesConfig(string apiKey, string hostOs, string hostApp, string appName, string testName, string serverUrl,
            Size viewport, int retryMaxAttempts, int retryInterval, bool enableLogs,
            string browsersInfo = null, string batchName = null, string batchId = null, string logPath = null, string layoutBreakpoints = null,
            bool enableAccessibility = false, string wcagVersion = "AA", string wcagLevel = null, int concurrency = 20)
        {
            Concurrency = concurrency;
            ServerUrl = serverUrl;
            ApiKey = apiKey;
            HostOS = hostOs;
            HostApp = hostApp;
            AppName = appName;
            TestName = testName;
            Viewport = viewport;
            EnableLogs = enableLogs;
            RetryInterval = retryInterval;
            RetryMaxAttempts = retryMaxAttempts;
            BrowsersInfo = browsersInfo;
            BatchName = batchName;
            BatchId = batchId;
            ApplitoolsLogPath = logPath;
            LayoutBreakpoints = string.Empty;

            if (!string.IsNullOrEmpty(layoutBreakpoints))
            {
                if (layoutBreakpoints.ToLower().Contains("all") || layoutBreakpoints.ToLower().Contains("true"))
                {
                    LayoutBreakpoints = "layoutBreakpoints: 'true', ";
                }
                else if (layoutBreakpoints.ToLower().Contains("none") || layoutBreakpoints.ToLower().Contains("false") || string.IsNullOrWhiteSpace(layoutBreakpoints))
                {
                    LayoutBreakpoints = string.Empty;
                }
                else
                {
                    var breakpoints = layoutBreakpoints.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    LayoutBreakpoints = $"layoutBreakpoints: [{string.Join(",", breakpoints)}], ";
                }
            }

            Concurrency = concurrency;
            EnableAccessibility = enableAccessibility;
            WCAGLevel = wcagLevel;
            WCAGVersion = wcagVersion;
        }

        protected static string EscapeJsString(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        public string GenerateOpenScript()
        {
            string a11y_string = EnableAccessibility ? $"defaultMatchSettings: {{accessibilitySettings: {{level: '{EscapeJsString(WCAGLevel)}', guidelinesVersion: '{EscapeJsString(WCAGVersion)}'}}}}, " : string.Empty;
            string logs_string = EnableLogs ? $"logs: {{type: 'console'}}, " : string.Empty;
            string batch_string = !(string.IsNullOrEmpty(BatchId) && string.IsNullOrEmpty(BatchName)) ? $"batch: {{id: '{EscapeJsString(BatchId)}', name: '{EscapeJsString(BatchName)}'}}, " : string.Empty;
            string script = $"__applitools.openEyes({{type: 'vg'," +
                $"concurrency: '{Concurrency.ToString()}'," +
                $"config: {{agentId: 'Tosca', {logs_string}{batch_string}{a11y_string}serverUrl: '{EscapeJsString(ServerUrl)}', hostOS: '{EscapeJsString(HostOS)}', hostApp: '{EscapeJsString(HostApp)}', appName: '{EscapeJsString(AppName)}', testName: '{EscapeJsString(TestName)}', apiKey: '{EscapeJsString(ApiKey)}', viewportSize: {{width: {Viewport.Width.ToString()}, height: {Viewport.Height.ToString()}}}, browsersInfo: [{BrowsersInfo}],}}," +
                $"}}).then(value => __applitools.result = {{status: 'OPEN', value}}).catch(error => __applitools.result = {{status: 'ERROR', error:error.message}});";

            return script;
        }
        public string GenerateCloseScript()
        {
            string script = $"__applitools.eyes.close({{throwErr: true}}).then(value => __applitools.result = {{status: 'CLOSED', value}}).catch(error => __applitools.result = {{status: 'ERROR', error:error.message}});";
            return script;
        }
    }

    //Singleton
    public sealed class ApplitoolsEyesResource : ApplitoolsEyesConfig
    {
        private static readonly object instanceLock = new object();

        private ApplitoolsEyesResource()
        {

        }

        private static ApplitoolsEyesResource instance = null;
        public static ApplitoolsEyesResource Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new ApplitoolsEyesResource();
                        System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
                    }
                }

                return instance;
            }
        }

        public Boolean OpenEyes(IHtmlDocumentTechnical _documentTechnical)
        {
            var attemptsCounter = RetryMaxAttempts;

            ExecuteScript(_documentTechnical, GenerateOpenScript());
            var statusResult = _documentTechnical.EntryPoint.GetJavaScriptResult("return  __applitools.result.status;");

            while (string.IsNullOrEmpty(statusResult) || string.Equals(statusResult, "undefined", System.StringComparison.OrdinalIgnoreCase))
            {
                if (attemptsCounter > 0)
                {
                    statusResult = _documentTechnical.EntryPoint.GetJavaScriptResult("return __applitools.result.status;");
                    System.Threading.Thread.Sleep(RetryInterval);
                    attemptsCounter--;
                }
                else
                {
                    IsEyesOpen = false;
                    throw new AutomationException("Timeout: Applitools API eyes session cannot be opened.\nCheck manadatory parameters, formatting, applitools url or Applitools API key is correct ",
                         AutomationException.SynchronizationAction.Ignore);
                }
            }

            if (!string.IsNullOrEmpty(statusResult) && string.Equals(statusResult, "OPEN", System.StringComparison.OrdinalIgnoreCase))
            {
                IsEyesOpen = true;
            }
            else if (!string.IsNullOrEmpty(statusResult) && string.Equals(statusResult, "ERROR", System.StringComparison.OrdinalIgnoreCase))
            {
                IsEyesOpen = false;
                string errorMessage = _documentTechnical.EntryPoint.GetJavaScriptResult("return __applitools.result.error;");
                throw new AutomationException(errorMessage, AutomationException.SynchronizationAction.Ignore);
            }

            return IsEyesOpen;
        }
        public Boolean CheckWindow(IHtmlDocumentTechnical _documentTechnical, string stepName, MatchLevel matchLevel, bool fullPage = true, string layoutBreakpoints = null)
        {
            var attemptsCounter = RetryMaxAttempts;

            if (IsEyesOpen)
            {
                string localLayoutBreakpoints = string.Empty;
                if (!string.IsNullOrEmpty(layoutBreakpoints))
                {
                    if (layoutBreakpoints.ToLower().Contains("all") || layoutBreakpoints.ToLower().Contains("true"))
                    {
                        localLayoutBreakpoints = "layoutBreakpoints: 'true', ";
                    }
                    else if (layoutBreakpoints.ToLower().Contains("none") || layoutBreakpoints.ToLower().Contains("false") || string.IsNullOrWhiteSpace(layoutBreakpoints))
                    {
                        localLayoutBreakpoints = string.Empty;
                    }
                    else
                    {
                        var breakpoints = layoutBreakpoints.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        localLayoutBreakpoints = $"layoutBreakpoints: [{string.Join(",", breakpoints)}], ";
                    }
                }
                else
                {
                    localLayoutBreakpoints = LayoutBreakpoints;
                }

                string settings = $"{{settings: {{{localLayoutBreakpoints}name: '{EscapeJsString(stepName)}', fully: {(fullPage ? "true" : "false")}, matchLevel: '{matchLevel.ToString()}'}}}}";
                string script = $"__applitools.eyes.check({settings}).then(value => __applitools.result = {{status: 'SUCCESS', value}}).catch(error => __applitools.result = {{status: 'ERROR', error:error.message}});";
                ExecuteScript(_documentTechnical, script);
                var result = _documentTechnical.EntryPoint.GetJavaScriptResult("return __applitools.result.status;");

                //Step result is not promised from JS
                while (string.IsNullOrEmpty(result) || string.Equals(result, "undefined", System.StringComparison.OrdinalIgnoreCase))
                {
                    if (attemptsCounter > 0)
                    {
                        result = _documentTechnical.EntryPoint.GetJavaScriptResult("return __applitools.result.status;");
                        System.Threading.Thread.Sleep(RetryInterval);
                        attemptsCounter--;
                    }
                    else
                    {
                        break;
                    }
                }

                if (string.IsNullOrEmpty(result) || string.Equals(result, "undefined", System.StringComparison.OrdinalIgnoreCase))
                {
                    throw new AutomationException("Retry: Applitools screenshot not succeeded", AutomationException.SynchronizationAction.Ignore);
                }

                if (!string.IsNullOrEmpty(result) && string.Equals(result, "ERROR", System.StringComparison.OrdinalIgnoreCase))
                {
                    string errorMessage = _documentTechnical.EntryPoint.GetJavaScriptResult("return __applitools.result.error;");
                    throw new AutomationException(errorMessage , AutomationException.SynchronizationAction.Ignore);
                }
            }
            else
            {
                throw new AutomationException("Eyes connection not open", AutomationException.SynchronizationAction.Ignore);
            }

            return true;
        }

        public Boolean CheckRegion(IHtmlDocumentTechnical _documentTechnical, string stepName, MatchLevel matchLevel, string selector, bool fullPage = true, string layoutBreakpoints = null)
        {
            var attemptsCounter = RetryMaxAttempts;

            if (IsEyesOpen)
            {
                string localLayoutBreakpoints = string.Empty;
                if (!string.IsNullOrEmpty(layoutBreakpoints))
                {
                    if (layoutBreakpoints.ToLower().Contains("all") || layoutBreakpoints.ToLower().Contains("true"))
                    {
                        localLayoutBreakpoints = "layoutBreakpoints: 'true', ";
                    }
                    else if (layoutBreakpoints.ToLower().Contains("none") || layoutBreakpoints.ToLower().Contains("false") || string.IsNullOrWhiteSpace(layoutBreakpoints))
                    {
                        localLayoutBreakpoints = string.Empty;
                    }
                    else
                    {
                        var breakpoints = layoutBreakpoints.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        localLayoutBreakpoints = $"layoutBreakpoints: [{string.Join(",", breakpoints)}], ";
                    }
                }
                else { 
                    localLayoutBreakpoints = LayoutBreakpoints;
                }

                string settings = $"{{settings: {{{localLayoutBreakpoints}region: '{EscapeJsString(selector)}', name: '{EscapeJsString(stepName)}', fully: {(fullPage ? "true" : "false")}, matchLevel: '{matchLevel.ToString()}'}}}}";
                string script = $"__applitools.eyes.check({settings}).then(value => __applitools.result = {{status: 'SUCCESS', value}}).catch(error => __applitools.result = {{status: 'ERROR', error:error.message}});";
                ExecuteScript(_documentTechnical, script);
                var result = _documentTechnical.EntryPoint.GetJavaScriptResult("return __applitools.result.status;");

                //Step result is not promised from JS
                while (string.IsNullOrEmpty(result) || string.Equals(result, "undefined", System.StringComparison.OrdinalIgnoreCase))
                {
                    if (attemptsCounter > 0)
                    {
                        result = _documentTechnical.EntryPoint.GetJavaScriptResult("return __applitools.result.status;");
                        System.Threading.Thread.Sleep(RetryInterval);
                        attemptsCounter--;
                    }
                    else
                    {
                        break;
                    }
                }

                if (string.IsNullOrEmpty(result) || string.Equals(result, "undefined", System.StringComparison.OrdinalIgnoreCase))
                {
                    throw new AutomationException("Retry: Applitools screenshot not succeeded", AutomationException.SynchronizationAction.Ignore);
                }

                if (!string.IsNullOrEmpty(result) && string.Equals(result, "ERROR", System.StringComparison.OrdinalIgnoreCase))
                {
                    string errorMessage = _documentTechnical.EntryPoint.GetJavaScriptResult("return __applitools.result.error;");
                    throw new AutomationException(errorMessage, AutomationException.SynchronizationAction.Ignore);
                }
            }
            else
            {
                throw new AutomationException("Eyes connection not open", AutomationException.SynchronizationAction.Ignore);
            }

            return true;
        }

        public Boolean CloseEyes(IHtmlDocumentTechnical _documentTechnical, ref String response)
        {
            String closeStatus;

            int attemptsCounter = RetryMaxAttempts * 2;

            if (!IsEyesOpen)
            {
                response = "Eyes already closed";
                return true;
            }

            ExecuteScript(_documentTechnical, GenerateCloseScript());
            do
            {
                closeStatus = _documentTechnical.EntryPoint.GetJavaScriptResult("return __applitools.result.status;");
                System.Threading.Thread.Sleep(RetryInterval);
                attemptsCounter--;
            } while (attemptsCounter >= 0 && (string.IsNullOrEmpty(closeStatus) || string.Equals(closeStatus, "undefined", System.StringComparison.OrdinalIgnoreCase)));

            if (attemptsCounter < 0)
            {
                IsEyesOpen = false;
                response = "Eyes session already closed.";
                return true;
            }
            else if (!string.IsNullOrEmpty(closeStatus) && string.Equals(closeStatus, "CLOSED", System.StringComparison.OrdinalIgnoreCase))
            {
                IsEyesOpen = false;
                response = _documentTechnical.EntryPoint.GetJavaScriptResult("return __applitools.result.value[0].url;");
                return true;
            }
            else if (!string.IsNullOrEmpty(closeStatus) && string.Equals(closeStatus, "ERROR", System.StringComparison.OrdinalIgnoreCase))
            {
                IsEyesOpen = false;
                response = _documentTechnical.EntryPoint.GetJavaScriptResult("return __applitools.result.error;");
                return false;
            }

            return true;
        }

        private void ExecuteScript(IHtmlDocumentTechnical _documentTechnical, String script)
        {
            int trycounter = 3;

            _documentTechnical.EntryPoint.ExecuteJavaScriptInDocument(_documentTechnical, $"delete __applitools.result;");

            do
            {
                try
                {
                    _documentTechnical.EntryPoint.ExecuteJavaScriptInDocument(_documentTechnical, script);
                    trycounter = -1;
                }
                catch (Exception ex)
                {
                    if (trycounter > 0)
                    {
                        trycounter--;
                    }
                    else
                    {
                        throw ex;
                    }
                }
                System.Threading.Thread.Sleep(RetryInterval);
            } while (trycounter >= 0);
        }
    }
}
