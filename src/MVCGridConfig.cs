/*
 * Registers three MVCGrid definitions: a sales dashboard, a Pack A quantity list and an
 * activity-permission list. It also supplies the server-side query that each grid calls for a page
 * of rows. A query opens its own CalculadoraEntities context and narrows an IQueryable with the
 * grid's filters or extra query options. It then records the filtered count, applies a default
 * ordering followed by the requested sort, and skips and takes the requested page before
 * materializing rows. RegisterGrids must run before any grid is rendered, because grids are found
 * in MVCGridDefinitionTable by the names given here. Exceptions inside a query are logged and
 * turned into an empty result.
 */
using MVCGrid.Web;
using System;
using System.Linq;
using System.Collections.Generic;
using CalculadoraTallas.Models;
using MVCGrid.Models;

namespace CalculadoraTallas
{
    /// <summary>
    /// Holds only static members. The three private query methods share no state, but each depends
    /// on the column-name strings set in RegisterGrids, because filter lookups and the lowercase
    /// sort switches use those exact names.
    /// </summary>
    public static class MVCGridConfig
    {
        /// <summary>
        /// Register one or more data grids
        /// </summary>
        public static void RegisterGrids()
        {
            //Configuración de columna por defecto
            //*Ordenar
            var gridColumnDefaults = new ColumnDefaults { EnableSorting = true }; //Que use el ordenado por omisión
            //Construcción del grid del dashboard
            MVCGridDefinitionTable.Add<CAL_Sales>("DashboardGrid", new MVCGridBuilder<CAL_Sales>(gridColumnDefaults)
               .WithAuthorizationType(AuthorizationType.AllowAnonymous)
               .AddColumns(cols =>
               {
                   // The name passed to cols.Add is the key that consultaDashboard reads back,
                   // through GetFilterString("Division") and the lowercase "division" sort case.
                   // Renaming a column here means changing both lookups in the query method.
                   cols.Add("Division")
                        .WithHeaderText("División")
                        .WithValueExpression(p => p.division)
                        .WithFiltering(true);
                   cols.Add("Subdivision")
                        .WithHeaderText("Subdivisión")
                        .WithValueExpression(p => p.subDivision)
                        .WithFiltering(true);
                   cols.Add("Grupo")
                       .WithHeaderText("Grupo")
                       .WithValueExpression(p => p.comercialGroup)
                       .WithFiltering(true);
                   cols.Add("Familia")
                       .WithHeaderText("Familia")
                       .WithValueExpression(p => p.family)
                       .WithFiltering(true);
                   cols.Add("Subfamilia")
                       .WithHeaderText("Subfamilia")
                       .WithValueExpression(p => p.subFamily)
                       .WithFiltering(true);
                   // Temporada is the only dashboard filter that consultaDashboard matches by
                   // equality. The other filterable text columns match by substring.
                   cols.Add("Temporada")
                       .WithHeaderText("Temporada")
                       .WithValueExpression(p => p.season)
                       .WithFiltering(true);
                   // Talla and TipoTalla have no filtering, so no filter value is read for them.
                   // They can still be sorted through the EnableSorting column default and the
                   // "talla" and "tipotalla" cases.
                   cols.Add("Talla")
                       .WithHeaderText("Talla")
                       .WithValueExpression(p => p.size);
                   cols.Add("TipoTalla")
                       .WithHeaderText("Tipo de Talla")
                       .WithValueExpression(p => p.typeSize);
                   // The shown value is the ToString text, but sorting on Ventas and Share happens
                   // on the entity fields inside consultaDashboard, not on this text.
                   cols.Add("Ventas")
                       .WithHeaderText("Ventas")
                       .WithValueExpression(p => p.sales.ToString());
                   cols.Add("Share")
                       .WithHeaderText("Share")
                       .WithValueExpression(p => p.share.ToString());
                   // HTML encoding is off so the template renders as a real button. Every {value}
                   // placeholder receives the row's idSales, which hands the row id to the page's
                   // editarShareVentana script function. WithSorting(false) overrides the
                   // EnableSorting column default for this column only.
                   cols.Add("Edit")
                        .WithHtmlEncoding(false)
                        .WithColumnName("Edit")
                        .WithVisibility(true, true)
                        .WithSorting(false)
                        .WithHeaderText(" ")
                        .WithValueExpression(p => p.idSales.ToString())
                        .WithValueTemplate("<button type = 'button' value = '{value}' class='btnEdit' onclick='editarShareVentana({value})'>" +
                                   "   <span class='glyphicon glyphicon-pencil'>" +
                                   "   </span></button>");
               })
               .WithSorting(true, "ID")
               .WithPaging(true, 10, true, 100)
               .WithFiltering(true)
               //Mensajes
               .WithProcessingMessage("Cargando")    //Mensaje de que está cargando
               .WithNextButtonCaption("Siguiente")          //Mensaje del botón de siguiente
               .WithPreviousButtonCaption("Anterior")  //Mensaje del botón de anterior
               .WithSummaryMessage("Mostrando {0} a {1} de {2} entradas") // Cuando existan más entradas
               .WithRetrieveDataMethod((context) =>
               {
                   // QueryOptions carries the grid's current filters, sort column, direction and
                   // paging. consultaDashboard turns all of them into one database query.
                   return consultaDashboard(context.QueryOptions);
               }));

            //Construcción del grid del pack A
            MVCGridDefinitionTable.Add<CAL_PackAQuantity>("PackAGrid", new MVCGridBuilder<CAL_PackAQuantity>(gridColumnDefaults)
               .WithAuthorizationType(AuthorizationType.AllowAnonymous)
               .AddColumns(cols =>
               {
                   // The column names here mirror those of the dashboard grid, because
                   // consultaPackA reads the same filter and sort keys.
                   cols.Add("Division")
                        .WithHeaderText("División")
                        .WithValueExpression(p => p.division)
                        .WithFiltering(true);
                   cols.Add("Subdivision")
                        .WithHeaderText("Subdivisión")
                        .WithValueExpression(p => p.subDivision)
                        .WithFiltering(true);
                   cols.Add("Grupo")
                       .WithHeaderText("Grupo")
                       .WithValueExpression(p => p.comercialGroup)
                       .WithFiltering(true);
                   cols.Add("Familia")
                       .WithHeaderText("Familia")
                       .WithValueExpression(p => p.family)
                       .WithFiltering(true);
                   cols.Add("Subfamilia")
                       .WithHeaderText("Subfamilia")
                       .WithValueExpression(p => p.subFamily)
                       .WithFiltering(true);
                   // Unlike the dashboard, this grid makes TipoTalla filterable, and consultaPackA
                   // matches it by equality rather than by substring.
                   cols.Add("TipoTalla")
                       .WithHeaderText("Tipo de talla")
                       .WithValueExpression(p => p.typeSize)
                       .WithFiltering(true);
                   // PackA has no case in the consultaPackA sort switch, so choosing it keeps the
                   // default idPackAQuantity order.
                   cols.Add("PackA")
                       .WithHeaderText("Tamaño Pack A")
                       .WithValueExpression(p => p.quantity.ToString());
                   // Edit and Delete both put idPackAQuantity into {value}, so the editarPackA and
                   // confirmDelete script functions receive the row id. The btn{value} and
                   // btnDelete{value} ids give each button an element id unique to its row.
                   cols.Add("Edit")
                        .WithHtmlEncoding(false)
                        .WithColumnName("Edit")
                        .WithVisibility(true, true)
                        .WithSorting(false)
                        .WithHeaderText(" ")
                        .WithValueExpression(p => p.idPackAQuantity.ToString())
                        .WithValueTemplate("<button type = 'button' value = '{value}' class='btnEdit' onclick='editarPackA({value})' id = 'btn{value}'>" +
                                   "   <span class='glyphicon glyphicon-pencil'>" +
                                   "   </span></button>");
                   cols.Add("Delete")
                        .WithHtmlEncoding(false)
                        .WithColumnName("Delete")
                        .WithVisibility(true, true)
                        .WithSorting(false)
                        .WithHeaderText(" ")
                        .WithValueExpression(p => p.idPackAQuantity.ToString())
                        .WithValueTemplate("<button type = 'button' value = '{value}' class='btnEdit' onclick='confirmDelete({value})' id = 'btnDelete{value}'>" +
                                   "   <span class='glyphicon glyphicon-trash'>" +
                                   "   </span></button>");
               })
               .WithSorting(true, "ID")
               .WithPaging(true, 10, true, 100)
               .WithFiltering(true)
               //Mensajes
               .WithProcessingMessage("Cargando")    //Mensaje de que está cargando
               .WithNextButtonCaption("Siguiente")          //Mensaje del botón de siguiente
               .WithPreviousButtonCaption("Anterior")  //Mensaje del botón de anterior
               .WithSummaryMessage("Mostrando {0} a {1} de {2} entradas") // Cuando existan más entradas
               .WithRetrieveDataMethod((context) =>
               {
                   // The retrieve method runs on every grid request, including each page change,
                   // sort or filter change.
                   return consultaPackA(context.QueryOptions);
               }));

            // This grid takes its inputs from the additional query options "profile" and
            // "description", which ConsultaActivities reads by those exact names. With
            // QueryOnPageLoad and PreloadData both off, no rows are fetched when the page first
            // renders.
            MVCGridDefinitionTable.Add<Activities>("ActivitiesGrid", new MVCGridBuilder<Activities>(gridColumnDefaults)
                .WithAuthorizationType(AuthorizationType.AllowAnonymous)
                .AddColumns(cols =>
                {
                    // IdActivity and Activity are the names that the lowercase sort switch in
                    // ConsultaActivities expects ("idactivity", "activity").
                    cols.Add("IdActivity")
                    .WithHeaderText("ID")
                    .WithValueExpression(p => p.ID.ToString());
                    cols.Add("Activity")
                    .WithHeaderText("Actividad")
                    .WithValueExpression(p => p.ACTIVITY)
                    .WithFiltering(true);
                    // Encoding is off so the icon markup renders. The header text is itself markup
                    // for the editSaveActivity button. Each cell shows a check icon when EXIST is
                    // "S", which ConsultaActivities sets for activities joined to the profile's
                    // permissions, and a cross icon for any other value.
                    cols.Add("aproved")
                    .WithHtmlEncoding(false)
                    .WithSorting(false)
                    .WithColumnName("Update")
                    .WithHeaderText("<button type='button' value='0' class='button-column' onclick='editSaveActivity()' id='editSave'>" +
                                "   <i class=\"fas fa-pencil-alt\"></i>" +
                                "</button>")
                    .WithValueExpression(p => p.EXIST == "S" ? "<i class=\"fas fa-check\"></i>" : "<i class=\"fas fa-times\"></i>");
                })
                .WithSorting(true, "ID")
                .WithPaging(true, 10, true, 100)
                .WithFiltering(true)
                .WithQueryOnPageLoad(false)
                .WithPreloadData(false)

                .WithAdditionalQueryOptionNames("profile", "description")
                .WithProcessingMessage("Cargando")    
                .WithNextButtonCaption("Siguiente")         
                .WithPreviousButtonCaption("Anterior")  
                .WithSummaryMessage("Mostrando {0} a {1} de {2} entradas") 
                .WithRetrieveDataMethod((context) =>
                {
                    // The additional query options reach ConsultaActivities inside the same
                    // QueryOptions object as the sort and paging values.
                    return ConsultaActivities(context.QueryOptions);
                }));
        }

        /// <summary>
        /// Builds the dashboard page as one deferred query. Each filter adds a Where clause, and
        /// nothing reaches the database until Count and ToList.
        /// </summary>
        private static QueryResult<CAL_Sales> consultaDashboard(QueryOptions options)
        {
            try
            {
                // Filled in two steps: TotalRecords after filtering, and Items after sorting and
                // paging.
                QueryResult<CAL_Sales> result = new QueryResult<CAL_Sales>();

                // The context lives only for this call. ToList must stay inside the using block,
                // because the query is deferred and would otherwise run after the context is
                // disposed.
                using (CalculadoraEntities dbContext = new CalculadoraEntities())
                {
                    IQueryable<CAL_Sales> listSales = dbContext.CAL_Sales.AsQueryable();

                    // Season uses exact equality, so only a complete season value matches. A null,
                    // empty or whitespace filter skips this Where entirely, as with every filter
                    // below.
                    String season = options.GetFilterString("Temporada");
                    if (!string.IsNullOrWhiteSpace(season))
                    {
                        listSales = listSales.Where(x => x.season == season);
                    }

                    string division = options.GetFilterString("Division");
                    if (!string.IsNullOrWhiteSpace(division))
                    {
                        // Contains makes this a substring match. For example, a filter of "ab"
                        // keeps divisions such as "abc" and "cab".
                        listSales = listSales.Where(x => x.division.Contains(division));
                    }

                    String subdivision = options.GetFilterString("Subdivision");
                    if (!string.IsNullOrWhiteSpace(subdivision))
                    {
                        listSales = listSales.Where(x => x.subDivision.Contains(subdivision));
                    }

                    String grupo = options.GetFilterString("Grupo");
                    if (!string.IsNullOrWhiteSpace(grupo))
                    {
                        listSales = listSales.Where(x => x.comercialGroup.Contains(grupo));
                    }

                    String familia = options.GetFilterString("Familia");
                    if (!string.IsNullOrWhiteSpace(familia))
                    {
                        listSales = listSales.Where(x => x.family.Contains(familia));
                    }

                    String subfamilia = options.GetFilterString("Subfamilia");
                    if (!string.IsNullOrWhiteSpace(subfamilia))
                    {
                        listSales = listSales.Where(x => x.subFamily.Contains(subfamilia));
                    }

                    // The total is counted after filtering but before paging. The summary's {2}
                    // therefore reports all matching rows, not only the current page.
                    result.TotalRecords = listSales.Count();
                    // The idSales order gives Skip a defined order when no sort case applies. A
                    // matching case below replaces it with OrderBy rather than ThenBy, so idSales
                    // is not kept as a tie-breaker.
                    listSales = listSales.OrderBy(c => c.idSales);

                    // The requested column name is lowercased and compared with the grid's column
                    // names. A name that matches no case, "ID" included, leaves the idSales
                    // ordering in place.
                    if (!string.IsNullOrWhiteSpace(options.SortColumnName))
                        switch (options.SortColumnName.ToLower())
                        {
                            // In every case, only SortDirection.Asc sorts ascending; any other
                            // direction value sorts descending.
                            case "division":
                                if (options.SortDirection == MVCGrid.Models.SortDirection.Asc)
                                    listSales = listSales.OrderBy(c => c.division);
                                else
                                    listSales = listSales.OrderByDescending(c => c.division);
                                break;
                            case "subdivision":
                                if (options.SortDirection == MVCGrid.Models.SortDirection.Asc)
                                    listSales = listSales.OrderBy(c => c.subDivision);
                                else
                                    listSales = listSales.OrderByDescending(c => c.subDivision);
                                break;
                            case "grupo":
                                if (options.SortDirection == MVCGrid.Models.SortDirection.Asc)
                                    listSales = listSales.OrderBy(c => c.comercialGroup);
                                else
                                    listSales = listSales.OrderByDescending(c => c.comercialGroup);
                                break;
                            case "familia":
                                if (options.SortDirection == MVCGrid.Models.SortDirection.Asc)
                                    listSales = listSales.OrderBy(c => c.family);
                                else
                                    listSales = listSales.OrderByDescending(c => c.family);
                                break;
                            case "subfamilia":
                                if (options.SortDirection == MVCGrid.Models.SortDirection.Asc)
                                    listSales = listSales.OrderBy(c => c.subFamily);
                                else
                                    listSales = listSales.OrderByDescending(c => c.subFamily);
                                break;
                            case "temporada":
                                if (options.SortDirection == MVCGrid.Models.SortDirection.Asc)
                                    listSales = listSales.OrderBy(c => c.season);
                                else
                                    listSales = listSales.OrderByDescending(c => c.season);
                                break;
                            case "talla":
                                if (options.SortDirection == MVCGrid.Models.SortDirection.Asc)
                                    listSales = listSales.OrderBy(c => c.size);
                                else
                                    listSales = listSales.OrderByDescending(c => c.size);
                                break;
                            // Ventas and Share sort on the entity fields rather than on the text
                            // the grid shows.
                            case "ventas":
                                if (options.SortDirection == MVCGrid.Models.SortDirection.Asc)
                                    listSales = listSales.OrderBy(c => c.sales);
                                else
                                    listSales = listSales.OrderByDescending(c => c.sales);
                                break;
                            case "share":
                                if (options.SortDirection == MVCGrid.Models.SortDirection.Asc)
                                    listSales = listSales.OrderBy(c => c.share);
                                else
                                    listSales = listSales.OrderByDescending(c => c.share);
                                break;
                            case "tipotalla":
                                if (options.SortDirection == MVCGrid.Models.SortDirection.Asc)
                                    listSales = listSales.OrderBy(c => c.typeSize);
                                else
                                    listSales = listSales.OrderByDescending(c => c.typeSize);
                                break;
                        }

                    // Paging applies only when an offset is supplied, and the row count is then
                    // taken alongside it. For example, offset 20 with row count 10 skips the first
                    // 20 sorted rows and returns rows 21 to 30.
                    if (options.GetLimitOffset().HasValue)
                    {
                        listSales = listSales
                            .Skip(options.GetLimitOffset().Value)
                            .Take(options.GetLimitRowcount().Value);
                    }

                    // The filtered, sorted and paged query runs here, once.
                    result.Items = listSales.ToList();
                }
                return result;
            }
            catch (Exception e)
            {
                // Any failure, including a database error, is logged with its message and turned
                // into an empty page with a zero total, so the exception does not reach the grid.
                Log.SaveLog("ERROR", e.Message ?? "");
                return new QueryResult<CAL_Sales>() { Items = new List<CAL_Sales>(), TotalRecords = 0 };
            }
        }

        /// <summary>
        /// Follows the same filter, count, order and page sequence as consultaDashboard, over
        /// CAL_PackAQuantity. There is no Temporada filter, and TipoTalla is the exact-match
        /// filter.
        /// </summary>
        private static QueryResult<CAL_PackAQuantity> consultaPackA(QueryOptions options)
        {
            try
            {
                QueryResult<CAL_PackAQuantity> result = new QueryResult<CAL_PackAQuantity>();

                using (CalculadoraEntities dbContext = new CalculadoraEntities())
                {
                    IQueryable<CAL_PackAQuantity> packAList = dbContext.CAL_PackAQuantity.AsQueryable();
                    // TipoTalla is compared by equality, while the remaining text filters use
                    // Contains substring matching.
                    string typeSize = options.GetFilterString("TipoTalla");
                    if (!string.IsNullOrWhiteSpace(typeSize))
                    {
                        packAList = packAList.Where(x => x.typeSize == typeSize);
                    }

                    string division = options.GetFilterString("Division");
                    if (!string.IsNullOrWhiteSpace(division))
                    {
                        packAList = packAList.Where(x => x.division.Contains(division));
                    }

                    String subdivision = options.GetFilterString("Subdivision");
                    if (!string.IsNullOrWhiteSpace(subdivision))
                    {
                        packAList = packAList.Where(x => x.subDivision.Contains(subdivision));
                    }

                    String grupo = options.GetFilterString("Grupo");
                    if (!string.IsNullOrWhiteSpace(grupo))
                    {
                        packAList = packAList.Where(x => x.comercialGroup.Contains(grupo));
                    }

                    String familia = options.GetFilterString("Familia");
                    if (!string.IsNullOrWhiteSpace(familia))
                    {
                        packAList = packAList.Where(x => x.family.Contains(familia));
                    }

                    String subfamilia = options.GetFilterString("Subfamilia");
                    if (!string.IsNullOrWhiteSpace(subfamilia))
                    {
                        packAList = packAList.Where(x => x.subFamily.Contains(subfamilia));
                    }

                    // The count is taken before paging so the summary total covers all filtered
                    // rows.
                    result.TotalRecords = packAList.Count();
                    // This default order by id stays in effect for PackA, for any unknown name and
                    // when no sort column is given.
                    packAList = packAList.OrderBy(c => c.idPackAQuantity);

                    // Only the six text columns have cases. PackA, Edit and Delete fall through
                    // and keep the idPackAQuantity order.
                    if (!string.IsNullOrWhiteSpace(options.SortColumnName))
                        switch (options.SortColumnName.ToLower())
                        {
                            case "division":
                                if (options.SortDirection == MVCGrid.Models.SortDirection.Asc)
                                    packAList = packAList.OrderBy(c => c.division);
                                else
                                    packAList = packAList.OrderByDescending(c => c.division);
                                break;
                            case "subdivision":
                                if (options.SortDirection == MVCGrid.Models.SortDirection.Asc)
                                    packAList = packAList.OrderBy(c => c.subDivision);
                                else
                                    packAList = packAList.OrderByDescending(c => c.subDivision);
                                break;
                            case "grupo":
                                if (options.SortDirection == MVCGrid.Models.SortDirection.Asc)
                                    packAList = packAList.OrderBy(c => c.comercialGroup);
                                else
                                    packAList = packAList.OrderByDescending(c => c.comercialGroup);
                                break;
                            case "familia":
                                if (options.SortDirection == MVCGrid.Models.SortDirection.Asc)
                                    packAList = packAList.OrderBy(c => c.family);
                                else
                                    packAList = packAList.OrderByDescending(c => c.family);
                                break;
                            case "subfamilia":
                                if (options.SortDirection == MVCGrid.Models.SortDirection.Asc)
                                    packAList = packAList.OrderBy(c => c.subFamily);
                                else
                                    packAList = packAList.OrderByDescending(c => c.subFamily);
                                break;
                            case "tipotalla":
                                if (options.SortDirection == MVCGrid.Models.SortDirection.Asc)
                                    packAList = packAList.OrderBy(c => c.typeSize);
                                else
                                    packAList = packAList.OrderByDescending(c => c.typeSize);
                                break;
                        }

                    // For example, offset 10 with row count 10 returns the second page of 10 rows.
                    if (options.GetLimitOffset().HasValue)
                    {
                        packAList = packAList
                            .Skip(options.GetLimitOffset().Value)
                            .Take(options.GetLimitRowcount().Value);
                    }

                    // Materialized while the context is still open.
                    result.Items = packAList.ToList();
                }
                return result;
            }
            catch (Exception e)
            {
                // Same recovery as the dashboard query: the message is logged and an empty page
                // with zero total is returned.
                Log.SaveLog("ERROR", e.Message ?? "");
                return new QueryResult<CAL_PackAQuantity>() { Items = new List<CAL_PackAQuantity>(), TotalRecords = 0 };
            }
        }

        /// <summary>
        /// Lists activities with a flag showing whether the profile in the additional query options
        /// has them. Rows joined to the permission view get "S", the remaining activities get "N",
        /// and the two sets are merged before the description filter, sorting and paging.
        /// </summary>
        private static QueryResult<Activities> ConsultaActivities(QueryOptions options)
        {
            try
            {
                using (CalculadoraEntities dbContext = new CalculadoraEntities())
                {
                    // The profile comes from the additional query options, not from a column
                    // filter.
                    string profile = options.GetAdditionalQueryOptionString("profile");
                    if (string.IsNullOrWhiteSpace(profile))
                    {
                        // Without a profile the method returns null rather than a QueryResult,
                        // before any query is built or run.
                        return null;
                    }
                    else
                    {
                        QueryResult<Activities> result = new QueryResult<Activities>();
                        // Except compares the anonymous rows on id and description together. It
                        // removes activities whose pair appears among the profile's permission
                        // rows, and tags the rest "N".
                        var activities = dbContext.CAL_SEC_Activity
                           .Select(x => new { id = x.id, description = x.description })
                           .Except(dbContext.CAL_VIEW_Permissions.Where(x => x.profile == profile)
                           .Select(x => new { id = x.id, description = x.description }))
                           .Select(x => new { 
                               id = x.id, 
                               description = x.description, 
                               EXIST = "N"
                           });
                        // The join matches on id alone and keeps only rows of the requested
                        // profile. These are tagged "S".
                        var exists = dbContext.CAL_SEC_Activity.Join(dbContext.CAL_VIEW_Permissions,
                            a => a.id,
                            p => p.id,
                            (a, p) => new { id = a.id, description = a.description, profile = p.profile})
                            .Where(x=>x.profile == profile)
                            .Select(x => new
                            {
                                id = x.id,
                                description = x.description,
                                EXIST =  "S"
                            });

                        // Union merges the two sets into one query and drops rows that are
                        // identical in id, description and EXIST.
                        var union = exists.Union(activities);

                        // The filter is case-insensitive because both sides are uppercased. For
                        // example, "abc" matches "xABCy".
                        string description = options.GetAdditionalQueryOptionString("description");
                        if (!string.IsNullOrWhiteSpace(description))
                        {
                            union = union.Where(x => x.description.ToUpper().Contains(description.ToUpper()));
                        }

                        // Counted after the description filter and before paging.
                        result.TotalRecords = union.Count();
                        // The id order gives paging a defined order when no sort case matches.
                        union = union.OrderBy(c => c.id);

                        // Only IdActivity and Activity have cases. The Update column has sorting
                        // turned off.
                        if (!string.IsNullOrWhiteSpace(options.SortColumnName))
                            switch (options.SortColumnName.ToLower())
                            {
                                case "idactivity":
                                    if (options.SortDirection == MVCGrid.Models.SortDirection.Asc)
                                        union = union.OrderBy(c => c.id);
                                    else
                                        union = union.OrderByDescending(c => c.id);
                                    break;
                                case "activity":
                                    if (options.SortDirection == MVCGrid.Models.SortDirection.Asc)
                                        union = union.OrderBy(c => c.description);
                                    else
                                        union = union.OrderByDescending(c => c.description);
                                    break;
                            }

                        // For example, offset 0 with row count 10 returns the first 10 merged
                        // rows.
                        if (options.GetLimitOffset().HasValue)
                        {
                            union = union
                                .Skip(options.GetLimitOffset().Value)
                                .Take(options.GetLimitRowcount().Value);
                        }

                        // The query runs once at ToList, while the context is still open. The
                        // anonymous rows are then copied into Activities objects for the grid's
                        // columns.
                        List<Activities> lista = new List<Activities>();
                        union.ToList().ForEach(l => lista.Add(new Activities() { ID=l.id, ACTIVITY = l.description, EXIST = l.EXIST }));

                        result.Items = lista;
                        // The return happens inside the using block, so the context is disposed
                        // after the result is built.
                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged by message and replaced with an empty page. A missing profile,
                // by contrast, yields null.
                Log.SaveLog("ERROR", e.Message ?? "");
                return new QueryResult<Activities>() { Items = new List<Activities>(), TotalRecords = 0 };
            }
        }
    }
}
