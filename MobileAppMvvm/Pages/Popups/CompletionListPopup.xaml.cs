/*
 * Shows a list of DocumentItem values in a popup and reports the user's choice through two handler
 * properties rather than events. The constructor snapshots the items and binds them to the list
 * view; each button first removes the top popup with PopupNavigation.PopAsync and only then calls
 * its handler, so handlers run after the popup has closed.
 */
using System;
using System.Collections.Generic;
using CommonM.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
 using System.Linq;

namespace MobileAppMvvm.Pages.Popups
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CompletionListPopup
	{
	    private EventHandler<DocumentItem> onOkClicked;
	    private EventHandler onCancelClicked;
	    private IEnumerable<DocumentItem> items;

	    public EventHandler<DocumentItem> OnOkClicked
	    {
	        get
	        {
	            return this.onOkClicked;
	        }
	        set
	        {
	            // Setting the same handler again returns early, so no change notification is
	            // raised.
	            if (object.Equals(this.onOkClicked, value))
	                return;

	           this.onOkClicked = value;
	            OnPropertyChanged("OnOkClicked");
	        }
	    }
	    
	    public EventHandler OnCancelClicked
	    {
	        get
	        {
	            return this.onCancelClicked;
	        }
	        set
	        {
	            if (object.Equals(this.onCancelClicked, value))
	                return;

	            this.onCancelClicked = value;
	            OnPropertyChanged("OnCancelClicked");
	        }
	    }
	    
	    public IEnumerable<DocumentItem> Items
	    {
	        get
	        {
	            return this.items;
	        }
	        set
	        {
	            if (object.Equals(this.items, value))
	                return;

	            this.items = value;
	            OnPropertyChanged("Items");
	        }
	    }

	    
	    
		public CompletionListPopup (IEnumerable<DocumentItem> completionItem)
		{
			InitializeComponent ();
		    // ToList takes a snapshot, so later changes to the caller's sequence don't reach the
		    // list; a null argument throws here.
		    Items = completionItem.ToList();
		    MyListView1.ItemsSource = Items;
		}
	    
	    private async void CancelButton_OnClicked(object sender, EventArgs e)
	    {
	        await PopupNavigation.PopAsync();
	        OnCancelClicked?.Invoke(this, null);
	        
	    }

	    
	    private async void OkButton_OnClicked(object sender, EventArgs e)
	    {
	        await PopupNavigation.PopAsync();
	        // The handler receives null when nothing is selected.
	        OnOkClicked?.Invoke(this, MyListView1.SelectedItem as DocumentItem);
	    }
	}
}
