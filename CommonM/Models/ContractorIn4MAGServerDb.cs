/*
 * A contractor snapshot with Timestamp, DeviceId and LoginUser beside Id, Name, Nip and Email,
 * plus the isAddInSubiekt flag.
 */
using System;

namespace CommonM.Models
{
    public class ContractorIn4MAGServerDb
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Nip { get; set; }
        public string Email { get; set; }
        public DateTime Timestamp { get; set; }
        public string DeviceId { get; set; }
        public string LoginUser { get; set; }
        public bool isAddInSubiekt { get; set; }
    }
}
