// Stand-in for the engine's representations of what it finds on screen: here, the open browser windows.
namespace Sellevia.Automation.Engines.Representations
{
    using Sellevia.Automation.Engines.Technicals;

    public interface IRepresentation
    {
        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        ITechnical Technical { get; }
    }
}

namespace Sellevia.Automation.Engines.Representations.Controllers
{
    using System.Collections.Generic;
    using System.Linq;
    using Sellevia.Automation.Engines.Technicals;
    using Sellevia.Automation.Engines.Technicals.Html;

    public interface IControllerSearchResult<out T>
    {
        T Result { get; }
    }

    public interface IRootRepresentationController
    {
        IEnumerable<IControllerSearchResult<IRepresentation>> Search();
    }

    public static class RepresentationControllerFactory
    {
        public static IRootRepresentationController CreateRepresentationController(ISearchQuery searchQuery)
        {
            return new WindowController(searchQuery.Caption);
        }

        private class WindowController : IRootRepresentationController
        {
            private readonly string caption;

            public WindowController(string caption)
            {
                this.caption = caption;
            }

            // One result per open window whose caption matches, in the order the windows were opened.
            public IEnumerable<IControllerSearchResult<IRepresentation>> Search()
            {
                return BrowserWindow.WithCaption(caption).Select(window => new WindowResult(window)).ToList();
            }
        }

        private class WindowResult : IControllerSearchResult<IRepresentation>, IRepresentation, IAdapter
        {
            public WindowResult(ITechnical technical)
            {
                Technical = technical;
            }

            public IRepresentation Result
            {
                get { return this; }
            }

            public IAdapter Adapter
            {
                get { return this; }
            }

            public ITechnical Technical { get; }
        }
    }
}
