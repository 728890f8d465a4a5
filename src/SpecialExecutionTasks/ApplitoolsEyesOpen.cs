/*
 * Opens a visual-testing eyes session for an automation step by collecting step parameters and
 * project-wide configuration, then handing both to the shared ApplitoolsEyesResource. Execute
 * first reads every input and validates the window index and viewport, marking each bad parameter
 * before failing the step as a whole. If validation passes, it waits, locates the browser document
 * by caption and window index, and pushes all settings into the resource. Only after that does it
 * open eyes on that document. GetGlobalConfigurations supplies server, key and tuning values, and
 * BuildBrowserInfo flattens the BrowsersInfo tree into one render-target string.
 */
namespace Sellevia.Automation.SpecialExecutionTasks
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Sellevia.Automation.AutomationInstructions.Configuration;
    using Sellevia.Automation.AutomationInstructions.Dynamic.Values;
    using Sellevia.Automation.AutomationInstructions.TestActions;
    using Sellevia.Automation.Creation;
    using Sellevia.Automation.Engines;
    using Sellevia.Automation.Engines.SpecialExecutionTasks;
    using Sellevia.Automation.Engines.SpecialExecutionTasks.Attributes;
    using Sellevia.Automation.Engines.Technicals;
    using Sellevia.Automation.Engines.Technicals.Html;
    using Sellevia.Automation.Applitools.UFG;
    using Sellevia.Automation.SpecialExecutionTasks.Resource;
    /// <summary>
    ///     This represents the special execution task whose responsibility is to open an eyes session on the browser document
    ///     selected by its caption.
    /// </summary>
    [SpecialExecutionTaskName("EyesOpen")]
    public class ApplitoolsEyesOpen : SpecialExecutionTask
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplitoolsEyesOpen" /> class.
        /// </summary>
        /// <param name="validator">The validator.</param>
        public ApplitoolsEyesOpen(Validator validator) : base(validator)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Validates the inputs, configures the eyes resource and opens eyes on the browser document
        /// </summary>
        /// <param name="testAction">Incoming test action</param>
        /// <returns>PassedActionResult in order to mark this SET as successful</returns>
        public override ActionResult Execute(ISpecialExecutionTaskTestAction testAction)
        {
            // Get inputs here
            IParameter captionInput = testAction.GetParameter("Caption", false, new[] { ActionMode.Input });
            IParameter windowIndexInput = captionInput.GetChildParameter("Window Index", true, new[] { ActionMode.Input });
            IParameter appNameInput = testAction.GetParameter("App Name", false, new[] { ActionMode.Input });
            IParameter testNameInput = testAction.GetParameter("Test Name", false, new[] { ActionMode.Input });
            IParameter viewPortInput = testAction.GetParameter("View Port", true, new[] { ActionMode.Input, ActionMode.Select });
            // Viewport children are read through null-conditional access, so when View Port is
            // absent, Width and Height stay null and the viewport checks below are skipped.
            IParameter widthInput = viewPortInput?.GetChildParameter("Width", true, new[] { ActionMode.Input });
            IParameter heightInput = viewPortInput?.GetChildParameter("Height", true, new[] { ActionMode.Input });
            IParameter browserInfoInput = testAction.GetParameter("BrowsersInfo", false, new[] { ActionMode.Input, ActionMode.Select });
            IParameter batchInfoInput = testAction.GetParameter("BatchInfo", true, new[] { ActionMode.Input, ActionMode.Select });
            // Batch and accessibility children follow the same pattern: a missing parent leaves
            // them null, and null is then passed on to SetEyesConfig.
            IParameter batchNameInput = batchInfoInput?.GetChildParameter("Batch Name", true, new[] { ActionMode.Input });
            IParameter batchIdInput = batchInfoInput?.GetChildParameter("Batch Id", true, new[] { ActionMode.Input });
            IParameter accessibilityInput = testAction.GetParameter("Accessibility", true, new[] { ActionMode.Input, ActionMode.Select });
            IParameter wcagLevelInput = accessibilityInput?.GetChildParameter("Wcag Level", true, new[] { ActionMode.Input });
            IParameter wcagVersionInput = accessibilityInput?.GetChildParameter("Wcag Version", true, new[] { ActionMode.Input });

            // Get project global configs such as eyesServer, ApiKey
            string eyesServerUrl, applitoolsApiKey, hostOs, hostApp, layoutBreakpoints, logPath;
            int retryCount, retryInterval, concurrency;
            bool enableLogs, enableAccessibility;

            // Throws KeyNotFoundException when the server URL or API key is not configured, before
            // any input is validated.
            this.GetGlobalConfigurations(out eyesServerUrl, out applitoolsApiKey, out hostOs, out hostApp,
                                                        out retryCount, out retryInterval, out enableLogs, out logPath,
                                                        out layoutBreakpoints, out concurrency, out enableAccessibility);

            // Errors are accumulated rather than returned early, so every invalid parameter gets
            // its own failed result in a single run.
            bool hasError = false;

            // Defaults to the first window when Window Index is not given. A failed parse resets
            // it to 0, but the step then fails, so that value is never used.
            int windowIndex = 1;
            if (windowIndexInput != null && !int.TryParse(windowIndexInput.GetAsInputValue().Value, out windowIndex))
            {
                // can not validate window index, then mark the parameter as failed.
                testAction.SetResultForParameter(windowIndexInput, new UnknownFailedActionResult("Window Index is not a valid integer", "Window Index is not a valid integer", windowIndexInput.GetAsInputValue().Value));
                hasError = true;
            }

            // Null when View Port or the child is absent. An empty string is treated the same as
            // absent by the pairing checks below.
            var viewWidthString = widthInput?.GetAsInputValue().Value;
            var viewHeightString = heightInput?.GetAsInputValue().Value;

            // if height entered then width is also required, mark width as failed if width not specified
            if (string.IsNullOrEmpty(viewWidthString) && !string.IsNullOrEmpty(viewHeightString))
            {
                testAction.SetResultForParameter(widthInput, new UnknownFailedActionResult("Width must be provided if Height is specified", "Width must be provided if Height is specified", widthInput.GetAsInputValue().Value));
                hasError = true;
            }
            // if width entered then height must be specified too, mark height as failed if height not specified
            if (!string.IsNullOrEmpty(viewWidthString) && string.IsNullOrEmpty(viewHeightString))
            {
                testAction.SetResultForParameter(heightInput, new UnknownFailedActionResult("Height must be provided if Width is specified", "Height must be provided if Width is specified", heightInput.GetAsInputValue().Value));
                hasError = true;
            }
            int viewport_width = 0;
            int viewport_height = 0;
            // Both are parsed only when both are present. For example, Width "800" and Height
            // "abc" fail just Height, while viewport_width keeps 800.
            if (!string.IsNullOrEmpty(viewWidthString) && !string.IsNullOrEmpty(viewHeightString))
            {
                // screenshot requested as viewPort, if width or height are not whole numbers mark them as failed.
                if (!int.TryParse(viewWidthString, out viewport_width))
                {
                    testAction.SetResultForParameter(widthInput, new UnknownFailedActionResult("Width is not a valid integer", "Width is not a valid integer", viewWidthString));
                    hasError = true;
                }
                if (!int.TryParse(viewHeightString, out viewport_height))
                {
                    testAction.SetResultForParameter(heightInput, new UnknownFailedActionResult("Height is not a valid integer", "Height is not a valid integer", viewHeightString));
                    hasError = true;
                }
            }
            // With View Port present but no dimensions, both values stay 0, so the result is a 0 x
            // 0 size, the same as Size.Empty.
            Size viewPort = viewPortInput != null ? new Size(viewport_width, viewport_height) : Size.Empty; // surface size

            // A single step-level failure is returned after all per-parameter results have been
            // set.
            if (hasError)
            {
                return new UnknownFailedActionResult("Validation of input failed");
            }

            // Blocks for a fixed five seconds before the browser document is looked up.
            Thread.Sleep(5000);

            //Function to Get Browser Technical
            IHtmlDocumentTechnical eyesBrowser = ToscaHelpers.GetBrowserDocument(testAction, captionInput, windowIndex);
            //Function call to start eyes on the browser document.
            ApplitoolsEyesResource eyesResource = ApplitoolsEyesResource.Instance;

            // The configuration is applied to the shared instance before OpenEyes is called on it.
            // Absent optional inputs go through as null, and BrowsersInfo is serialized here by
            // BuildBrowserInfo.
            eyesResource.SetEyesConfig(applitoolsApiKey, hostOs, hostApp, appNameInput?.GetAsInputValue().Value,
                                                        testNameInput?.GetAsInputValue().Value, eyesServerUrl, viewPort,
                                                        retryInterval, retryCount, enableLogs, BuildBrowserInfo(browserInfoInput),
                                                        batchNameInput?.GetAsInputValue().Value, batchIdInput?.GetAsInputValue().Value,
                                                        logPath, layoutBreakpoints, enableAccessibility,
                                                        wcagVersionInput?.GetAsInputValue().Value, wcagLevelInput?.GetAsInputValue().Value, concurrency);

            eyesResource.OpenEyes(eyesBrowser);

            return new PassedActionResult();
        }

        /// <summary>
        /// Reads eyes settings from MainConfiguration. The server URL and API key are mandatory,
        /// and every other value falls back to a fixed default when its key cannot be read.
        /// </summary>
        private void GetGlobalConfigurations(out string serverURL, out string apiKey,
                                                out string hostOs, out string hostApp,
                                                out int retryCount, out int retryInterval,
                                                out bool enableLogs, out string logPath,
                                                out string layoutBreakpoints, out int concurrency,
                                                out bool enableAccessibility)
        {
            // A missing server URL aborts the whole step with KeyNotFoundException, and the API
            // key below is handled the same way.
            if (!MainConfiguration.Instance.TryGet("ApplitoolsCloud", out serverURL))
            {
                serverURL = string.Empty;

                throw new KeyNotFoundException("Missing Applitools Eyes Server URL. Check Test configuration");
            }

            if (!MainConfiguration.Instance.TryGet("APIKey", out apiKey))
            {
                apiKey = string.Empty;

                throw new KeyNotFoundException("Missing API Key. Check Test configuration");
            }

            if (!MainConfiguration.Instance.TryGet("HostOS", out hostOs))
            {
                hostOs = "Windows";
            }

            if (!MainConfiguration.Instance.TryGet("HostAPP", out hostApp))
            {
                hostApp = "Tosca";
            }

            // Both retry values are read with TryGetTimeout. When a key cannot be read, retryCount
            // falls back to 10 and retryInterval to 5000.
            if (!MainConfiguration.Instance.TryGetTimeout("ApplitoolsRetryInterval", out retryCount))
            {
                retryCount = 10;
            }

            if (!MainConfiguration.Instance.TryGetTimeout("ApplitoolsRetryMaxCount", out retryInterval))
            {
                retryInterval = 5000;
            }

            if (!MainConfiguration.Instance.TryGetBool("EnableLogs", out enableLogs))
            {
                enableLogs = false;
            }

            // Empty log path and empty layout breakpoints are passed through as they are when the
            // keys are absent.
            if (!MainConfiguration.Instance.TryGet("ApplitoolsLogPath", out logPath))
            {
                logPath = string.Empty;
            }

            if (!MainConfiguration.Instance.TryGet("LayoutBreakpoints", out layoutBreakpoints))
            {
                layoutBreakpoints = string.Empty;
            }

            // Concurrency defaults to 20 when the key cannot be read as a timeout value.
            if (!MainConfiguration.Instance.TryGetTimeout("Concurrency", out concurrency))
            {
                concurrency = 20;
            }

            // Accessibility stays off unless the configuration enables it. The step-level Wcag
            // inputs are still forwarded either way.
            if (!MainConfiguration.Instance.TryGetBool("EnableAccessibility", out enableAccessibility))
            {
                enableAccessibility = false;
            }
        }

        /// <summary>
        /// Builds a comma-separated list of object-literal entries in a fixed order: browsers, then
        /// devices, then iOS device names. For example, one browser b1 800x600 and one device d1
        /// with orientation "Landscape" produce "{ name: 'b1', width: 800, height: 600 },{
        /// deviceName: 'd1', screenOrientation: 'landscape' }". With no children, it returns an
        /// empty string.
        /// </summary>
        private string BuildBrowserInfo(IParameter browserInfo)
        {
            // Repeated Browser and Device children each become one entry. The iOS Device parent is
            // optional, so it is null-checked further down.
            List<IParameter> browsers = browserInfo.GetChildParameters("Browser", new[] { ActionMode.Input }).ToList();
            List<IParameter> devices = browserInfo.GetChildParameters("Device", new[] { ActionMode.Input }).ToList();
            IParameter iosDevice = browserInfo.GetChildParameter("iOS Device", true, new[] { ActionMode.Input });

            StringBuilder builder = new StringBuilder();

            if (browsers != null)
            {
                foreach (IParameter browser in browsers)
                {
                    // A comma is written before every entry except the first, judged by whether
                    // the builder already holds text. This keeps the separators correct across all
                    // three groups.
                    if (builder.Length > 0)
                    {
                        builder.Append(",");
                    }

                    IParameter name = browser.GetChildParameter("Name", false, new[] { ActionMode.Input });
                    IParameter width = browser.GetChildParameter("Width", false, new[] { ActionMode.Input });
                    IParameter height = browser.GetChildParameter("Height", false, new[] { ActionMode.Input });

                    // Values are concatenated as typed, without quoting or escaping. Width and
                    // height go in unquoted, as numeric literals.
                    builder.Append("{ name: '" + name.GetAsInputValue().Value + "', width: " + width.GetAsInputValue().Value + ", height: " + height.GetAsInputValue().Value + " }");
                }
            }

            if (devices != null)
            {
                foreach (IParameter device in devices)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(",");
                    }

                    IParameter name = device.GetChildParameter("Name", false, new[] { ActionMode.Input });
                    IParameter orientation = device.GetChildParameter("Orientation", false, new[] { ActionMode.Input });
                    string screenOrientation;

                    // An empty orientation defaults to "portrait". Any given value is lower-cased,
                    // so "Landscape" becomes "landscape".
                    if (string.IsNullOrEmpty(orientation.GetAsInputValue().Value))
                    {
                        screenOrientation = "portrait";
                    }

                    else
                    {
                        screenOrientation = orientation.GetAsInputValue().Value.ToLower();
                    }

                    builder.Append("{ deviceName: '" + name.GetAsInputValue().Value + "', screenOrientation: '" + screenOrientation + "' }");
                }
            }

            if (iosDevice != null)
            {
                // Each Device Name child under iOS Device becomes its own nested iosDeviceInfo
                // entry.
                List<IParameter> iosDeviceNames = iosDevice.GetChildParameters("Device Name", new[] { ActionMode.Input }).ToList();

                foreach (IParameter deviceName in iosDeviceNames)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(",");
                    }

                    builder.Append("{ iosDeviceInfo: { deviceName: '" + deviceName.GetAsInputValue().Value + "' } }");
                }
            }

            // The result is a single string and is passed straight to SetEyesConfig as the browser
            // info argument.
            return builder.ToString();
        }

        #endregion
    }
}
