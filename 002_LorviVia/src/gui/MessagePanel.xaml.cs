/*
 * Shows warning, info and error texts in three separate labels, setting each one through the
 * application dispatcher so callers on any thread can use them.
 */
using System.Windows;
using System.Windows.Controls;
using LorviVia.aspects;

namespace LorviVia.gui
{
	[LoggingAspect]
	public partial class MessagePanel : UserControl
	{
		public MessagePanel()
		{
			InitializeComponent();
		}

		public void SetWarning(string text)
        {	
			// Invoke blocks until the UI thread has set the label.
			Application.Current.Dispatcher.Invoke(() => LblWarning.Content = text);
        }

		public void SetInfo(string text)
        {		
            Application.Current.Dispatcher.Invoke(() => LblInfo.Content = text);
        }

		public void SetError(string text)
        {	
			Application.Current.Dispatcher.Invoke(() => LblError.Content = text);
		}

		public void Reset()
        {
            // Each label is cleared in its own synchronous dispatcher call, one after the other.
            Application.Current.Dispatcher.Invoke(() => LblWarning.Content = "");
            Application.Current.Dispatcher.Invoke(() => LblInfo.Content = "");
            Application.Current.Dispatcher.Invoke(() => LblError.Content = "");
		}
	}
}
