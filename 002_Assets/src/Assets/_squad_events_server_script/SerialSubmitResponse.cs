/*
 * Reads the success and error message texts from the server reply by key into public fields.
 */
using UnityEngine;

public class SerialSubmitResponse : ResponseBase
{
	public string serialSuccessMessage;
	public string serialErrorMessage;

	protected override void CustomParse()
	{
		serialSuccessMessage = ParseStringResult("serialSuccessMessage");
		serialErrorMessage = ParseStringResult("serialErrorMessage");
	}
}
