/*
 * A warehouse entry with type, numeric id, name, description, and stock-edit and default flags.
 */
namespace CommonM.Models
{
    public class Warehosue
    {
        public string warehouse_type;
        public int warehouse_id;
        public string name;
        public string description;
        public bool stock_edition;
        public bool is_default;
    }
}
