/*
 * Carries an event name, its payment order and a source event string.
 */
namespace App2.Views
{
	public class OnEventNotification
	{
		public string @event { get; set; }

		public Paymentorder paymentOrder { get; set; }

		public string sourceEvent { get; set; }
	}
}
