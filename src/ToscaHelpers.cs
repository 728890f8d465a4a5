/*
 * Finds the HTML document of a browser window by its caption, for special execution test actions,
 * and retries when the lookup fails. One GetBrowserDocument overload builds an Html search query
 * from the caption and runs it through a representation controller, then picks a window by a
 * one-based index. The other overload hands the lookup to ExecuteJavaScriptBase. Both try up to
 * three times with a five-second pause after each failure. They throw if no document was found or
 * if the document is still busy.
 */
namespace Sellevia.Automation.Applitools.UFG
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Threading;
    using Sellevia.Automation.AutomationInstructions.TestActions;
    using Sellevia.Automation.Contract;
    using Sellevia.Automation.Engines.Representations.Controllers;
    using Sellevia.Automation.Engines.Technicals.Html;
    using Sellevia.Automation.Execution;
    using Sellevia.Automation.Engines;
    using Sellevia.Automation.Creation;
    using Sellevia.Automation.Engines.Representations;
    using Sellevia.Automation.Engines.SpecialExecutionTasks.Html;

    public static class ToscaHelpers
    {

        /// <summary>
        /// Wraps the caption in an HtmlDocument module whose parameters are Engine=Html and the
        /// caption as a verification value, so the query factory matches open HTML documents by
        /// caption.
        /// </summary>
        private static ISearchQuery CreateSearchQuery(string caption)
        {
            List<XParam> searchParameters = new List<XParam>
                {
                    new XParam("", "Engine", "Html", ParamType.String),
                    new XParam("", "Caption", caption, ParamType.VerificationValue)
                };

            Module module = new Module("", "", searchParameters, "HtmlDocument", new Dictionary<string, byte[]>(), InterfaceType.Named);

            return SearchQueryFactory.CreateSearchQuery(module);
        }

        /// <summary>
        /// windowIndex is one-based: index 1 selects the first search result. An index past the
        /// result count makes the list indexer throw instead of raising the not-found exception.
        /// </summary>
        private static IHtmlDocumentTechnical SearchWindowFromCaption(string caption, ISpecialExecutionTaskTestAction testAction, int windowIndex)
        {
            ISearchQuery searchQuery = CreateSearchQuery(caption);
            IRootRepresentationController controller = RepresentationControllerFactory.CreateRepresentationController(searchQuery);
            IEnumerable<IControllerSearchResult<IRepresentation>> results = controller.Search();
            List<IControllerSearchResult<IRepresentation>> res = results.ToList();
            // An empty result list means no window matches the caption.
            if (res.Count == 0)
            {
                throw new AutomationException(new HtmlRootControlNotFoundActionResult(testAction, Validator.Default()), AutomationException.SynchronizationAction.None);
            }

            IControllerSearchResult<IRepresentation> frame = res[windowIndex - 1];

            if (frame == null)
            {
                throw new AutomationException(new HtmlRootControlNotFoundActionResult(testAction, Validator.Default()), AutomationException.SynchronizationAction.None);
            }

            // The result's technical object must be an HTML document technical; any other kind is
            // treated as not found.
            IHtmlDocumentTechnical document = res[windowIndex - 1].Result.Adapter.Technical as IHtmlDocumentTechnical;

            if (document == null)
            {
                throw new AutomationException(new HtmlRootControlNotFoundActionResult(testAction, Validator.Default()), AutomationException.SynchronizationAction.None);
            }

            return document;
        }

        /// <summary>
        /// Any exception from the search, including a bad window index, is swallowed and counts as
        /// one failed try. With three tries and a five-second sleep after each failure, a missing
        /// window blocks for about fifteen seconds before the final throw.
        /// </summary>
        public static IHtmlDocumentTechnical GetBrowserDocument(ISpecialExecutionTaskTestAction testAction, IParameter caption, int windowIndex)
        {
            // Retry Loop for reading the current html document after execute javascript

            IHtmlDocumentTechnical document = null;
            bool handleBrowserLoading = true;
            int tries = 3;

            // The loop stops once a document is found or the tries reach zero.
            while (handleBrowserLoading && tries > 0)
            {
                try
                {
                    document = SearchWindowFromCaption(caption.GetAsVerificationValue().Value, testAction, windowIndex);
                }
                catch
                {
                    // just keep going...
                    document = null;
                }

                if (document == null)
                {
                    tries--;
                    Thread.Sleep(5000);
                }
                else
                {
                    handleBrowserLoading = false;
                }
            }

            // A document that was found but still reports Busy is also rejected, with no extra
            // wait.
            if (document == null || document.Busy)
            {
                throw new AutomationException(new NotFoundFailedActionResult("Browser could not be found.", "", ""), AutomationException.SynchronizationAction.None);
            }

            return document;
        }

        /// <summary>
        /// Uses the same retry pattern, but without a window index. If it still fails, it throws an
        /// exception that carries only a message instead of a not-found action result.
        /// </summary>
        public static IHtmlDocumentTechnical GetBrowserDocument(ISpecialExecutionTaskTestAction testAction, IParameter caption)
        {
            // Retry Loop for reading the current html document after execute javascript

            IHtmlDocumentTechnical document = null;
            bool handleBrowserLoading = true;
            int tries = 3;

            while (handleBrowserLoading && tries > 0)
            {
                try
                {
                    document = ExecuteJavaScriptBase.GetHtmlDocumentFromCaption(caption.GetAsVerificationValue().Value, testAction);
                }
                catch
                {
                    // just keep going...
                    document = null;
                }

                if (document == null)
                {
                    tries--;
                    Thread.Sleep(5000);
                }
                else
                {
                    handleBrowserLoading = false;
                }
            }

            // The Busy check happens once, after the loop, so a busy document is never retried.
            if (document == null || document.Busy)
            {
                throw new AutomationException("Browser document could not be retrieved", AutomationException.SynchronizationAction.None);
            }

            return document;
        }
    }
}
