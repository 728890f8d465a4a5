// Stand-in for the test-automation engine's API that the add-in's special execution tasks build on:
// the validator, action results, search queries, the task base class and its name attribute, and exceptions.
namespace Sellevia.Automation.Creation
{
    public class Validator
    {
        public static Validator Default()
        {
            return new Validator();
        }
    }
}

namespace Sellevia.Automation.Engines
{
    using System.Linq;
    using Sellevia.Automation.AutomationInstructions.TestActions;
    using Sellevia.Automation.Contract;
    using Sellevia.Automation.Creation;

    public abstract class ActionResult
    {
        protected ActionResult(bool passed, string message, string text)
        {
            Passed = passed;
            Message = message;
            Text = text;
        }

        public bool Passed { get; }

        public string Message { get; }

        public string Text { get; }
    }

    public class PassedActionResult : ActionResult
    {
        public PassedActionResult() : this(string.Empty, string.Empty)
        {
        }

        public PassedActionResult(string message, string text) : base(true, message, text)
        {
        }
    }

    public class UnknownFailedActionResult : ActionResult
    {
        public UnknownFailedActionResult(string message) : this(message, string.Empty, string.Empty)
        {
        }

        public UnknownFailedActionResult(string message, string text, string actual) : base(false, message, text)
        {
        }
    }

    public class NotFoundFailedActionResult : ActionResult
    {
        public NotFoundFailedActionResult(string message, string text, string actual) : base(false, message, text)
        {
        }
    }

    public class HtmlRootControlNotFoundActionResult : ActionResult
    {
        public HtmlRootControlNotFoundActionResult(ISpecialExecutionTaskTestAction testAction, Validator validator)
            : base(false, "Html root control not found", string.Empty)
        {
        }
    }

    // What to search for: the stand-in searches browser windows by their caption.
    public interface ISearchQuery
    {
        string Caption { get; }
    }

    public static class SearchQueryFactory
    {
        public static ISearchQuery CreateSearchQuery(Module module)
        {
            return new CaptionQuery(module.Params.First(p => p.Name == "Caption").Value);
        }

        private class CaptionQuery : ISearchQuery
        {
            public CaptionQuery(string caption)
            {
                Caption = caption;
            }

            public string Caption { get; }
        }
    }
}

namespace Sellevia.Automation.Engines.SpecialExecutionTasks
{
    using Sellevia.Automation.AutomationInstructions.TestActions;
    using Sellevia.Automation.Creation;

    public abstract class SpecialExecutionTask
    {
        protected SpecialExecutionTask(Validator validator)
        {
        }

        public virtual bool EnableSynchronization
        {
            get { return false; }
        }

        public abstract ActionResult Execute(ISpecialExecutionTaskTestAction testAction);
    }
}

namespace Sellevia.Automation.Engines.SpecialExecutionTasks.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SpecialExecutionTaskNameAttribute : Attribute
    {
        public SpecialExecutionTaskNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Sellevia.Automation.Engines.SpecialExecutionTasks.Html
{
    using System.Linq;
    using Sellevia.Automation.AutomationInstructions.TestActions;
    using Sellevia.Automation.Engines.Technicals.Html;

    public static class ExecuteJavaScriptBase
    {
        // The first open window whose caption matches, else null.
        public static IHtmlDocumentTechnical GetHtmlDocumentFromCaption(string caption, ISpecialExecutionTaskTestAction testAction)
        {
            return BrowserWindow.WithCaption(caption).FirstOrDefault();
        }
    }
}

namespace Sellevia.Automation.Execution
{
    using System;
    using Sellevia.Automation.Engines;

    public class AutomationException : Exception
    {
        public enum SynchronizationAction
        {
            None,
            Ignore
        }

        public AutomationException(string message) : base(message)
        {
        }

        public AutomationException(string message, SynchronizationAction synchronizationAction) : base(message)
        {
        }

        public AutomationException(ActionResult result, SynchronizationAction synchronizationAction) : base(result.Message)
        {
        }
    }
}

namespace Sellevia.Automation.Contract
{
    using System.Collections.Generic;

    public enum ParamType
    {
        String,
        VerificationValue
    }

    public enum InterfaceType
    {
        Named
    }

    public class XParam
    {
        public XParam(string id, string name, string value, ParamType paramType)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }

    public class Module
    {
        public Module(string id, string name, List<XParam> xParams, string className, Dictionary<string, byte[]> attachments, InterfaceType interfaceType)
        {
            Params = xParams;
        }

        public List<XParam> Params { get; }
    }
}
