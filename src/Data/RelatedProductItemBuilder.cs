using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Data
{
    /// <summary>
    /// Represents a related product entity builder
    /// </summary>
    public partial class RelatedProductItemBuilder : NopEntityBuilder<RelatedProductItem>
    {
        #region Methods

        /// <summary>
        /// Apply entity configuration
        /// </summary>
        /// <param name="table">Create table expression builder</param>
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
        }

        #endregion
    }
}
