/*
 * A numbered group whose Contractors point back through Contractor.ContractorGroup and
 * ContractorGroupId.
 */
using System.Collections.Generic;

namespace CommonM.Models
{
    public class ContractorGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public ICollection<Contractor> Contractors { get; set; }
    }
}
