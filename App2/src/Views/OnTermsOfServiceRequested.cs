/*
 * Carries an event name, its payment order and a terms-of-service URL.
 */
namespace App2.Views
{
	public class OnTermsOfServiceRequested
	{
		public string @event { get; set; }

		public Paymentorder paymentOrder { get; set; }

		public string termsOfServiceUrl { get; set; }
	}
}
