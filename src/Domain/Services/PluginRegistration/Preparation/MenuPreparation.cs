/*
 * Sends the restaurant's menu to the remote API. Active front products are filtered to those shown
 * in the restaurant's sections, mapped to product and category records, and sent in one request.
 * UploadMenuAsync does not throw: an unsuccessful status code also raises a warning on the front,
 * and any other error is only logged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using FensaRix.Application.Api.Exceptions;
using FensaRix.Application.Api.FensaRixApi;
using FensaRix.Application.Dtos.Api;
using FensaRix.Domain.Entities;
using FensaRix.Infrastructure.Base;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.UI;

namespace FensaRix.Domain.Services.PluginRegistration.Preparation
{
    [Transient(typeof(IMenuPreparation))]
    public class MenuPreparation : IMenuPreparation
    {
        private readonly IApiProvider _apiProvider;

        private readonly ILogger<MenuPreparation> _logger;

        /// <inheritdoc />
        public MenuPreparation(IApiProvider apiProvider)
        {
            _apiProvider = apiProvider;
            _logger = LogHost.GetLogger<MenuPreparation>();
        }

        public async Task UploadMenuAsync()
        {
            try
            {
                _logger.LogInformation("Start upload menu");

                List<IProduct> products = GetActiveProductsForRestourant();

                // If the filtered list is empty, nothing is sent and only a warning is logged.
                if (products.Any())
                {
                    _logger.LogInformation($"Get active products {products.Count()}");

                    var productsForUpdate = new List<Products>(products.Select(CreateProduct));
                    _logger.LogInformation($"Menu count - {productsForUpdate.Count}");

                    await _apiProvider.UpdateProductsAndCategories(new DishesRequest(productsForUpdate)).ConfigureAwait(false);
                }
                else  _logger.LogWarning("Menu empty");
            }
            catch (NotSuccessStatusCodeException e)
            {
                _logger.LogError(e, $"Content: {e.Content}");

                // The warning text is the translated message formatted with the exception message,
                // and it is shown under the plugin's name.
                PluginContext.Operations.AddWarningMessage(string.Format(Resources.Translate.CanNotUpdateMenuContactSupport, e.Message), PluginInfo.Name);
            }
            catch (System.Exception e)
            {
                _logger.LogError(e, "Update menu failed");
            }
        }

        private List<IProduct> GetActiveProductsForRestourant()
        {
            var allProducts = PluginContext.Operations.GetActiveProducts();
            var sections = PluginContext.Operations.GetRestaurantSections();

            return allProducts
                .Where(x => x.Type != default(ProductType))
                .Where(p => p.TryGetIncludedInMenuSections().Any(productSection => sections.Any(s => s.Equals(productSection))))
                .ToList();
        }

        private static Products CreateProduct(IProduct product)
        {
            return new Products
            {
                ProductId = product.Id,
                ProductName = product.Name,
                CategoryId = product.Category?.Id,
                CategoryName = product.Category?.Name
            };
        }
    }
}
