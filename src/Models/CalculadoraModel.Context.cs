/*
 * Gives the application its Entity Framework session over the database: a context bound to the
 * connection entry named CalculadoraEntities in config, one DbSet per mapped table or view, and
 * typed wrappers around four stored procedures. Each wrapper turns its arguments into
 * ObjectParameter values and hands them to the underlying ObjectContext, so callers never build
 * database input parameters themselves. Other models create an instance per use inside a using
 * block.
 */
namespace CalculadoraTallas.Models
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Core.Objects;
    
    public partial class CalculadoraEntities : DbContext
    {
        /// <summary>
        /// The "name=" form resolves the connection only from the application config, so a missing
        /// entry makes construction fail instead of falling back to a default database.
        /// </summary>
        public CalculadoraEntities()
            : base("name=CalculadoraEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops Entity Framework from building a model by code conventions; the
            // mapping must come from the metadata in the named connection string, and a plain
            // connection string reaches this line and fails.
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// Each set is queried lazily: LINQ on it becomes SQL only when enumerated, for example by
        /// ToList or FirstOrDefault.
        /// </summary>
        public virtual DbSet<CAL_Authorizations> CAL_Authorizations { get; set; }
        public virtual DbSet<CAL_GroupsAD> CAL_GroupsAD { get; set; }
        public virtual DbSet<CAL_Users> CAL_Users { get; set; }
        public virtual DbSet<CAL_ProcessTera> CAL_ProcessTera { get; set; }
        public virtual DbSet<CAL_MenuItems> CAL_MenuItems { get; set; }
        public virtual DbSet<CAL_PackAQuantity> CAL_PackAQuantity { get; set; }
        public virtual DbSet<CAL_Sales> CAL_Sales { get; set; }
        public virtual DbSet<CAL_VIEW_SizeScale> CAL_VIEW_SizeScale { get; set; }
        public virtual DbSet<CAL_VIEW_Orders> CAL_VIEW_Orders { get; set; }
        public virtual DbSet<CAL_VIEW_Permissions> CAL_VIEW_Permissions { get; set; }
        public virtual DbSet<CAL_VIEW_CommercialStructure> CAL_VIEW_CommercialStructure { get; set; }
        public virtual DbSet<CAL_SEC_Activity> CAL_SEC_Activity { get; set; }
        public virtual DbSet<CAL_SEC_Group> CAL_SEC_Group { get; set; }
        public virtual DbSet<CAL_SEC_Profile> CAL_SEC_Profile { get; set; }
        public virtual DbSet<CAL_SEC_Permission> CAL_SEC_Permission { get; set; }
        public virtual DbSet<CAL_Params> CAL_Params { get; set; }
    
        /// <summary>
        /// result is passed through untouched, so the caller must build it with the name and type
        /// the procedure declares and read its Value after the call; the five strings are wrapped
        /// as inputs.
        /// </summary>
        public virtual int SP_CAL_LogsHistoric(ObjectParameter result, string umx, string param, string season, string oldValue, string newValue)
        {
            // A null argument still yields a parameter, typed as string with no value, so the
            // procedure receives NULL rather than losing the argument.
            var umxParameter = umx != null ?
                new ObjectParameter("umx", umx) :
                new ObjectParameter("umx", typeof(string));
    
            var paramParameter = param != null ?
                new ObjectParameter("param", param) :
                new ObjectParameter("param", typeof(string));
    
            var seasonParameter = season != null ?
                new ObjectParameter("season", season) :
                new ObjectParameter("season", typeof(string));
    
            var oldValueParameter = oldValue != null ?
                new ObjectParameter("oldValue", oldValue) :
                new ObjectParameter("oldValue", typeof(string));
    
            var newValueParameter = newValue != null ?
                new ObjectParameter("newValue", newValue) :
                new ObjectParameter("newValue", typeof(string));
    
            // The int returned is the rows-affected count reported by the call, not the value left
            // in result.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("SP_CAL_LogsHistoric", result, umxParameter, paramParameter, seasonParameter, oldValueParameter, newValueParameter);
        }
    
        public virtual int SP_CAL_SalesShare(Nullable<int> weeks, string season)
        {
            // weeks is nullable: SP_CAL_SalesShare(null, s) sends weeks as a NULL int, while
            // SP_CAL_SalesShare(4, s) sends 4.
            var weeksParameter = weeks.HasValue ?
                new ObjectParameter("weeks", weeks) :
                new ObjectParameter("weeks", typeof(int));
    
            var seasonParameter = season != null ?
                new ObjectParameter("season", season) :
                new ObjectParameter("season", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("SP_CAL_SalesShare", weeksParameter, seasonParameter);
        }
    
        /// <summary>
        /// Same pattern as SP_CAL_LogsHistoric: result is built by the caller and is where any
        /// procedure output is read.
        /// </summary>
        public virtual int SP_CAL_NewParams(ObjectParameter result, string season, string division)
        {
            var seasonParameter = season != null ?
                new ObjectParameter("season", season) :
                new ObjectParameter("season", typeof(string));
    
            var divisionParameter = division != null ?
                new ObjectParameter("division", division) :
                new ObjectParameter("division", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("SP_CAL_NewParams", result, seasonParameter, divisionParameter);
        }
    
        /// <summary>
        /// Takes no caller-built parameter, so only the rows-affected count comes back.
        /// </summary>
        public virtual int SP_CAL_Logs(string mxUser, string type, string descriptionLog)
        {
            var mxUserParameter = mxUser != null ?
                new ObjectParameter("mxUser", mxUser) :
                new ObjectParameter("mxUser", typeof(string));
    
            var typeParameter = type != null ?
                new ObjectParameter("type", type) :
                new ObjectParameter("type", typeof(string));
    
            var descriptionLogParameter = descriptionLog != null ?
                new ObjectParameter("descriptionLog", descriptionLog) :
                new ObjectParameter("descriptionLog", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("SP_CAL_Logs", mxUserParameter, typeParameter, descriptionLogParameter);
        }
    }
}
