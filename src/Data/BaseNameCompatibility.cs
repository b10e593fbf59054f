using System;
using System.Collections.Generic;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Data
{
    /// <summary>
    /// Represents plugin name compatibility
    /// </summary>
    public class BaseNameCompatibility : INameCompatibility
    {
        #region Ctor

        #endregion

        #region Properties

        /// <summary>
        /// Gets table names compatibility right it
        /// </summary>
        public Dictionary<Type, string> TableNames => new Dictionary<Type, string>
        {
            { typeof(RelatedProductItem), AutomaticRelatedProductsDefaults.RelatedProductItemTable },
        };

        /// <summary>
        /// Gets column name compatibility right it
        /// </summary>
        public Dictionary<(Type, string), string> ColumnName => new Dictionary<(Type, string), string>();

        #endregion
    }
}
