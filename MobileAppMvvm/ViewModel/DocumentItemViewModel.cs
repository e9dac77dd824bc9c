/*
 * Holds one document line for display. Only imageStream raises PropertyChanged; the other
 * properties are plain auto-properties, so a bound page keeps the values it read when the binding
 * first evaluated.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommonM.Models;
using Xamarin.Forms;

namespace MobileAppMvvm.ViewModel
{
    /// <summary>
    /// A document line as the detail pages show it; imageStream is the article's picture once it
    /// is downloaded.
    /// </summary>
    public class DocumentItemViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }
        public int PozycjaId { get; set; }
        public string DocumentId { get; set; }
        public Article Article { get; set; }
        public decimal Quantity { get; set; }
        public string DeliveryCode { get; set; }
        public string DeliveryExpirationDate { get; set; }
        public string Description { get; set; }
        public DateTime Timestamp { get; set; }

        private ImageSource _imageStream;

        public ImageSource imageStream
        {
            get => _imageStream;
            set
            {
                // Setting the same source again raises no event, and the static Equals also copes
                // with a null current value.
                if (Equals(_imageStream, value)) return;
                _imageStream = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills in the name, so a call from imageStream's setter reports
        /// "imageStream" and bindings to that exact name refresh.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
