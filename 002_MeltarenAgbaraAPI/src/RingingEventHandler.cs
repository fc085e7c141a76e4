/*
 * Signature for subscribers that receive a RingingEvent with its sender.
 */
namespace Meltaren.Agbara.API
{
	public delegate void RingingEventHandler(object sender, RingingEvent ringingEvent);
}
