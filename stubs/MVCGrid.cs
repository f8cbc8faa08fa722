// Stand-in for the MVCGrid.Net library, which NuGet does not serve here: only the members that
// MVCGridConfig.cs and the views call. Html.MVCGrid(name) renders the grid on the server from the
// request's query string (<grid>_page, <grid>_sort, <grid>_dir, <grid>_<column>, <grid>_<option>).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using MVCGrid.Models;

namespace MVCGrid.Models
{
    public enum SortDirection { Unspecified, Asc, Dsc }

    public enum AuthorizationType { Authorized, AllowAnonymous }

    public class ColumnDefaults
    {
        public bool EnableSorting { get; set; }
    }

    public class QueryResult<T>
    {
        public IEnumerable<T> Items { get; set; }
        public int? TotalRecords { get; set; }
    }

    public class GridContext
    {
        public QueryOptions QueryOptions { get; set; }
    }

    public class QueryOptions
    {
        public Dictionary<string, string> Filters = new Dictionary<string, string>();
        public Dictionary<string, string> AdditionalQueryOptions = new Dictionary<string, string>();
        public string SortColumnName { get; set; }
        public SortDirection SortDirection { get; set; }
        public int PageIndex { get; set; }
        public int? ItemsPerPage { get; set; }

        public string GetFilterString(string columnName)
        {
            string value;
            return Filters.TryGetValue(columnName, out value) ? value : null;
        }

        public string GetAdditionalQueryOptionString(string name)
        {
            string value;
            return AdditionalQueryOptions.TryGetValue(name, out value) ? value : null;
        }

        public int? GetLimitOffset()
        {
            return PageIndex * ItemsPerPage;
        }

        public int? GetLimitRowcount()
        {
            return ItemsPerPage;
        }
    }

    public class GridColumn<T>
    {
        internal string Name, HeaderText = "", ValueTemplate;
        internal Func<T, string> ValueExpression;
        internal bool HtmlEncode = true, Filtering, Sorting, Visible = true;

        public GridColumn<T> WithHeaderText(string text) { HeaderText = text; return this; }
        public GridColumn<T> WithValueExpression(Func<T, string> expression) { ValueExpression = expression; return this; }
        public GridColumn<T> WithValueTemplate(string template) { ValueTemplate = template; return this; }
        public GridColumn<T> WithFiltering(bool enable) { Filtering = enable; return this; }
        public GridColumn<T> WithSorting(bool enable) { Sorting = enable; return this; }
        public GridColumn<T> WithHtmlEncoding(bool encode) { HtmlEncode = encode; return this; }
        public GridColumn<T> WithColumnName(string name) { Name = name; return this; }
        /// <summary>
        /// allowChangeVisibility is ignored here; MVCGrid.Net uses it to let users show or hide the
        /// column themselves.
        /// </summary>
        public GridColumn<T> WithVisibility(bool visible, bool allowChangeVisibility) { Visible = visible; return this; }
    }

    public class ColumnListBuilder<T>
    {
        internal readonly List<GridColumn<T>> Columns = new List<GridColumn<T>>();
        internal ColumnDefaults Defaults;

        public GridColumn<T> Add(string name)
        {
            var column = new GridColumn<T> { Name = name, Sorting = Defaults.EnableSorting };
            Columns.Add(column);
            return column;
        }
    }

    public interface IMVCGridDefinition
    {
        string Render(string name, NameValueCollection query);
    }

    public class MVCGridBuilder<T> : IMVCGridDefinition
    {
        private readonly ColumnListBuilder<T> columns = new ColumnListBuilder<T>();
        private bool sorting, paging, queryOnPageLoad = true;
        private string defaultSort, nextCaption = "Next", previousCaption = "Previous", summary = "{0} - {1} / {2}";
        private int itemsPerPage = 20;
        private string[] optionNames = new string[0];
        private Func<GridContext, QueryResult<T>> retrieve;

        public MVCGridBuilder(ColumnDefaults defaults) { columns.Defaults = defaults ?? new ColumnDefaults(); }

        public MVCGridBuilder<T> AddColumns(Action<ColumnListBuilder<T>> add) { add(columns); return this; }
        /// <summary>
        /// The authorization type is ignored. MVCGrid.Net uses it to refuse grid requests from
        /// unauthenticated users unless AllowAnonymous is set, whereas here the grid simply renders
        /// inside whatever page calls it.
        /// </summary>
        public MVCGridBuilder<T> WithAuthorizationType(AuthorizationType type) { return this; }
        public MVCGridBuilder<T> WithSorting(bool enable, string defaultSortColumn) { sorting = enable; defaultSort = defaultSortColumn; return this; }
        /// <summary>
        /// Only enable and perPage are kept. MVCGrid.Net uses allowChangePageSize and
        /// maxItemsPerPage to let the query string change the page size up to that maximum.
        /// </summary>
        public MVCGridBuilder<T> WithPaging(bool enable, int perPage, bool allowChangePageSize, int maxItemsPerPage) { paging = enable; itemsPerPage = perPage; return this; }
        public MVCGridBuilder<T> WithFiltering(bool enable) { return this; }
        public MVCGridBuilder<T> WithQueryOnPageLoad(bool enable) { queryOnPageLoad = enable; return this; }
        public MVCGridBuilder<T> WithPreloadData(bool enable) { return this; }
        public MVCGridBuilder<T> WithAdditionalQueryOptionNames(params string[] names) { optionNames = names; return this; }
        /// <summary>
        /// The message is dropped. MVCGrid.Net shows it while its AJAX request loads, but this stub
        /// renders on the server, so there is no loading step.
        /// </summary>
        public MVCGridBuilder<T> WithProcessingMessage(string message) { return this; }
        public MVCGridBuilder<T> WithNextButtonCaption(string caption) { nextCaption = caption; return this; }
        public MVCGridBuilder<T> WithPreviousButtonCaption(string caption) { previousCaption = caption; return this; }
        public MVCGridBuilder<T> WithSummaryMessage(string message) { summary = message; return this; }
        public MVCGridBuilder<T> WithRetrieveDataMethod(Func<GridContext, QueryResult<T>> method) { retrieve = method; return this; }

        public string Render(string name, NameValueCollection query)
        {
            string prefix = name + "_";
            int page;
            if (!int.TryParse(query[prefix + "page"], out page) || page < 1)
                page = 1;
            var options = new QueryOptions
            {
                SortColumnName = sorting ? query[prefix + "sort"] ?? defaultSort : null,
                SortDirection = query[prefix + "dir"] == "desc" ? SortDirection.Dsc : SortDirection.Asc,
                PageIndex = page - 1,
                ItemsPerPage = paging ? itemsPerPage : (int?)null
            };
            foreach (var column in columns.Columns.Where(c => c.Filtering))
                options.Filters[column.Name] = query[prefix + column.Name];
            foreach (string option in optionNames)
                options.AdditionalQueryOptions[option] = query[prefix + option];

            bool asked = queryOnPageLoad || query.AllKeys.Any(k => k != null && k.StartsWith(prefix));
            QueryResult<T> result = asked ? retrieve(new GridContext { QueryOptions = options }) : null;
            List<T> items = result?.Items?.ToList() ?? new List<T>();
            var visible = columns.Columns.Where(c => c.Visible).ToList();

            var html = new StringBuilder("<div class=\"mvcgrid\" id=\"MVCGrid_" + name + "\"><table class=\"table\"><thead><tr>");
            foreach (var column in visible)
            {
                bool asc = query[prefix + "sort"] == column.Name && query[prefix + "dir"] != "desc";
                html.Append("<th>").Append(sorting && column.Sorting
                    ? "<a href=\"" + Link(query, prefix + "sort", column.Name, prefix + "dir", asc ? "desc" : "asc") + "\">" + column.HeaderText + "</a>"
                    : column.HeaderText).Append("</th>");
            }
            html.Append("</tr></thead><tbody>");
            foreach (T item in items)
            {
                html.Append("<tr>");
                foreach (var column in visible)
                {
                    string value = column.ValueExpression == null ? "" : column.ValueExpression(item) ?? "";
                    if (column.ValueTemplate != null)
                        value = column.ValueTemplate.Replace("{value}", value);
                    html.Append("<td>").Append(column.HtmlEncode ? HttpUtility.HtmlEncode(value) : value).Append("</td>");
                }
                html.Append("</tr>");
            }
            html.Append("</tbody></table>");

            int first = (page - 1) * (paging ? itemsPerPage : 0), total = result?.TotalRecords ?? items.Count;
            html.Append("<div class=\"summary\">").Append(HttpUtility.HtmlEncode(string.Format(summary, items.Count == 0 ? 0 : first + 1, items.Count == 0 ? 0 : first + items.Count, total))).Append("</div>");
            if (page > 1)
                html.Append("<a class=\"previous\" href=\"" + Link(query, prefix + "page", (page - 1).ToString()) + "\">" + HttpUtility.HtmlEncode(previousCaption) + "</a> ");
            if (first + items.Count < total)
                html.Append("<a class=\"next\" href=\"" + Link(query, prefix + "page", (page + 1).ToString()) + "\">" + HttpUtility.HtmlEncode(nextCaption) + "</a>");
            return html.Append("</div>").ToString();
        }

        private static string Link(NameValueCollection query, params string[] pairs)
        {
            NameValueCollection copy = HttpUtility.ParseQueryString("");
            copy.Add(query);
            for (int i = 0; i < pairs.Length; i += 2)
                copy[pairs[i]] = pairs[i + 1];
            return HttpUtility.HtmlAttributeEncode("?" + copy);
        }
    }
}

namespace MVCGrid.Web
{
    public static class MVCGridDefinitionTable
    {
        private static readonly Dictionary<string, IMVCGridDefinition> grids = new Dictionary<string, IMVCGridDefinition>();

        public static void Add<T>(string name, MVCGridBuilder<T> builder)
        {
            grids[name] = builder;
        }

        internal static IMVCGridDefinition Get(string name)
        {
            return grids[name];
        }
    }

    public static class MVCGridHtmlExtensions
    {
        public static IHtmlString MVCGrid(this HtmlHelper helper, string name)
        {
            return new HtmlString(MVCGridDefinitionTable.Get(name).Render(name, helper.ViewContext.HttpContext.Request.QueryString));
        }
    }
}
