/*
 * Converts between strings and bytes using one process-wide code page. It starts as the current
 * culture's OEM code page and SetCodePage can replace it. The WithFlags variants switch to UTF-8
 * when bit 2048 of the type value is set. Null input gives an empty string or empty array, not an
 * exception.
 */
using System.Text;

sealed class CodePageEncoding {
	/// <summary>
	/// Tested against the type argument. For example, type 2050 has it set (2050 &amp; 2048 =
	/// 2048), so UTF-8 is used; type 2 does not.
	/// </summary>
	private const int UseUtf8Flag = 2048;
	private CodePageEncoding() { }
	/// <summary>
	/// Read once at type initialization, from the culture of the thread that first touches the
	/// class, then shared by every caller until SetCodePage changes it.
	/// </summary>
	private static int codepage = System.Threading.Thread.CurrentThread.
											CurrentCulture.TextInfo.OEMCodePage;
	internal static int GetCodePage() { return codepage; }
	internal static void SetCodePage(int ncp) { codepage = ncp; }
	/// <summary>
	/// length counts bytes from index 0 and must not exceed b.Length.
	/// </summary>
	internal static string DecodeBytes(byte[] b, int length) {
		if (b == null) return string.Empty;
		return System.Text.Encoding.GetEncoding(CodePageEncoding.GetCodePage()).
										GetString(b, 0, length);
	}
	internal static string DecodeAllBytes(byte[] b) {
		if (b == null) return string.Empty;
		return DecodeBytes(b, b.Length);
	}
	internal static string DecodeBytesWithFlags(int type, byte[] b, int length) {
		if (b == null) return string.Empty;
		if ((type & UseUtf8Flag) != 0) {
			return System.Text.Encoding.UTF8.GetString(b, 0, length);
		}
		return DecodeBytes(b, length);
	}
	internal static string DecodeAllBytesWithFlags(int type, byte[] b) {
		if (b == null) return string.Empty;
		if ((type & UseUtf8Flag) != 0) {
			return System.Text.Encoding.UTF8.GetString(b, 0, b.Length);
		}
		return DecodeBytes(b, b.Length);
	}
	internal static byte[] EncodeText(string s) {
		if (s == null) return new byte[0];
		return System.Text.Encoding.GetEncoding(CodePageEncoding.GetCodePage()).GetBytes(s);
	}
	internal static byte[] EncodeTextWithFlags(int type, string s) {
		if (s == null) return new byte[0];
		if ((type & UseUtf8Flag) != 0) {
			return System.Text.Encoding.UTF8.GetBytes(s);
		}
		return EncodeText(s);
	}
}
