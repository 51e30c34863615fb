/*
 * Holds just the string id that both notification classes carry for an order.
 */
namespace App2.Views
{ 
	public class Paymentorder
	{
		public string id { get; set; }
	}
}
