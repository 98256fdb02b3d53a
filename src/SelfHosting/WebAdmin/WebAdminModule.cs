/*
 * Serves a Nancy web admin page that shows the plugin settings and lets form posts edit them, add
 * or remove gift dish SKUs, and add or remove organizations. Every POST route runs its change
 * through HandleRequest, which answers with a 303 redirect to the root page on success or with the
 * exception message as plain text on failure. Each change works on the Configuration from the
 * options monitor or builds a new one. UpdateConfiguration then writes it as JSON to the plugin
 * config file and waits one second.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Nancy;
using Nancy.Responses;
using FensaRix.Infrastructure.Base;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Logging;
using Resto.Front.Api;

namespace FensaRix.SelfHosting.WebAdmin
{
    public partial class WebAdminModule : NancyModule
    {
        private readonly IOptionsMonitor<Configuration> _configuration;
        private readonly ILogger<WebAdminModule> _logger = LogHost.GetLogger<WebAdminModule>();

        public WebAdminModule(IOptionsMonitor<Configuration> configuration)
        {
            _configuration = configuration;

            // The root route shows the settings page, and every successful POST below redirects
            // back to it.
            Get("", _ => GetSettingsView());
            Post("/saveSettings", _ => HandleRequest(() => UpdateConfiguration(GetConfigurationFromWeb())));
            Post("/deleteGiftDish", _ => HandleRequest(() => DeleteGiftDish(Request.Form["giftDishSKU"])));
            Post("/addGiftDish", _ => HandleRequest(() => AddGiftDish(Request.Form["giftDishSKU"])));
            Post("/addOrganization",
                _ => HandleRequest(() =>
                    AddOrganization(Request.Form["organizationName"], Request.Form["cookingSections"])));
            Post("/deleteOrganization", _ => HandleRequest(() => DeleteOrganization(Request.Form["organizationName"])));
        }   

        /// <summary>
        /// Any exception from the action is logged and returned as the response body with no
        /// redirect. This includes validation errors and parse failures from form values, so the
        /// user sees only the exception message.
        /// </summary>
        private Response HandleRequest(Action requestAction)
        {
            try
            {
                requestAction();
                
                return Response.AsRedirect("/", RedirectResponse.RedirectType.SeeOther);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occured while processing request");

                return Response.AsText(ex.Message);
            }
        }

        private void DeleteGiftDish(string sku)
        {
            // The SKU is removed from the collection on the configuration returned by
            // CurrentValue, and that same object is then written to the file.
            var configuration = _configuration.CurrentValue;
            
            if (!configuration.GiftDishesSKUs.Contains(sku))
            {
                throw new InvalidDataException($"There is no {sku} SKU in config");
            }
            
            configuration.GiftDishesSKUs.Remove(sku);
            UpdateConfiguration(configuration);
        }

        private void AddGiftDish(string sku)
        {
            // IsNullOrWhiteSpace alone already rejects null, empty and all-blank SKUs. No
            // duplicate check is made, so the same SKU can be added more than once.
            if (string.IsNullOrEmpty(sku) || string.IsNullOrWhiteSpace(sku))
                throw new InvalidDataException("Can not add empty sku");

            var configuration = _configuration.CurrentValue;

            configuration.GiftDishesSKUs.Add(sku);
            
            UpdateConfiguration(configuration);
        }

        private void AddOrganization(string organizationName, string cookingSections)
        {
            if (string.IsNullOrEmpty(organizationName) || string.IsNullOrWhiteSpace(organizationName))
                throw new InvalidDataException("Can not add organization with empty name");
                
            var configuration = _configuration.CurrentValue;
                
            // Sections are split on ';', so "Hot;Cold" becomes ["Hot", "Cold"]. An empty string
            // gives one empty entry, and "Hot;;Cold" keeps an empty middle entry.
            configuration.Organizations.Add(new Organization
            {
                Name = organizationName,
                CookingSections = cookingSections.Split(';').ToList()
            });
                
            UpdateConfiguration(configuration);
        }

        private void DeleteOrganization(string organizationName)
        {
            var configuration = _configuration.CurrentValue;

            // Names are compared with ==, which is exact and case-sensitive. Because
            // AddOrganization allows repeated names, only the first match is removed.
            if(!configuration.Organizations.Any(x => x.Name == organizationName))
                throw new InvalidDataException($"Can not delete organization {organizationName}. It is not exist in config");
                
            configuration.Organizations.Remove(configuration.Organizations.First(x => x.Name == organizationName));
                
            UpdateConfiguration(configuration);
        }

        /// <summary>
        /// Builds a new Configuration from form fields. Rounding is parsed with the invariant
        /// culture, so it needs '.' as the decimal point, for example "0.01". Absent checkbox
        /// fields fall back to false through ??.
        /// </summary>
        private Configuration GetConfigurationFromWeb()
        {
            var configuration = new Configuration
            {
                FensaRixApiAddress = Request.Form["FensaRixApiAddress"],
                Token = Request.Form["Token"],
                DeliveryToken = Request.Form["DeliveryToken"],
                PickupToken = Request.Form["PickupToken"],
                PluginHostPort = Request.Form["PluginHostPort"],
                Rounding = decimal.Parse(Request.Form["Rounding"], CultureInfo.InvariantCulture),
                AnonymousCardEnabled = Request.Form["AnonymousCardEnabled"] ?? false,
                PrintGuestInfoOnCashCheque = Request.Form["PrintGuestInfoOnCashCheque"] ?? false,
                ClientsImportIntervalInMinutes = Request.Form["ClientsImportIntervalInMinutes"],
                DeliveriesDiscountId = Request.Form["DeliveriesDiscountId"],
                AllowManualCardEntry = Request.Form["AllowManualCardEntry"] ?? false
            };

            // These fields are not on the settings form, so they are copied from the current
            // configuration and a settings save does not wipe them. The lists are the same
            // instances, not copies.
            configuration.Organizations = _configuration.CurrentValue.Organizations;
            configuration.GiftDishesSKUs = _configuration.CurrentValue.GiftDishesSKUs;
            configuration.InternetCheckAddress = _configuration.CurrentValue.InternetCheckAddress;
            configuration.GodPin = _configuration.CurrentValue.GodPin;

            return configuration;
        }

        /// <summary>
        /// Overwrites the whole config file with the serialized configuration. It then blocks the
        /// request thread for one second, so the redirect only happens after that wait.
        /// </summary>
        private static void UpdateConfiguration(Configuration configuration)
        {
            File.WriteAllText(
                PluginInfo.ConfigFilePath,
                System.Text.Json.JsonSerializer.Serialize(configuration, Configuration.SerializerOptions));
            
            Task.Delay(1000).GetAwaiter().GetResult();
        }
    }
}
