/// <summary>
/// Classifies a name: 'M' then a digit is Numbered, a resource-string prefix is Prefixed, otherwise
/// Unknown.
/// </summary>
internal sealed class FormatDetector{public FormatDetector(){}internal static ClipType DetectKind(string name){if(name[0]=='M'&&char.IsNumber(name[1])){return ClipType.Numbered;}if(name.StartsWith(StringResources.LookupString(1782697126))){return ClipType.Prefixed;}return ClipType.Unknown;}}
