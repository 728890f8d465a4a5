/*
 * Runs a visual check of a browser page through the shared eyes session held by
 * ApplitoolsEyesResource. Execute reads the caption, window index, step name, match level, check
 * type, full-page and breakpoint parameters, converts them, and records a failed result on each
 * parameter that is invalid. If any conversion failed it returns a failed result without touching
 * the browser; otherwise it resolves the browser document and calls CheckWindow or CheckRegion on
 * the singleton. The session must already be open, since both check methods throw when the
 * singleton's IsEyesOpen flag is false.
 */
using Sellevia.Automation.AutomationInstructions.Dynamic.Values;
using Sellevia.Automation.AutomationInstructions.TestActions;
using Sellevia.Automation.Applitools.UFG;
using Sellevia.Automation.Applitools.UFG.Resource;
using Sellevia.Automation.Creation;
using Sellevia.Automation.Engines;
using Sellevia.Automation.Engines.SpecialExecutionTasks;
using Sellevia.Automation.Engines.SpecialExecutionTasks.Attributes;
using Sellevia.Automation.SpecialExecutionTasks.Resource;

namespace Sellevia.Automation.SpecialExecutionTasks
{
    [SpecialExecutionTaskName("EyesCheck")]
    public class ApplitoolsEyesCheck : SpecialExecutionTask
    {
        public ApplitoolsEyesCheck(Validator validator) : base(validator)
        {
        }

        public override bool EnableSynchronization
        {
            get
            {
                return true;
            }
        }

        public override ActionResult Execute(ISpecialExecutionTaskTestAction testAction)
        {
            //Get all parameters to check
            IParameter captionParameter = testAction.GetParameter("Caption", false, new[] { ActionMode.Select });
            IParameter windowIndexParameter = captionParameter.GetChildParameter("Window Index", true, new[] { ActionMode.Select });
            IParameter stepNameParameter = testAction.GetParameter("Step Name", false, new[] { ActionMode.Select });
            IParameter matchLevelParameter = testAction.GetParameter("Match Level", true, new[] { ActionMode.Select });
            IParameter checkTypeParameter = testAction.GetParameter("Check Type", false, new[] { ActionMode.Select });
            IParameter regionSelectorParameter = null;
            IParameter isFullPageParameter = testAction.GetParameter("IsFullPage", true, new[] { ActionMode.Select });
            IParameter breakpointParameter = testAction.GetParameter("Layout Breakpoints", true, new[] { ActionMode.Select });

            //Info that parameters are not OK
            bool inputValidationFailed = false;

            //Convert values to technical values
            int windowIndex = 1; //default just in case it is not found. In this case, there would be only one tab
            // Window Index is a child of Caption, and when it is absent the default of 1 stays. A
            // non-integer such as "two" marks the parameter failed and leaves windowIndex at 0,
            // but the early return below stops that value from being used.
            if (windowIndexParameter != null && !int.TryParse(windowIndexParameter.GetAsInputValue().Value, out windowIndex))
            {
                testAction.SetResultForParameter(windowIndexParameter, new UnknownFailedActionResult("Window Index is not a valid integer", "Window Index is not a valid integer", windowIndexParameter.GetAsInputValue().Value));
                inputValidationFailed = true;
            }

            //Special parameteres not mandatory
            if (checkTypeParameter.GetAsInputValue().Value.ToLower() == "region")
            {
                regionSelectorParameter = checkTypeParameter.GetChildParameter("Region Selector", false, new[] { ActionMode.Select });
                if (regionSelectorParameter == null || regionSelectorParameter.GetAsInputValue().Value.Trim() == "") //required if Region check type
                {
                    testAction.SetResultForParameter(checkTypeParameter, new NotFoundFailedActionResult("Region Selector needs to be provided if Check Type is Region.", "", ""));
                    inputValidationFailed = true;
                }
            }

            //Not mandatory with default, so we don't check for nulls
            MatchLevel matchLevel = MatchLevel.None;
            // Parsing ignores case, so "strict" and "Strict" map to the same member; an empty
            // value fails and marks the parameter.
            if (!System.Enum.TryParse(matchLevelParameter.GetAsInputValue().Value, true, out matchLevel))
            {
                testAction.SetResultForParameter(matchLevelParameter, new UnknownFailedActionResult("Match Level is not an accepted value.", "Match Level is not an accepted value.", matchLevelParameter.GetAsInputValue().Value));
                inputValidationFailed = true;
            }

            bool isFullPage = false;
            // bool.TryParse accepts only true or false in any letter case, so values such as "1",
            // "yes" or an empty string fail validation.
            if(!bool.TryParse(isFullPageParameter.GetAsInputValue().Value, out isFullPage))
            {
                testAction.SetResultForParameter(isFullPageParameter, new UnknownFailedActionResult("IsFullPage should be either True or False", "IsFullPage should be either True or False", isFullPageParameter.GetAsInputValue().Value));
                inputValidationFailed = true;
            }

            // Every check runs before this return, so each invalid parameter gets its own result
            // in one run.
            if (inputValidationFailed)
            {
                return new UnknownFailedActionResult("Validation of input failed");
            }

            ApplitoolsEyesResource ApplitoolsInstance = ApplitoolsEyesResource.Instance;
            var browser = ToscaHelpers.GetBrowserDocument(testAction, captionParameter, windowIndex);
            switch (checkTypeParameter?.GetAsInputValue().Value.ToLower())
            {
                case "window":
                    ApplitoolsInstance.CheckWindow(browser, stepNameParameter.GetAsInputValue().Value, matchLevel, isFullPage, breakpointParameter.GetAsInputValue().Value);
                    break;
                case "region":
                    // regionSelectorParameter is non-null here because a missing selector for the
                    // region type has already returned above.
                    ApplitoolsInstance.CheckRegion(browser, stepNameParameter.GetAsInputValue().Value, matchLevel, regionSelectorParameter.GetAsInputValue().Value, isFullPage, breakpointParameter.GetAsInputValue().Value);
                    break;
                default:
                    // Any other check type falls back to a window check with full page forced off,
                    // ignoring IsFullPage.
                    ApplitoolsInstance.CheckWindow(browser, stepNameParameter.GetAsInputValue().Value, matchLevel, false, breakpointParameter.GetAsInputValue().Value);
                    break;
            }

            // Failures of the visual check itself surface as an AutomationException thrown from
            // the resource, not as a returned failed result.
            return new PassedActionResult();
        }
    }
}
