// The app's shared UI widgets live in namespace VTS (GenericSlider, SimpleTooltip, SearchBarReuse,
// SignalQualityIndicator); most of their users name them without a using of it.
global using VTS;
