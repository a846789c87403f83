/*
 * Groups string constants: two key names under AppFields and two payment method labels under
 * PaymentType.
 */
using System.Net.Http;

namespace TalviRen.Helper
{
	public class AppFields
    {
		public const string RestroId = "RestroId";
		public const string IconChanged = "IconChanged";
		
	}
	public class PaymentType
	{
		public const string COD = "Cash On Delivery";
		public const string Card = "Card";
	}
}
