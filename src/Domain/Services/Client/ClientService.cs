using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using FensaRix.Domain.Entities.Client;
using FensaRix.Infrastructure;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Extensions;

namespace FensaRix.Domain.Services.Client;

/// <summary>
/// Registered as transient, so each resolve gets its own instance.
/// </summary>
[Transient(typeof(IClientService))]
public class ClientService : IClientService
{
    private readonly IOperationService _operations;
    
    private readonly ILogger<ClientService> _logger;

    public ClientService(IOperationService operations)
    {
        _operations = operations;
        // The logger comes from LogHost rather than from the constructor.
        _logger = LogHost.GetLogger<ClientService>();
    }

    /// <summary>
    /// Tries to find brd client and update it. If client is not exists, new brd client will be created in front
    /// </summary>
    /// <param name="clientInfo">Information about desired brd client</param>
    public void CreateOrUpdatePluginClient(IClientInfo clientInfo)
    {
        var existentIiko = TryFindBrdClient(clientInfo);
        // Creation errors are logged and swallowed, so the caller gets no signal that creation
        // failed.
        if (existentIiko == null)
        {
            try
            {
                _logger.LogInformation("Client with card number " + clientInfo.CardNumber + " not exists");
                CreatePluginClient(clientInfo);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex ,"Client with card number " + clientInfo.CardNumber + " could not be created.");
            }
        }
        else
        {
            _logger.LogInformation("Client with card number " + existentIiko.CardNumber + " already exists");
            // The card number the front client holds now is passed so that card is found and
            // updated. UpdateGuestInfo then moves the client to the new number.
            CreateOrUpdateDiscountCardIfNeeded(clientInfo, existentIiko.CardNumber);
            UpdateGuestInfo(existentIiko, clientInfo);
        }
    }

    /// <summary>
    /// Returns existing client from front that have desired card or phone info
    /// </summary>
    /// <param name="clientInfo">Information about desired brd client</param>
    /// <returns></returns>
    public IClient TryFindBrdClient(IClientInfo clientInfo)
    {
        // A card match wins. Phone is searched only when the card search finds nothing.
        return FindClientByCard(clientInfo.CardNumber) ?? FindClientByPhone(clientInfo.Phone);
    }
    
    /// <summary>
    /// Tries to find brd client by card
    /// </summary>
    /// <param name="clientCardNumber">client card number</param>
    /// <returns>Returns found client from front or null if not exists</returns>
    private IClient FindClientByCard(string clientCardNumber)
    {
        _logger.LogInformation($"Try to find client in brd by card ({clientCardNumber})");
        
        // Only the first match is used.
        var brdClient = _operations.SearchClients(Constants.GodCredentials, clientCardNumber, SearchType.Full, ClientFields.ByCardNumber).FirstOrDefault();
        _logger.LogInformation(brdClient == null ? "Failed to find client by card" : "Successfully found client by card");
        
        return brdClient;
    }

    public IClient FindClientByPhone(string clientPhone)
    {
        // Short or blank phones skip the search and return null.
        if (IsCorrectPhone(clientPhone))
        {
            _logger.LogInformation($"Try to find client in brd by phone ({clientPhone})");
        
            var brdClient = _operations.SearchClients(_operations.AuthenticateByPin(Constants.GodPin), clientPhone, SearchType.Full, ClientFields.ByPhone).FirstOrDefault();
            _logger.LogInformation(brdClient == null ? "Failed to find client by phone" : "Successfully found client by phone");
        
            return brdClient;
        }
        
        _logger.LogInformation("Phone in incorrect format");
        
        return null;
    }
    
    /// <summary>
    /// Checks if phone exists and have size of minimal phone number
    /// </summary>
    /// <param name="phone">Client's phone</param>
    /// <returns>True if phone in the correct format, False otherwise</returns>
    internal static bool IsCorrectPhone(string phone)
    {
        // At least 10 characters of any kind are required. A 9-character value is rejected, and
        // digits are not checked.
        return !string.IsNullOrWhiteSpace(phone) && !(phone.Length < 10);
    }

    /// <summary>
    /// Creates brd client with guests information
    /// </summary>
    /// <param name="clientInfo">Information about desired brd client</param>
    /// <returns>New created brd client</returns>
    public IPluginClient CreatePluginClient(IClientInfo clientInfo)
    {
        _logger.LogInformation("Try create guest..");

        // All edits share one session, and it is submitted once.
        var session = _operations.CreateEditSession();
        // The id is chosen here so the client can be read back after submit.
        var newClientId = Guid.NewGuid();

        // A missing phone gives a null list, while a missing email gives an empty list.
        var phones = 
            string.IsNullOrEmpty(clientInfo.Phone) ? 
                null : 
                new List<PhoneDto> { new() { IsMain = true, PhoneValue = clientInfo.Phone }};
        
        var emailsDto = 
            string.IsNullOrEmpty(clientInfo.Email) ? 
                new List<EmailDto>() : 
                new List<EmailDto> { new() { IsMain = true, EmailValue = clientInfo.Email } };
        
        var client = session.CreateClient(newClientId, clientInfo.FullName, phones, 
            clientInfo.CardNumber, DateTime.Now);
        
        session.ChangeClientBirthDate(clientInfo.Birthday, client);
        session.ChangeClientEmails(emailsDto, client);
        session.ChangeClientGender(clientInfo.Gender, client);
        
        // Submitted before the discount card step and before reading the client back by id.
        _operations.SubmitChanges(Constants.GodCredentials, session);
        
        // With no old number, the card is looked up by the client's own card number.
        CreateOrUpdateDiscountCardIfNeeded(clientInfo);
        
        var pluginClient = new PluginClient(_operations.GetClientById(newClientId));
        
        _logger.LogInformation("New guest created successfully: cardNumber - " + pluginClient.CardNumber);

        return pluginClient;
    }

    /// <summary>
    /// Tries to create or update FensaRix discount card for the client
    /// </summary>
    /// <param name="clientInfo">Information about desired brd client</param>
    /// <param name="oldCardNumber">The number of an old discount card. Can be null</param>
    public void CreateOrUpdateDiscountCardIfNeeded(IClientInfo clientInfo, string oldCardNumber = null)
    {
        // An empty discount id means no card is created or updated.
        if (clientInfo.DiscountId == Guid.Empty) 
            return;
        
        var discountType = _operations.GetDiscountTypeById(clientInfo.DiscountId);
        
        _logger.LogInformation($"Update discount type for guest '{clientInfo.FullName}' cardNumber='{clientInfo.CardNumber}' to '{discountType.Name}({discountType.Id})', active='{discountType.IsActive}'");
        
        // The old number is searched first when given. A found card is updated; otherwise a card
        // is created under the new number.
        var discountCard = _operations.SearchDiscountCardByNumber(oldCardNumber ?? clientInfo.CardNumber);
        if (discountCard != null)
            _operations.UpdateDiscountCard(discountCard.Id, clientInfo.FullName, null, discountType);
        else
            _operations.CreateDiscountCard(clientInfo.CardNumber, clientInfo.FullName, null, discountType);
    }

    /// <summary>
    /// Updates the following brd client params if it is necessary:
    /// birth date, emails, gender, card
    /// </summary>
    /// <param name="brdClient">brd client from front</param>
    /// <param name="clientInfo">Desired brd client information</param>
    public void UpdateGuestInfo(IClient brdClient, IClientInfo clientInfo)
    {
        // A null birthday differs from a set one, so it replaces the stored date.
        if (brdClient.BirthDate != clientInfo.Birthday)
        {
            _logger.LogInformation($"Update birthdate for guest '{clientInfo.FullName}' cardNumber='{clientInfo.CardNumber}' to '{clientInfo.Birthday}'");
            _operations.ChangeClientBirthDate(clientInfo.Birthday, brdClient, Constants.GodCredentials);
        }

        // Only an email not already present is added. Existing emails are kept but lose the main
        // flag, and the new one becomes main.
        if (!string.IsNullOrEmpty(clientInfo.Email) && !brdClient.Emails.Select(x => x.Value).Contains(clientInfo.Email))
        {
            _logger.LogInformation($"Update email for guest '{clientInfo.FullName}' cardNumber='{clientInfo.CardNumber}' to '{clientInfo.Email}'");

            var existentEmails = brdClient.Emails
                .Select(x => new EmailDto() { Comment = x.Comment, EmailValue = x.Value, IsMain = false})
                .ToList();
            
            existentEmails.Add(new EmailDto {IsMain = true, EmailValue = clientInfo.Email});

            _operations.ChangeClientEmails(existentEmails, brdClient, Constants.GodCredentials);
        }

        if (brdClient.Gender != clientInfo.Gender)
        {
            _logger.LogInformation($"Update gender for guest '{clientInfo.FullName}' cardNumber='{clientInfo.CardNumber}' to '{clientInfo.Gender}'");
            _operations.ChangeClientGender(clientInfo.Gender, brdClient, Constants.GodCredentials);
        }
        
        // Numbers are compared exactly, so any difference in the text replaces the card number.
        if (brdClient.CardNumber != clientInfo.CardNumber)
        {
            _logger.LogInformation("Update cardNumber for guest '" + brdClient.Surname + " " + brdClient.Name + "' from='" + brdClient.CardNumber + "' to='" +
                clientInfo.CardNumber + "'");

            _operations.ChangeClientCardNumber(clientInfo.CardNumber, brdClient, Constants.GodCredentials);
        }
    }
}
