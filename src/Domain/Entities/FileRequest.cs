/*
 * POST request that uploads a FileDto as multipart form data. The message goes to the combined URL
 * and holds a single stream part, named by the DTO's form key and file name.
 */
using System.Net.Http;
using FensaRix.Application.Dtos;

namespace FensaRix.Domain.Entities;

public record FileRequest(string ApiRoute, FileDto FileDto) : Request(ApiRoute, HttpMethod.Post)
{
    public FileDto FileDto { get; init; } = FileDto;

    public override HttpRequestMessage GetHttpRequestMessage()
    {
        var message = new HttpRequestMessage(Method, CombineUrl());

        var multiPartContent = new MultipartFormDataContent
        {
            { new StreamContent(FileDto.MemoryStream), FileDto.FormDataKey, FileDto.FileName }
        };

        message.Content = multiPartContent;
        
        return message;
    }

    public void Deconstruct(out string ApiRoute, out FileDto FileDto)
    {
        ApiRoute = this.ApiRoute;
        FileDto = this.FileDto;
    }
}
