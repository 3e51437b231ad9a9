namespace Welrodex.Lib.Data;

/// <summary>Answer of the Upload endpoint: an error message, or the IPFS CID of the stored file.</summary>
public class FileUploadResult
{
    public string message { get; set; }
    public string cid { get; set; }
}
