/*
 * Validates links between subtitle lines and lists lines carrying special text. CheckLinks first
 * walks each scored OptionsQuestion and each TranslationItem and uses FindLinkTarget to find the
 * IndexedOption marker on the line it names. It then points that marker back at the item's own
 * line and announces each change in a message box. A second pass checks every marker against the
 * line it points to and checks the order of successive markers of one kind, collecting problems
 * into the returned string. BuildErrorReport separately lists lines whose joined span text is
 * non-empty.
 */
using System;
using System.Collections;
using System.Text;

sealed class LinkValidator {
    /// <summary>
    /// 检查XML文件
    /// </summary>
    internal static string CheckLinks(SubtitleLine[] dialogueArray) {
        //读取所有以选项开始的对话并寻找匹配的选项结束语句
        for (int dialogueIndex = 0; dialogueIndex < dialogueArray.Length; dialogueIndex++) {
            if (dialogueArray[dialogueIndex].Elements() != null) {
                for (int j = 0; j < dialogueArray[dialogueIndex].Elements().Count; j++) {
                    Object o = dialogueArray[dialogueIndex].Elements()[j];
                    if (o is OptionsQuestion) {
                        OptionsQuestion option = (OptionsQuestion)dialogueArray[dialogueIndex].Elements()[j];
                        // MinSelections is used as a line index and must be below
                        // dialogueArray.Length, or FindLinkTarget throws IndexOutOfRangeException.
                        if (option.HasScore && option.MinSelections >= 0) {
                            IndexedOption EndOptionStart = FindLinkTarget(option.MinSelections, option, dialogueArray);
                            if (EndOptionStart != null && EndOptionStart.GetIndex2() != dialogueIndex) {
                                EndOptionStart.SetIndex2(dialogueIndex);
                                System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782628286) +
                                    option.MinSelections + StringResources.LookupString(1782628247) + dialogueIndex);
                            }
                            else if (EndOptionStart == null) {
                                // A missing marker only produces a message and adds nothing to the
                                // returned report.
                                System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782628348) + dialogueIndex + StringResources.LookupString(1782628292));
                            }
                        }
                    }
                    else if (o is TranslationItem) {
                        TranslationItem translation = (TranslationItem)o;
                        // Follows the same rule as questions, with LineIndex as the target line
                        // and a TranslationStart marker as the target.
                        if (translation.LineIndex() >= 0) {
                            IndexedOption TranslateStart = FindLinkTarget(translation.LineIndex(), translation, dialogueArray);
                            if (TranslateStart != null && TranslateStart.GetIndex2() != dialogueIndex) {
                                TranslateStart.SetIndex2(dialogueIndex);
                                System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782628184) +
                                    translation.LineIndex() + StringResources.LookupString(1782628247) + dialogueIndex);
                            }
                            else if (TranslateStart == null) {
                                System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782628020) + dialogueIndex + StringResources.LookupString(1782628083));
                            }
                        }
                    }
                }
            }
        }

        // The last* variables are only tested for sign, to tell the first marker of each kind from
        // later ones. The first* variables hold the line that the previous marker of that kind
        // pointed to.
        int lastTranslationStart = -1;
        int firstTranslationStart = -1;
        int lastOptionStart = -1;
        int firstOptionStart = -1;
        StringBuilder exceptions = new StringBuilder(1000);
        for (int i = 0; i < dialogueArray.Length; i++) {
            if (dialogueArray[i].Elements() != null) {
                for (int j = 0; j < dialogueArray[i].Elements().Count; j++) {
                    Object o = dialogueArray[i].Elements()[j];
                    if (o is IndexedOption) {
                        IndexedOption dialogEnd = (IndexedOption)o;
                        if (dialogEnd.GetOwner() == ItemKind.TranslationStart) {
                            // GetIndex2 is used as an index without a range check. Markers the
                            // first pass never reached keep whatever value they had before.
                            ArrayList sentencesList = dialogueArray[dialogEnd.GetIndex2()].Elements();
                            if (sentencesList == null) {
                                exceptions.Append(StringResources.LookupString(1782627850)).Append(i);
                            }
                            else {
                                int count = 0;
                                for (int k = 0; k < sentencesList.Count; k++) {
                                    if (sentencesList[k] is TranslationItem) {
                                        TranslationItem translation = (TranslationItem)sentencesList[k];
                                        // Each mismatching TranslationItem adds one message. A
                                        // pointed-to line with no TranslationItem at all is
                                        // reported once.
                                        if (translation.LineIndex() != i) {
                                            exceptions.Append(StringResources.LookupString(1782626737));
                                        }
                                        count++;
                                    }
                                }
                                if (count == 0) {
                                    exceptions.Append(StringResources.LookupString(1782627850)).Append(i);
                                }
                            }

                            if (i >= dialogEnd.GetIndex2()) {
                                exceptions.Append(StringResources.LookupString(1782626789)).Append(i).Append(StringResources.LookupString(1782626600));
                            }
                            if (lastTranslationStart < 0) { //第一个语句
                                lastTranslationStart = i;
                                firstTranslationStart = dialogEnd.GetIndex2();
                            }
                            else { //不是第一个
                                if (i < firstTranslationStart) {
                                    exceptions.Append(StringResources.LookupString(1782626789)).Append(i).Append(StringResources.LookupString(1782626675)).Append(firstTranslationStart).Append(StringResources.LookupString(1782701049));
                                }
                                lastTranslationStart = i;
                                firstTranslationStart = dialogEnd.GetIndex2();
                            }
                        }
                        else if (dialogEnd.GetOwner() == ItemKind.OptionStart) {
                            ArrayList sentencesList = dialogueArray[dialogEnd.GetIndex2()].Elements();
                            if (sentencesList == null) {
                                exceptions.Append(StringResources.LookupString(1782626647)).Append(i);
                            }
                            else {
                                int count = 0;
                                for (int k = 0; k < sentencesList.Count; k++) {
                                    if (sentencesList[k] is OptionsQuestion) {
                                        OptionsQuestion option = (OptionsQuestion)sentencesList[k];
                                        // Only scored questions count, as in the first pass. A
                                        // line holding only unscored questions is reported as
                                        // having no match.
                                        if (option.HasScore) {
                                            if (option.MinSelections != i) {
                                                exceptions.Append(StringResources.LookupString(1782626647)).Append(i);
                                            }
                                            count++;
                                        }
                                    }
                                }
                                if (count == 0) {
                                    exceptions.Append(StringResources.LookupString(1782626647)).Append(i);
                                }
                            }

                            if (i >= dialogEnd.GetIndex2()) {
                                exceptions.Append(StringResources.LookupString(1782626545)).Append(i).Append(StringResources.LookupString(1782626497));
                            }

                            if (lastOptionStart < 0) {
                                lastOptionStart = i;
                                firstOptionStart = dialogEnd.GetIndex2();
                            }
                            else {
                                //检查lastOptionStart和XML文件的对话顺序不符的异常
                                if (i < firstOptionStart) {
                                    exceptions.Append(StringResources.LookupString(1782626545)).Append(i).Append(StringResources.LookupString(1782626675)).Append(firstOptionStart).Append(StringResources.LookupString(1782701049));
                                }
                                lastOptionStart = i;
                                firstOptionStart = dialogEnd.GetIndex2();
                            }
                        }
                    }
                }
            }
        }
        // An empty string means the second pass found no problem. Entries are joined with only the
        // separators the resource strings contain.
        return exceptions.ToString();
    }
    /// <summary>
    /// 从所有对话中检查出以translateStart和optionStart结尾的对话
    /// 确认是否有与translateStart或optionStart相呼应的对话。
    /// 如果没有返回空值
    /// </summary>
    internal static IndexedOption FindLinkTarget(int endNumber, Object checkedObject, SubtitleLine[] dialogueArray) {
        // Returns the first marker on line endNumber whose owner kind fits checkedObject:
        // OptionStart for an OptionsQuestion, TranslationStart for a TranslationItem. It returns
        // null when the line has no element list, when no marker fits, or when checkedObject is
        // neither type.
        if (dialogueArray[endNumber].Elements() == null) {
            return null;
        }
        for (int dialogueIndex = 0; dialogueIndex < dialogueArray[endNumber].Elements().Count; dialogueIndex++) {
            if (dialogueArray[endNumber].Elements()[dialogueIndex] is IndexedOption) {
                IndexedOption endOptionOrTranslateStart = (IndexedOption)dialogueArray[endNumber].Elements()[dialogueIndex];
                if (checkedObject is OptionsQuestion) {
                    if (endOptionOrTranslateStart.GetOwner() == ItemKind.OptionStart) {
                        return endOptionOrTranslateStart;
                    }
                }
                else if (checkedObject is TranslationItem) {
                    if (endOptionOrTranslateStart.GetOwner() == ItemKind.TranslationStart) {
                        return endOptionOrTranslateStart;
                    }
                }
            }
        }
        return null;
    }
    /// <summary>
    /// 检查保护字符
    /// 检查哪些语句含有特殊字符，需要对其进行处理。
    /// </summary>
    internal static String BuildErrorReport(SubtitleLine[] dialogueArray) {
        // Appends one entry per line whose JoinedSpanText is non-empty, made of the line index and
        // its text framed by resource strings. With no such line, the result is empty.
        StringBuilder str = new StringBuilder(50);
        for (int dialogueIndex = 0; dialogueIndex < dialogueArray.Length; dialogueIndex++) {
            String value = dialogueArray[dialogueIndex].JoinedSpanText();
            if (value.Length > 0) {
                str.Append(StringResources.LookupString(1782655107)).Append(dialogueIndex).Append(StringResources.LookupString(1782698645)).Append(value).Append(StringResources.LookupString(1782701049));
            }
        }
        return str.ToString();
    }
}
