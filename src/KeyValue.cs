/*
 * Holds a key string and a value string; the parameterless constructor starts both as empty
 * strings.
 */
namespace NORLEVEL
{
    public class KeyValue
    {
        public KeyValue()
        {
            Key = string.Empty;
            Value = string.Empty;
        }
        public KeyValue(string inputString)
        {
            // Value is not assigned here, so it keeps its default of null.
            Key = inputString;
        }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
