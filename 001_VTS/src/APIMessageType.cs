/// <summary>
/// Message type strings of the API requests and responses that are named through this class.
/// </summary>
public static class APIMessageType
{
    public const string APIStateRequest = "APIStateRequest";
    public const string APIStateResponse = "APIStateResponse";
    public const string AuthenticationRequest = "AuthenticationRequest";
    public const string AuthenticationResponse = "AuthenticationResponse";
    public const string ArtMeshListRequest = "ArtMeshListRequest";
    public const string ArtMeshListResponse = "ArtMeshListResponse";
    public const string ArtMeshSelectionRequest = "ArtMeshSelectionRequest";
    public const string ArtMeshSelectionResponse = "ArtMeshSelectionResponse";
}
