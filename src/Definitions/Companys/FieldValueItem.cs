/*
 * Holds one display label and its value as two settable strings.
 */
namespace IxneNia.Definitions.Companys
{
    public class FieldValueItem
    {
        public string Label { get; set; }
        public string Value { get; set; }
    }
}
