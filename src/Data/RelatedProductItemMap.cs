/*
 * Maps the related-product item entity to the table and schema named in Constant, with Id as its
 * key and columns for group, entity, product and display order.
 */
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Data
{
    public class RelatedProductItemMap : NopEntityTypeConfiguration<RelatedProductItem>
    {
        #region Methods

        /// <summary>
        /// Configures the entity
        /// </summary>
        /// <param name="builder">The builder to be used to configure the entity</param>
        public override void Configure(EntityTypeBuilder<RelatedProductItem> builder)
        {
            builder.ToTable(Constant.TableName, Constant.Schema);
            builder.HasKey(m => m.Id);
            builder.Property(m => m.EntityGroupId);
            builder.Property(m => m.EntityId);
            builder.Property(m => m.ProductId);
            builder.Property(m => m.DisplayOrder);
            // EntityGroup is ignored so that EF Core neither stores it as a column nor maps it as
            // a relationship.
            builder.Ignore(m => m.EntityGroup);

            base.Configure(builder);
        }
        #endregion
    }
}
