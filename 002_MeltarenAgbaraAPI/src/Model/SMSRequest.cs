/*
 * Declares an empty SMS request model that has no members.
 */
namespace Meltaren.Agbara.API.Model
{
    public class SMSRequest
    {
    }
}
