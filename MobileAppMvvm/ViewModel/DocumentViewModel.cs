using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommonM.Models;

namespace MobileAppMvvm.ViewModel
{
    /// <summary>
    /// A document or order as the lists and detail pages show it; IsSelected is the row's
    /// selection in select mode.
    /// </summary>
    public class DocumentViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }
        public DocumentType Type { get; set; }
        public DateTime Date { get; set; }
        public string ContractorId { get; set; }
        public string ContractorName { get; set; }
        public string Comment { get; set; }
        public string WarehouseIn { get; set; }
        public string WarehouseOut { get; set; }
        public string OriginalNumber { get; set; }
        public string InvoiceId { get; set; }
        public bool IsSent { get; set; }
        public bool IsCompleted { get; set; }
        public string ExtraField1 { get; set; }
        public string ExtraField2 { get; set; }
        public string CompletingOrInvoicingDate { get; set; }

        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
