/*
 * Plain entity classes read and written through CalculadoraEntities: sales history,
 * CAL_ProcessTera runs, menu items, Pack A quantities, and the size-scale, permission and
 * commercial-structure views. They also cover the security tables linking directory groups to
 * profiles and profiles to activities, plus parameters. They carry data only; being partial, they
 * can gain members elsewhere.
 */
namespace CalculadoraTallas.Models
{
    using System;

    // Entity classes of CalculadoraEntities, as mapped in CalculadoraModel.csdl.

    public partial class CAL_Sales
    {
        public int idSales { get; set; }
        public string division { get; set; }
        public string subDivision { get; set; }
        public string comercialGroup { get; set; }
        public string family { get; set; }
        public string subFamily { get; set; }
        public string season { get; set; }
        public string typeSize { get; set; }
        public string size { get; set; }
        /// <summary>
        /// Sales arrive from GetDatosTD as a per-size sum over the chosen weeks of a season.
        /// </summary>
        public decimal sales { get; set; }
        /// <summary>
        /// GetDatosTD stores share as 0 for every row it loads; it computes no share value.
        /// </summary>
        public decimal share { get; set; }
    }

    public partial class CAL_ProcessTera
    {
        public int idProcessTera { get; set; }
        public string mxUser { get; set; }
        public string season { get; set; }
        public DateTime startHour { get; set; }
        /// <summary>
        /// Unlike startHour, endHour and correct are nullable, so a row can exist with no end time
        /// and no result.
        /// </summary>
        public Nullable<DateTime> endHour { get; set; }
        public bool running { get; set; }
        public Nullable<bool> correct { get; set; }
    }

    public partial class CAL_MenuItems
    {
        public int id { get; set; }
        public string item { get; set; }
        /// <summary>
        /// Being nullable, itemParent allows an item that has no parent.
        /// </summary>
        public Nullable<int> itemParent { get; set; }
        public string appController { get; set; }
        public string appView { get; set; }
    }

    public partial class CAL_PackAQuantity
    {
        /// <summary>
        /// PackAController matches this key against the id posted by the client for both update and
        /// delete.
        /// </summary>
        public int idPackAQuantity { get; set; }
        public string division { get; set; }
        public string subDivision { get; set; }
        public string comercialGroup { get; set; }
        public string family { get; set; }
        public string subFamily { get; set; }
        public string typeSize { get; set; }
        public int quantity { get; set; }
    }

    public partial class CAL_VIEW_SizeScale
    {
        public string typeSize { get; set; }
        public string size { get; set; }
        /// <summary>
        /// SizeOrder is a separate integer from size, which is a string and would not sort
        /// numerically on its own.
        /// </summary>
        public int SizeOrder { get; set; }
    }

    public partial class CAL_VIEW_Permissions
    {
        public string profile { get; set; }
        public int id { get; set; }
        /// <summary>
        /// Controllers pass codes such as MENU_PACKA and PACKA_EDIT to Permission.HaveAccess.
        /// </summary>
        public string activity { get; set; }
        public string description { get; set; }
        public string module { get; set; }
        public Nullable<int> menu { get; set; }
        public string item { get; set; }
        public Nullable<int> itemParent { get; set; }
        public string appController { get; set; }
        public string appView { get; set; }
    }

    public partial class CAL_VIEW_CommercialStructure
    {
        public string division { get; set; }
        public string subDivision { get; set; }
        public string comercialGroup { get; set; }
        public string family { get; set; }
        public string subFamily { get; set; }
    }

    public partial class CAL_SEC_Activity
    {
        public int id { get; set; }
        public string activity { get; set; }
        public string description { get; set; }
        public string module { get; set; }
        public Nullable<int> idMenu { get; set; }
    }

    public partial class CAL_SEC_Group
    {
        public int id { get; set; }
        /// <summary>
        /// AccountController hands the user's group names to Permission.GetPermissions.
        /// </summary>
        public string groupAD { get; set; }
        public int idProfile { get; set; }
    }

    public partial class CAL_SEC_Profile
    {
        public int id { get; set; }
        public string profile { get; set; }
    }

    public partial class CAL_SEC_Permission
    {
        public int idActivity { get; set; }
        public int idProfile { get; set; }
    }

    public partial class CAL_Params
    {
        public int idParam { get; set; }
        public string paramCode { get; set; }
        public string paramName { get; set; }
        public string paramValue { get; set; }
        public int paramGroup { get; set; }
        /// <summary>
        /// A parameter row can be tied to a season and a division and switched off through enabled.
        /// </summary>
        public string season { get; set; }
        public string division { get; set; }
        public bool enabled { get; set; }
    }

    // Never queried by the program: left empty and out of the model.
    public partial class CAL_Authorizations { }
    public partial class CAL_GroupsAD { }
    public partial class CAL_Users { }
    public partial class CAL_VIEW_Orders { }
}
