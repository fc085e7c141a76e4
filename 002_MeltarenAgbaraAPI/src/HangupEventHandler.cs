/*
 * Signature for OnCallHangup subscribers; APISocket passes itself as sender.
 */
namespace Meltaren.Agbara.API
{
	public delegate void HangupEventHandler(object sender, HangUpEvent hangupEvent);
}
