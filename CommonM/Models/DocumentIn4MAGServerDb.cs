/*
 * A document snapshot pairing DocumentNumer with SubiektNumber, along with Timestamp, DeviceId,
 * LoginUser and the isAddInSubiekt flag.
 */
using System;

namespace CommonM.Models
{
    public class DocumentIn4MAGServerDb
    {
        public string Id { get; set; }
        public string DocumentNumer { get; set; }
        public string SubiektNumber { get; set; }
        public DateTime Timestamp { get; set; }
        public string DeviceId { get; set; }
        public string LoginUser { get; set; }
        public bool isAddInSubiekt { get; set; }
    }
}
