/*
 * Registers the plugin's admin factory, related-products service, test-data class and logger in
 * the dependency container, and adds no middleware.
 */
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Factories.Admin;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Logger;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts
{
    public class NopStartup : INopStartup
    {
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddScoped<IRelatedProductFactory, RelatedProductFactory>();
            services.AddScoped<IRelatedProductsService, RelatedProductsService>();
            services.AddScoped<TestDataPlugin>();


            // A factory lambda is needed so the logger gets the constructor argument true; one
            // instance is created per scope.
            services.AddScoped(_ => new ZENDATRALogger(true));
        }

        public void Configure(IApplicationBuilder application)
        {
        }

        /// <summary>
        /// Sets where this startup runs relative to other INopStartup classes.
        /// </summary>
        public int Order => 11;
    }
}
