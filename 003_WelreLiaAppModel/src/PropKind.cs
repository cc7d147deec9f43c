/*
 * Kinds of property input field, starting from Text as 0.
 */
namespace WelreLia.AppModel;

/// <summary>Jenis isian properti.</summary>
public enum PropKind
{
    Text,
    LongText,
    Number,
    Color,
    Select,
    Bool,
    Column,
    Columns,
    Table,
    Screen,
    Image,
}
