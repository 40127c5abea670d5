using System;
using System.Data;
using System.Linq;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using MelveVo.Plugin.Misc.SpeedTab.Logger;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.Extensions;

using System.Data.Common;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.SpeedTab.Data
{
    public class SpeedTabObjectContext : DbContext, IDbContext
    {
        #region Ctor
        public SpeedTabObjectContext(DbContextOptions<SpeedTabObjectContext> options): base(options)
        { }
        #endregion

        /// <summary>
        /// Further configuration the model
        /// </summary>
        /// <param name="modelBuilder">The builder being used to construct the model for this context</param>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new SpeedTabItemMap());
            modelBuilder.ApplyConfiguration(new SpeedTabProductMap());
            modelBuilder.ApplyConfiguration(new SpeedTabCategoryMap()); 
            modelBuilder.ApplyConfiguration(new SpeedTabManufacturerMap());
            modelBuilder.ApplyConfiguration(new SimpleTabMap());

            base.OnModelCreating(modelBuilder);
        }
        protected virtual string CreateSqlWithParameters(string sql, params object[] parameters)
        {
            //set specific parameter name
            for (var i = 0; i <= (parameters?.Length ?? 0) - 1; i++)
            {
                if (!(parameters[i] is DbParameter parameter))
                    continue;

                sql = $"{sql}{(i > 0 ? "," : string.Empty)} @{parameter.ParameterName}";

                //whether parameter is output
                if (parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Output)
                    sql = $"{sql} output";
            }

            return sql;
        }
         
        /// <summary>
        /// Creates a DbSet that can be used to query and save instances of entity
        /// </summary>
        /// <typeparam name="TEntity">Entity type</typeparam>
        /// <returns>A set for the given entity type</returns>
        public virtual new DbSet<TEntity> Set<TEntity>() where TEntity : BaseEntity
        {
            return base.Set<TEntity>();
        }

        /// <summary>
        /// Generate a script to create all tables for the current model
        /// </summary>
        /// <returns>A SQL script</returns>
        public virtual string GenerateCreateScript()
        {
            return Database.GenerateCreateScript();
        }

        /// <summary>
        /// Creates LINQ query for the entity based on a raw SQL query
        /// </summary>
        /// <typeparam name="TQuery">Query return type</typeparam>
        /// <param name="sql">The raw SQL query</param>
        /// <returns>An IQueryable representing the raw SQL query</returns>
        public virtual IQueryable<TQuery> QueryFromSql<TQuery>(string sql) where TQuery : class
        {
            var dbQuery = Query<TQuery>();
            return dbQuery.FromSql(new RawSqlString(sql));
        }

        /// <summary>
        /// Creates LINQ query for the entity based on a raw SQL query
        /// </summary>
        /// <typeparam name="TEntity">Entity type</typeparam>
        /// <param name="sql">The raw SQL query</param>
        /// <param name="parameters">The values to be assigned to parameters</param>
        /// <returns>An IQueryable representing the raw SQL query</returns>
        public virtual IQueryable<TEntity> EntityFromSql<TEntity>(string sql, params object[] parameters) where TEntity : BaseEntity
        {
            sql = CreateSqlWithParameters(sql, parameters);

            return Set<TEntity>().FromSql(new RawSqlString(sql), parameters);
        }

        /// <summary>
        /// Executes the given SQL command
        /// </summary>
        /// <param name="sql">The command string</param>
        /// <param name="doNotEnsureTransaction">true - the transaction creation is not ensured; false - the transaction creation is ensured.</param>
        /// <param name="timeout">The timeout to use for command. Note that the command timeout is distinct from the connection timeout, which is commonly set on the database connection string</param>
        /// <param name="parameters">Parameters to use with the SQL</param>
        /// <returns>The result returned by the database after executing the command</returns>
        public virtual int ExecuteSqlCommand(RawSqlString sql, bool doNotEnsureTransaction = false, int? timeout = null, params object[] parameters)
        {
            Database.SetCommandTimeout(timeout);
            if (doNotEnsureTransaction)
                return Database.ExecuteSqlCommand(sql, parameters);

            using (var transaction = Database.BeginTransaction())
            {
                var result = Database.ExecuteSqlCommand(sql, parameters);
                transaction.Commit();

                return result;
            }
        }

        /// <summary>
        /// Detach an entity from the context
        /// </summary>
        /// <typeparam name="TEntity">Entity type</typeparam>
        /// <param name="entity">Entity</param>
        public virtual void Detach<TEntity>(TEntity entity) where TEntity : BaseEntity
        {
            throw new NotSupportedException();
        }

        public void Install()
        {
            Uninstall();

            //create tables
            var dbScript = GenerateCreateScript();
            this.ExecuteSqlScript(dbScript);
            ExecuteSqlScript();
        }

        public void Uninstall()
        {
            var dbScript = "DROP TABLE IF EXISTS [SpeedTabManufacturerMapping], [SpeedTabProduct], [SpeedTabCategory], [SpeedTabItem]";
            Database.ExecuteSqlCommand(dbScript);
            ExecuteSqlScriptUnstall();

        }

        private void ExecuteSqlScript()
        {
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            this.ExecuteSqlScriptFromFile(fileProvider.MapPath("/Plugins/MelveVo.Speed.Tab/dbscript.sql"));
        }
        private void ExecuteSqlScriptUnstall()
        {
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            this.ExecuteSqlScriptFromFile(fileProvider.MapPath("/Plugins/MelveVo.Speed.Tab/Installation.sql"));
        }

        public void UpdateInstallationScript(int version)
        {
            var installLocale = new InstallLocaleResources("Plugins.MelveVo.SpeedTab.", false);
            installLocale.Update(); 

            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            switch (version)
            { 
                case 104:
                    this.ExecuteSqlScriptFromFile(fileProvider.MapPath("/Plugins/MelveVo.Plugin.Misc.SpeedTab/Update_1.04.sql"));
                    ExecuteSqlScript();
                    break;
            }
        }
    }
}
