/*
 * Provides static string helpers for cleaning, splitting and comparing text. The filters keep
 * ASCII letters plus selected extra characters, and the whitespace helpers collapse runs of
 * spaces. The splitting helpers break text into lines and non-blank pieces. The comparison helpers
 * score character overlap: CountCommonChars feeds ComputeSimilarity and ComputeCoverage, and
 * ComputeSimilarity in turn feeds IsFuzzyMatch and IsSimilarEnough. Many separators and
 * replacement texts come from StringResources.LookupString, so the exact characters involved are
 * defined there. WriteWordIndex merges LoadEmbeddedWords with a word file into a sorted list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// 裁剪工具
/// </summary>
internal sealed class TextHelper
{

    /// <summary>
    /// 初始化
    /// </summary>
    public TextHelper() { }

    /// <summary>
    /// 除去空格, 并且验证内容是否为字母
    /// </summary>
    /// <param name="text">要被验证的串</param>
    /// <returns>除去空格的串</returns>
    internal static string NormalizeCode(string text)
    {
        StringBuilder sb = new StringBuilder();
        // Trimming and upper-casing come first, so lower-case letters pass as upper case. For
        // example, " ab-c d " becomes "AB-CD". Any character not listed below, including digits,
        // throws an ApplicationException that names it.
        string str = text.Trim().ToUpper();
        for (int i = 0, j = str.Length; i < j; i++)
        {
            switch (str[i])
            {
                case '\t':
                case '\n':
                case '\r':
                case ' ':
                    break;
                case '*':
                    sb.Append(str[i]);
                    break;
                case '-':
                    sb.Append(str[i]);
                    break;
                case 'A':
                case 'B':
                case 'C':
                case 'D':
                case 'E':
                case 'F':
                case 'G':
                case 'H':
                case 'I':
                case 'J':
                case 'K':
                case 'L':
                case 'M':
                case 'N':
                case 'O':
                case 'P':
                case 'Q':
                case 'R':
                case 'S':
                case 'T':
                case 'U':
                case 'V':
                case 'W':
                case 'X':
                case 'Y':
                case 'Z':
                case '_':
                    sb.Append(str[i]);
                    break;
                default:
                    throw new System.ApplicationException(StringResources.LookupString(1782694606) + str[i] + StringResources.LookupString(1782694434));
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// 分割字符串为单词数组
    /// </summary>
    /// <param name="text">要分割的字符串</param>
    /// <param name="splitChars">用于分割的字符数组</param>
    /// <returns>单词数组</returns>
    internal static string[] SplitNonBlank(string text, char[] splitChars)
    {
        // Pieces that are empty or whitespace-only after trimming are dropped, but the pieces kept
        // are returned untrimmed. For example, "a,, b" split on ',' gives "a" and " b".
        string[] split = text.Split(splitChars);
        ArrayList list = new ArrayList(10);
        for (int i = 0; i < split.Length; i++)
        {
            string element = split[i];
            if (element != null && element.Trim().Length > 0)
            {
                list.Add(element);
            }
        }
        return (string[])list.ToArray(typeof(string));
    }

    /// <summary>
    /// 分割字符串
    /// </summary>
    /// <param name="text">要分割的字符串</param>
    /// <returns>文本数组</returns>
    internal static string[] SplitLines(string text)
    {
        if (text == null)
        {
            throw new System.ArgumentNullException(StringResources.LookupString(1782694426));
        }

        // A null argument throws, while an empty string yields an empty array rather than one
        // empty line.
        if (text.Length == 0)
        {
            return new string[0];
        }

        List<string> list = new List<string>(10);
        using (StringReader reader = new StringReader(text))
        {
            List<string> arrayList = new List<string>(4);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Each line gets Environment.NewLine back so that a line break present in the
                // input survives into the later splitting.
                arrayList.Add(line + Environment.NewLine);
            }
            // When the text does not end in a line break, the newline added to the last line is
            // removed again; the cut is as long as Environment.NewLine.
            if (!text.EndsWith(StringResources.LookupString(1782701049)) && !text.EndsWith(Environment.NewLine))
            {
                arrayList[arrayList.Count - 1] = arrayList[arrayList.Count - 1].Substring(0, arrayList[arrayList.Count - 1].Length - Environment.NewLine.Length);
            }
            char[] splitChar = StringResources.LookupString(1782698645).ToCharArray();
            foreach (string lineString in arrayList)
            {
                // SplitNonBlank does not trim what it keeps, so a line's last piece still carries
                // its line break unless the looked-up separators include line-break characters.
                list.AddRange(TextHelper.SplitNonBlank(lineString, splitChar));
            }
        }
        return list.ToArray();
    }

    /// <summary>
    /// 验证字符串只包含字母, 不包括空格
    /// </summary>
    /// <param name="text">要被验证的串</param>
    /// <returns>除去空格的串</returns>
    internal static string KeepLetters(string text)
    {
        StringBuilder sb = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            // Only ASCII letters survive; digits, spaces and accented letters are removed, so
            // "Café 2" becomes "Caf".
            if (char.IsLetter(text[i]) && text[i] < 127)
            {
                sb.Append(text[i]);
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// 验证字符串只包含字母或数字, 不包括空格
    /// </summary>
    /// <param name="text">要被验证的串</param>
    /// <returns>除去空格的串</returns>
    internal static string KeepLettersAndDigits(string text)
    {
        StringBuilder sb = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            // char.IsNumber alone would also pass characters such as '²'; the check below 127
            // narrows the result to ASCII letters and 0-9, so "a1 ²b" becomes "a1b".
            if (char.IsLetter(text[i]) || char.IsNumber(text[i]))
            {
                if (text[i] < 127)
                {
                    sb.Append(text[i]);
                }
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// 验证字符串只包含字母或数字或标点, 不包括空格
    /// </summary>
    /// <param name="text">要被验证的串</param>
    /// <returns>除去空格的串</returns>
    internal static string KeepLettersDigitsPunctuation(string text)
    {
        StringBuilder sb = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            // Characters such as '+' and '$' are Unicode symbols, not punctuation, so "a+b,c"
            // becomes "ab,c".
            if (char.IsLetter(text[i]) || char.IsNumber(text[i]) || char.IsPunctuation(text[i]))
            {
                if (text[i] < 127)
                {
                    sb.Append(text[i]);
                }
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// 将字符串里的非字符转换为空格
    /// </summary>
    /// <param name="text">要处理的字符串</param>
    /// <returns>处理后的字符串</returns>
    internal static string NormalizeWords(string text)
    {
        StringBuilder sb = new StringBuilder(text.Length);
        int i;
        for (i = 0; i < text.Length; i++)
        {
            // Every character that is not an ASCII letter or a space becomes a space, then runs
            // are collapsed and the ends trimmed, so "it's 2 go" becomes "it s go".
            if (char.IsLetter(text[i]) || text[i] == ' ')
            {
                if (text[i] < 127)
                {
                    sb.Append(text[i]);
                    continue;
                }
            }
            sb.Append(' ');
        }
        Regex reg = new Regex("[ ]+");
        return reg.Replace(sb.ToString(), " ").Trim();
    }

    /// <summary>
    /// 只保留字符串里的字母, '-'和'_'.
    /// </summary>
    /// <param name="text">要处理的字符串</param>
    /// <returns>处理后的字符串</returns>
    internal static string KeepLettersDashUnderscore(string text)
    {
        StringBuilder sb = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            if (char.IsLetter(text[i]) || text[i] == '-' || text[i] == '_')
            {
                if (text[i] < 127)
                {
                    sb.Append(text[i]);
                }
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// 将所给的文本文件里的空格,回车符合制表符换成空格
    /// </summary>
    /// <param name="scripture">需要处理的文章</param>
    /// <returns>处理后的文章</returns>
    /// <remarks>仅处理上述符号, 没有扩展安全性.</remarks>
    internal static string CollapseWhitespace(string scripture)
    {
        // Works in two passes: the first marks characters to drop by overwriting them with '\0',
        // and the second copies everything that is not '\0'. Any '\0' already in the input is
        // therefore dropped as well.
        if (scripture == null)
        {
            return null;
        }
        StringBuilder str = new StringBuilder(scripture);
        for (int i = 0; i < scripture.Length; i++)
        {
            // Tab, CR and LF become a space, which is dropped at the first or last position or
            // after a space. Since an earlier mark leaves '\0' rather than ' ', a mark does not
            // count as a preceding space. For example, " a\t\tb " becomes "a b".
            if (str[i] == '\t' || str[i] == '\r' || str[i] == '\n')
            {
                //将 tab, 回车, 换行符变成空格
                str[i] = ' ';
                //如果是第一个位置的tab\r\n则标记为空
                if (i == 0)
                {
                    str[i] = '\0';
                }
                else if (i == str.Length-1)
                {
                    str[i] = '\0';
                }
                else if (str[i - 1] == ' ')
                {
                    str[i] = '\0';
                }
            }
            else if (str[i] == ' ')
            {
                if (i == 0)
                {
                    str[i] = '\0';
                }
                else if (i == str.Length - 1)
                {
                    str[i] = '\0';
                }
                else if (str[i - 1] == ' ')
                {
                    // For a plain space, the earlier of two adjacent spaces is the one marked, so
                    // "a  b" becomes "a b".
                    str[i - 1] = '\0';
                }
            }
        }
        int len = str.Length;
        StringBuilder temp = new StringBuilder(100);
        for (int i = 0; i < len; i++)
        {
            if (str[i] != '\0')
            {
                temp.Append(str[i]);
            }
        }
        return temp.ToString();
    }

    /// <summary>
    /// 将所给的文本文件里的空格,回车符合制表符换成空格
    /// </summary>
    /// <param name="text">需要处理的文章</param>
    /// <returns>处理后的文章</returns>
    internal static string CleanText(string text)
    {
        // The replacements run strictly in this order, and each later one acts on the output of
        // the earlier ones. CollapseWhitespace runs between the groups, and the final regex merges
        // any runs of spaces the replacements produce into one.
        string tempstr = text.Replace(StringResources.LookupString(1782694501), StringResources.LookupString(1782694493)).Replace(StringResources.LookupString(1782694487), StringResources.LookupString(1782694479)).Replace(StringResources.LookupString(1782696501), StringResources.LookupString(1782709689));
        text = tempstr.Replace(StringResources.LookupString(1782709680), string.Empty).Replace(StringResources.LookupString(1782709672), string.Empty)
            .Replace(StringResources.LookupString(1782709664), string.Empty).Replace(StringResources.LookupString(1782697936), string.Empty);
        tempstr = text.Replace(StringResources.LookupString(1782709656), string.Empty).Replace(StringResources.LookupString(1782709648), string.Empty)
            .Replace(StringResources.LookupString(1782709640), StringResources.LookupString(1782698645));
        text = CollapseWhitespace(tempstr).Replace(StringResources.LookupString(1782694434), StringResources.LookupString(1782698645)).Replace(StringResources.LookupString(1782701658), StringResources.LookupString(1782698645));
        Regex reg = new Regex("[ ]+");
        return reg.Replace(text, " ");
    }

    /// <summary>
    /// 用空格将字符串分割, 并将结果排序.
    /// </summary>
    /// <param name="text">要分割的字符串</param>
    /// <returns>分割好的字符串数组</returns>
    internal static string[] UniqueSortedWords(string text)
    {
        if (text == null)
        {
            return null;
        }
        // A null argument returns null, and an empty string gives a one-element array holding an
        // empty string rather than an empty array.
        if (text.Length == 0)
        {
            return new string[] { string.Empty };
        }

        char[] array = StringResources.LookupString(1782709632).ToCharArray();
        string[] sourceArray = text.ToLower().Split(array);
        // Sorting with the default string comparison places equal words next to each other and
        // empty pieces first, which the single forward pass below relies on.
        Array.Sort(sourceArray);
        int length = sourceArray.Length;
        // Empty pieces and every copy after the first of a word are nulled, while length counts
        // the survivors and i jumps to the last copy. For example, pieces b, a, b sort to a, b, b
        // and compact to {"a", "b"}.
        for (int i = 0; i < sourceArray.Length; i++)
        {
            if (sourceArray[i] != null)
            {
                if (sourceArray[i].Length == 0)
                {
                    sourceArray[i] = null;
                    length--;
                    continue;
                }
                int next = i + 1;
                while (next < sourceArray.Length && sourceArray[i].Equals(sourceArray[next]))
                {
                    sourceArray[next] = null;
                    length--;
                    next++;
                }
                i = next - 1;
            }
        }
        string[] distinct = new string[length];
        int readIndex = 0;
        int writeIndex = 0;
        while (readIndex < sourceArray.Length)
        {
            if (sourceArray[readIndex] != null)
            {
                distinct[writeIndex] = sourceArray[readIndex];
                writeIndex++;
            }
            readIndex++;
        }
        return distinct;
    }

    /// <summary>
    /// 查找哪些位置有变化.
    /// </summary>
    /// <param name="validate">要验证的字符串</param>
    /// <param name="original">原始字符串</param>
    /// <param name="first">是否查找第一个, 这时跳开以后的元素, 也可以不查找第一个, 将搜索结果字符串数组里的最后一个向数组的前面复制1个位置.</param>
    /// <returns>字符串索引数组</returns>
    internal static int[] FindSequenceIndices(string[] validate, string[] original, int startIndex, bool first)
    {
        ArrayList list = new ArrayList(2);
        // Returns the start positions in original from startIndex onward where validate occurs as
        // consecutive elements. The result is null when validate is longer than original or when
        // nothing matches, and a startIndex past the end throws, but only after the length check.
        if (validate.Length > original.Length)
        {
            return null;
        }
        bool matches = true;
        if (startIndex >= original.Length)
        {
            throw new System.ArgumentException(StringResources.LookupString(1782709725));
        }
        for (int i = startIndex; i < original.Length; i++)
        {
            if (i + validate.Length > original.Length)
            {
                break;
            }
            matches = true;
            for (int j = 0; j < validate.Length; j++)
            {
                if (!original[i + j].Equals(validate[j]))
                {
                    matches = false;
                    break;
                }
            }
            // With first set, only the earliest match is returned. For example, {"a","b"} in
            // {"a","b","x","a","b"} from 0 gives {0, 3}, or {0} with first. An empty validate
            // matches at every position from startIndex.
            if (matches)
            {
                list.Add(i);
                if (first)
                {
                    break;
                }
            }
        }
        if (list.Count > 0)
        {
            return (int[])list.ToArray(typeof(int));
        }
        return null;
    }

    /// <summary>
    /// 返回一个字符串, 此字符串包含的是从此实例中的指定索引位置开始且从末尾找到的指定数量的子字符串.
    /// </summary>
    /// <param name="text">要取值的字符串</param>
    /// <param name="index">索引位置</param>
    /// <param name="length">返回字符串中字符数</param>
    /// <returns>截取后的串</returns>
    internal static string JoinFirstParts(string text, int index, int length)
    {
        string[] sep = text.Split(StringResources.LookupString(1782698645).ToCharArray());
        // The same looked-up text serves as both split and join separator. A length greater than
        // the number of pieces makes string.Join throw ArgumentOutOfRangeException.
        return string.Join(StringResources.LookupString(1782698645), sep, 0, length);
    }

    /// <summary>
    /// 在一个字符串数组里, 查找里面是不是包含了所有一个字符串数组
    /// </summary>
    /// <param name="validate">要验证的子字符串</param>
    /// <param name="startIndex">开始搜索的位置</param>
    /// <param name="original">原始数组</param>
    /// <returns>如果原始数组里包含了要验证的字符串数组, 那么返回查找到的最后一个词的索引, 没有包含返回-1</returns>
    internal static int MatchCharsInOrder(string validate, int startIndex, string original)
    {
        int newStart = startIndex;
        for (int i = 0; i < validate.Length; i++)
        {
            bool isContain = false;
            // Each character of validate must appear in original, in order, after the previous
            // match. "ace" in "abcde" from 0 matches at 0, 2 and 4 and returns 4; a missing
            // character returns -1.
            for (int j = newStart; j < original.Length; j++)
            {
                if (original[j] == validate[i])
                {
                    isContain = true;
                    newStart = j + 1;
                    break;
                }
            }
            if (!isContain)
            {
                return -1;
            }
        }
        return newStart - 1;
    }

    /// <summary>
    /// 查询指定字符在字符串里出现的次数.
    /// </summary>
    /// <param name="c">要查询的指定字符</param>
    /// <param name="text">要查询的字符串</param>
    /// <returns>字符出现的位置</returns>
    internal static int[] FindAllIndices(string c, string text)
    {
        ArrayList list = new ArrayList(10);
        string buff = text;
        int start = 0;
        while (true)
        {
            int index = buff.IndexOf(c);
            if (index < 0)
            {
                break;
            }

            list.Add(start + index);
            // The next search starts one past the last match, so overlapping occurrences are all
            // reported: "aa" in "aaa" gives {0, 1}.
            start += index + 1;
            buff = text.Substring(start);
        }
        return (int[])list.ToArray(typeof(int));
    }

    /// <summary>
    /// 判断两个单词是否近似相同: 首尾三个字母相同, 并且相同字符占比超过75%.
    /// </summary>
    /// <param name="validate">要验证的串</param>
    /// <param name="original">被验证的串</param>
    /// <returns>近似相同返回true, 否则返回false</returns>
    internal static bool IsFuzzyMatch(string validate, string original)
    {
        if (validate.Equals(original))
        {
            return true;
        }
        // Exact equality is tested first, and strings shorter than three characters then only pass
        // when equal.
        if (validate.Length < 3 || original.Length < 3)
        {
            if (validate.Equals(original))
            {
                return true;
            }
            return false;
        }
        //首三个字母不相同, 一定不相同
        if (!validate.Substring(0, 3).Equals(original.Substring(0, 3)))
        {
            return false;
        }
        //尾三个字母不相同, 一定不相同
        if (!validate.Substring(validate.Length - 3, 3).Equals(original.Substring(original.Length - 3, 3)))
        {
            return false;
        }
        validate = validate.Replace(StringResources.LookupString(1782709640), string.Empty).Replace(StringResources.LookupString(1782700482), string.Empty);
        original = original.Replace(StringResources.LookupString(1782709640), string.Empty).Replace(StringResources.LookupString(1782700482), string.Empty);
        // Two looked-up texts are removed from both strings, and the similarity must then be
        // strictly above 0.75. If neither text occurs, "abcxdef" against "abcydef" shares the
        // first and last three characters and 6 of 7 characters, about 0.857, so it matches.
        double percent = TextHelper.ComputeSimilarity(validate, original);
        if (percent > 0.75)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 如果字符串以gap结尾, 截去gap, 否则抛出异常.
    /// </summary>
    /// <param name="text">字符串</param>
    /// <param name="gap">间隙</param>
    /// <returns>如果字符串以gap结尾, 截去gap, 否则抛出异常</returns>
    internal static string RemoveSuffix(string text, string gap)
    {
        if (gap == null)
        {
            return text;
        }
        // A null gap returns the text unchanged; otherwise the text must end with gap or an
        // ArgumentException is thrown.
        if (!text.EndsWith(gap))
        {
            throw new ArgumentException(StringResources.LookupString(1782709546));
        }
        return text.Substring(0, text.Length - gap.Length);
    }

    /// <summary>
    /// 从指定位置开始查找下一个字母.
    /// </summary>
    /// <param name="script">文本</param>
    /// <param name="seek">查找的位置</param>
    /// <returns>查找到的位置</returns>
    internal static int FindNextLetter(string script, int seek)
    {
        int pos = seek;
        // Scans forward from seek to the first character for which char.IsLetter is true; when no
        // letter is found before the end of the text, an ApplicationException is thrown.
        for (; pos < script.Length && !char.IsLetter(script[pos]); pos++) ;
        if (pos == script.Length)
        {
            throw new System.ApplicationException(StringResources.LookupString(1782709627));
        }
        return pos;
    }

    /// <summary>
    /// 如果字符串以gap开始, 截去gap, 否则抛出异常.
    /// </summary>
    /// <param name="text">字符串</param>
    /// <param name="gap">间隙</param>
    /// <returns>如果字符串以gap开始, 截去gap, 否则抛出异常</returns>
    internal static string RemovePrefix(string text, string gap)
    {
        if (gap == null)
        {
            return text;
        }
        // The gap must be found starting at position 0, or an ArgumentException is thrown.
        if (text.IndexOf(gap) != 0)
        {
            throw new System.ArgumentException(StringResources.LookupString(1782709593));
        }
        return text.Substring(gap.Length);
    }

    /// <summary>
    /// 以较长的串的长度做依据, 比较两个串里的相同内容数占长度的百分比.
    /// </summary>
    /// <param name="validate">验证用的串</param>
    /// <param name="original">源串</param>
    /// <returns>相同百分比, 执行后取值范围是 0~1</returns>
    internal static double ComputeSimilarity(string validate, string original)
    {
        int longerLength = validate.Length;
        if (validate.Length < original.Length)
        {
            longerLength = original.Length;
        }

        // The count is divided by the longer length, so "abcd" against "abxd" gives 3 / 4 = 0.75.
        // Two empty strings give 0 / 0, which is NaN and fails any comparison.
        double percent = (double)TextHelper.CountCommonChars(validate, original) / (double)longerLength; 
        return percent;
    }

    /// <summary>
    /// 验证相同内容占验证报的百分比.
    /// </summary>
    /// <param name="validate">验证用的串</param>
    /// <param name="original">源串</param>
    /// <returns>相同百分比, 执行后取值范围是 0~1</returns>
    internal static double ComputeCoverage(string validate, string original)
    {
        // Only the length of validate is the divisor, so "ab" against "abcd" gives 1.0 even though
        // original is longer; an empty validate gives NaN.
        return (double)TextHelper.CountCommonChars(validate, original) / (double)validate.Length;
    }

    /// <summary>
    /// 查找需要验证的串里和源串里, 相同字符的个数.
    /// </summary>
    /// <param name="validate">验证用的串</param>
    /// <param name="original">源串</param>
    /// <returns>相同字符的个数.</returns>
    internal static int CountCommonChars(string validate, string original)
    {
        int same = 0;
        // Counts the multiset overlap: each matched character is removed from the working copy of
        // original so that it cannot be counted again. Order is ignored and case is significant,
        // so "aab" against "ab" gives 2 and "ab" against "ba" gives 2.
        StringBuilder raw = new StringBuilder(original);
        for (int i = 0; i < validate.Length; i++)
        {
            for (int j = 0; j < raw.Length; j++)
            {
                if (validate[i] == raw[j])
                {
                    same++;
                    raw.Remove(j, 1); // 相同的位置一定不符合后面的匹配
                    break;
                }
            }
        }
        return same;
    }

    /// <summary>
    /// 验证两个字符串是否相似, 这个计算依据是开头或结尾6个字符的相同内容以及整个字符串里相同内容都超过75%
    /// </summary>
    /// <param name="validate">验证用的串</param>
    /// <param name="original">源串</param>
    /// <param name="isstart">比较开头</param>
    /// <returns>如果相似返回true, 不相似返回false</returns>
    internal static bool IsSimilarEnough(string validate, string original, bool isstart)
    {
        if (validate.Equals(original))
        {
            return true;
        }
        // Strings shorter than six characters only pass when exactly equal, because the
        // six-character window below needs that many.
        if (validate.Length < 6 || original.Length < 6)
        {
            if (validate.Equals(original))
            {
                return true;
            }
            return false;
        }
        // The six-character window at the chosen end is rejected only below 0.75, so exactly 0.75
        // passes, while the whole-string score below must be strictly above 0.75. For example,
        // "abcdef" against "abcxyz" at the start scores 3 / 6 = 0.5 and fails.
        if (isstart)
        {
            if(TextHelper.ComputeSimilarity(validate.Substring(0, 6), original.Substring(0, 6)) < 0.75)
            {
                return false;
            }
        }
        else
        {
            if(TextHelper.ComputeSimilarity(validate.Substring(validate.Length - 6, 6), original.Substring(original.Length - 6, 6)) < 0.75)
            {
                return false;
            }
        }
        validate = validate.Replace(StringResources.LookupString(1782709640), string.Empty).Replace(StringResources.LookupString(1782700482), string.Empty);
        original = original.Replace(StringResources.LookupString(1782709640), string.Empty).Replace(StringResources.LookupString(1782700482), string.Empty);
        double percent = TextHelper.ComputeSimilarity(validate, original);
        if (percent > 0.75)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 找到指定位置的单词; 如果指定位置是一个空格, 那么查找到前一个单词.
    /// </summary>
    /// <param name="script">文本</param>
    /// <param name="seek">查找的位置</param>
    /// <param name="length">单词长度</param>
    /// <returns>查找到的位置</returns>
    internal static int GetWordBounds(string script, int seek, ref int length)
    {
        // A negative seek returns 0 with length 0, and a seek at or past the end is clamped to the
        // last character. A space at seek returns seek with length 1.
        if (seek < 0)
        {
            seek = 0;
            length = 0;
            return 0;
        }
        //要查找的位置已经是最后的一个字符
        if (seek >= script.Length)
        {
            seek = script.Length - 1;
        }
        // 要查找的位置是一个空格
        if (script[seek] == ' ')
        {
            length = 1;
            return seek;
        }

        // 从当前位置向数据开始的向前寻找, 直到找到空格
        while (seek > 0 && char.IsLetterOrDigit(script[seek]))
        {
            seek--;
        }
        int end = seek + 1;
        // 向后寻找到词的结尾.
        while (end < script.Length - 1 && !char.IsLetterOrDigit(script[end]))
        {
            end++;
        }
        while ((end < script.Length - 1) && char.IsLetterOrDigit(script[end])) // 往后寻找空格：字母数字算作字符， 空格标点算作空格
        {
            end++;
        }
        // 返回的是起点到结尾的长度
        length = end - seek + 1;
        return seek;
    }

    /// <summary>
    /// 查找字符串里第一个非ASCII字符
    /// </summary>
    /// <param name="text">要查找的字符串</param>
    /// <returns>字符串里第一个非ASCII字符的位置, 没有返回-1</returns>
    internal static int FindFirstNonAsciiIndex(string text)
    {
        // UnicodeEncoding gives two little-endian bytes per UTF-16 unit, low byte first. A low
        // byte above 127 or a nonzero high byte marks a non-ASCII unit, and i / 2 converts the
        // byte index to a character index. For example, "aé" encodes as 61 00 E9 00 and returns 1.
        byte[] array = new UnicodeEncoding().GetBytes(text);
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i] > 127 || array[i] < 0)
            {
                return i / 2;
            }

            if (i % 2 == 1 && array[i] != 0)
            {
                return i / 2;
            }
        }
        return -1;
    }

    /// <summary>
    /// 完成与C#格式化日期相同的功能
    /// </summary>
    /// <param name="now">日期</param>
    /// <returns>所需格式的字符串</returns>
    internal static string FormatDate(DateTime now)
    {
        StringBuilder sb = new StringBuilder(10);
        // Month and day are appended without zero-padding, so single-digit values stay one digit,
        // unlike a yyyy-MM-dd format string.
        sb.Append(now.Year).Append('-').Append(now.Month).Append('-');
        sb.Append(now.Day);
        return sb.ToString();
    }

    /// <summary>
    /// 处理字符串里的全角符合
    /// </summary>
    /// <param name="text">要处理的文本</param>
    /// <returns>处理后的文本</returns>
    internal static string NormalizeQuotes(string text)
    {
        char[] charArray = text.ToCharArray();

        for (int i = 0; i < charArray.Length; i++)
        {
            byte[] b = Encoding.Unicode.GetBytes(charArray, i, 1);
            if (b.Length == 2)
            {
                // A high byte of 0xFF marks code points U+FF00 to U+FFFF. Adding 0x20 to the low
                // byte and clearing the high byte maps the full-width forms U+FF01 to U+FF5E onto
                // ASCII 0x21 to 0x7E, so U+FF21 becomes 0x41, 'A'.
                if (b[1] == 0xFF) // 是ASCII码的全角符
                {
                    b[0] = (byte)(b[0] + 0x20);
                    b[1] = 0;
                    charArray[i] = Encoding.Unicode.GetChars(b)[0]; //全角符转化为半角符
                }
                else
                {
                    int _asc = charArray[i];
                    switch (_asc)
                    {
                        case 8216://‘
                        case 8217://’
                            charArray[i] = '\'';//'
                            break;
                        case 8220://“
                        case 8221://”
                            charArray[i] = '"';
                            break;
                        default:
                            break;
                    }

                }
            }
        }

        return new string(charArray);
    }

    /// <summary>
    /// 在单词和单词之间插入空格.
    /// </summary>
    /// <param name="expression">表达式</param>
    /// <returns>新的表达式</returns>
    internal static string InsertSpaceBetweenWords(string expression)
    {
        StringBuilder sb = new StringBuilder(expression);
        for (int pos = 0; pos < sb.Length; pos++)
        {
            // A space is inserted after any character other than a letter, a space or '-' when a
            // letter follows, so "a,b" becomes "a, b", "3x" becomes "3 x" and "a-b" is unchanged.
            // The inserted space is then the next character examined, so no second space is added.
            if (!char.IsLetter(sb[pos]) && sb[pos] != ' ' && (pos + 1 < sb.Length) && char.IsLetter(sb[pos + 1]) && sb[pos] != '-') // 跳不插入字母, 空格, 跳过最后一个与'-'
            {
                sb.Insert(pos + 1, ' ');
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// 合并内置词表和词表文件, 排序去重后生成按首字母分行的词表文本
    /// </summary>
    internal static void WriteWordIndex()
    {
        List<string> newList = new List<string>(1000);
        newList.AddRange(LoadEmbeddedWords());

        try
        {
            // Lines of three characters or fewer are skipped, and then pieces of three characters
            // or fewer are skipped. Any exception while reading is swallowed, so the list then
            // holds the embedded words plus whatever was read before the failure.
            TextReader tr = new StreamReader(StringResources.LookupString(1782709416));

            string line;
            while ((line = tr.ReadLine()) != null)
            {
                line = line.Trim().ToLower();
                if (line.Length > 3)
                {
                    string[] tmp = line.Split(StringResources.LookupString(1782698645).ToCharArray());
                    foreach (string tmpLine in tmp)
                    {
                        string temp = tmpLine.Trim();
                        if (temp.Length > 3)
                        {
                            newList.Add(temp);
                        }
                    }
                }
            }
            tr.Close();
        }
        catch (Exception)
        {

        }

        // After sorting, equal words are adjacent, and the loop removes the entry after i whenever
        // it equals entry i.
        newList.Sort();
        for (int i = 0; i < newList.Count; i++)
        {
            if (i < newList.Count - 1 && newList[i].Equals(newList[i + 1]))
            {
                newList.RemoveAt(i + 1);
            }
        }

        // Each word is followed by the looked-up separator. A line break is added after the first
        // word whose initial differs from the last tracked initial, starting from 'a', so that
        // word ends the previous line. Another break is added once the running total of word
        // lengths, excluding separators, exceeds 80.
        char ch = 'a';
        StringBuilder stringBuilder = new StringBuilder(10000);
        int countIn = 0;
        foreach (var item in newList)
        {
            stringBuilder.Append(item).Append(StringResources.LookupString(1782698645));
            countIn += item.Length;
            if (ch != item[0])
            {
                ch = item[0];
                stringBuilder.Append("\r\n");
            }
            if (countIn > 80)
            {
                stringBuilder.Append("\r\n");
                countIn = 0;
            }
        }
    }

    /// <summary>
    /// 内置词表
    /// </summary>
    /// <returns>内置词表里长度大于3的词</returns>
    internal static string[] LoadEmbeddedWords()
    {
        string words = StringResources.LookupString(1782709377);
        // The whole text is trimmed, split on the looked-up separators, and each piece is trimmed
        // and lower-cased. Only pieces longer than three characters are kept, so "Word" stays and
        // "the" is dropped.
        string[] note = words.Trim().Split(StringResources.LookupString(1782698645).ToCharArray());
        List<string> list = new List<string>(1000);
        for (int i = 0; i < note.Length; i++)
        {
            note[i] = note[i].Trim().ToLower();
            if (note[i].Length > 3)
            {
                list.Add(note[i]);
            }
        }
        return list.ToArray();
    }
}
