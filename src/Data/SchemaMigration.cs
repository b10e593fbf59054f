using FluentMigrator;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Data
{
    /// <summary>
    /// Represents a related product item schema migration
    /// </summary>
    [SkipMigrationOnUpdate]
    [NopMigration("2020/07/12 15:00:01:6151431", "MelveVo.AutomaticRelatedProducts base schema")]
    public class SchemaMigration : Migration
    {
        #region Fields

        protected IMigrationManager _migrationManager;

        #endregion

        #region Ctor

        public SchemaMigration(IMigrationManager migrationManager)
        {
            _migrationManager = migrationManager;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Collect the UP migration expressions
        /// </summary>
        public override void Up()
        {
            //delete the existing table first
            DeleteTable();

            _migrationManager.BuildTable<RelatedProductItem>(Create);
        }

        /// <summary>
        /// Collects the DOWN migration expressions
        /// </summary>
        public override void Down()
        {
            DeleteTable();
        }

        private void DeleteTable()
        {
            if (Schema.Table(AutomaticRelatedProductsDefaults.RelatedProductItemTable).Column(nameof(RelatedProductItem.ProductId)).Exists())
                Delete.Table(AutomaticRelatedProductsDefaults.RelatedProductItemTable);
        }

        #endregion
    }
}
