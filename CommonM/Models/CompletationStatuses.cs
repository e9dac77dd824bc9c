/*
 * Pairs a fixed Status with an editable StatusLabel; grids that honor these attributes let users
 * edit only the label.
 */
namespace CommonM.Models
{
    public class CompletationStatuses
    {
        public int Id { get; set; }
        [System.ComponentModel.DisplayName("Status")]
        [System.ComponentModel.ReadOnly(true)]
        public string Status { get; set; }
        [System.ComponentModel.DisplayName("Etykieta")]
        public string StatusLabel { get; set; }
    }
}
