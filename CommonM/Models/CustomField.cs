/*
 * A key/value pair whose ToString returns only Value, so lists display values.
 */
namespace CommonM.Models
{
    public class CustomField
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            return this.Value;
        }
    }
}
