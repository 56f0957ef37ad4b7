/*
 * Reads tag and audio header information from an MP3 file and returns it as attributes on one
 * XmlElement. ReadTagsToXml creates the element and hands it to processFile, which makes three
 * passes over the file. First it parses an ID3v2 tag at the start frame by frame, then it reads a
 * 128-byte ID3v1 block at the end, and finally it seeks back to the end of the v2 tag and scans
 * for an MPEG frame sync to decode the first audio header. Every tag value goes through
 * noDatasetElement, which merges repeated names into one attribute and strips control characters.
 * The lookup tables built once by the static constructor are shared by the header decoding and by
 * GetString.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;

/// <summary>
/// All members are static, so every call shares the tables filled by the static constructor, while
/// processFile keeps its own stream and buffers for each call.
/// </summary>
static class Id3Reader
{
	/// <summary>
	/// Maps a raw ID3v2 frame ID to the attribute name used for it; an ID not present is written
	/// under a fixed prefix followed by the raw ID instead.
	/// </summary>
	private static Hashtable _mpegMetaData;
	/// <summary>
	/// Looked up with the key processFile builds from channelModeInBinary1, the floored
	/// _mpegBitRates entry and the _mpegSampleRates entry; the value found gets " Audio" appended.
	/// </summary>
	private static Hashtable _mpegAudioVersions;
	/// <summary>
	/// Looked up with channelModeInBinary2 followed by the ceiling of the _mpegBitRates entry; the
	/// value found gets " Layer" appended.
	/// </summary>
	private static Hashtable _mpegLayers;
	/// <summary>
	/// Indexed by the 2-bit audioVersionInBinary value (0-3); the entry is written directly as an
	/// attribute and, floored or ceilinged, also goes into both hashtable keys.
	/// </summary>
	private static double[] _mpegBitRates;
	/// <summary>
	/// Indexed by the 2-bit layerInBinary value; the entry is written as an attribute and also
	/// forms the last part of the _mpegAudioVersions key.
	/// </summary>
	private static int[] _mpegSampleRates;
	private static string[] _mpegChannelModes;
	/// <summary>
	/// ID3v1 genre names indexed by the genre byte from the last byte of the 128-byte block.
	/// </summary>
	private static string[] _mpegGenre;

	#region Constructor
	/// <summary>
	/// Runs once before the class is first used, so the tables are complete before ReadTagsToXml or
	/// GetString reads them. Hashtable.Add throws on a duplicate key, and an exception here would
	/// leave the type unusable for the rest of the process.
	/// </summary>
	static Id3Reader()
	{
		// Example: audioVersionInBinary 0 selects 2.5, which becomes 2 after Math.Floor in the
		// audio version key and 3 after Math.Ceiling in the layer key, while index 2 gives 2 in
		// both keys.
		_mpegBitRates = new double[] { 2.5, 0d, 2d, 1d };
		// Index 0 gives 0; for indexes 1 to 3 the value is 4 minus the index, so 1 gives 3 and 3
		// gives 1.
		_mpegSampleRates = new int[] { 0, 3, 2, 1 };

		// Four names cover all four values of the 2-bit index used in processFile, so that lookup
		// cannot go out of range.
		_mpegChannelModes = new string[] { "Stereo", "Joint Stereo", "Dual Channel", "Single Channel" };

		// Sized for indexes 0-147 only; the genre byte can reach 255, which is why GetString
		// checks the length.
		_mpegGenre = new string[148];
		_mpegGenre[0] = "Blues";
		_mpegGenre[1] = "Classic Rock";
		_mpegGenre[2] = "Country";
		_mpegGenre[3] = "Dance";
		_mpegGenre[4] = "Disco";
		_mpegGenre[5] = "Funk";
		_mpegGenre[6] = "Grunge";
		_mpegGenre[7] = "Hip-Hop";
		_mpegGenre[8] = "Jazz";
		_mpegGenre[9] = "Metal";
		_mpegGenre[10] = "New Age";
		_mpegGenre[11] = "Oldies";
		_mpegGenre[12] = "Other";
		_mpegGenre[13] = "Pop";
		_mpegGenre[14] = "R & B";
		_mpegGenre[15] = "Rap";
		_mpegGenre[16] = "Reggae";
		_mpegGenre[17] = "Rock";
		_mpegGenre[18] = "Techno";
		_mpegGenre[19] = "Industrial";
		_mpegGenre[20] = "Alternative";
		_mpegGenre[21] = "Ska";
		_mpegGenre[22] = "Death Metal";
		_mpegGenre[23] = "Pranks";
		_mpegGenre[24] = "Soundtrack";
		_mpegGenre[25] = "Euro-Techno";
		_mpegGenre[26] = "Ambient";
		_mpegGenre[27] = "Trip-Hop";
		_mpegGenre[28] = "Vocal";
		_mpegGenre[29] = "Jazz+Funk";
		_mpegGenre[30] = "Fusion";
		_mpegGenre[31] = "Trance";
		_mpegGenre[32] = "Classical";
		_mpegGenre[33] = "Instrumental";
		_mpegGenre[34] = "Acid";
		_mpegGenre[35] = "House";
		_mpegGenre[36] = "Game";
		_mpegGenre[37] = "Sound Clip";
		_mpegGenre[38] = "Gospel";
		_mpegGenre[39] = "Noise";
		_mpegGenre[40] = "AlternRock";
		_mpegGenre[41] = "Bass";
		_mpegGenre[42] = "Soul";
		_mpegGenre[43] = "Punk";
		_mpegGenre[44] = "Space";
		_mpegGenre[45] = "Meditative";
		_mpegGenre[46] = "Instrumental Pop";
		_mpegGenre[47] = "Instrumental Rock";
		_mpegGenre[48] = "Ethnic";
		_mpegGenre[49] = "Gothic";
		_mpegGenre[50] = "Darkwave";
		_mpegGenre[51] = "Techno-Industrial";
		_mpegGenre[52] = "Electronic";
		_mpegGenre[53] = "Pop-Folk";
		_mpegGenre[54] = "Eurodance";
		_mpegGenre[55] = "Dream";
		_mpegGenre[56] = "Southern Rock";
		_mpegGenre[57] = "Comedy";
		_mpegGenre[58] = "Cult";
		_mpegGenre[59] = "Gangsta";
		_mpegGenre[60] = "Top 40";
		_mpegGenre[61] = "Christian Rap";
		_mpegGenre[62] = "Pop/Funk";
		_mpegGenre[63] = "Jungle";
		_mpegGenre[64] = "Native US";
		_mpegGenre[65] = "Cabaret";
		_mpegGenre[66] = "New Wave";
		_mpegGenre[67] = "Psychadelic";
		_mpegGenre[68] = "Rave";
		_mpegGenre[69] = "Showtunes";
		_mpegGenre[70] = "Trailer";
		_mpegGenre[71] = "Lo-Fi";
		_mpegGenre[72] = "Tribal";
		_mpegGenre[73] = "Acid Punk";
		_mpegGenre[74] = "Acid Jazz";
		_mpegGenre[75] = "Polka";
		_mpegGenre[76] = "Retro";
		_mpegGenre[77] = "Musical";
		_mpegGenre[78] = "Rock & Roll";
		_mpegGenre[79] = "Hard Rock";
		_mpegGenre[80] = "Folk";
		_mpegGenre[81] = "Folk-Rock";
		_mpegGenre[82] = "National Folk";
		_mpegGenre[83] = "Swing";
		_mpegGenre[84] = "Fusion";
		_mpegGenre[85] = "Bebob";
		_mpegGenre[86] = "Latin";
		_mpegGenre[87] = "Revival";
		_mpegGenre[88] = "Celtic";
		_mpegGenre[89] = "Blue Grass";
		_mpegGenre[90] = "Avantgarde";
		_mpegGenre[91] = "Gothic Rock";
		_mpegGenre[92] = "Progressive Rock";
		_mpegGenre[93] = "Psychedelic Rock";
		_mpegGenre[94] = "Symphonic Rock";
		_mpegGenre[95] = "Slow Rock";
		_mpegGenre[96] = "Big Band";
		_mpegGenre[97] = "Chorus";
		_mpegGenre[98] = "Easy Listening";
		_mpegGenre[99] = "Acoustic";
		_mpegGenre[100] = "Humour";
		_mpegGenre[101] = "Speech";
		_mpegGenre[102] = "Chanson";
		_mpegGenre[103] = "Opera";
		_mpegGenre[104] = "Chamber Music";
		_mpegGenre[105] = "Sonata";
		_mpegGenre[106] = "Symphony";
		_mpegGenre[107] = "Booty Brass";
		_mpegGenre[108] = "Primus";
		_mpegGenre[109] = "Porn Groove";
		_mpegGenre[110] = "Satire";
		_mpegGenre[111] = "Slow Jam";
		_mpegGenre[112] = "Club";
		_mpegGenre[113] = "Tango";
		_mpegGenre[114] = "Samba";
		_mpegGenre[115] = "Folklore";
		_mpegGenre[116] = "Ballad";
		_mpegGenre[117] = "Power Ballad";
		_mpegGenre[118] = "Rhythmic Soul";
		_mpegGenre[119] = "Freestyle";
		_mpegGenre[120] = "Duet";
		_mpegGenre[121] = "Punk Rock";
		_mpegGenre[122] = "Drum Solo";
		_mpegGenre[123] = "A capella";
		_mpegGenre[124] = "Euro-House";
		_mpegGenre[125] = "Dance Hall";
		_mpegGenre[126] = "Goa";
		_mpegGenre[127] = "Drum & Bass";
		_mpegGenre[128] = "Club-House";
		_mpegGenre[129] = "Hardcore";
		_mpegGenre[130] = "Terror";
		_mpegGenre[131] = "Indie";
		_mpegGenre[132] = "BritPop";
		_mpegGenre[133] = "Negerpunk";
		_mpegGenre[134] = "Polsk Punk";
		_mpegGenre[135] = "Beat";
		_mpegGenre[136] = "Christian Gangsta";
		_mpegGenre[137] = "Heavy Metal";
		_mpegGenre[138] = "Black Metal";
		_mpegGenre[139] = "Crossover";
		_mpegGenre[140] = "Contemporary C";
		_mpegGenre[141] = "Christian Rock";
		_mpegGenre[142] = "Merengue";
		_mpegGenre[143] = "Salsa";
		_mpegGenre[144] = "Thrash Metal";
		_mpegGenre[145] = "Anime";
		_mpegGenre[146] = "JPop";
		_mpegGenre[147] = "Synthpop";

		// Keys are compared with the raw frame ID taken from the tag, using the Hashtable's
		// default case-sensitive string equality.
		_mpegMetaData = new Hashtable();
		_mpegMetaData.Add(StringResources.LookupString(1782614970), StringResources.LookupString(1782614967));
		_mpegMetaData.Add(StringResources.LookupString(1782614939), StringResources.LookupString(1782614932));
		_mpegMetaData.Add(StringResources.LookupString(1782614917), StringResources.LookupString(1782615038));
		_mpegMetaData.Add(StringResources.LookupString(1782615023), StringResources.LookupString(1782615000));
		_mpegMetaData.Add(StringResources.LookupString(1782614984), StringResources.LookupString(1782614981));
		_mpegMetaData.Add(StringResources.LookupString(1782614839), StringResources.LookupString(1782614816));
		_mpegMetaData.Add(StringResources.LookupString(1782614806), StringResources.LookupString(1782614787));
		_mpegMetaData.Add(StringResources.LookupString(1782614899), StringResources.LookupString(1782614892));

		// Many entries pass the same value id, so different header bit combinations can produce
		// the same description; a combination with no entry looks up as null.
		_mpegAudioVersions = new Hashtable();
		_mpegAudioVersions.Add(StringResources.LookupString(1782614877), StringResources.LookupString(1782614871));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614848), StringResources.LookupString(1782614871));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614714), StringResources.LookupString(1782614871));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614708), StringResources.LookupString(1782614871));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614702), StringResources.LookupString(1782614871));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614680), StringResources.LookupString(1782614871));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614674), StringResources.LookupString(1782614668));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614663), StringResources.LookupString(1782614668));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614769), StringResources.LookupString(1782614668));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614763), StringResources.LookupString(1782614668));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614757), StringResources.LookupString(1782614751));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614743), StringResources.LookupString(1782614751));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614721), StringResources.LookupString(1782614587));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614578), StringResources.LookupString(1782614572));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614567), StringResources.LookupString(1782614545));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614536), StringResources.LookupString(1782614572));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614530), StringResources.LookupString(1782614652));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614647), StringResources.LookupString(1782614652));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614625), StringResources.LookupString(1782614619));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614610), StringResources.LookupString(1782614604));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614599), StringResources.LookupString(1782614572));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613425), StringResources.LookupString(1782614604));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613419), StringResources.LookupString(1782613413));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613404), StringResources.LookupString(1782613413));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613398), StringResources.LookupString(1782613376));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613498), StringResources.LookupString(1782614587));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613492), StringResources.LookupString(1782614604));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613486), StringResources.LookupString(1782614587));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613464), StringResources.LookupString(1782614668));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613458), StringResources.LookupString(1782614668));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613452), StringResources.LookupString(1782613446));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613296), StringResources.LookupString(1782613290));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613285), StringResources.LookupString(1782614587));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613279), StringResources.LookupString(1782613290));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613257), StringResources.LookupString(1782614545));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613251), StringResources.LookupString(1782614545));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613373), StringResources.LookupString(1782613367));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613345), StringResources.LookupString(1782614619));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613339), StringResources.LookupString(1782613290));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613333), StringResources.LookupString(1782614619));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613327), StringResources.LookupString(1782614572));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613177), StringResources.LookupString(1782614572));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613171), StringResources.LookupString(1782613165));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613159), StringResources.LookupString(1782614663));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613137), StringResources.LookupString(1782614619));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613131), StringResources.LookupString(1782614663));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613125), StringResources.LookupString(1782614604));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613247), StringResources.LookupString(1782614604));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613225), StringResources.LookupString(1782613219));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613213), StringResources.LookupString(1782613376));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613207), StringResources.LookupString(1782614663));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613185), StringResources.LookupString(1782613376));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613051), StringResources.LookupString(1782614587));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613045), StringResources.LookupString(1782614587));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613039), StringResources.LookupString(1782613017));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613011), StringResources.LookupString(1782613446));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613005), StringResources.LookupString(1782613376));
		_mpegAudioVersions.Add(StringResources.LookupString(1782612999), StringResources.LookupString(1782613105));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613099), StringResources.LookupString(1782613290));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613093), StringResources.LookupString(1782613290));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613087), StringResources.LookupString(1782613064));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613058), StringResources.LookupString(1782613367));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613951), StringResources.LookupString(1782613446));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613928), StringResources.LookupString(1782613446));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613925), StringResources.LookupString(1782614619));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613918), StringResources.LookupString(1782614619));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613899), StringResources.LookupString(1782613892));
		_mpegAudioVersions.Add(StringResources.LookupString(1782614014), StringResources.LookupString(1782613165));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613995), StringResources.LookupString(1782613367));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613988), StringResources.LookupString(1782613969));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613963), StringResources.LookupString(1782614663));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613956), StringResources.LookupString(1782614663));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613809), StringResources.LookupString(1782613802));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613796), StringResources.LookupString(1782613219));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613777), StringResources.LookupString(1782613165));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613770), StringResources.LookupString(1782613367));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613767), StringResources.LookupString(1782613376));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613872), StringResources.LookupString(1782613376));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613869), StringResources.LookupString(1782613862));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613840), StringResources.LookupString(1782613064));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613837), StringResources.LookupString(1782613219));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613830), StringResources.LookupString(1782613165));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613683), StringResources.LookupString(1782613105));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613676), StringResources.LookupString(1782613105));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613657), StringResources.LookupString(1782613650));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613644), StringResources.LookupString(1782613802));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613753), StringResources.LookupString(1782613064));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613746), StringResources.LookupString(1782613219));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613743), StringResources.LookupString(1782613446));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613720), StringResources.LookupString(1782613446));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613717), StringResources.LookupString(1782613710));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613560), StringResources.LookupString(1782613710));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613557), StringResources.LookupString(1782613710));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613550), StringResources.LookupString(1782613710));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613531), StringResources.LookupString(1782613710));
		_mpegAudioVersions.Add(StringResources.LookupString(1782613524), StringResources.LookupString(1782613710));

		// Looked up with the two-digit string built from channelModeInBinary2 and the ceilinged
		// rate entry; any pair not added here looks up as null.
		_mpegLayers = new Hashtable();
		_mpegLayers.Add(StringResources.LookupString(1782613505), StringResources.LookupString(1782613624));
		_mpegLayers.Add(StringResources.LookupString(1782613620), StringResources.LookupString(1782613615));
		_mpegLayers.Add(StringResources.LookupString(1782613595), StringResources.LookupString(1782613586));
		_mpegLayers.Add(StringResources.LookupString(1782613582), StringResources.LookupString(1782612409));
		_mpegLayers.Add(StringResources.LookupString(1782612405), StringResources.LookupString(1782612396));
		_mpegLayers.Add(StringResources.LookupString(1782612376), StringResources.LookupString(1782612371));
		_mpegLayers.Add(StringResources.LookupString(1782612367), StringResources.LookupString(1782612358));
		_mpegLayers.Add(StringResources.LookupString(1782612466), StringResources.LookupString(1782612461));
		_mpegLayers.Add(StringResources.LookupString(1782612441), StringResources.LookupString(1782612432));
		_mpegLayers.Add(StringResources.LookupString(1782612429), StringResources.LookupString(1782613710));
		_mpegLayers.Add(StringResources.LookupString(1782614668), StringResources.LookupString(1782613710));
		_mpegLayers.Add(StringResources.LookupString(1782612420), StringResources.LookupString(1782613710));
	}
	#endregion

	#region get sample mpeg file

	/// <summary>
	/// Maps an ID3v1 genre byte to its name; 148 and above return "Unknown" instead of throwing.
	/// processFile passes a char made from a byte, so the index it gives is 0-255. Example: 17
	/// returns "Rock", 200 returns "Unknown".
	/// </summary>
	internal static string GetString(int genreIndex)
	{
		if (genreIndex >= _mpegGenre.Length)
			return "Unknown";

		return _mpegGenre[genreIndex];
	}

	/// <summary>
	/// This method returns information about a MP3 file. It parses the file to
	/// obtain the information.
	/// </summary>
	/// <param name="audioFilePath">Path to the MP3 file that is to be parsed</param>
	/// <returns>XmlElement containing all the information about the sample file</returns>
	internal static XmlElement ReadTagsToXml(string audioFilePath)
	{
		// The root element is created by this document but never appended to it, so callers get a
		// standalone element that processFile fills with attributes.
		XmlDocument xdocument = new XmlDocument();
		XmlElement xelement = xdocument.CreateElement(StringResources.LookupString(1782612251));
		// processFile turns a failure to open the file into an attribute and returns early, so
		// opening errors do not reach the caller.
		processFile(audioFilePath, xelement, xdocument);
		return xelement;
	}

	/// <summary>
	/// Adds attributes to output in a fixed order: either an open error alone, or the ID3v2 status
	/// and frames, then the ID3v1 status and fields, then the audio header values.
	/// </summary>
	private static void processFile(string inputFile, XmlElement output, XmlDocument xdoc)
	{
		FileStream stream;
		// Stays 0 when there is no ID3v2 tag, so the frame-sync scan then starts at the beginning
		// of the file.
		long audioOffset = 0;
		// Scratch buffer reassigned to each size needed; the first 6 bytes hold the three marker
		// bytes, the major version, the revision and the flags byte.
		byte[] fourBytes = new byte[6];
		XmlAttribute status;

		try
		{
			// Nothing else in this method catches exceptions, so only the open step is turned into
			// an attribute.
			stream = new FileStream(inputFile, FileMode.Open, FileAccess.Read);
		}
		catch (Exception ex)
		{
			Logger.exception(StringResources.LookupString(1782701141), ex);
			status = xdoc.CreateAttribute(StringResources.LookupString(1782612233));
			status.Value = ex.Message;
			output.Attributes.Append(status);
			return;
		}

		stream.Read(fourBytes, 0, 6);
		// The same status attribute gets one of two looked-up values depending on the branch; the
		// same pair of values marks the ID3v1 result below.
		status = xdoc.CreateAttribute(StringResources.LookupString(1782612344));

		// Each byte is cast to char and the three are joined, so only the exact ASCII letters
		// match.
		if (((char)fourBytes[0]).ToString() + ((char)fourBytes[1]).ToString() + ((char)fourBytes[2]).ToString() == "ID3")
		{
			status.Value = StringResources.LookupString(1782687584);
			output.Attributes.Append(status);

			int majorVersion = fourBytes[3];
			// Major version 2 uses 3-byte frame IDs and sizes with no flag bytes; versions above 2
			// use 4-byte IDs and sizes followed by 2 flag bytes, which offsetCorrection accounts
			// for.
			int offsetCounter = (majorVersion > 2) ? 4 : 3;
			int offsetCorrection = (majorVersion > 2) ? 2 : 0;
			bool extendedHeader = false;

			// Shifting left one bit and truncating to a byte moves flag bit 6 into the top bit, so
			// the test is true only when 0x40 is set; flags 0x40 give 0x80 = 128, flags 0x80 give
			// 0.
			if ((byte)(fourBytes[5] << 1) > 127) extendedHeader = true;

			stream.Read(fourBytes, 0, 4);
			// The next 4 bytes hold the tag size, decoded 7 bits per byte by getBytesInSize2.
			int headerSize = getBytesInSize2(fourBytes);

			if (extendedHeader)
			{
				stream.Read(fourBytes, 0, 4);
				// Subtracts the 4 size bytes just read so only the rest of the extended header is
				// skipped; a negative result clamps to 0 and one past the end of the file to what
				// remains.
				int extendedHeaderSize = getBytesInSize2(fourBytes) - 4;
				if (extendedHeaderSize < 0) extendedHeaderSize = 0;
				if (extendedHeaderSize > stream.Length - stream.Position) extendedHeaderSize = (int)(stream.Length - stream.Position);
				fourBytes = new byte[extendedHeaderSize];
				// The extended header content is read into the buffer and then dropped when the
				// buffer is reassigned.
				stream.Read(fourBytes, 0, extendedHeaderSize);
			}

			// Clamping to what is left in the file keeps the allocation and read bounded when the
			// declared size is larger than the file.
			if (headerSize > stream.Length - stream.Position) headerSize = (int)(stream.Length - stream.Position);
			fourBytes = new byte[headerSize];
			stream.Read(fourBytes, 0, headerSize);
			// The audio scan later resumes from here, right after the buffered tag body.
			audioOffset = stream.Position;

			int offset = 0;
			byte[] field = new byte[offsetCounter];
			byte[] fieldLength = new byte[offsetCounter];
			int lengthOfData = 0;
			// Walks the frames in the buffered tag; at the top of each pass offset points at the
			// next frame header.
			while (1 == 1)
			{
				// Stops once fewer than 10 bytes remain before headerSize.
				if (offset + 10 > headerSize) break;

				string fieldName = string.Empty;
				string root = string.Empty;
				Array.Copy(fourBytes, offset, field, 0, offsetCounter);

				offset += offsetCounter;
				Array.Copy(fourBytes, offset, fieldLength, 0, offsetCounter);

				offset += offsetCounter;
				// Only versions with frame flags run this; fourBytes[offset + 1] is the second of
				// the two flag bytes.
				if (offsetCorrection > 0)
				{
					int add = 0;

					// Bit 7 adds 4 bytes to skip, and bit 6 passes both of the next two tests and
					// so adds 2; the final step also skips the 2 flag bytes. Example: flag byte
					// 0x40 moves offset 4 bytes, 0xC0 moves it 8, 0x00 moves it 2.
					if (fourBytes[offset + 1] > 127) { add += 4; root += StringResources.LookupString(1782612334); }
					if ((byte)(fourBytes[offset + 1] << 1) > 127) { add++; root += StringResources.LookupString(1782612307); }
					if ((byte)(fourBytes[offset + 1] << 1) > 127) add++;

					offset += 2 + add;
				}

				// Frame sizes are read big-endian with all 8 bits of each byte, unlike the tag
				// size: byte j is weighted by 256 to the power (offsetCounter - 1 - j). Example:
				// 00 00 01 04 gives 1*256 + 4 = 260, and a 3-byte 01 00 00 gives 65536.
				lengthOfData = 0;
				for (int j = offsetCounter - 1; j >= 0; j--)
				{
					int mul = 1;
					for (int k = j; k < offsetCounter - 1; k++) mul *= 256;
					lengthOfData += fieldLength[j] * mul;
				}

				// A first size byte of 128 or more wraps the int negative in this unchecked
				// arithmetic, and a size larger than the bytes left in the buffer would run past
				// it; either case records one element with fixed looked-up name and value and ends
				// parsing.
				if (lengthOfData < 0 || lengthOfData > fourBytes.Length - offset)
				{
					noDatasetElement(StringResources.LookupString(1782612293), StringResources.LookupString(1782687584), ref xdoc, ref output);
					break;
				}

				byte[] info = new byte[lengthOfData];

				// The frame body is copied out and offset moves past it to the next frame header.
				Array.Copy(fourBytes, offset, info, 0, lengthOfData);
				offset += lengthOfData;

				// The raw frame ID as text, used both for ToAsciiText and for the metadata lookup.
				fieldName = Encoding.ASCII.GetString(field);

				if (lengthOfData > 0 && fieldName.Length > 0)
				{
					// ToAsciiText gets the raw ID before it is replaced by the mapped name; a
					// leading text-encoding byte of 0-3 in the body is a control character and is
					// removed later by noDatasetElement.
					root = ToAsciiText(fieldName, info);
					// A known ID is replaced by its mapped name, and an unknown one is kept behind
					// a fixed prefix, so each frame with a nonzero size yields an attribute.
					fieldName = _mpegMetaData.Contains(fieldName) ? (string)_mpegMetaData[fieldName] : StringResources.LookupString(1782612139) + fieldName;
					noDatasetElement(fieldName, root, ref xdoc, ref output);
				}

				// A zero-size frame ends the loop; zero padding after the last frame decodes as
				// size 0, so parsing stops where the padding begins.
				if (lengthOfData <= 0) break;
			}
		}
		else
		{
			status.Value = StringResources.LookupString(1782701009);
			output.Attributes.Append(status);
		}

		// The ID3v1 block is read from the last 128 bytes whether or not an ID3v2 tag was found.
		stream.Seek(-128, SeekOrigin.End);
		fourBytes = new byte[128];
		stream.Read(fourBytes, 0, 128);

		// Layout of the block: marker at bytes 0-2, then fields at 3-32, 33-62, 63-92, 93-96 and
		// 97-125, and single bytes at 126 and 127.
		if (((char)fourBytes[0]).ToString() + ((char)fourBytes[1]).ToString() + ((char)fourBytes[2]).ToString() == "TAG")
		{
			status = xdoc.CreateAttribute(StringResources.LookupString(1782612115));
			status.Value = StringResources.LookupString(1782687584);
			output.Attributes.Append(status);

			// processPart ends each field at its first zero byte, so unused space is dropped and
			// an empty field adds no element.
			string part = processPart(fourBytes, 3, 33);
			if (part.Length > 0) noDatasetElement(StringResources.LookupString(1782612111), part, ref xdoc, ref output);

			part = processPart(fourBytes, 33, 63);
			if (part.Length > 0) noDatasetElement(StringResources.LookupString(1782612222), part, ref xdoc, ref output);

			part = processPart(fourBytes, 63, 93);
			if (part.Length > 0) noDatasetElement(StringResources.LookupString(1782612205), part, ref xdoc, ref output);

			part = processPart(fourBytes, 93, 97);
			if (part.Length > 0) noDatasetElement(StringResources.LookupString(1782612191), part, ref xdoc, ref output);

			part = processPart(fourBytes, 97, 126);
			if (part.Length > 0) noDatasetElement(StringResources.LookupString(1782667739), part, ref xdoc, ref output);

			part = processPart(fourBytes, 126, 127);
			// Byte 126 is written as a number only when byte 125 is zero, which ends the preceding
			// field early; example: byte 125 = 0 and byte 126 = 7 give "7", while a 0 in byte 126
			// gives an empty part and no element.
			if (part.Length > 0 && fourBytes[125] == 0) noDatasetElement(StringResources.LookupString(1782612168), ((int)part[0]).ToString(), ref xdoc, ref output);

			part = processPart(fourBytes, 127, 128);
			// The genre byte goes through GetString; a genre byte of 0 makes processPart return an
			// empty part, so no genre element is written for it.
			if (part.Length > 0) noDatasetElement(StringResources.LookupString(1782612164), GetString((int)part[0]), ref xdoc, ref output);
		}
		else
		{
			status = xdoc.CreateAttribute(StringResources.LookupString(1782612115));
			status.Value = StringResources.LookupString(1782701009);
			output.Attributes.Append(status);
		}

		// Goes back to just after the ID3v2 tag, or to the start of the file, to look for the
		// first audio frame.
		stream.Seek(audioOffset, SeekOrigin.Begin);

		fourBytes = new byte[2];
		stream.Read(fourBytes, 0, 2);
		// Slides a two-byte window one byte at a time until it sees 0xFF followed by a byte of
		// 0xE0 or above (top three bits set); reaching end of file closes the stream and adds no
		// audio attributes.
		while (1 == 1)
		{
			if (fourBytes[0] == 0xff && fourBytes[1] >= 0xe0)
				break;
			else
			{
				fourBytes[0] = fourBytes[1];
				if (stream.Read(fourBytes, 1, 1) == 0)
				{
					stream.Close();
					return;
				}
			}
		}

		// The second sync byte carries the bits decoded next, so it becomes byte 0 of a new 3-byte
		// buffer and the next two header bytes are read after it.
		byte audioFrameStart = fourBytes[1];
		fourBytes = new byte[3];
		fourBytes[0] = audioFrameStart;
		stream.Read(fourBytes, 1, 2);

		// Each value is isolated by shifting left, truncating to a byte, then shifting right.
		// Example header FF FB 90 44 leaves FB 90 44 here: FB<<3 truncates to D8, >>6 gives 3;
		// FB<<5 truncates to 60, >>6 gives 1; 90>>4 gives 9; 90<<4 truncates to 00, >>6 gives 0;
		// 44>>6 gives 1.
		byte audioVersionInBinary = (byte)((byte)(fourBytes[0] << 3) >> 6);
		byte layerInBinary = (byte)((byte)(fourBytes[0] << 5) >> 6);
		byte channelModeInBinary1 = (byte)(fourBytes[1] >> 4);
		byte channelModeInBinary2 = (byte)((byte)(fourBytes[1] << 4) >> 6);
		byte emphasisInBinary = (byte)(fourBytes[2] >> 6);

		// With the example, _mpegBitRates[3] is 1 and _mpegSampleRates[1] is 3, so these two
		// attributes become "1" and "3".
		status = xdoc.CreateAttribute(StringResources.LookupString(1782612016));
		status.Value = _mpegBitRates[audioVersionInBinary].ToString();
		output.Attributes.Append(status);

		status = xdoc.CreateAttribute(StringResources.LookupString(1782612005));
		status.Value = _mpegSampleRates[layerInBinary].ToString();
		output.Attributes.Append(status);

		// The three numbers are joined as decimal text with no separator; the example gives "9" +
		// "1" + "3" = "913". A key with no entry makes the Hashtable indexer return null, leaving
		// the value as just " Audio".
		string key = channelModeInBinary1.ToString() + ((int)Math.Floor(_mpegBitRates[audioVersionInBinary])).ToString() + _mpegSampleRates[layerInBinary].ToString();
		status = xdoc.CreateAttribute(StringResources.LookupString(1782701869));
		status.Value = (string)_mpegAudioVersions[key] + " Audio";
		output.Attributes.Append(status);

		// The example gives "0" + "1" = "01"; a rate entry of 2.5 would contribute 3 here but 2 in
		// the key above.
		key = channelModeInBinary2.ToString() + ((int)Math.Ceiling(_mpegBitRates[audioVersionInBinary])).ToString();
		status = xdoc.CreateAttribute(StringResources.LookupString(1782701969));
		status.Value = (string)_mpegLayers[key] + " Layer";
		output.Attributes.Append(status);

		status = xdoc.CreateAttribute(StringResources.LookupString(1782701880));
		// The top two bits of the third header byte select one of the four names; the example's 1
		// selects "Joint Stereo".
		status.Value = _mpegChannelModes[emphasisInBinary];
		output.Attributes.Append(status);

		// Closed here on the normal path; the end-of-file exit in the sync scan closes the stream
		// itself.
		stream.Close();
    }

	/// <summary>
	/// Turns bytes from startOffset up to but not including endOffset into text, stopping at the
	/// first zero byte; each byte becomes the char with the same code, so bytes above 127 become
	/// Latin-1 characters. Example: bytes 41 42 00 43 give "AB".
	/// </summary>
	static string processPart(byte[] data, int startOffset, int endOffset)
	{
		string fin = string.Empty;
		for (int count = startOffset; count < endOffset; count++)
		{
			if (data[count] == 0) break;
			fin += (char)data[count];
		}
		return fin;
	}

	/// <summary>
	/// Adds content to the attribute called name, creating it with an empty value on first use;
	/// later calls with the same name put a looked-up string before the new content, so repeated
	/// frames or fields share one attribute.
	/// </summary>
	static void noDatasetElement(string name, string content, ref XmlDocument docForXml, ref XmlElement elementForXml)
	{
		XmlAttribute attribute;
		string bonusText = string.Empty;
		if (elementForXml.GetAttributeNode(name) == null)
		{
			attribute = docForXml.CreateAttribute(name);
			elementForXml.Attributes.Append(attribute);
			attribute.Value = string.Empty;
		}
		else
		{
			bonusText = StringResources.LookupString(1782672172);
			attribute = elementForXml.GetAttributeNode(name);
		}

		for (int j = 0; j < content.Length; j++)
		{
			if (content[j] < 32 && content[j] != '\t' && content[j] != '\n' && content[j] != '\r')
			{
				content = content.Remove(j, 1);
				j--;
			}
		}
		// One looked-up string is replaced by another in the cleaned content before it is
		// appended.
		attribute.Value += bonusText + content.Replace(StringResources.LookupString(1782701658), StringResources.LookupString(1782612088));
	}

	/// <summary>
	/// Decodes content with Encoding.ASCII, which turns each byte above 127 into '?'; for the one
	/// field ID tested here it returns a fixed looked-up string and ignores the content.
	/// </summary>
	internal static string ToAsciiText(string field, byte[] content)
	{
		if (field != StringResources.LookupString(1782612287))
			return Encoding.ASCII.GetString(content);

		return StringResources.LookupString(1782612264);
	}

	/// <summary>
	/// Decodes a 4-byte size in which each byte adds its low 7 bits, most significant byte first,
	/// by moving bits between neighbouring bytes with shifts and byte truncation. Example: 00 00 01
	/// 7F gives 127 + 128 = 255, 00 00 02 01 gives 1 + 256 = 257, and 00 01 00 00 gives 64*256 =
	/// 16384.
	/// </summary>
	static int getBytesInSize2(byte[] sizeBytes)
	{
		int size = sizeBytes[3] + (byte)((sizeBytes[2] << 7));
		size += ((byte)(sizeBytes[2] >> 1) + (byte)((sizeBytes[1] << 6))) * 256;
		size += ((byte)(sizeBytes[1] >> 2) + (byte)((sizeBytes[0] << 5))) * 65536;
		size += (byte)(sizeBytes[0] >> 3) * 16776960;

		return size;
	}
	#endregion
}
