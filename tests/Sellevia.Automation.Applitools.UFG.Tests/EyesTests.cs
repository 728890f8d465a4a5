/*
 * Runs the add-in's Eyes tasks as the engine would and checks both the returned ActionResult and
 * what the tasks leave in a window's JavaScript page. Each test builds a step as a tree of Input
 * or Select parameters. Run finds the task by its SpecialExecutionTaskName, creates it with a
 * Validator and executes it on a TestAction, and Page reads the page's __applitools object back.
 * The constructor opens one window and sets the configuration, and Dispose closes the windows the
 * test opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Sellevia.Automation.AutomationInstructions.Configuration;
using Sellevia.Automation.AutomationInstructions.TestActions;
using Sellevia.Automation.Creation;
using Sellevia.Automation.Engines;
using Sellevia.Automation.Engines.SpecialExecutionTasks;
using Sellevia.Automation.Engines.SpecialExecutionTasks.Attributes;
using Sellevia.Automation.Engines.Technicals.Html;
using Sellevia.Automation.Execution;
using Sellevia.Automation.SpecialExecutionTasks;
using Xunit;

// The tasks share the engine's static state: the resource singleton, the configuration and the open windows.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sellevia.Automation.Applitools.UFG.Tests
{
    public class EyesTests : IDisposable
    {
        /// <summary>
        /// Index 0 is the constructor's window, and Page and RunInPage index this list, while a
        /// step's Window Index counts from 1, so "2" means windows[1].
        /// </summary>
        private readonly List<BrowserWindow> windows = new List<BrowserWindow>();

        /// <summary>
        /// xUnit builds a new instance for each test, so these values hold at the start of every
        /// test; setting FailOnError to null removes it, undoing a test that set it.
        /// </summary>
        public EyesTests()
        {
            MainConfiguration.Instance.Set("ApplitoolsCloud", "https://eyes.test");
            MainConfiguration.Instance.Set("APIKey", "key-1");
            MainConfiguration.Instance.Set("LayoutBreakpoints", "none");
            MainConfiguration.Instance.Set("FailOnError", null);
            OpenWindow();
        }

        public void Dispose()
        {
            // Removes each window from BrowserWindow's static list, so the next test's "*Shop*"
            // search cannot match leftover windows and shift the indexes.
            windows.ForEach(window => window.Close());
        }

        /// <summary>
        /// The app and test names come from the step, and the API key and server URL come from the
        /// configuration; the expected JSON lowercases Landscape and keeps each browser entry's own
        /// fields.
        /// </summary>
        [Fact]
        public void EyesOpen_opens_a_session_with_the_steps_inputs()
        {
            Assert.True(Open().Passed);

            Assert.Equal("Bob's Shop|Home|key-1|https://eyes.test", Page("var c = __applitools.options.config; return [c.appName, c.testName, c.apiKey, c.serverUrl].join('|');"));
            Assert.Equal(
                "[{\"name\":\"chrome\",\"width\":1200,\"height\":800},{\"name\":\"firefox\",\"width\":1024,\"height\":768},"
                + "{\"deviceName\":\"iPhone X\",\"screenOrientation\":\"landscape\"},{\"iosDeviceInfo\":{\"deviceName\":\"iPhone 13\"}}]",
                Page("return JSON.stringify(__applitools.options.config.browsersInfo);"));
        }

        /// <summary>
        /// The window check's name, fully and matchLevel come from Step Name, IsFullPage and Match
        /// Level; the region check takes its selector from the Region Selector under Check Type.
        /// </summary>
        [Fact]
        public void EyesCheck_sends_a_window_and_a_region_checkpoint()
        {
            Open();

            Assert.True(Run("EyesCheck", CheckStep(Select("Check Type", "Window"))).Passed);
            Assert.True(Run("EyesCheck", CheckStep(Select("Check Type", "Region", Select("Region Selector", "#basket")))).Passed);

            Assert.Equal("{\"name\":\"Home\",\"fully\":true,\"matchLevel\":\"Strict\"}", Page("return JSON.stringify(__applitools.checks[0]);"));
            Assert.Equal("#basket", Page("return __applitools.checks[1].region;"));
        }

        /// <summary>
        /// The expected link is the configured server URL, then /app/test-results/, then the app
        /// name with its space escaped as %20, then the test name.
        /// </summary>
        [Fact]
        public void EyesClose_reports_the_results_link()
        {
            Open();

            ActionResult result = Close();

            Assert.True(result.Passed);
            Assert.Equal("All Tests Passed", result.Message);
            Assert.Equal("https://eyes.test/app/test-results/Bob's%20Shop/Home/1", result.Text);
        }

        /// <summary>
        /// The bad inputs in turn are a non-numeric window index, an empty view port height, a
        /// Region check without a Region Selector, an unknown match level, a non-boolean IsFullPage
        /// and a non-numeric EyesClose window index.
        /// </summary>
        [Fact]
        public void Input_mistakes_fail_validation_with_the_parameters_own_result()
        {
            AssertInvalid("EyesOpen", "Window Index", OpenStep("x"));
            AssertInvalid("EyesOpen", "Height", OpenStep("1", Input("View Port", "", Input("Width", "800"), Input("Height", ""))));
            AssertInvalid("EyesCheck", "Check Type", CheckStep(Select("Check Type", "Region")));
            AssertInvalid("EyesCheck", "Match Level", CheckStep(Select("Check Type", "Window"), matchLevel: "Pixel"));
            AssertInvalid("EyesCheck", "IsFullPage", CheckStep(Select("Check Type", "Window"), isFullPage: "yes"));
            AssertInvalid("EyesClose", "Window Index", Select("Caption", "*Shop*", Select("Window Index", "x")));
        }

        [Fact]
        public void Configuration_sets_the_api_key_and_the_default_layout_breakpoints()
        {
            MainConfiguration.Instance.Set("APIKey", null);
            Assert.Throws<KeyNotFoundException>(() => Open());

            MainConfiguration.Instance.Set("APIKey", "key-1");
            // The check without its own breakpoints takes the configured "all" as true, while the
            // step's "500, 1000" wins and is recorded as 500 and 1000.
            MainConfiguration.Instance.Set("LayoutBreakpoints", "all");
            Open();
            Run("EyesCheck", CheckStep(Select("Check Type", "Window")));
            Run("EyesCheck", CheckStep(Select("Check Type", "Window"), layoutBreakpoints: "500, 1000"));
            Assert.Equal("true|500,1000", Page("return __applitools.checks.map(c => c.layoutBreakpoints).join('|');"));

            // With neither a setting nor a step value, the key is absent; reading checks[0] relies
            // on the new Open starting the checks list again.
            MainConfiguration.Instance.Set("LayoutBreakpoints", null);
            Open();
            Run("EyesCheck", CheckStep(Select("Check Type", "Window")));
            Assert.Equal("false", Page("return 'layoutBreakpoints' in __applitools.checks[0];"));
        }

        [Fact]
        public void Extension_errors_reach_the_step()
        {
            // The page's openEyes is replaced by one that rejects, and its message is expected on
            // the AutomationException.
            RunInPage("__applitools.openEyes = function () { return Promise.reject(new Error('Invalid API key')); };");
            Assert.Equal("Invalid API key", Assert.Throws<AutomationException>(() => Open()).Message);

            OpenWindow();
            Open("2");
            RunInPage("__applitools.eyes.close = function () { return Promise.reject(new Error('Diffs found')); };", window: 1);
            // With FailOnError unset, a rejected close still passes and puts the rejection message
            // in Text.
            ActionResult unresolved = Close("2");
            Assert.True(unresolved.Passed);
            Assert.Equal("Some Tests are Unresolved", unresolved.Message);
            Assert.Equal("Diffs found", unresolved.Text);

            // The session of window 2 ended with the close, so a check on it is expected to throw.
            Assert.Equal("Eyes connection not open", Assert.Throws<AutomationException>(() => Run("EyesCheck", CheckStep(Select("Check Type", "Window"), windowIndex: "2"))).Message);

            // Now the same rejection gives a failed result that carries the message.
            MainConfiguration.Instance.Set("FailOnError", "true");
            Open("2");
            RunInPage("__applitools.eyes.close = function () { return Promise.reject(new Error('Diffs found')); };", window: 1);
            ActionResult failed = Close("2");
            Assert.False(failed.Passed);
            Assert.Equal("Diffs found", failed.Message);
        }

        [Fact]
        public void Window_index_picks_the_window_of_that_caption()
        {
            OpenWindow();

            Open("2");
            Run("EyesCheck", CheckStep(Select("Check Type", "Window"), windowIndex: "2"));

            // Only the second window got the session and its one check.
            Assert.Equal("undefined", Page("return typeof __applitools.options;"));
            Assert.Equal("Bob's Shop|1", Page("return __applitools.options.config.appName + '|' + __applitools.checks.length;", window: 1));

            // With no window left, the caption search finds nothing; Dispose's second Close then
            // removes nothing.
            windows.ForEach(window => window.Close());
            Assert.Equal("Browser could not be found.", Assert.Throws<AutomationException>(() => Close()).Message);
        }

        private void OpenWindow()
        {
            windows.Add(BrowserWindow.Open("Bob's Shop - Home"));
        }

        // Runs the script as a function body in a window's page and returns its value.
        private string Page(string script, int window = 0)
        {
            // The script runs as a function body, so it must return; the value comes back as text,
            // hence "undefined" and "false" are compared as strings.
            return windows[window].GetJavaScriptResult(script);
        }

        // Runs the script as it stands in a window's page, as a test's own script in that page.
        private void RunInPage(string script, int window = 0)
        {
            // The script runs at the page's top level, so assigning to __applitools members
            // replaces the extension's ones in that page.
            windows[window].ExecuteJavaScriptInDocument(windows[window], script);
        }

        // Creates the task as the engine does, by its name through its (Validator) constructor, and runs the step.
        private static ActionResult Run(string name, params Parameter[] step)
        {
            // Single throws unless exactly one add-in type carries this name, and ?. skips types
            // without the attribute.
            Type type = typeof(ApplitoolsEyesOpen).Assembly.GetTypes().Single(t => t.GetCustomAttribute<SpecialExecutionTaskNameAttribute>()?.Name == name);
            // Activator needs a constructor that takes one Validator.
            var task = (SpecialExecutionTask)Activator.CreateInstance(type, Validator.Default());
            return task.Execute(new TestAction(step));
        }

        private static void AssertInvalid(string name, string parameterName, params Parameter[] step)
        {
            ActionResult result = Run(name, step);

            Assert.False(result.Passed);
            Assert.Equal("Validation of input failed", result.Message);
            // Only the top-level parameters and their direct children are searched, so a bad input
            // may sit at most one level down, as Height does under View Port.
            Assert.Contains(step.SelectMany(p => p.Children.Prepend(p)), p => p.Name == parameterName && p.Result is { Passed: false });
        }

        private static ActionResult Open(string windowIndex = "1")
        {
            return Run("EyesOpen", OpenStep(windowIndex));
        }

        private static ActionResult Close(string windowIndex = "1")
        {
            // Close's Caption and Window Index are Select parameters, while Open's are Input;
            // lookups match a child only in a requested mode.
            return Run("EyesClose", Select("Caption", "*Shop*", Select("Window Index", windowIndex)));
        }

        private static Parameter[] OpenStep(string windowIndex, params Parameter[] more)
        {
            return new[]
            {
                Input("Caption", "*Shop*", Input("Window Index", windowIndex)),
                Input("App Name", "Bob's Shop"),
                Input("Test Name", "Home"),
                Input("BrowsersInfo", "",
                    Input("Browser", "", Input("Name", "chrome"), Input("Width", "1200"), Input("Height", "800")),
                    Input("Browser", "", Input("Name", "firefox"), Input("Width", "1024"), Input("Height", "768")),
                    Input("Device", "", Input("Name", "iPhone X"), Input("Orientation", "Landscape")),
                    Input("iOS Device", "", Input("Device Name", "iPhone 13"))),
                Input("BatchInfo", "", Input("Batch Name", "Nightly"), Input("Batch Id", "nightly-1")),
            }.Concat(more).ToArray();
        }

        /// <summary>
        /// An empty Layout Breakpoints leaves the breakpoints to the configuration.
        /// </summary>
        private static Parameter[] CheckStep(Parameter checkType, string matchLevel = "Strict", string isFullPage = "True", string layoutBreakpoints = "", string windowIndex = "1")
        {
            return new[]
            {
                Select("Caption", "*Shop*", Select("Window Index", windowIndex)),
                Select("Step Name", "Home"),
                Select("Match Level", matchLevel),
                checkType,
                Select("IsFullPage", isFullPage),
                Select("Layout Breakpoints", layoutBreakpoints),
            };
        }

        private static Parameter Input(string name, string value, params Parameter[] children)
        {
            return new Parameter(name, value, ActionMode.Input, children);
        }

        private static Parameter Select(string name, string value, params Parameter[] children)
        {
            return new Parameter(name, value, ActionMode.Select, children);
        }
    }
}
