/// <summary>
/// The kind of an item on a line; its number is the type attribute of the item's XML
/// (SerializedItem.FromXml). A question is also called by its options and answers.
/// </summary>
internal enum ItemKind
{
    Question = 0,
    QuestionOptionsAnswer = Question,
    Comment = 1,
    Translation = 2,
    OptionStart = 3,
    TranslationStart = 4
}
