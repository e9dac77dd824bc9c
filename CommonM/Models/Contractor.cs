/*
 * Describes a business partner with identifiers, main and supply addresses, payment terms, debt,
 * default price name, phones and group.
 */
using System.Collections.Generic;

namespace CommonM.Models
{
    public class Contractor
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string NIP { get; set; }
        /// <summary>
        /// Nullable, so null means the contractor belongs to no group; ContractorGroup holds the
        /// same link as an object.
        /// </summary>
        public int? ContractorGroupId { get; set; }
        public string Symbol { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }

        public string Address { get; set; }
        public string House { get; set; }
        public string Local { get; set; }
        public string CityCode { get; set; }
        public string City { get; set; }

        /// <summary>
        /// DefaultPaymentDays and DaysOfLate are whole days, while Debt is a decimal amount.
        /// </summary>
        public int DefaultPaymentDays { get; set; }
        public decimal Debt { get; set; }
        public int DaysOfLate { get; set; }

        public string DefaultPriceName { get; set; }

        public string SupplyName { get; set; }
        public string SupplyAddress { get; set; }
        public string SupplyHouse { get; set; }
        public string SupplyLocal { get; set; }
        public string SupplyCityCode { get; set; }
        public string SupplyCity { get; set; }

        /// <summary>
        /// Each Phone points back through ContractorId and Contractor, which makes the link
        /// two-way.
        /// </summary>
        public ICollection<Phone> Phones { get; set; }
        public ContractorGroup ContractorGroup { get; set; }
    }
}
