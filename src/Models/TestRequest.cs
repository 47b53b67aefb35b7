/*
 * A request model that adds only a message string to BaseRequest.
 */
using CyraRel.Models;

namespace CyraRel.Models
{
	public class TestRequest: BaseRequest
	{
		public string message { get; set; }
		public TestRequest() : base() { }

	}
}
