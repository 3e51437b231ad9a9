/*
 * Shapes profile replies from the JavaScript bridge, where each profile names a wallet and may
 * carry an image whose URL falls back to a w3s.link gateway address built from its IPFS content
 * id.
 */
namespace Welrodex.Client.Lib.Services.Flow;

public class GetProfileResponse
{
    public string error;
    public NearSocialProfile[] profiles { get; set; }
}

public class NearSocialImage
{
    public string ipfs_cid { get; set; }
    public string url { get; set; }

    public string GetUrl() => url ?? $"https://{ipfs_cid}.ipfs.w3s.link";
}

public class NearSocialProfile
{
    public string wallet { get; set; }
    public string name { get; set; }
    public string url { get; set; }
    public NearSocialImage image { get; set; }
}
