/*
 * A contract for listing widgets in the site layout, either all of them or by region, and for
 * adding or removing them inside a parent element.
 */
using PelvoNia.Extension;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelvoNia.BloggerDotCore.Interface
{
    public interface IWidgetService
    {
        /// <summary>
        /// WidgetService resolves this to wwwroot/index.html under the content root.
        /// </summary>
        string LayoutPath { get; }
        Task<HashSet<Widget>> GetWidgets();
        Task<IEnumerable<Widget>> GetLayoutWidgets(LayoutEnum layout);
        Task<IEnumerable<Widget>> GetLayoutWidgets(string layout);
        Task<Layout> GetLayoutWidgets();
        Task AddWidget(string ParentTagName, string TagName, string WidgetName);
        Task RemoveWidget(string ParentTagName, int widgetIndex);

    }
}
