/*
 * A numbered flag; ToString returns Name, which may be null.
 */
namespace CommonM.Models
{
    public class Flag
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
