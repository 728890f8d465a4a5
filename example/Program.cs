// The start: does the engine's part, on the stand-in, and runs EyesOpen, EyesCheck (window and region) and EyesClose.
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
using Sellevia.Automation.SpecialExecutionTasks;

// Sets the engine's configuration and opens a browser window, then collects every type in the task
// assembly that has a name attribute, keyed by that name, and runs four steps in order: open, a
// window check, a region check and close. Each step is a TestAction built from a tree of Input or
// Select parameters. Run creates the task, prints its result or the exception message, then walks
// the parameter tree. The later steps use the same caption pattern as the open step.
MainConfiguration.Instance.Set("ApplitoolsCloud", "https://eyes.example.com");
MainConfiguration.Instance.Set("APIKey", "example-api-key");
MainConfiguration.Instance.Set("LayoutBreakpoints", "all");
BrowserWindow.Open("Bob's Shop - Home");

// The engine finds each special execution task by its name and creates it through its (Validator) constructor.
var tasks = typeof(ApplitoolsEyesOpen).Assembly.GetTypes()
    .Where(type => type.GetCustomAttribute<SpecialExecutionTaskNameAttribute>() != null)
    .ToDictionary(type => type.GetCustomAttribute<SpecialExecutionTaskNameAttribute>().Name);

// The two helpers differ only in ActionMode; the children make nested groups such as BrowsersInfo
// below.
Parameter Input(string name, string value, params Parameter[] children) => new Parameter(name, value, ActionMode.Input, children);
Parameter Select(string name, string value, params Parameter[] children) => new Parameter(name, value, ActionMode.Select, children);

Run("EyesOpen", new TestAction(
    Input("Caption", "*Shop*"),
    Input("App Name", "Bob's Shop"),
    Input("Test Name", "Home page"),
    Input("BrowsersInfo", "",
        Input("Browser", "", Input("Name", "chrome"), Input("Width", "1200"), Input("Height", "800")),
        Input("Browser", "", Input("Name", "firefox"), Input("Width", "1024"), Input("Height", "768")),
        Input("Device", "", Input("Name", "iPhone X"), Input("Orientation", "Landscape"))),
    Input("BatchInfo", "", Input("Batch Name", "Nightly"), Input("Batch Id", "nightly-1"))));
Run("EyesCheck", new TestAction(
    Select("Caption", "*Shop*"),
    Select("Step Name", "Home"),
    Select("Match Level", "Strict"),
    Select("Check Type", "Window"),
    Select("IsFullPage", "True"),
    Select("Layout Breakpoints", "")));
// Here the region selector sits under Check Type, and the breakpoints are one comma-separated
// string.
Run("EyesCheck", new TestAction(
    Select("Caption", "*Shop*"),
    Select("Step Name", "Basket"),
    Select("Match Level", "Layout"),
    Select("Check Type", "Region", Select("Region Selector", "#basket")),
    Select("IsFullPage", "False"),
    Select("Layout Breakpoints", "500, 1000")));
Run("EyesClose", new TestAction(Select("Caption", "*Shop*")));

void Run(string name, TestAction step)
{
    // CreateInstance picks the constructor that takes a Validator; an unknown name makes the
    // lookup throw outside the try, which ends the program.
    var task = (SpecialExecutionTask)Activator.CreateInstance(tasks[name], Validator.Default());
    try
    {
        Print(name, task.Execute(step));
    }
    catch (Exception ex)
    {
        // The engine reports an exception out of a task as the step's failure.
        Console.WriteLine($"{name}: failed: {ex.Message}");
    }

    // This runs after success and after failure, so parameter results set before an exception
    // still print.
    PrintParameterResults(step.Parameters);
}

void Print(string name, ActionResult result)
{
    // Null or empty parts are dropped, so a passed result with no message and the text "ok" prints
    // as "EyesOpen: passed: ok".
    var parts = new[] { result.Passed ? "passed" : "failed", result.Message, result.Text };
    Console.WriteLine($"{name}: {string.Join(": ", parts.Where(part => !string.IsNullOrEmpty(part)))}");
}

void PrintParameterResults(IEnumerable<Parameter> parameters)
{
    foreach (var parameter in parameters)
    {
        // Children are visited even when the parent has no result, and every level gets the same
        // two-space indent.
        if (parameter.Result != null)
        {
            Print("  " + parameter.Name, parameter.Result);
        }

        PrintParameterResults(parameter.Children);
    }
}
