namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// The format of a text.
    /// </summary>
    public enum StringFormat
    {
        PlainText,
        MultipleLines,
        Mutilline,
        LongText,
        RichTextPlain,
        Uppercase,
        Lowercase,
    }
}
