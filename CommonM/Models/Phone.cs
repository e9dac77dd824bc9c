/*
 * A phone number tied to one contractor by both ContractorId and the Contractor reference.
 */
namespace CommonM.Models
{
    public class Phone
    {
        public int Id { get; set; }
        public string ContractorId { get; set; }
        public string PhoneNumber { get; set; }

        public Contractor Contractor { get; set; }
    }
}
