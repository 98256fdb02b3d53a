/*
 * Bundles an in-memory file stream with its file name and the form-data key it is sent under.
 */
using System.IO;

namespace FensaRix.Application.Dtos;

public class FileDto
{
    public MemoryStream MemoryStream { get; }
    public string FileName { get; }
    public string FormDataKey { get; }

    public FileDto(MemoryStream memoryStream, string fileName, string formDataKey)
    {
        MemoryStream = memoryStream;
        FileName = fileName;
        FormDataKey = formDataKey;
    }
}
