using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Factories.Admin;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Logger;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;


namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts
{
    /// <summary>
    /// Dependency registrar
    /// </summary>
    public class DependencyRegistrar : IDependencyRegistrar
    {
        /// <summary>
        /// Register services and interfaces
        /// </summary>
        /// <param name="services">Collection of service descriptors</param>
        /// <param name="typeFinder">Type finder</param>
        /// <param name="appSettings">App settings</param>
        public virtual void Register(IServiceCollection services, ITypeFinder typeFinder, AppSettings appSettings)
        {
            services.AddScoped<IRelatedProductFactory, RelatedProductFactory>();
            services.AddScoped<IRelatedProductsService, RelatedProductsService>();
            services.AddScoped<TestDataPlugin>();
            services.AddScoped<ZENDATRALogger>(_ =>
            {
                return new ZENDATRALogger(true);
            });
        }

        /// <summary>
        /// Order of this dependency registrar implementation
        /// </summary>
        public int Order => 10;
    }
}
