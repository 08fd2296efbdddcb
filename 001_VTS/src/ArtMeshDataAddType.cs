/// <summary>
/// Kinds of art mesh data additions, with explicit values 0 to 6.
/// </summary>
public enum ArtMeshDataAddType
{
    ItemPinExclcusion = 0,
    ItemPinCausesDelete = 1,
    CustomizeLightingOverlay = 2,
    CustomizeMultiplyScreenColor = 3,
    APIRequestCustom = 4,
    ArtMeshGroup = 5,
    ParameterSoundTriggers = 6
}
